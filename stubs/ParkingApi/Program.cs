// Server stand-in, not the real backend: answers, on one local address, every route of the app's
// Refit interfaces (002 Services: the /api backend and the identity and token routes by their
// paths), a payment page and the caller's public address, from in-memory state seeded from
// seed.json. Settings: PARKINGAPI_SEED (data file, default seed.json beside the program) and
// PARKINGAPI_TOKEN_MINUTES (id token lifetime, default 60); address with --urls.
using Newtonsoft.Json;
using ParkingApi;
using TALNENOR.Models.Entities.Account;
using TALNENOR.Models.Entities.Booking.Parameters;
using TALNENOR.Models.Entities.Cars;
using TALNENOR.Models.Entities.Common;
using TALNENOR.Models.Entities.Parkings;
using TALNENOR.Models.Firebase;

string seedPath = Environment.GetEnvironmentVariable("PARKINGAPI_SEED") ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
// In this stub the id token lifetime can be set, while the identity service's own id tokens last
// one hour; the default of 60 minutes matches that.
double tokenMinutes = double.TryParse(Environment.GetEnvironmentVariable("PARKINGAPI_TOKEN_MINUTES"), out double minutes) ? minutes : 60;
var store = new Store(Seed.Load(seedPath), TimeSpan.FromMinutes(tokenMinutes));

var app = WebApplication.CreateBuilder(args).Build();
app.Use(async (context, next) =>
{
    try
    {
        await next();
    }
    catch (ApiError error)
    {
        context.Response.StatusCode = error.Status;
        context.Response.ContentType = "application/json";
        await context.Response.WriteAsync(JsonConvert.SerializeObject(error.Body));
    }
});

// Identity and token routes (paths of IIdentitytoolkitService and ISecureTokenService; the key
// query is accepted as it comes).
app.MapPost("/v1/accounts:signUp", async (HttpRequest req) => Http.Json(store.SignUp(await Http.Body<LoginRequest>(req))));
app.MapPost("/v1/accounts:signInWithPassword", async (HttpRequest req) => Http.Json(store.SignIn(await Http.Body<LoginRequest>(req))));
app.MapPost("/v1/accounts:delete", async (HttpRequest req) =>
{
    store.DeleteAccount(await Http.Body<DeleteRequest>(req));
    return Http.Json(new DeleteResult());
});
app.MapPost("/v1/accounts:sendOobCode", async (HttpRequest req) => Http.Json(store.ResetPassword(await Http.Body<ForgottenPasswordRequest>(req))));
app.MapPost("/v1/token", async (HttpRequest req) =>
{
    var form = req.HasFormContentType ? await req.ReadFormAsync() : null;
    string Value(string key) => Http.Query(req, key) ?? form?[key].FirstOrDefault();
    return Http.Json(store.Refresh(Value("grant_type"), Value("refresh_token")));
});

// Car parks (IParkingService).
var api = app.MapGroup("/api");
api.MapGet("/parkings", (HttpRequest req) => Http.Json(store.FindParkings(new Store.Search
{
    Latitude = Http.Number(req, "Latitude"),
    Longitude = Http.Number(req, "Longitude"),
    Radius = Http.Number(req, "Radius"),
    MaxHeight = Http.Number(req, "MaxHeight"),
    TimeToWait = Http.Number(req, "TimeToWait"),
    StartDate = Http.Query(req, "StartDate"),
    EndDate = Http.Query(req, "EndDate"),
    Filters = Http.Query(req, "Filters")
}, FirebaseId(req))));
api.MapGet("/parkings/{parkingId}", (HttpRequest req, string parkingId) =>
    Http.Json(store.ParkingDetail(parkingId, Http.Query(req, "StartDate"), Http.Query(req, "EndDate"), FirebaseId(req))));
api.MapPatch("/parkings/{parkingId}", async (HttpRequest req, string parkingId) => Http.Json(store.PatchParking(parkingId, await Http.Body<Parking>(req))));
api.MapGet("/parkings/{parkingId}/prices", (HttpRequest req, string parkingId) =>
    Http.Json(store.Price(parkingId, Http.Query(req, "StartDate"), Http.Query(req, "EndDate"))));
api.MapGet("/characteristics", () => Http.Json(store.Characteristics()));
api.MapPost("/parkings/{parkingId}/stations/{stationId}/checkouts", async (HttpRequest req, string parkingId, string stationId) =>
{
    string uid = store.Authorize(req);
    var checkouts = await Http.Body<List<CheckoutBody>>(req);
    return Http.Done($"{store.Checkouts(uid, parkingId, stationId, checkouts)} checkout(s) recorded");
});

// Profile (IUserService, IUserOwnerService).
api.MapPost("/user", async (HttpRequest req) =>
{
    string uid = store.Authorize(req);
    return Http.Json(store.CreateProfile(uid, await Http.Body<UserInfoWithToggle>(req)), 201);
});
api.MapGet("/user/{uid}", (HttpRequest req, string uid) => Http.Json(store.Profile(store.Authorize(req, uid))));
api.MapPatch("/user/{uid}", async (HttpRequest req, string uid) =>
{
    store.Authorize(req, uid);
    store.PatchProfile(uid, await new StreamReader(req.Body).ReadToEndAsync());
    return Http.Done("User updated");
});
api.MapPut("/user/{uid}/address", async (HttpRequest req, string uid) =>
{
    store.Authorize(req, uid);
    store.SaveAddress(uid, await Http.Body<Address>(req), true);
    return Http.Done("Address updated");
});
api.MapPost("/user/{uid}/address", async (HttpRequest req, string uid) =>
{
    store.Authorize(req, uid);
    return Http.Json(store.SaveAddress(uid, await Http.Body<Address>(req), false), 201);
});
api.MapPost("/user/{uid}/deletion_token", (HttpRequest req, string uid) =>
{
    store.RequestDeletion(store.Authorize(req, uid));
    return Http.Done("A confirmation mail has been sent");
});
// Reads the owner's profile; the interface sends no access token, so none is checked.
api.MapGet("/user/{uid}/ownerinfo", (string uid) => Http.Json(store.Profile(uid)));

// Cars (ICarService).
api.MapGet("/user/{uid}/cars", (HttpRequest req, string uid) => Http.Json(store.Cars(store.Authorize(req, uid))));
api.MapPost("/user/{uid}/cars", async (HttpRequest req, string uid) =>
{
    store.Authorize(req, uid);
    return Http.Json(store.AddCar(uid, await Http.Body<Car>(req)), 201);
});
api.MapPatch("/user/{uid}/cars/{carId}", async (HttpRequest req, string uid, string carId) =>
{
    store.Authorize(req, uid);
    store.UpdateCar(uid, carId, await Http.Body<Car>(req));
    return Http.Done("Car updated");
});
api.MapDelete("/user/{uid}/cars/{carId}", (HttpRequest req, string uid, string carId) =>
{
    store.DeleteCar(store.Authorize(req, uid), carId);
    return Http.Done("Car deleted");
});

// Favourites (IUserFavoritesService).
api.MapGet("/user/{uid}/favorites", (HttpRequest req, string uid) =>
    Http.Json(store.FavoriteParkings(store.Authorize(req, uid), Http.Query(req, "StartDate"), Http.Query(req, "EndDate"))));
api.MapPost("/user/{uid}/favorites", async (HttpRequest req, string uid) =>
{
    store.Authorize(req, uid);
    store.SetFavorite(uid, (await Http.Body<AddFavBody>(req)).ParkingId, true);
    return Http.Done("Favorite added");
});
api.MapDelete("/user/{uid}/favorites/{parkingId}", (HttpRequest req, string uid, string parkingId) =>
{
    store.SetFavorite(store.Authorize(req, uid), parkingId, false);
    return Http.Done("Favorite removed");
});

// Bookings (IUserBookingService).
api.MapPost("/user/{uid}/initbooking", async (HttpRequest req, string uid) =>
{
    store.Authorize(req, uid);
    return Http.Json(store.InitBooking(uid, await Http.Body<BookingBody>(req), $"{req.Scheme}://{req.Host}"));
});
api.MapGet("/user/{uid}/bookings", (HttpRequest req, string uid) =>
{
    var (skip, take) = Paging(req);
    return Http.Json(store.Bookings(store.Authorize(req, uid), Http.Query(req, "OrderStatus"), skip, take));
});
api.MapGet("/user/{uid}/bookings/{bookingId}", (HttpRequest req, string uid, string bookingId) => Http.Json(store.Booking(store.Authorize(req, uid), bookingId)));
api.MapPost("/user/{uid}/bookings/{bookingId}/extend", async (HttpRequest req, string uid, string bookingId) =>
{
    store.Authorize(req, uid);
    return Http.Json(store.Extend(uid, bookingId, (await Http.Body<ExtendBookingParameters>(req)).Duration));
});
api.MapDelete("/user/{uid}/bookings/{bookingId}", (HttpRequest req, string uid, string bookingId) =>
{
    store.Cancel(store.Authorize(req, uid), bookingId);
    return Http.Done("Booking cancelled");
});
api.MapPost("/user/{uid}/bookings/{bookingId}/issues", async (HttpRequest req, string uid, string bookingId) =>
{
    store.Authorize(req, uid);
    store.ReportIssue(uid, bookingId, await Http.Body<ReportIssueBody>(req));
    return Http.Done("Issue reported");
});

// Payment page of initbooking's redirectURL: ?cancel=1 cancels.
app.MapGet("/payment/{token}", (HttpRequest req, string token) =>
    Results.Redirect($"{req.Scheme}://{req.Host}" + store.PaymentPage(token, Http.Query(req, "cancel") is "1" or "true")));
foreach (string outcome in new[] { "success", "cancel", "error" })
{
    app.MapGet("/payment/" + outcome, () => Results.Content($"<html><body><p>Payment: {outcome}</p></body></html>", "text/html"));
}

// The caller's address as plain text, like the public address service PublicIPFetcher calls.
app.MapGet("/ip", PublicAddress);

app.MapFallback(() => Http.Done("No such route", 404));

app.Run();

static string FirebaseId(HttpRequest req) => req.Headers["firebaseId"].FirstOrDefault() is { Length: > 0 } uid ? uid : null;

static IResult PublicAddress(HttpContext context)
{
    // This gives the connection's remote address as the server sees it, so a caller on the same
    // machine or network gets a loopback or private address, unlike a public address service,
    // which sees the caller's public address.
    var address = context.Connection.RemoteIpAddress;
    return Results.Text((address?.IsIPv4MappedToIPv6 == true ? address.MapToIPv4() : address)?.ToString() ?? "", "text/plain");
}

/// <summary>
/// BookingParameters pages by StartIndex (inclusive) and EndIndex (exclusive); none gives all.
/// </summary>
static (int Skip, int Take) Paging(HttpRequest req)
{
    int start = (int)Math.Max(Http.Number(req, "StartIndex") ?? 0, 0);
    double? end = Http.Number(req, "EndIndex");
    return (start, end > start ? (int)end - start : 0);
}
