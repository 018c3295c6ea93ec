/*
 * Gives the user's last payment way. It reads the cache first; on a miss it takes the last entry
 * of the current user's payment ways and caches it. LogOut clears the session: the FB token and
 * id, both booking lists, the cache user identifier and three FB cache entries, and finally the
 * current user.
 */
using System.Threading.Tasks;
using TALNENOR.Interop.Logics;
using TALNENOR.Models.Entities.Account;
using TALNENOR.Models.Entities.Booking;
using TALNENOR.Models.Enum;
using TALNENOR.ViewModels.Helpers;
using MvvmCross;

namespace TALNENOR.ViewModels.Extensions
{
    public static class IUserLogicExtension
    {
        #region Payment

        public static async Task<PaymentWay> GetLastPaymentUsed(this IUserLogic userLogic)
        {
            PaymentWay lastUsedPayment = await CacheHandler.Get<PaymentWay>(CacheKeys.Last_Used_Payment);

            // Unlike the car lookup, no login check guards this fallback. A null user info or an
            // empty payment list leaves the result null.
            if (lastUsedPayment == null)
            {
                var userInfos = await userLogic.GetCurrentUserInfo();

                if (userInfos != null)
                {
                    var lastPaymentOfUserInfos = userInfos.PaymentWays;

                    if (lastPaymentOfUserInfos?.Count > 0)
                    {
                        lastUsedPayment = lastPaymentOfUserInfos[lastPaymentOfUserInfos.Count - 1];
                        await userLogic.CacheLastPaymentUsed(lastUsedPayment);
                    }
                }
            }

            return lastUsedPayment;
        }

        public static Task CacheLastPaymentUsed(this IUserLogic userLogic, PaymentWay payment)
        {
            return CacheHandler.Save(CacheKeys.Last_Used_Payment, payment);
        }

        #endregion

        public static void LogOut(this IUserLogic userLogic)
        {
            userLogic.FBUserToken = null;
            userLogic.FBUserId = null;

            userLogic.PendingBookings = null;
            userLogic.ToComeBookings = null;

            CacheHandler.UserIdentifier = string.Empty;
            CacheHandler.RemoveCache<string>(CacheKeys.FBRefreshToken);
            CacheHandler.RemoveCache<string>(CacheKeys.FBId);
            CacheHandler.RemoveCache<string>(CacheKeys.FBAccessToken);

            // Called last, after every token, booking and cache field above has been cleared.
            userLogic.ClearCurrentUser();
        }
    }
}
