// Stand-in for Akavache: a small file-backed key/value store (one file a key, JSON for objects)
// under the local application data folder / BlobCache.ApplicationName, or under the folder named
// by the setting TALNENOR_CACHE_DIR. Operations run at once and return a completed IObservable.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Akavache
{
    public interface IBlobCache
    {
        IObservable<Unit> Insert(string key, byte[] data);
        IObservable<byte[]> Get(string key);
        IObservable<Unit> Invalidate(string key);
    }

    public static class BlobCache
    {
        static readonly object gate = new object();
        static FileBlobCache localMachine, userAccount;

        /// <summary>Names the folder of the caches; set before their first use.</summary>
        public static string ApplicationName { get; set; } = "Akavache";

        public static IBlobCache LocalMachine => Open(ref localMachine, "LocalMachine");
        public static IBlobCache UserAccount => Open(ref userAccount, "UserAccount");

        /// <summary>TALNENOR_CACHE_DIR when set, else local application data / ApplicationName.</summary>
        public static string RootFolder
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("TALNENOR_CACHE_DIR");
                if (!string.IsNullOrWhiteSpace(dir)) return dir;
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                    Environment.SpecialFolderOption.Create), ApplicationName ?? "Akavache");
            }
        }

        // The folder is worked out on each access, so a changed setting gives a fresh store.
        static IBlobCache Open(ref FileBlobCache cache, string name)
        {
            var folder = Path.Combine(RootFolder, name);
            lock (gate)
            {
                if (cache == null || cache.Folder != folder) cache = new FileBlobCache(folder);
                return cache;
            }
        }
    }

    /// <summary>One file a key in one folder; the file name is the escaped key.</summary>
    public sealed class FileBlobCache : IBlobCache
    {
        readonly object gate = new object();
        public string Folder { get; }

        public FileBlobCache(string folder) => Folder = folder;

        string PathOf(string key)
        {
            if (string.IsNullOrEmpty(key)) throw new ArgumentNullException(nameof(key));
            return Path.Combine(Folder, Uri.EscapeDataString(key));
        }

        static IObservable<T> Run<T>(Func<T> work)
        {
            try { return Observable.Return(work()); }
            catch (Exception e) { return Observable.Throw<T>(e); }
        }

        public IObservable<Unit> Insert(string key, byte[] data) => Run(() =>
        {
            var path = PathOf(key);
            lock (gate)
            {
                Directory.CreateDirectory(Folder);
                var temp = path + ".tmp";
                File.WriteAllBytes(temp, data ?? Array.Empty<byte>());
                File.Move(temp, path, true);
            }
            return Unit.Default;
        });

        public IObservable<byte[]> Get(string key) => Run(() =>
        {
            var path = PathOf(key);
            lock (gate)
            {
                if (!File.Exists(path)) throw new KeyNotFoundException($"The given key '{key}' was not present in the cache.");
                return File.ReadAllBytes(path);
            }
        });

        public IObservable<Unit> Invalidate(string key) => Run(() =>
        {
            var path = PathOf(key);
            lock (gate) File.Delete(path);
            return Unit.Default;
        });
    }

    /// <summary>Objects stored as JSON text under their key.</summary>
    public static class JsonSerializationMixin
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static IObservable<Unit> InsertObject<T>(this IBlobCache cache, string key, T value)
        {
            byte[] data;
            try { data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, settings)); }
            catch (Exception e) { return Observable.Throw<Unit>(e); }
            return cache.Insert(key, data);
        }

        /// <summary>Raises KeyNotFoundException through the observable when the key is absent.</summary>
        public static IObservable<T> GetObject<T>(this IBlobCache cache, string key) =>
            cache.Get(key).Select(data => JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data), settings));

        public static IObservable<Unit> InvalidateObject<T>(this IBlobCache cache, string key) => cache.Invalidate(key);
    }
}
