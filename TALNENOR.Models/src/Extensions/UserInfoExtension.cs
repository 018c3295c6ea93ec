using TALNENOR.Models.Entities.Account;

namespace TALNENOR.Models.Extensions
{
    /// <summary>
    /// Checks on a profile that may not be loaded: a null profile has neither.
    /// </summary>
    public static class UserInfoExtension
    {
        public static bool HasPhoneNumber(this UserInfo userInfo)
        {
            return !string.IsNullOrWhiteSpace(userInfo?.PhoneNumber);
        }

        /// <summary>
        /// An address counts once its street, postal code and city are filled.
        /// </summary>
        public static bool HasAddress(this UserInfo userInfo)
        {
            var address = userInfo?.Address;
            return address != null && !string.IsNullOrWhiteSpace(address.Street)
                && !string.IsNullOrWhiteSpace(address.ZipCode) && !string.IsNullOrWhiteSpace(address.City);
        }
    }
}
