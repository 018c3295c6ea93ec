// Bookings of the server stand-in: creation on a free station (paid with a saved card, or through
// the stand-in's own payment page), lists by order status from the dates, extension, cancellation,
// issues, and the checkouts that stations and the app's stop command upload.
using System.Globalization;
using TALNENOR.Models.Entities.Account;
using TALNENOR.Models.Entities.Booking;
using TALNENOR.Models.Entities.Booking.Parameters;
using TALNENOR.Models.Entities.Cars;
using TALNENOR.Models.Entities.Parkings;
using TALNENOR.Models.Enum;
using BookingDetail = TALNENOR.Models.Entities.Booking.Booking;

namespace ParkingApi
{
    public partial class Store
    {
        class BookingState
        {
            public string Id, Uid, ParkingId, StationId, PaymentWayId, PayToken;
            public Car Car;
            public DateTimeOffset Start, End, Created;
            public DateTimeOffset? StoppedAt;
            public bool Paid, Cancelled;
            public double Price, ExtensionPrice;
            public int ExtensionMinutes;
            public CheckoutBody Charge;
            public List<Payment> Payments = new();
            public List<ReportIssueBody> Issues = new();

            public DateTimeOffset EffectiveEnd => StoppedAt ?? End;
        }

        /// <summary>
        /// A booking waiting for its payment page holds its station this long.
        /// </summary>
        static readonly TimeSpan PaymentDelay = TimeSpan.FromMinutes(15);

        readonly List<BookingState> bookings = new();
        int nextPayment = 1;

        /// <summary>
        /// Bookings that keep the station from start to end (cancelled ones and unpaid ones past
        /// the payment delay do not).
        /// </summary>
        IEnumerable<BookingState> Holding(string stationId, DateTimeOffset start, DateTimeOffset end) =>
            bookings.Where(b => b.StationId == stationId && !b.Cancelled && (b.Paid || b.Created + PaymentDelay > DateTimeOffset.Now)
                                && b.Start < end && b.EffectiveEnd > start);

        bool IsFree(string stationId, DateTimeOffset start, DateTimeOffset end, string exceptBookingId = null) =>
            !Holding(stationId, start, end).Any(b => b.Id != exceptBookingId);

        BookingState Own(string uid, string bookingId) =>
            bookings.FirstOrDefault(b => b.Id == bookingId && b.Uid == uid) ?? throw new ApiError(404, "Booking not found");

        SeedStation Station(BookingState booking) => Parking(booking.ParkingId).Stations.First(s => s.Id == booking.StationId);

        /// <summary>
        /// The window comes from the body (the startDate query is not read). A saved card pays at
        /// once; an empty payment way answers a payment page address.
        /// </summary>
        public BookingInit InitBooking(string uid, BookingBody body, string origin)
        {
            if (body.Car == null) throw new ApiError(400, "A car is required");
            if (Http.Date(body.StartDate) == null || Http.Date(body.EndDate) == null) throw new ApiError(400, "Start and end dates are required");
            var (start, end) = Http.Window(body.StartDate, body.EndDate);
            if (end <= DateTimeOffset.Now) throw new ApiError(400, "The booking period is over");
            lock (gate)
            {
                var profile = Profile(uid);
                var parking = Parking(body.ParkingId);
                var (status, _) = Availability(parking, start, end, 0);
                if (status is ParkingStatus.ComingSoon or ParkingStatus.OutOfService or ParkingStatus.Closed)
                {
                    throw new ApiError(400, $"The car park cannot be booked for this period ({status})");
                }
                var station = parking.Stations.FirstOrDefault(s => !s.OutOfService && IsFree(s.Id, start, end))
                              ?? throw new ApiError(409, "No station is free for this period");
                string cardId = string.IsNullOrEmpty(body.PaymentWay?.Id) ? null : body.PaymentWay.Id;
                if (cardId != null && profile.PaymentWays?.Any(p => p.Id == cardId) != true) throw new ApiError(400, "Unknown payment way");
                var booking = new BookingState
                {
                    Id = NewId(), Uid = uid, ParkingId = parking.Id, StationId = station.Id, Car = body.Car,
                    Start = start, End = end, Created = DateTimeOffset.Now, Price = Quote(parking, start, end).Price
                };
                bookings.Add(booking);
                var message = new BookingMessage
                {
                    BookingId = booking.Id,
                    StationId = station.Id,
                    StationPublicId = station.PublicId,
                    Energy = Energy(station)
                };
                if (cardId != null)
                {
                    Pay(booking, cardId, booking.Price, "booking");
                }
                else
                {
                    booking.PayToken = NewToken();
                    message.MoneyInWeb = new MoneyInWeb { Token = booking.PayToken, Id = booking.Id, RedirectURL = $"{origin}/payment/{booking.PayToken}" };
                }
                return new BookingInit { Message = message };
            }
        }

        void Pay(BookingState booking, string paymentWayId, double amount, string type)
        {
            booking.Paid = true;
            booking.PaymentWayId = paymentWayId;
            booking.Payments.Add(new Payment
            {
                Id = nextPayment++,
                BookingId = double.Parse(booking.Id, CultureInfo.InvariantCulture),
                Type = type,
                PaymentDate = Http.Text(DateTimeOffset.Now),
                Price = amount,
                PaymentwayId = paymentWayId,
                Status = "paid"
            });
        }

        /// <summary>
        /// Loading the payment page pays the booking with a new card saved on the profile (last
        /// digits from the card's id), or cancels it; answers the path to redirect to, which
        /// contains "success", "cancel" or "error" as the app checks.
        /// </summary>
        public string PaymentPage(string token, bool cancel)
        {
            lock (gate)
            {
                var booking = bookings.FirstOrDefault(b => b.PayToken == token);
                if (booking == null) return "/payment/error";
                string query = "?booking=" + booking.Id;
                if (booking.Paid) return "/payment/success" + query;
                if (booking.Cancelled) return "/payment/cancel" + query;
                if (cancel)
                {
                    booking.Cancelled = true;
                    return "/payment/cancel" + query;
                }
                if (booking.Created + PaymentDelay <= DateTimeOffset.Now)
                {
                    booking.Cancelled = true;
                    return "/payment/error" + query;
                }
                string id = NewId();
                var way = new PaymentWay { Id = id, Name = "Carte **** " + id.PadLeft(4, '0')[^4..] };
                var profile = Profile(booking.Uid);
                profile.PaymentWays ??= new List<PaymentWay>();
                profile.PaymentWays.Add(way);
                Pay(booking, way.Id, booking.Price, "booking");
                return "/payment/success" + query;
            }
        }

        /// <summary>
        /// Order status as the app asks: "pending" (in progress now), "to come up" (starts later)
        /// or "finished"; none gives all. Cancelled and unpaid bookings are not listed.
        /// </summary>
        public BookingList Bookings(string uid, string orderStatus, int skip, int take)
        {
            var now = DateTimeOffset.Now;
            lock (gate)
            {
                var mine = bookings.Where(b => b.Uid == uid && b.Paid && !b.Cancelled);
                mine = orderStatus?.Trim().ToLowerInvariant() switch
                {
                    null or "" => mine.OrderByDescending(b => b.Start),
                    "pending" => mine.Where(b => b.Start <= now && b.EffectiveEnd > now).OrderBy(b => b.Start),
                    "to come up" => mine.Where(b => b.Start > now).OrderBy(b => b.Start),
                    "finished" => mine.Where(b => b.EffectiveEnd <= now).OrderByDescending(b => b.EffectiveEnd),
                    _ => throw new ApiError(400, "Unknown order status: " + orderStatus)
                };
                var all = mine.ToList();
                var page = all.Skip(skip).Take(take > 0 ? take : int.MaxValue).Select(b => Fill(new BookingPreview(), b)).ToList();
                return new BookingList { TotalBookings = all.Count, Parkings = page };
            }
        }

        public BookingDetail Booking(string uid, string bookingId)
        {
            lock (gate)
            {
                return Detail(Own(uid, bookingId));
            }
        }

        public BookingDetail Extend(string uid, string bookingId, long minutes)
        {
            var now = DateTimeOffset.Now;
            lock (gate)
            {
                var booking = Own(uid, bookingId);
                if (booking.Cancelled || !booking.Paid || booking.StoppedAt != null || booking.End <= now) throw new ApiError(400, "Only a current or upcoming booking can be extended");
                if (minutes <= 0 || minutes > 24 * 60) throw new ApiError(400, "The extension must be between 1 minute and 24 hours");
                var parking = Parking(booking.ParkingId);
                var end = booking.End.AddMinutes(minutes);
                var (price, open) = Quote(parking, booking.End, end);
                if (!open) throw new ApiError(400, "The car park is closed during the extension");
                if (!IsFree(booking.StationId, booking.End, end, booking.Id)) throw new ApiError(409, "The station is booked right after this booking");
                booking.End = end;
                booking.ExtensionMinutes += (int)minutes;
                booking.ExtensionPrice += price;
                Pay(booking, booking.PaymentWayId, price, "prolongation");
                return Detail(booking);
            }
        }

        public void Cancel(string uid, string bookingId)
        {
            lock (gate)
            {
                var booking = Own(uid, bookingId);
                if (booking.Cancelled) throw new ApiError(400, "The booking is already cancelled");
                if (booking.Start <= DateTimeOffset.Now) throw new ApiError(400, "Only an upcoming booking can be cancelled");
                booking.Cancelled = true;
                if (booking.Paid) booking.Payments.Add(new Payment
                {
                    Id = nextPayment++,
                    BookingId = double.Parse(booking.Id, CultureInfo.InvariantCulture),
                    Type = "refund",
                    PaymentDate = Http.Text(DateTimeOffset.Now),
                    Price = -booking.Payments.Sum(p => p.Price),
                    PaymentwayId = booking.PaymentWayId,
                    Status = "refunded"
                });
            }
        }

        public void ReportIssue(string uid, string bookingId, ReportIssueBody issue)
        {
            lock (gate)
            {
                Own(uid, bookingId).Issues.Add(issue);
            }
            Console.WriteLine($"[ParkingApi] issue on booking {bookingId}: {issue.Type}: {issue.Description}");
        }

        /// <summary>
        /// Records charge data read from a station (any user's bookings of that car park; replays
        /// overwrite). A checkout whose start equals its end is the owner's stop: the booking ends
        /// then, or is cancelled if it has not started.
        /// </summary>
        public int Checkouts(string uid, string parkingId, string stationId, List<CheckoutBody> checkouts)
        {
            var now = DateTimeOffset.Now;
            lock (gate)
            {
                if (!Parking(parkingId).Stations.Any(s => s.Id == stationId)) throw new ApiError(404, "Station not found");
                int recorded = 0;
                foreach (var checkout in checkouts)
                {
                    string id = checkout.BookingId?.Trim('_', ' ');
                    var booking = bookings.FirstOrDefault(b => b.Id == id && b.ParkingId == parkingId);
                    if (booking == null) continue;
                    var start = Http.Date(checkout.StartDate);
                    if (start != null && start == Http.Date(checkout.EndDate))
                    {
                        if (booking.Uid != uid || booking.Cancelled) continue;
                        if (booking.Start > now) booking.Cancelled = true;
                        else if (booking.StoppedAt == null) booking.StoppedAt = new[] { start.Value, now, booking.End }.Min();
                    }
                    else
                    {
                        booking.Charge = checkout;
                    }
                    recorded++;
                }
                if (recorded == 0) throw new ApiError(404, "No booking of this car park matches the checkouts");
                return recorded;
            }
        }

        BookingPreview Fill(BookingPreview preview, BookingState booking)
        {
            var parking = Parking(booking.ParkingId);
            var station = Station(booking);
            preview.Id = booking.Id;
            preview.StationId = station.Id;
            preview.StationPublicId = station.PublicId;
            preview.BookingPublicId = "R" + booking.Id;
            preview.Parking = new ParkingPreview
            {
                Id = parking.Id, Name = parking.Name, Description = parking.Description, Currency = parking.Currency, Address = parking.Address,
                EnergyRange = new EnergyRange { Min = parking.Stations.Min(s => s.Power), Max = parking.Stations.Max(s => s.Power) }
            };
            preview.StartDate = Http.Text(booking.Start);
            preview.EndDate = Http.Text(booking.EffectiveEnd);
            preview.Status = Status(booking);
            preview.HardwareId = station.HardwareId;
            preview.Energy = Energy(station);
            preview.AllocatedPower = station.Power.ToString(CultureInfo.InvariantCulture);
            preview.CalendarPower = Calendar(booking);
            preview.MinPower = station.MinPower;
            preview.MaxPower = station.MaxPower;
            preview.RechargeStartDate = booking.Charge?.RechargeStartDate;
            preview.RechargeEndDate = booking.Charge?.RechargeEndDate;
            preview.ConnectionDate = booking.Charge?.ConnectionDate;
            preview.DisconnectionDate = booking.Charge?.DisconnectionDate;
            return preview;
        }

        /// <summary>
        /// Costs: the booking, the extensions in one line, and a penalty for the time the car
        /// stayed plugged after the end (at the car park's price).
        /// </summary>
        BookingDetail Detail(BookingState booking)
        {
            var detail = (BookingDetail)Fill(new BookingDetail(), booking);
            detail.CarId = booking.Car?.Id;
            detail.Car = booking.Car;
            detail.BookingDate = Http.Text(booking.Created);
            detail.OriginalPrice = booking.Price.ToString("0.00", CultureInfo.InvariantCulture);
            detail.Payments = booking.Payments;
            detail.AdditionalCosts = new List<AdditionalCost>
            {
                Cost(CostType.Booking, booking.Price, booking.Start, booking.End.AddMinutes(-booking.ExtensionMinutes))
            };
            if (booking.ExtensionMinutes > 0)
            {
                detail.AdditionalCosts.Add(Cost(CostType.Prolongation, booking.ExtensionPrice, booking.End.AddMinutes(-booking.ExtensionMinutes), booking.End));
            }
            var unplugged = Http.Date(booking.Charge?.DisconnectionDate) ?? Http.Date(booking.Charge?.EndDate);
            if (unplugged > booking.EffectiveEnd)
            {
                var price = Quote(Parking(booking.ParkingId), booking.EffectiveEnd, unplugged.Value).Price;
                detail.AdditionalCosts.Add(Cost(CostType.Penality, price, booking.EffectiveEnd, unplugged.Value));
            }
            return detail;
        }

        static AdditionalCost Cost(CostType type, double price, DateTimeOffset start, DateTimeOffset end) => new AdditionalCost
        {
            Id = type.ToString().ToLowerInvariant(),
            Type = type,
            Date = Http.Text(start),
            StartDate = Http.Text(start),
            EndDate = Http.Text(end),
            Price = price,
            Duration = (int)Math.Ceiling((end - start).TotalHours) // hours, as the booking detail shows it
        };

        static BookingStatus Status(BookingState booking)
        {
            var now = DateTimeOffset.Now;
            if (!booking.Cancelled && booking.Start > now) return BookingStatus.ToComeUp;
            if (!booking.Cancelled && booking.EffectiveEnd > now) return BookingStatus.InProgress;
            return BookingStatus.Terminated;
        }

        static Energy Energy(SeedStation station) => new Energy
        {
            Label = station.Power > 7.4 ? "recharge accélérée" : "recharge normale",
            Value = station.Power
        };

        /// <summary>
        /// 24 digits, one per hour of the booking's first day in the car park's time: 1 where the
        /// booking holds the station.
        /// </summary>
        string Calendar(BookingState booking)
        {
            DateTime from = TimeZoneInfo.ConvertTime(booking.Start, zone).DateTime, to = TimeZoneInfo.ConvertTime(booking.EffectiveEnd, zone).DateTime;
            return string.Concat(Enumerable.Range(0, 24).Select(h => from.Date.AddHours(h) < to && from.Date.AddHours(h + 1) > from ? '1' : '0'));
        }
    }
}
