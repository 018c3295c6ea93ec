// Car parks of the server stand-in: search by position, radius and filters, and the status, price
// and wait of a car park for a window, computed from its hours, slots, stations and bookings.
using System.Globalization;
using TALNENOR.Models.Entities.Parkings;
using TALNENOR.Models.Enum;

namespace ParkingApi
{
    public partial class Store
    {
        /// <summary>
        /// The query of GET /parkings, by the property names of GetParkingsParameters. Radius is in
        /// kilometres, MaxHeight in metres, TimeToWait in minutes; Filters is "[id,id]".
        /// </summary>
        public class Search
        {
            public double? Latitude, Longitude, Radius, MaxHeight, TimeToWait;
            public string StartDate, EndDate, Filters;
        }

        /// <summary>
        /// A car park that is full for the window but frees a station within this many minutes
        /// counts as "available soon" when the app sets no TimeToWait.
        /// </summary>
        const double DefaultMaxWait = 60;
        const double DefaultRadius = 10;

        List<SeedParking> parkings;
        List<SeedCharacteristic> characteristics;
        TimeZoneInfo zone = TimeZoneInfo.Local;

        void LoadParkings(Seed seed)
        {
            parkings = seed.Parkings;
            characteristics = seed.Characteristics;
            if (seed.TimeZone != null && TimeZoneInfo.TryFindSystemTimeZoneById(seed.TimeZone, out TimeZoneInfo found))
            {
                zone = found;
            }
        }

        SeedParking Parking(string id) => parkings.FirstOrDefault(p => p.Id == id) ?? throw new ApiError(404, "Parking not found");

        public List<FilterCharacteristic> Characteristics() => characteristics.Select(ToCharacteristic).ToList();

        static FilterCharacteristic ToCharacteristic(SeedCharacteristic c) => new FilterCharacteristic
        {
            Id = c.Id,
            Name = c.Name,
            Type = System.Enum.Parse<FilterCharacteristicType>(c.Type, true),
            IconName = System.Enum.Parse<FilterImageName>(c.Icon, true)
        };

        public ParkingsResult FindParkings(Search search, string uid)
        {
            var (start, end) = Http.Window(search.StartDate, search.EndDate);
            var wanted = (search.Filters ?? "").Trim('[', ']', ' ').Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var found = new List<(double Distance, ParkingPreview Preview)>();
            lock (gate)
            {
                foreach (var parking in parkings)
                {
                    double distance = search.Latitude is double lat && search.Longitude is double lng
                        ? Kilometres(lat, lng, parking.Address?.Latitude ?? 0, parking.Address?.Longitude ?? 0) : 0;
                    if (distance > (search.Radius ?? DefaultRadius)) continue;
                    if (wanted.Except(parking.Characteristics).Any()) continue;
                    if (search.MaxHeight != null && parking.MaxHeight < search.MaxHeight) continue;
                    var preview = new ParkingPreview();
                    Fill(preview, parking, start, end, uid, search.TimeToWait ?? DefaultMaxWait);
                    bool usable = preview.Status is ParkingStatus.Available or ParkingStatus.Low or ParkingStatus.AvailableSoon;
                    if (search.TimeToWait != null && !usable) continue;
                    found.Add((distance, preview));
                }
            }
            var list = found.OrderBy(f => f.Distance).Select(f => f.Preview).ToList();
            return new ParkingsResult { TotalParkings = list.Count, Parkings = list };
        }

        public Parking ParkingDetail(string id, string start, string end, string uid)
        {
            var window = Http.Window(start, end);
            lock (gate)
            {
                var parking = Parking(id);
                var detail = new Parking
                {
                    PublicHours = PublicHours(parking),
                    Characteristics = characteristics.Where(c => parking.Characteristics.Contains(c.Id)).Select(ToCharacteristic).ToList()
                };
                Fill(detail, parking, window.Start, window.End, uid, DefaultMaxWait);
                return detail;
            }
        }

        public ParkingPrice Price(string id, string start, string end)
        {
            var window = Http.Window(start, end);
            lock (gate)
            {
                var parking = Parking(id);
                return new ParkingPrice { CalculedPrice = Quote(parking, window.Start, window.End).Price, PublicHours = PublicHours(parking) };
            }
        }

        /// <summary>
        /// Takes the descriptive fields that the body carries; stations, hours and prices stay.
        /// </summary>
        public Parking PatchParking(string id, Parking patch)
        {
            lock (gate)
            {
                var parking = Parking(id);
                parking.Name = patch.Name ?? parking.Name;
                parking.Description = patch.Description ?? parking.Description;
                parking.Picture = patch.Picture ?? parking.Picture;
                parking.Address = patch.Address ?? parking.Address;
            }
            return ParkingDetail(id, null, null, null);
        }

        public List<ParkingPreview> FavoriteParkings(string uid, string start, string end)
        {
            var window = Http.Window(start, end);
            lock (gate)
            {
                return favorites.GetValueOrDefault(uid, new List<string>()).Select(id =>
                {
                    var preview = new ParkingPreview();
                    Fill(preview, Parking(id), window.Start, window.End, uid, DefaultMaxWait);
                    return preview;
                }).ToList();
            }
        }

        void Fill(ParkingPreview preview, SeedParking parking, DateTimeOffset start, DateTimeOffset end, string uid, double maxWait)
        {
            var (status, wait) = Availability(parking, start, end, maxWait);
            preview.Id = parking.Id;
            preview.Name = parking.Name;
            preview.Description = parking.Description;
            preview.Picture = parking.Picture;
            preview.Address = parking.Address;
            preview.Currency = parking.Currency;
            preview.MaxHeight = parking.MaxHeight?.ToString("0.00", CultureInfo.InvariantCulture);
            preview.IsPrivilege = parking.IsPrivilege;
            preview.OpeningDate = parking.OpeningDate;
            preview.IsFavorite = IsFavorite(uid, parking.Id);
            preview.EnergyRange = new EnergyRange { Min = parking.Stations.Min(s => s.Power), Max = parking.Stations.Max(s => s.Power) };
            preview.Status = status;
            preview.WaitTime = wait;
            preview.CalculedPrice = status == ParkingStatus.ComingSoon ? 0 : Quote(parking, start, end).Price;
        }

        List<PublicHour> PublicHours(SeedParking parking) => parking.PublicHours.Select((hours, i) => new PublicHour
        {
            Id = $"{parking.Id}-{i + 1}",
            Label = hours.Label,
            Slots = hours.Slots.Select((slot, j) => new Slot
            {
                Id = $"{parking.Id}-{i + 1}-{j + 1}",
                StartDate = slot.StartDate,
                EndDate = slot.EndDate,
                Price = slot.Price,
                Currency = parking.Currency
            }).ToList()
        }).ToList();

        (ParkingStatus Status, long? Wait) Availability(SeedParking parking, DateTimeOffset start, DateTimeOffset end, double maxWait)
        {
            if (long.TryParse(parking.OpeningDate, out long opening) && DateTimeOffset.FromUnixTimeSeconds(opening) > start)
            {
                return (ParkingStatus.ComingSoon, null);
            }
            var working = parking.Stations.Where(s => !s.OutOfService).ToList();
            if (working.Count == 0) return (ParkingStatus.OutOfService, null);
            if (!Quote(parking, start, end).Open) return (ParkingStatus.Closed, null);
            int free = working.Count(s => IsFree(s.Id, start, end));
            if (free == 0)
            {
                double? wait = working.Select(s => WaitFor(s.Id, start, end)).Min();
                return wait <= maxWait ? (ParkingStatus.AvailableSoon, (long)Math.Ceiling(wait.Value)) : (ParkingStatus.Full, null);
            }
            bool low = working.Count > 1 && (free == 1 || free * 4 <= working.Count);
            return (low ? ParkingStatus.Low : ParkingStatus.Available, null);
        }

        /// <summary>
        /// Minutes from the start until the station is free up to the end, or null.
        /// </summary>
        double? WaitFor(string stationId, DateTimeOffset start, DateTimeOffset end)
        {
            var overlapping = Holding(stationId, start, end).ToList();
            DateTimeOffset from = overlapping.Max(b => b.EffectiveEnd);
            return from < end && IsFree(stationId, from, end) ? (from - start).TotalMinutes : null;
        }

        /// <summary>
        /// Price of a window from the slots it falls in, per hour pro rata, and whether the slots
        /// cover all of it (the car park is open the whole time).
        /// </summary>
        (double Price, bool Open) Quote(SeedParking parking, DateTimeOffset start, DateTimeOffset end)
        {
            DateTime from = TimeZoneInfo.ConvertTime(start, zone).DateTime, to = TimeZoneInfo.ConvertTime(end, zone).DateTime;
            double price = 0, minutes = 0;
            for (DateTime day = from.Date.AddDays(-1); day < to; day = day.AddDays(1))
            {
                foreach (var slot in parking.PublicHours.Where(h => h.Days.Contains(day.DayOfWeek)).SelectMany(h => h.Slots))
                {
                    DateTime slotStart = day + Clock(slot.StartDate), slotEnd = day + Clock(slot.EndDate);
                    if (slotEnd <= slotStart) slotEnd = slotEnd.AddDays(1);
                    DateTime a = slotStart > from ? slotStart : from, b = slotEnd < to ? slotEnd : to;
                    if (b <= a) continue;
                    price += slot.Price * (b - a).TotalHours;
                    minutes += (b - a).TotalMinutes;
                }
            }
            return (Math.Round(price, 2), minutes >= (to - from).TotalMinutes - 0.01);
        }

        /// <summary>
        /// "HH:mm[:ss]"; "23:59" stands for the end of the day.
        /// </summary>
        static TimeSpan Clock(string text)
        {
            TimeSpan time = TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            return time >= new TimeSpan(23, 59, 0) ? TimeSpan.FromDays(1) : time;
        }

        static double Kilometres(double lat1, double lng1, double lat2, double lng2)
        {
            double Rad(double degrees) => degrees * Math.PI / 180;
            double a = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2) + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lng2 - lng1) / 2), 2);
            return 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }
}
