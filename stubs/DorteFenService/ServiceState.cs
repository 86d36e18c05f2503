// Stand-in for the DorteFen back end's database: the seeded world, sessions, codes, and read access for tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DorteFenService
{
    public class Member
    {
        public string Id { get; set; }
        public string Phone { get; set; }
        public string NickName { get; set; }
        public string Sex { get; set; }
        public string Birthday { get; set; }
        public string Height { get; set; }
        public string Weight { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Introduction { get; set; }
        public string HeadPhotoExt { get; set; }
        /// <summary>The login secret answered in `sign` and sent back by auto-login as `password`.</summary>
        public string Secret { get; set; }
        public decimal Balance { get; set; }
    }

    public class GymInfo
    {
        public string Id { get; set; }
        public string Ukey { get; set; }
        public string Name { get; set; }
        public double Latitude { get; set; }
        public double Longtitude { get; set; }
        public string PerPrice { get; set; }
        public string MonthPrice { get; set; }
        public string YearPrice { get; set; }
        public string Rank { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public string Scope { get; set; }
        /// <summary>Equipment text, pieces separated by |*|.</summary>
        public string Description { get; set; }
        public string Status { get; set; }
        /// <summary>Opening hours as whole hours ("7", "22"); lesson bits count from OpenTime.</summary>
        public string OpenTime { get; set; }
        public string CloseTime { get; set; }
    }

    public class Card
    {
        public string Id { get; set; }
        public string CardNum { get; set; }
        public string UserId { get; set; }
        public string GymId { get; set; }
        public string Rank { get; set; }
        /// <summary>"month" or "year".</summary>
        public string Kind { get; set; }
        public DateTime Expire { get; set; }
    }

    public class GymLesson
    {
        public string Id { get; set; }
        public string GymId { get; set; }
        public DateTime Day { get; set; }
        /// <summary>One char per opening hour from the gym's open_time; '1' = lesson.</summary>
        public string LessonBits { get; set; }
        public string LessonContent { get; set; }
    }

    public class FreeDay
    {
        public DateTime Day { get; set; }
        /// <summary>24 chars, one per hour of the day; '1' = free.</summary>
        public string Bits { get; set; }
    }

    public class Coach
    {
        public string Id { get; set; }
        public string GymId { get; set; }
        public string NickName { get; set; }
        public string TotalHours { get; set; }
        public string Stars { get; set; }
        public string HeadPhotoExt { get; set; }
        public List<FreeDay> Free { get; set; } = new List<FreeDay>();
    }

    public class PrivateLesson
    {
        public string LessonId { get; set; }
        public string GymId { get; set; }
        public string UserId { get; set; }
        public string CoachId { get; set; }
        public string UsedHours { get; set; }
        public string TotalHours { get; set; }
        public string LessonName { get; set; }
    }

    public class Booking
    {
        public string Id { get; set; }
        public string UserId { get; set; }
        public string CoachId { get; set; }
        public string GymId { get; set; }
        public DateTime Day { get; set; }
        /// <summary>24 chars, one per hour of the day; '1' = booked.</summary>
        public string Bits { get; set; }
    }

    public class Spend
    {
        public string UserId { get; set; }
        public string GymId { get; set; }
        public string Money { get; set; }
        public string Type { get; set; }
        public DateTime Time { get; set; }
        public string TranNumber { get; set; }
        public string TranName { get; set; }
    }

    public class PointEntry
    {
        public string UserId { get; set; }
        public DateTime Time { get; set; }
        public string Description { get; set; }
        public string Integral { get; set; }
    }

    public class Checkin
    {
        public string UserId { get; set; }
        public string GymId { get; set; }
        public string CardType { get; set; }
        public DateTime Time { get; set; }
    }

    public class NewsItem
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string TypicalImagePath { get; set; }
        public string HtmlPath { get; set; }
        public DateTime Time { get; set; }
        public string Type { get; set; }
    }

    public class Order
    {
        public string Id { get; set; }
        /// <summary>"wechat" or "alipay".</summary>
        public string Channel { get; set; }
        public string UserId { get; set; }
        public string GymId { get; set; }
        /// <summary>Pay_type number: 0 month card, 1 year card, 2 single visit, 3 wallet top-up.</summary>
        public int PayType { get; set; }
        public decimal Price { get; set; }
        public DateTime Created { get; set; }
        public bool Paid { get; set; }
    }

    public class Feedback
    {
        public string Id { get; set; }
        /// <summary>"app" or "gym".</summary>
        public string Kind { get; set; }
        public string GymId { get; set; }
        public string UserId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string AppVersion { get; set; }
        public DateTime Time { get; set; }
        /// <summary>Stored picture paths under /media/resources.</summary>
        public List<string> Pictures { get; set; } = new List<string>();
    }

    public class Settings
    {
        public int ShowSpecUi { get; set; } = 1;
    }

    /// <summary>Everything seed.json holds; dates there are "today", "today+N" or "today-N", optionally followed by " HH:mm".</summary>
    public class World
    {
        public Settings Settings { get; set; } = new Settings();
        public List<GymInfo> Gyms { get; set; } = new List<GymInfo>();
        public List<Member> Members { get; set; } = new List<Member>();
        public List<Card> Cards { get; set; } = new List<Card>();
        public List<GymLesson> Lessons { get; set; } = new List<GymLesson>();
        public List<Coach> Coaches { get; set; } = new List<Coach>();
        public List<PrivateLesson> PrivateLessons { get; set; } = new List<PrivateLesson>();
        public List<Booking> Bookings { get; set; } = new List<Booking>();
        public List<Spend> Spending { get; set; } = new List<Spend>();
        public List<PointEntry> Points { get; set; } = new List<PointEntry>();
        public List<Checkin> Checkins { get; set; } = new List<Checkin>();
        public List<NewsItem> News { get; set; } = new List<NewsItem>();
        public List<Order> Orders { get; set; } = new List<Order>();
        public List<Feedback> Feedback { get; set; } = new List<Feedback>();
        /// <summary>Pages served under /media/resources/, by path.</summary>
        public Dictionary<string, string> Pages { get; set; } = new Dictionary<string, string>();
    }

    public class Session
    {
        public string PictureCode;
        public string LastPictureCode;
    }

    public class ServiceState
    {
        public string DataDir { get; }
        internal readonly World W;
        internal readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        internal readonly Dictionary<string, (string Code, DateTime At)> Sms = new Dictionary<string, (string, DateTime)>();
        internal readonly Dictionary<string, DateTime> VerifiedPhones = new Dictionary<string, DateTime>();
        readonly Dictionary<string, string> smsHistory = new Dictionary<string, string>();
        readonly List<string> logLines = new List<string>();
        readonly List<string> messages = new List<string>();
        string lastPictureCode;

        public ServiceState(string dataDir, string seedFile)
        {
            DataDir = dataDir;
            Directory.CreateDirectory(dataDir);
            var opts = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
                PropertyNameCaseInsensitive = true,
                ReadCommentHandling = JsonCommentHandling.Skip,
            };
            opts.Converters.Add(new RelativeDate());
            W = JsonSerializer.Deserialize<World>(File.ReadAllText(seedFile), opts);
        }

        // ---- read access for tests (snapshots, safe while the service runs) ----

        /// <summary>The "show purchase and WeChat UI" flag AppManager 5 answers (1 by default).</summary>
        public int ShowSpecUi { get { lock (this) return W.Settings.ShowSpecUi; } set { lock (this) W.Settings.ShowSpecUi = value; } }
        public string LastPictureCode { get { lock (this) return lastPictureCode; } }
        /// <summary>The last picture code drawn for the session that token (any token issued to it) belongs to.</summary>
        public string PictureCodeFor(string token) { lock (this) return token != null && Sessions.TryGetValue(token, out var s) ? s.LastPictureCode : null; }
        public string SmsCodeFor(string phone) { lock (this) return phone != null && smsHistory.TryGetValue(phone, out var c) ? c : null; }
        public Member UserByPhone(string phone) { lock (this) return W.Members.FirstOrDefault(m => m.Phone == phone); }
        public List<Member> Users() { lock (this) return W.Members.ToList(); }
        public List<Checkin> Checkins() { lock (this) return W.Checkins.ToList(); }
        public List<Order> Orders() { lock (this) return W.Orders.ToList(); }
        public List<Feedback> Feedbacks() { lock (this) return W.Feedback.ToList(); }
        public List<Booking> Bookings() { lock (this) return W.Bookings.ToList(); }
        public List<Card> Cards() { lock (this) return W.Cards.ToList(); }
        /// <summary>Lines the app sent to /media/servlet/LogManager.</summary>
        public List<string> LogLines() { lock (this) return logLines.ToList(); }
        /// <summary>What the service printed (picture codes, SMS codes).</summary>
        public List<string> Messages() { lock (this) return messages.ToList(); }

        // ---- used by the handlers (under lock) ----

        internal void Say(string line)
        {
            messages.Add(line);
            Console.WriteLine(line);
        }

        internal void AddLog(string line)
        {
            logLines.Add(line);
            Directory.CreateDirectory(Path.Combine(DataDir, "logs"));
            File.AppendAllText(Path.Combine(DataDir, "logs", "app.log"), line + "\n");
        }

        internal void PictureCode(Session s, string token, string code)
        {
            s.PictureCode = s.LastPictureCode = lastPictureCode = code;
            Say("picture code " + token + ": " + code);
        }

        internal void SmsSent(string phone, string code)
        {
            Sms[phone] = (code, DateTime.Now);
            smsHistory[phone] = code;
            Say("sms " + phone + ": " + code);
        }

        internal Session SessionFor(string token)
        {
            if (!string.IsNullOrEmpty(token) && Sessions.TryGetValue(token, out var s)) return s;
            return new Session();
        }

        /// <summary>A fresh token for the session (its old tokens stay valid).</summary>
        internal string Issue(Session s)
        {
            string t = Hex(12);
            Sessions[t] = s;
            return t;
        }

        internal static string Hex(int bytes) => Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
        internal static string Digits(int n) => Random.Shared.Next((int)Math.Pow(10, n)).ToString(new string('0', n));
        internal static string NextId<T>(IEnumerable<T> items, Func<T, string> id) =>
            (items.Select(x => long.TryParse(id(x), out var v) ? v : 0).DefaultIfEmpty(0).Max() + 1).ToString();

        internal Member MemberById(string id) => W.Members.FirstOrDefault(m => m.Id == id);
        internal Member MemberByPhone(string phone) => W.Members.FirstOrDefault(m => m.Phone == phone);
        internal GymInfo Gym(string id) => W.Gyms.FirstOrDefault(g => g.Id == id);
        internal Coach CoachById(string id) => W.Coaches.FirstOrDefault(c => c.Id == id);
    }

    /// <summary>Reads "today[+-N][ HH:mm]" or an absolute date; writes yyyy-MM-dd HH:mm:ss.</summary>
    sealed class RelativeDate : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options)
        {
            string s = reader.GetString().Trim();
            if (!s.StartsWith("today")) return DateTime.Parse(s, CultureInfo.InvariantCulture);
            string[] parts = s.Substring(5).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var d = DateTime.Today;
            int i = 0;
            if (parts.Length > 0 && (parts[0][0] == '+' || parts[0][0] == '-')) d = d.AddDays(int.Parse(parts[i++], CultureInfo.InvariantCulture));
            if (i < parts.Length) d = d.Add(TimeSpan.Parse(parts[i], CultureInfo.InvariantCulture));
            return d;
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options) =>
            writer.WriteStringValue(value.ToString(Wire.Stamp, CultureInfo.InvariantCulture));
    }
}
