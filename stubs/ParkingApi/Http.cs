// Request and answer helpers of the server stand-in: Newtonsoft JSON (so the models' names and
// converters apply), dates, and the two error shapes the app parses.
using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using TALNENOR.Models.Entities;

namespace ParkingApi
{
    /// <summary>
    /// An error answer. Backend routes send the ApiResponse body {message, code}; the identity and
    /// token routes send the identity service's body {error: {code, message, errors}}.
    /// </summary>
    public class ApiError : Exception
    {
        public int Status { get; }
        public bool IsIdentity { get; }

        public ApiError(int status, string message, bool isIdentity = false) : base(message)
        {
            Status = status;
            IsIdentity = isIdentity;
        }

        public static ApiError Identity(string code) => new ApiError(400, code, true);

        public object Body => IsIdentity
            ? new { error = new { code = Status, message = Message, errors = new[] { new { message = Message, domain = "global", reason = "invalid" } } } }
            : new ApiResponse { Message = Message, Code = Status };
    }

    public static class Http
    {
        public static IResult Json(object value, int status = 200) =>
            Results.Content(JsonConvert.SerializeObject(value), "application/json", Encoding.UTF8, status);

        public static IResult Done(string message, int status = 200) => Json(new ApiResponse { Message = message, Code = status }, status);

        public static async Task<T> Body<T>(HttpRequest request) where T : class
        {
            string text = await new StreamReader(request.Body).ReadToEndAsync();
            try
            {
                return JsonConvert.DeserializeObject<T>(text) ?? throw new ApiError(400, "Missing body");
            }
            catch (JsonException)
            {
                throw new ApiError(400, "Malformed body");
            }
        }

        public static string Query(HttpRequest request, string key)
        {
            string value = request.Query[key].FirstOrDefault();
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }

        public static double? Number(HttpRequest request, string key) =>
            double.TryParse(Query(request, key)?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : null;

        /// <summary>
        /// Reads an ISO-8601 date; a '+' of the offset that arrived unescaped in a query reads as a
        /// space, so it is put back.
        /// </summary>
        public static DateTimeOffset? Date(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            text = text.Trim().Replace(' ', '+');
            return DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTimeOffset date) ? date : null;
        }

        public static string Text(DateTimeOffset? date) => date?.ToString("o", CultureInfo.InvariantCulture);

        /// <summary>
        /// The window of a query or body; a missing start is now, a missing end one hour later.
        /// </summary>
        public static (DateTimeOffset Start, DateTimeOffset End) Window(string start, string end)
        {
            DateTimeOffset from = Date(start) ?? DateTimeOffset.Now;
            DateTimeOffset to = Date(end) ?? from.AddHours(1);
            if (to <= from)
            {
                throw new ApiError(400, "The end date must be after the start date");
            }
            return (from, to);
        }
    }
}
