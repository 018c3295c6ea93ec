// In-memory state of the server stand-in: accounts and the tokens it issues, profiles, cars and
// favourites. Car parks and bookings are in Parkings.cs and Bookings.cs. One lock guards it all.
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using TALNENOR.Models.Entities.Account;
using TALNENOR.Models.Entities.Cars;
using TALNENOR.Models.Entities.Common;
using TALNENOR.Models.Enum;
using TALNENOR.Models.Firebase;

namespace ParkingApi
{
    public partial class Store
    {
        /// <summary>
        /// Keeps accounts, tokens, profiles, cars and favourites in dictionaries keyed by uid
        /// (accounts by e-mail, matched case-insensitively), and every read or change happens under
        /// the one gate lock. SignUp and SignIn both end in Session, which records a refresh token
        /// and issues an id token. Refresh gives a new id token for a known refresh token, while
        /// Authorize and IdTokenOwner map an id token to its uid until the token expires. Profile
        /// throws 404 for a uid that has no profile, so CreateProfile must run before PatchProfile,
        /// SaveAddress or RequestDeletion can succeed.
        /// </summary>
        class Account
        {
            public string Uid;
            public string Email;
            public string PasswordHash;
        }

        readonly object gate = new();
        readonly TimeSpan tokenLifetime;
        readonly Dictionary<string, Account> accounts = new(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, (string Uid, DateTimeOffset Expires)> idTokens = new();
        readonly Dictionary<string, string> refreshTokens = new();
        readonly Dictionary<string, UserInfoWithToggle> profiles = new();
        readonly Dictionary<string, List<Car>> cars = new();
        readonly Dictionary<string, List<string>> favorites = new();
        readonly HashSet<string> owners;
        int nextId = 1000;

        public Store(Seed seed, TimeSpan tokenLifetime)
        {
            this.tokenLifetime = tokenLifetime;
            LoadParkings(seed);
            owners = new HashSet<string>(seed.Owners, StringComparer.OrdinalIgnoreCase);
        }

        string NewId() => (++nextId).ToString();

        static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

        static string Hash(string password) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));

        #region Identity

        public LoginResult SignUp(LoginRequest request)
        {
            if (string.IsNullOrWhiteSpace(request.Email)) throw ApiError.Identity("MISSING_EMAIL");
            if (!request.Email.Contains('@') || request.Email.Contains(' ')) throw ApiError.Identity("INVALID_EMAIL");
            if (string.IsNullOrEmpty(request.Password)) throw ApiError.Identity("MISSING_PASSWORD");
            if (request.Password.Length < 6) throw ApiError.Identity("WEAK_PASSWORD : Password should be at least 6 characters");
            lock (gate)
            {
                if (accounts.ContainsKey(request.Email)) throw ApiError.Identity("EMAIL_EXISTS");
                var account = new Account { Uid = NewToken()[..28], Email = request.Email, PasswordHash = Hash(request.Password) };
                accounts[account.Email] = account;
                return Session(account);
            }
        }

        public LoginResult SignIn(LoginRequest request)
        {
            if (string.IsNullOrWhiteSpace(request.Email)) throw ApiError.Identity("INVALID_EMAIL");
            if (string.IsNullOrEmpty(request.Password)) throw ApiError.Identity("MISSING_PASSWORD");
            lock (gate)
            {
                if (!accounts.TryGetValue(request.Email, out Account account)) throw ApiError.Identity("EMAIL_NOT_FOUND");
                if (account.PasswordHash != Hash(request.Password)) throw ApiError.Identity("INVALID_PASSWORD");
                return Session(account);
            }
        }

        LoginResult Session(Account account)
        {
            string refreshToken = NewToken();
            refreshTokens[refreshToken] = account.Uid;
            return new LoginResult { IdToken = IssueIdToken(account.Uid), LocalId = account.Uid, RefreshToken = refreshToken };
        }

        string IssueIdToken(string uid)
        {
            // Tokens are 48 lowercase hex characters from random bytes, and the server only looks
            // them up in idTokens. Firebase Auth instead issues signed JWT id tokens that always
            // last one hour, whereas here the lifetime is whatever the constructor was given.
            string token = NewToken();
            idTokens[token] = (uid, DateTimeOffset.Now + tokenLifetime);
            return token;
        }

        /// <summary>
        /// Removes the account and everything kept for it (the sign-up rollback).
        /// </summary>
        public void DeleteAccount(DeleteRequest request)
        {
            lock (gate)
            {
                string uid = IdTokenOwner(request.IdToken) ?? throw ApiError.Identity("INVALID_ID_TOKEN");
                accounts.Remove(accounts.Values.First(a => a.Uid == uid).Email);
                foreach (string token in idTokens.Where(t => t.Value.Uid == uid).Select(t => t.Key).ToList()) idTokens.Remove(token);
                foreach (string token in refreshTokens.Where(t => t.Value == uid).Select(t => t.Key).ToList()) refreshTokens.Remove(token);
                profiles.Remove(uid);
                cars.Remove(uid);
                favorites.Remove(uid);
                bookings.RemoveAll(b => b.Uid == uid);
            }
        }

        /// <summary>
        /// No mail leaves the stand-in: the request is checked and written to the console.
        /// </summary>
        public ForgottenPasswordResult ResetPassword(ForgottenPasswordRequest request)
        {
            if (!string.Equals(request.RequestType, "PASSWORD_RESET", StringComparison.OrdinalIgnoreCase)) throw ApiError.Identity("MISSING_REQ_TYPE");
            if (string.IsNullOrWhiteSpace(request.Email)) throw ApiError.Identity("MISSING_EMAIL");
            lock (gate)
            {
                if (!accounts.ContainsKey(request.Email)) throw ApiError.Identity("EMAIL_NOT_FOUND");
            }
            Console.WriteLine($"[ParkingApi] password reset requested for {request.Email}");
            return new ForgottenPasswordResult { Email = request.Email };
        }

        public RefreshTokenResult Refresh(string grantType, string refreshToken)
        {
            if (grantType != "refresh_token") throw ApiError.Identity("INVALID_GRANT_TYPE");
            if (string.IsNullOrEmpty(refreshToken)) throw ApiError.Identity("MISSING_REFRESH_TOKEN");
            lock (gate)
            {
                if (!refreshTokens.TryGetValue(refreshToken, out string uid)) throw ApiError.Identity("INVALID_REFRESH_TOKEN");
                return new RefreshTokenResult { IdToken = IssueIdToken(uid), RefreshToken = refreshToken, UserId = uid };
            }
        }

        string IdTokenOwner(string token) =>
            token != null && idTokens.TryGetValue(token, out var session) && session.Expires > DateTimeOffset.Now ? session.Uid : null;

        /// <summary>
        /// The user of an x-access-token: 401 for a missing, unknown or expired token, 403 when the
        /// route names another user.
        /// </summary>
        public string Authorize(HttpRequest request, string routeUid = null)
        {
            string token = request.Headers["x-access-token"].FirstOrDefault();
            if (string.IsNullOrEmpty(token)) throw new ApiError(401, "Missing access token");
            lock (gate)
            {
                if (!idTokens.TryGetValue(token, out var session)) throw new ApiError(401, "Invalid access token");
                if (session.Expires <= DateTimeOffset.Now) throw new ApiError(401, "Access token expired");
                if (routeUid != null && routeUid != session.Uid) throw new ApiError(403, "The token does not belong to this user");
                return session.Uid;
            }
        }

        #endregion

        #region Profile

        public UserInfo CreateProfile(string uid, UserInfoWithToggle info)
        {
            if (string.IsNullOrWhiteSpace(info.FirstName) || string.IsNullOrWhiteSpace(info.LastName)) throw new ApiError(400, "First and last names are required");
            lock (gate)
            {
                if (profiles.ContainsKey(uid)) throw new ApiError(409, "The user already exists");
                var profile = new UserInfoWithToggle
                {
                    FirstName = info.FirstName,
                    LastName = info.LastName,
                    Email = info.Email ?? accounts.Values.FirstOrDefault(a => a.Uid == uid)?.Email,
                    OptinMailNortaTo = info.OptinMailNortaTo,
                    OptinMailPartenaires = info.OptinMailPartenaires,
                    OptinCGV = info.OptinCGV,
                    PhoneNumber = info.PhoneNumber,
                    FcmToken = info.FcmToken,
                    PaymentWays = new List<PaymentWay>(),
                    UserType = owners.Contains(accounts.Values.FirstOrDefault(a => a.Uid == uid)?.Email ?? "") ? UserType.Owner : UserType.Customer
                };
                profiles[uid] = profile;
                return profile;
            }
        }

        public UserInfoWithToggle Profile(string uid)
        {
            lock (gate)
            {
                return profiles.TryGetValue(uid, out var profile) ? profile : throw new ApiError(404, "User not found");
            }
        }

        /// <summary>
        /// Applies the fields the body carries with a value; the address, cards and user type are
        /// kept by the server and not taken from a patch.
        /// </summary>
        public void PatchProfile(string uid, string body)
        {
            JObject patch;
            try
            {
                patch = JObject.Parse(body);
            }
            catch (JsonException)
            {
                throw new ApiError(400, "Malformed body");
            }
            foreach (JProperty property in patch.Properties().ToList())
            {
                if (property.Value.Type == JTokenType.Null || Kept.Contains(property.Name)) property.Remove();
            }
            lock (gate)
            {
                JsonConvert.PopulateObject(patch.ToString(), Profile(uid));
            }
        }

        static readonly HashSet<string> Kept = new[] { "Address", "PaymentWays", "UserType" }
            .Select(JsonName<UserInfoWithToggle>).Where(n => n != null).ToHashSet();

        /// <summary>
        /// The JSON name a model gives one of its properties.
        /// </summary>
        static string JsonName<T>(string member) =>
            ((JsonObjectContract)JsonSerializer.CreateDefault().ContractResolver.ResolveContract(typeof(T)))
                .Properties.FirstOrDefault(p => p.UnderlyingName == member)?.PropertyName;

        public Address SaveAddress(string uid, Address address, bool replace)
        {
            lock (gate)
            {
                var profile = Profile(uid);
                if (replace && profile.Address == null) throw new ApiError(404, "No address to replace");
                address.Id = replace ? profile.Address.Id : NewId();
                address.UserId = uid;
                profile.Address = address;
                return address;
            }
        }

        public void RequestDeletion(string uid)
        {
            lock (gate)
            {
                Profile(uid);
            }
            Console.WriteLine($"[ParkingApi] account deletion requested for {uid}: a confirmation mail would be sent");
        }

        #endregion

        #region Cars and favourites

        public List<Car> Cars(string uid)
        {
            lock (gate)
            {
                return cars.TryGetValue(uid, out var list) ? list.ToList() : new List<Car>();
            }
        }

        public Car AddCar(string uid, Car car)
        {
            lock (gate)
            {
                car.Id = NewId();
                if (!cars.TryGetValue(uid, out var list)) cars[uid] = list = new List<Car>();
                list.Add(car);
                return car;
            }
        }

        public void UpdateCar(string uid, string carId, Car car)
        {
            lock (gate)
            {
                var list = cars.GetValueOrDefault(uid);
                int index = list?.FindIndex(c => c.Id == carId) ?? -1;
                if (index < 0) throw new ApiError(404, "Car not found");
                car.Id = carId;
                list[index] = car;
            }
        }

        public void DeleteCar(string uid, string carId)
        {
            lock (gate)
            {
                if (cars.GetValueOrDefault(uid)?.RemoveAll(c => c.Id == carId) is not > 0) throw new ApiError(404, "Car not found");
            }
        }

        public void SetFavorite(string uid, string parkingId, bool favorite)
        {
            lock (gate)
            {
                Parking(parkingId);
                if (!favorites.TryGetValue(uid, out var list)) favorites[uid] = list = new List<string>();
                list.Remove(parkingId);
                if (favorite) list.Add(parkingId);
            }
        }

        bool IsFavorite(string uid, string parkingId) => uid != null && favorites.TryGetValue(uid, out var list) && list.Contains(parkingId);

        #endregion
    }
}
