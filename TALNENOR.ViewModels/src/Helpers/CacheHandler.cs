using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using TALNENOR.Models.Enum;

namespace TALNENOR.ViewModels.Helpers
{
    /// <summary>
    /// Reads and writes cached objects by key. Keys are scoped by UserIdentifier, except the
    /// session keys and the onboarding flag, which are read at launch before any user is known.
    /// </summary>
    public static class CacheHandler
    {
        private static readonly HashSet<CacheKeys> deviceKeys = new HashSet<CacheKeys>
        {
            CacheKeys.FBId, CacheKeys.FBAccessToken, CacheKeys.FBRefreshToken, CacheKeys.HasSeenOnboarding
        };

        /// <summary>
        /// The current user's id; empty or null while nobody is signed in.
        /// </summary>
        public static string UserIdentifier { get; set; }

        public static async Task<T> Get<T>(CacheKeys key)
        {
            try
            {
                return await CacheOf(key).GetObject<T>(NameOf(key));
            }
            catch (KeyNotFoundException)
            {
                return default;
            }
        }

        public static async Task Save<T>(CacheKeys key, T value)
        {
            await CacheOf(key).InsertObject(NameOf(key), value);
        }

        public static async Task RemoveCache<T>(CacheKeys key)
        {
            await CacheOf(key).InvalidateObject<T>(NameOf(key));
        }

        private static IBlobCache CacheOf(CacheKeys key) => deviceKeys.Contains(key) ? BlobCache.LocalMachine : BlobCache.UserAccount;

        private static string NameOf(CacheKeys key) =>
            deviceKeys.Contains(key) || string.IsNullOrEmpty(UserIdentifier) ? key.ToString() : $"{UserIdentifier}_{key}";
    }
}
