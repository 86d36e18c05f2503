// Stand-in for the DorteFen back end's GymManager, MonthCardManager, YearCardManager, SysManager and AppManager servlets.
using System;
using System.Globalization;
using System.Linq;

namespace DorteFenService
{
    static class Gyms
    {
        static string Num(double v) => v.ToString(CultureInfo.InvariantCulture);

        static double? Bound(Req r, string key)
        {
            string s = r[key];
            if (string.IsNullOrEmpty(s)) return null;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v)) return v;
            return double.Parse(s, NumberStyles.Float, CultureInfo.CurrentCulture);
        }

        public static Answer GymManager(Req r)
        {
            var st = r.S;
            switch (r["method"])
            {
                case "3": // gyms inside the bounds sent (all when none)
                {
                    double? minLng = Bound(r, "min_longtitude"), maxLng = Bound(r, "max_longtitude");
                    double? minLat = Bound(r, "min_latitude"), maxLat = Bound(r, "max_latitude");
                    return Answer.Json(st.W.Gyms.Where(g =>
                            (minLng == null || g.Longtitude >= minLng) && (maxLng == null || g.Longtitude <= maxLng) &&
                            (minLat == null || g.Latitude >= minLat) && (maxLat == null || g.Latitude <= maxLat))
                        .Select(g => new
                        {
                            id = g.Id, month_price = g.MonthPrice, per_price = g.PerPrice, year_price = g.YearPrice, name = g.Name,
                            longtitude = Num(g.Longtitude), latitude = Num(g.Latitude), rank = g.Rank, ukey = g.Ukey,
                        }));
                }
                case "4": // one gym's detail by ukey or id
                {
                    var g = !string.IsNullOrEmpty(r["ukey"]) ? st.W.Gyms.FirstOrDefault(x => x.Ukey == r["ukey"]) : st.Gym(r["id"]);
                    if (g == null) return Answer.Fail("场馆不存在");
                    return Answer.Json(new
                    {
                        id = g.Id, year_price = g.YearPrice, month_price = g.MonthPrice, per_price = g.PerPrice, name = g.Name,
                        longtitude = Num(g.Longtitude), latitude = Num(g.Latitude), rank = g.Rank, phone = g.Phone, address = g.Address,
                        scope = g.Scope, description = g.Description, status = g.Status, open_time = g.OpenTime, close_time = g.CloseTime,
                    });
                }
                case "5": // check-in with a card of that gym
                {
                    string uid = r["user_id"], gid = r["gym_id"], kind = r["card_type"];
                    if (st.MemberById(uid) == null) return Answer.Fail("用户不存在");
                    var g = st.Gym(gid);
                    if (g == null) return Answer.Fail("场馆不存在");
                    bool ok = st.W.Cards.Any(c => c.UserId == uid && c.GymId == gid && (string.IsNullOrEmpty(kind) || c.Kind == kind) && c.Expire > DateTime.Now);
                    if (!ok) return Answer.Fail("您在该场馆没有有效的" + (kind == "year" ? "年卡" : kind == "month" ? "月卡" : "会员卡"));
                    var ci = new Checkin { UserId = uid, GymId = gid, CardType = kind, Time = DateTime.Now };
                    st.W.Checkins.Add(ci);
                    return Answer.Json(new { gym_name = g.Name, gym_address = g.Address, card_type = kind, check_in_time = Members.Stamp(ci.Time) });
                }
                case "9": // the gym's lessons for the next seven days
                {
                    string gid = r["gym_id"];
                    if (st.Gym(gid) == null) return Answer.Fail("场馆不存在");
                    int open = int.TryParse(st.Gym(gid).OpenTime, out var o) ? o : 0;
                    return Answer.Json(st.W.Lessons.Where(l => l.GymId == gid && l.Day.Date >= DateTime.Today && l.Day.Date < DateTime.Today.AddDays(7))
                        .OrderBy(l => l.Day).Select(l => new
                        {
                            id = l.Id, gym_id = l.GymId, lesson_day = l.Day.ToString(Wire.Day, CultureInfo.InvariantCulture),
                            day_start_time = Hour(open + l.LessonBits.IndexOf('1')),
                            day_end_time = Hour(open + l.LessonBits.LastIndexOf('1') + 1),
                            lesson_bits = l.LessonBits, lesson_content = l.LessonContent,
                        }));
                }
                case "14": // gym feedback
                {
                    if (st.Gym(r["gym_id"]) == null) return Answer.Fail("场馆不存在");
                    return AddFeedback(r, "gym");
                }
            }
            return Answer.Fail("不支持的方法 " + r["method"]);
        }

        static string Hour(int h) => h.ToString("00", CultureInfo.InvariantCulture) + ":00";

        /// <summary>MonthCardManager / YearCardManager: 3 the member's card for a gym, 4 the member's cards.</summary>
        public static Answer Cards(Req r, string kind)
        {
            var st = r.S;
            string uid = r["user_id"];
            string name = kind == "month" ? "月卡" : "年卡";
            switch (r["method"])
            {
                case "3":
                {
                    var c = st.W.Cards.Where(x => x.Kind == kind && x.UserId == uid && x.GymId == r["gym_id"]).OrderByDescending(x => x.Expire).FirstOrDefault();
                    return c == null ? Answer.Fail("您尚未办理该场馆的" + name) : Answer.Json(CardJson(st, c));
                }
                case "4":
                    if (st.MemberById(uid) == null) return Answer.Fail("用户不存在");
                    return Answer.Json(st.W.Cards.Where(x => x.Kind == kind && x.UserId == uid).OrderByDescending(x => x.Expire).Select(c => CardJson(st, c)));
            }
            return Answer.Fail("不支持的方法 " + r["method"]);
        }

        static object CardJson(ServiceState st, Card c) => new
        {
            id = c.Id, card_num = c.CardNum, user_id = c.UserId, rank = c.Rank, gym_id = c.GymId,
            gym_name = st.Gym(c.GymId)?.Name, expire_time = Members.Stamp(c.Expire),
        };

        public static Answer SysManager(Req r)
        {
            if (r["method"] != "0") return Answer.Fail("不支持的方法 " + r["method"]);
            var since = Members.Since(r["start_time"]);
            return Answer.Json(r.S.W.News.Where(n => n.Time >= since).OrderByDescending(n => n.Time).Select(n => new
            {
                id = n.Id, title = n.Title, typical_image_path = n.TypicalImagePath, html_path = n.HtmlPath,
                push_time = Members.Stamp(n.Time), type = n.Type,
            }));
        }

        public static Answer AppManager(Req r)
        {
            switch (r["method"])
            {
                case "0": return AddFeedback(r, "app");
                case "5": return Answer.Ok(r.S.W.Settings.ShowSpecUi.ToString(CultureInfo.InvariantCulture));
            }
            return Answer.Fail("不支持的方法 " + r["method"]);
        }

        /// <summary>Stores app or gym feedback; answers its id (the app sends pictures under that id).</summary>
        static Answer AddFeedback(Req r, string kind)
        {
            var st = r.S;
            if (st.MemberById(r["user_id"]) == null) return Answer.Fail("用户不存在");
            if (string.IsNullOrWhiteSpace(r["description"])) return Answer.Fail("反馈内容不能为空");
            var f = new Feedback
            {
                Id = ServiceState.NextId(st.W.Feedback, x => x.Id), Kind = kind, GymId = r["gym_id"], UserId = r["user_id"],
                Title = r["title"], Description = r["description"], AppVersion = r["app_version"], Time = DateTime.Now,
            };
            st.W.Feedback.Add(f);
            return Answer.Ok(f.Id);
        }
    }
}
