// Stand-in for the DorteFen back end's PersonalLessonManager and PersonalCoachManager servlets (hour bits: 24 chars, one per hour).
using System;
using System.Globalization;
using System.Linq;

namespace DorteFenService
{
    static class Coaching
    {
        static string Day(DateTime d) => d.ToString(Wire.Day, CultureInfo.InvariantCulture);

        static FreeDay FreeOn(Coach c, DateTime day, bool create)
        {
            var f = c.Free.FirstOrDefault(x => x.Day.Date == day.Date);
            if (f == null && create) c.Free.Add(f = new FreeDay { Day = day.Date, Bits = new string('0', 24) });
            return f;
        }

        static bool ValidBits(string bits) => !string.IsNullOrEmpty(bits) && bits.Length <= 24 && bits.All(ch => ch == '0' || ch == '1') && bits.Contains('1');

        public static Answer Lessons(Req r)
        {
            var st = r.S;
            string uid = r["user_id"];
            switch (r["method"])
            {
                case "3": // the member's private lessons
                {
                    var m = st.MemberById(uid);
                    if (m == null) return Answer.Fail("用户不存在");
                    return Answer.Json(st.W.PrivateLessons.Where(l => l.UserId == uid).Select(l => new
                    {
                        lesson_id = l.LessonId, gym_id = l.GymId, gym_name = st.Gym(l.GymId)?.Name, user_id = l.UserId, user_name = m.NickName,
                        coach_id = l.CoachId, coach_name = st.CoachById(l.CoachId)?.NickName, used_hours = l.UsedHours,
                        total_hours = l.TotalHours, lesson_name = l.LessonName,
                    }));
                }
                case "7": // the member's bookings from today on
                    if (st.MemberById(uid) == null) return Answer.Fail("用户不存在");
                    return Answer.Json(st.W.Bookings.Where(b => b.UserId == uid && b.Day.Date >= DateTime.Today).OrderBy(b => b.Day)
                        .Select(b => new { id = b.Id, user_id = b.UserId, coach_id = b.CoachId, book_day = Day(b.Day), book_sec_bits = b.Bits }));
                case "4": // book free hours of a coach's day
                {
                    if (st.MemberById(uid) == null) return Answer.Fail("用户不存在");
                    var c = st.CoachById(r["coach_id"]);
                    if (c == null) return Answer.Fail("教练不存在");
                    var day = DateTime.Parse(r["book_day"], CultureInfo.InvariantCulture).Date;
                    if (day < DateTime.Today || day >= DateTime.Today.AddDays(7)) return Answer.Fail("只能预约近7天的课程");
                    string bits = r["book_sec_bits"];
                    if (!ValidBits(bits)) return Answer.Fail("请选择预约时段");
                    var free = FreeOn(c, day, false);
                    for (int i = 0; i < bits.Length; i++)
                        if (bits[i] == '1' && (free == null || i >= free.Bits.Length || free.Bits[i] != '1'))
                            return Answer.Fail("所选时段教练不空闲");
                    var fb = free.Bits.ToCharArray();
                    for (int i = 0; i < bits.Length; i++) if (bits[i] == '1') fb[i] = '0';
                    free.Bits = new string(fb);
                    var b = new Booking
                    {
                        Id = ServiceState.NextId(st.W.Bookings, x => x.Id), UserId = uid, CoachId = c.Id, GymId = r["gym_id"] ?? c.GymId,
                        Day = day, Bits = bits.PadRight(24, '0'),
                    };
                    st.W.Bookings.Add(b);
                    return Answer.Ok(b.Id);
                }
                case "5": // cancel a booking (all of it, or the hours in book_sec_bits); the hours are free again
                {
                    var b = st.W.Bookings.FirstOrDefault(x => x.Id == r["appoint_id"]);
                    if (b == null) return Answer.Fail("预约不存在");
                    string bits = string.IsNullOrEmpty(r["book_sec_bits"]) ? b.Bits : r["book_sec_bits"];
                    if (!ValidBits(bits)) return Answer.Fail("请选择取消的时段");
                    for (int i = 0; i < bits.Length; i++)
                        if (bits[i] == '1' && b.Bits[i] != '1') return Answer.Fail("所选时段未预约");
                    var free = FreeOn(st.CoachById(b.CoachId) ?? new Coach(), b.Day, true);
                    char[] bb = b.Bits.ToCharArray(), fb = free.Bits.PadRight(24, '0').ToCharArray();
                    for (int i = 0; i < bits.Length; i++) if (bits[i] == '1') { bb[i] = '0'; fb[i] = '1'; }
                    b.Bits = new string(bb);
                    free.Bits = new string(fb);
                    if (!b.Bits.Contains('1')) st.W.Bookings.Remove(b);
                    return Answer.Ok(b.Id);
                }
            }
            return Answer.Fail("不支持的方法 " + r["method"]);
        }

        public static Answer Coaches(Req r)
        {
            var st = r.S;
            switch (r["method"])
            {
                case "6": // a gym's coaches
                    if (st.Gym(r["gym_id"]) == null) return Answer.Fail("场馆不存在");
                    return Answer.Json(st.W.Coaches.Where(c => c.GymId == r["gym_id"]).Select(c => new
                    {
                        id = c.Id, nick_name = c.NickName, total_hours = c.TotalHours, stars = c.Stars, head_photo_ext = c.HeadPhotoExt,
                    }));
                case "10": // a coach's free hours on a day
                {
                    var c = st.CoachById(r["coach_id"]);
                    if (c == null) return Answer.Fail("教练不存在");
                    var day = DateTime.Parse(r["free_day"], CultureInfo.InvariantCulture).Date;
                    var f = FreeOn(c, day, false);
                    return Answer.Json(new
                    {
                        id = c.Id + "-" + Day(day), coach_id = c.Id, free_day = Day(day), free_sec_bits = f?.Bits ?? new string('0', 24),
                    });
                }
            }
            return Answer.Fail("不支持的方法 " + r["method"]);
        }
    }
}
