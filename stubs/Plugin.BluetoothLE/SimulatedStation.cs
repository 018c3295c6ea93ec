// Device stand-in, not a real station: a simulated charging station behind the simulated BLE adapter.
// It advertises as "WP_" + the last six characters of its address (':' and '-' removed), the name the app scans for,
// and answers the app's text frames (ASCII) on its serial-like GATT service:
//   app -> station  "<N" code(3) token(4) [length(4 digits) data] "\r"   one frame may come in several writes; a frame
//                   also ends after FrameIdle without bytes; a leading '<' and a trailing '>' are optional
//   station -> app  "<v" code(3) result(3) "=" data "\r"               cut into notifications of Mtu bytes
//   station event   "N001" "<v" code(3) result(3) "=" data "\r"        one notification, not asked for
//   codes    002 ping, 003 configuration (JSON), 004 authentication (JSON of the booking), 005 keep-alive,
//            006 version, 007 animation colours (hex), 008 plug choice (T, E or N), 009 synchronisation (data: most
//            records wanted; answer {"resas":[...]}), 010 checkout, 011 plug status
//   results  000 ok, 001 bad token, 002 plug status (data "000P" plugged, "000U" unplugged), 003 unknown instruction,
//            004 refused (bad data, not authenticated, booking over)
// After a plug choice T or E the station reports "000U", then simulates the user plugging after PlugDelay ("000P"),
// unplugging after UnplugDelay ("000U") and closes the session after CheckoutDelay (event 010): the session becomes a
// charge record (energy = allocated power x time plugged), one a booking: a new session for a booking that the station
// holds goes on in its record.
// Settings: TALNENOR_BLE_STATION (the station's address or full advertised name; unset: no station in range),
// TALNENOR_BLE_PLUG_DELAY_MS, TALNENOR_BLE_UNPLUG_DELAY_MS (negative: never unplugs), TALNENOR_BLE_CHECKOUT_DELAY_MS,
// TALNENOR_BLE_STATION_RECORDS (count of earlier sessions the station remembers); or the statics below.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Concurrency;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;

namespace Plugin.BluetoothLE
{
    public class SimulatedStation
    {
        public const string EventMarker = "N001";
        public const string Ping = "002", GetConfig = "003", Auth = "004", KeepAlive = "005", GetVersion = "006",
            Animation = "007", PlugChoice = "008", Synchro = "009", CheckOut = "010", PlugStatus = "011";
        public const string Ok = "000", BadToken = "001", PlugStatusResult = "002", UnknownInstruction = "003", Refused = "004";
        public const string Plugged = "000P", Unplugged = "000U";
        const string DateFormat = "ddMMyyHHmm";
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

        public static TimeSpan PlugDelay = Setting("TALNENOR_BLE_PLUG_DELAY_MS", 3000);
        public static TimeSpan UnplugDelay = Setting("TALNENOR_BLE_UNPLUG_DELAY_MS", 6000);
        public static TimeSpan CheckoutDelay = Setting("TALNENOR_BLE_CHECKOUT_DELAY_MS", 1000);
        public static TimeSpan FrameIdle = TimeSpan.FromMilliseconds(300);
        public static int Mtu = 20;

        /// <summary>The station the adapter can see; null: none.</summary>
        public static SimulatedStation InRange { get; set; } = Create(Environment.GetEnvironmentVariable("TALNENOR_BLE_STATION"),
            int.TryParse(Environment.GetEnvironmentVariable("TALNENOR_BLE_STATION_RECORDS"), out var n) ? n : 0);

        /// <summary>Places a new station (by address or full name) in range, or none for null/empty.</summary>
        public static SimulatedStation Place(string addressOrName, int pastRecords = 0) => InRange = Create(addressOrName, pastRecords);

        static SimulatedStation Create(string addressOrName, int pastRecords) =>
            string.IsNullOrWhiteSpace(addressOrName) ? null : new SimulatedStation(addressOrName, pastRecords);

        static TimeSpan Setting(string name, int fallback) =>
            TimeSpan.FromMilliseconds(int.TryParse(Environment.GetEnvironmentVariable(name), out var v) ? v : fallback);

        readonly EventLoopScheduler loop = new EventLoopScheduler(start => new Thread(start) { IsBackground = true, Name = "ble-station" });
        readonly StringBuilder inbox = new StringBuilder();
        int writes;
        bool authenticated;
        Session session;

        public SimulatedStation(string addressOrName, int pastRecords = 0)
        {
            var id = addressOrName.Trim();
            if (id.StartsWith("WP_", StringComparison.Ordinal)) Name = id;
            else
            {
                Address = id;
                var hex = id.Replace(":", "").Replace("-", "");
                Name = "WP_" + (hex.Length > 6 ? hex.Substring(hex.Length - 6) : hex);
            }
            Device = new SimulatedDevice(this);
            var now = DateTime.Now;
            for (int k = pastRecords; k >= 1; k--)
            {
                var plugged = now.AddHours(-3 * k);
                Records.Add(new Session(Pad("SIM" + k.ToString("D4"), 10), PowerKw)
                {
                    WalletIp = Pad("192.0.2." + k, 15), StartBookingDate = plugged.AddMinutes(-5).ToString(DateFormat),
                    EndBookingDate = plugged.AddHours(2).ToString(DateFormat), PluggedAt = plugged, UnpluggedAt = plugged.AddHours(1)
                }.ToRecord());
            }
        }

        public string Address { get; }
        public string Name { get; }
        public SimulatedDevice Device { get; }
        public string Token { get; set; } = "1234";
        public string Version { get; set; } = "WP-SIM 1.0";
        public double PowerKw { get; set; } = 7.4;
        public string Colors { get; private set; }
        /// <summary>Closed sessions, oldest first; a test may add its own.</summary>
        public List<ChargeRecord> Records { get; } = new List<ChargeRecord>();
        public bool IsPlugged => session?.PluggedAt != null && session.UnpluggedAt == null;

        internal IDisposable Post(TimeSpan delay, Action action) => loop.Schedule(delay, () =>
        {
            try { action(); }
            catch (Exception e) { Console.Error.WriteLine($"[BLE station {Name}] {e}"); }
        });

        /// <summary>A new or dropped link: the app must authenticate again; the session and its timers go on.</summary>
        internal void ResetLink() { authenticated = false; inbox.Clear(); }

        internal void Receive(byte[] bytes) => Post(TimeSpan.Zero, () =>
        {
            inbox.Append(Encoding.ASCII.GetString(bytes));
            int seq = ++writes, end;
            while ((end = inbox.ToString().IndexOfAny(new[] { '\r', '\n' })) >= 0)
            {
                var frame = inbox.ToString(0, end);
                inbox.Remove(0, end + 1);
                if (frame.Trim().Length > 0) Handle(frame);
            }
            if (inbox.Length > 0)
                Post(FrameIdle, () =>
                {
                    if (seq != writes || inbox.Length == 0) return;
                    var frame = inbox.ToString();
                    inbox.Clear();
                    Handle(frame);
                });
        });

        void Handle(string frame)
        {
            var m = Regex.Match(frame, @"N(\d{3})(.{0,4})(.*)$", RegexOptions.Singleline);
            if (!m.Success) { Reply("000", UnknownInstruction); return; }
            string code = m.Groups[1].Value, rest = m.Groups[3].Value.TrimEnd('>', ' ');
            if (!new[] { Ping, GetConfig, Auth, KeepAlive, GetVersion, Animation, PlugChoice, Synchro, CheckOut, PlugStatus }.Contains(code))
            {
                Reply(code, UnknownInstruction);
                return;
            }
            if (m.Groups[2].Value != Token) { Reply(code, BadToken); return; }
            string data = rest.Length == 0 ? ""
                : rest.Length >= 4 && int.TryParse(rest.Substring(0, 4), NumberStyles.None, CultureInfo.InvariantCulture, out int n) && n == rest.Length - 4
                    ? rest.Substring(4) : null;
            if (data == null) { Reply(code, Refused); return; }
            switch (code)
            {
                case Ping:
                case KeepAlive: Reply(code, Ok); break;
                case GetVersion: Reply(code, Ok, Version); break;
                case GetConfig: Reply(code, Ok, ConfigJson()); break;
                case Auth: Reply(code, Authenticate(data) ? Ok : Refused); break;
                case Animation:
                    bool colours = data.Length >= 6 && data.Length % 2 == 0 && data.All(Uri.IsHexDigit);
                    if (colours) Colors = data;
                    Reply(code, colours ? Ok : Refused);
                    break;
                case PlugChoice: ChoosePlug(data); break;
                case Synchro: SendRecords(data); break;
                case CheckOut:
                    if (!authenticated) { Reply(code, Refused); break; }
                    Close();
                    Reply(code, Ok);
                    break;
                case PlugStatus: Reply(code, PlugStatusResult, IsPlugged ? Plugged : Unplugged); break;
            }
        }

        string ConfigJson() => JsonSerializer.Serialize(new
        {
            Name, Address, Version, IsPlugged, Plugs = "TE", Plug = session?.Plug, BookingId = session?.BookingId, Colors
        }, Json);

        bool Authenticate(string data)
        {
            JsonElement root;
            try { root = JsonDocument.Parse(data).RootElement.Clone(); }
            catch (JsonException) { return false; }
            if (root.ValueKind != JsonValueKind.Object) return false;
            var bid = Field(root, "BookingId");
            if (bid.Replace("_", "").Length == 0) return false;
            var endBooking = Field(root, "EndBookingDate");
            if (DateTime.TryParseExact(endBooking, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var end)
                && DateTime.Now > end.AddMinutes(1))
                return false; // the booking is over
            if (session?.BookingId != bid)
            {
                Close();
                var minMax = Field(root, "MinMaxPower"); // the app sends max then min, 4 characters each
                var digits = new string(Field(root, "CharginPower").Where(char.IsDigit).ToArray());
                session = new Session(bid, digits.Length > 0 && long.Parse(digits) > 0 ? long.Parse(digits) / 10.0 : PowerKw)
                {
                    WalletIp = Pad(Field(root, "WalletIp"), 15),
                    StartBookingDate = Pad(Field(root, "StartBookingDate"), 10),
                    EndBookingDate = Pad(endBooking, 10),
                    Calendar = Pad(Field(root, "PowerCalendarHours"), 24),
                };
                if (minMax.Length == 8 && minMax.Substring(0, 4).Any(char.IsDigit) && minMax.Substring(4).Any(char.IsDigit))
                    session.MinMax = minMax.Substring(4) + minMax.Substring(0, 4);
                lock (Records)
                {
                    var earlier = Records.FirstOrDefault(r => r.BookingId == bid);
                    if (earlier != null && Records.Remove(earlier)) session.GoOn(earlier);
                }
            }
            authenticated = true;
            return true;
        }

        void ChoosePlug(string data)
        {
            if (!authenticated || session == null || (data != "T" && data != "E" && data != "N"))
            {
                Reply(PlugChoice, Refused);
                return;
            }
            var s = session;
            s.Plug = data;
            Reply(PlugChoice, Ok);
            if (data == "N")
            {
                if (s.PluggedAt == null) { s.Timer?.Dispose(); s.Timer = null; }
                return;
            }
            if (s.PluggedAt != null || s.Timer != null) return; // already plugged or waiting for the plug
            Event(PlugStatus, PlugStatusResult, Unplugged);
            s.Timer = Post(PlugDelay, () =>
            {
                (s.PluggedAt, s.UnpluggedAt) = (DateTime.Now, null);
                Event(PlugStatus, PlugStatusResult, Plugged);
                if (UnplugDelay < TimeSpan.Zero) return;
                s.Timer = Post(UnplugDelay, () =>
                {
                    s.UnpluggedAt = DateTime.Now;
                    Event(PlugStatus, PlugStatusResult, Unplugged);
                    s.Timer = Post(CheckoutDelay, () =>
                    {
                        if (session != s) return;
                        Close();
                        Event(CheckOut, Ok, "");
                    });
                });
            });
        }

        void SendRecords(string data)
        {
            if (!authenticated || (data.Length > 0 && !data.All(char.IsDigit))) { Reply(Synchro, Refused); return; }
            int max = data.Length == 0 ? 10 : int.Parse(data);
            var list = new List<ChargeRecord>();
            lock (Records) list.AddRange(Records);
            if (session != null) list.Add(session.ToRecord());
            Reply(Synchro, Ok, JsonSerializer.Serialize(new { Resas = list.Skip(Math.Max(0, list.Count - max)).ToList() }, Json));
        }

        /// <summary>Ends the current session (unplugging if needed) and keeps it as a charge record.</summary>
        void Close()
        {
            if (session == null) return;
            session.Timer?.Dispose();
            if (session.PluggedAt != null && session.UnpluggedAt == null) session.UnpluggedAt = DateTime.Now;
            lock (Records) Records.Add(session.ToRecord());
            session = null;
        }

        void Reply(string code, string result, string data = "") => Send($"<v{code}{result}={data}\r", Mtu);

        void Event(string code, string result, string data) => Send($"{EventMarker}<v{code}{result}={data}\r", 0);

        void Send(string text, int mtu)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            int size = mtu > 0 ? mtu : bytes.Length;
            for (int i = 0; i < bytes.Length; i += size)
                Device.NotifyCharacteristic.Notify(bytes.Skip(i).Take(size).ToArray());
        }

        static string Field(JsonElement obj, string name)
        {
            foreach (var p in obj.EnumerateObject())
                if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                    return p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
            return "";
        }

        /// <summary>Fixed-width field as the app writes them: '_' on the left, cut to width.</summary>
        static string Pad(string value, int width) =>
            string.IsNullOrWhiteSpace(value) ? new string('_', width)
            : value.Length >= width ? value.Substring(0, width) : new string('_', width - value.Length) + value;

        class Session
        {
            public Session(string bookingId, double powerKw)
            {
                BookingId = bookingId;
                PowerKw = powerKw;
                MinMax = Pad("14", 4) + Pad(((long)Math.Round(PowerKw * 10)).ToString(CultureInfo.InvariantCulture), 4);
            }

            public string BookingId, WalletIp, StartBookingDate, EndBookingDate, Calendar, MinMax, Plug;
            public double PowerKw, EarlierWh;
            public DateTime? PluggedAt, UnpluggedAt, FirstPluggedAt;
            public IDisposable Timer;

            static string Date(DateTime? d) => d?.ToString(DateFormat) ?? new string('_', 10);

            static DateTime? Parse(string d) =>
                DateTime.TryParseExact(d, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t : null;

            /// <summary>Goes on from an earlier record of the booking: its first plug, last unplug and energy stay.</summary>
            public void GoOn(ChargeRecord record)
            {
                FirstPluggedAt = Parse(record.StartEffectivChargeDate);
                UnpluggedAt = Parse(record.EndEffectivChargeDate);
                EarlierWh = long.TryParse(record.CharginPower?.Replace("_", ""), out var wh) ? wh : 0;
            }

            public ChargeRecord ToRecord()
            {
                var hours = PluggedAt == null ? 0 : ((UnpluggedAt ?? DateTime.Now) - PluggedAt.Value).TotalHours;
                return new ChargeRecord
                {
                    BookingId = BookingId, WalletIp = WalletIp ?? Pad("", 15),
                    StartBookingDate = StartBookingDate ?? Pad("", 10), EndBookingDate = EndBookingDate ?? Pad("", 10),
                    StartEffectivChargeDate = Date(FirstPluggedAt ?? PluggedAt), EndEffectivChargeDate = Date(UnpluggedAt),
                    StartUnplugDate = Date(FirstPluggedAt ?? PluggedAt), EndUnplugDate = Date(UnpluggedAt),
                    PowerCalendarHours = Calendar ?? Pad("", 24), MinMaxPower = MinMax,
                    CharginPower = Pad(((long)Math.Round(EarlierWh + PowerKw * hours * 1000)).ToString(CultureInfo.InvariantCulture), 6)
                };
            }
        }
    }

    /// <summary>One charge record as the station reports it (fixed-width text fields, dates ddMMyyHHmm, energy in Wh).</summary>
    public class ChargeRecord
    {
        public string BookingId { get; set; }
        public string WalletIp { get; set; }
        public string StartBookingDate { get; set; }
        public string EndBookingDate { get; set; }
        public string StartEffectivChargeDate { get; set; }
        public string EndEffectivChargeDate { get; set; }
        public string StartUnplugDate { get; set; }
        public string EndUnplugDate { get; set; }
        public string PowerCalendarHours { get; set; }
        /// <summary>Min then max power, 4 characters each, last digit the tenths of kW.</summary>
        public string MinMaxPower { get; set; }
        /// <summary>Energy delivered, in Wh.</summary>
        public string CharginPower { get; set; }
    }
}
