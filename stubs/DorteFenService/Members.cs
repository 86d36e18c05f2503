// Stand-in for the DorteFen back end's Login and UserManager servlets (picture code, SMS code, members).
using System;
using System.Globalization;
using System.Linq;

namespace DorteFenService
{
    static class Members
    {
        static readonly TimeSpan SmsLife = TimeSpan.FromMinutes(10);
        static readonly TimeSpan VerifiedLife = TimeSpan.FromMinutes(30);

        public static bool IsPhone(string p) => p != null && p.Length == 11 && p.All(char.IsAsciiDigit);

        public static Answer Login(Req r)
        {
            var st = r.S;
            switch (r["method"])
            {
                case "0": // a new picture code, drawn into the image answered; a new session
                    r.Session = new Session();
                    r.NewToken = st.Issue(r.Session);
                    string code = ServiceState.Digits(4);
                    st.PictureCode(r.Session, r.NewToken, code);
                    return new Answer { Success = true, Raw = Png.Text(code), RawType = "image/png" };
                case "1": // auto-login by phone and login secret
                    var m = st.MemberByPhone(r["phone"]);
                    if (m == null || string.IsNullOrEmpty(r["password"]) || m.Secret != r["password"])
                        return Answer.Fail("登录已失效，请重新登录");
                    return Answer.Ok(m.Id);
            }
            return Answer.Fail("不支持的方法 " + r["method"]);
        }

        public static Answer UserManager(Req r)
        {
            var st = r.S;
            switch (r["method"])
            {
                case "1": // picture code
                    if (r.Session.PictureCode == null) return Answer.Fail("请先获取图形验证码");
                    if (r["vcode"]?.Trim() != r.Session.PictureCode) return Answer.Fail("图形验证码错误");
                    r.Session.PictureCode = null;
                    return Answer.Ok("");
                case "2": // SMS code
                {
                    string phone = r["phone"];
                    if (!IsPhone(phone)) return Answer.Fail(Wire.Json(new { registered = "false", code = "请输入正确的11位手机号" }));
                    st.SmsSent(phone, ServiceState.Digits(4));
                    return Answer.Json(new { registered = st.MemberByPhone(phone) != null ? "true" : "false", code = "" });
                }
                case "3": // check the SMS code; the member's login secret in `sign`
                {
                    string phone = r["phone"];
                    if (!IsPhone(phone)) return Answer.Fail("请输入正确的11位手机号");
                    if (!st.Sms.TryGetValue(phone, out var sent)) return Answer.Fail("请先获取短信验证码");
                    if (DateTime.Now - sent.At > SmsLife) return Answer.Fail("验证码已过期");
                    if (r["code"]?.Trim() != sent.Code) return Answer.Fail("验证码错误");
                    st.Sms.Remove(phone);
                    st.VerifiedPhones[phone] = DateTime.Now;
                    var m = st.MemberByPhone(phone);
                    var a = Answer.Ok(m?.Id);
                    a.Sign = m?.Secret;
                    return a;
                }
                case "4": // register
                {
                    string phone = r["phone"];
                    if (!IsPhone(phone)) return Answer.Fail("请输入正确的11位手机号");
                    if (st.MemberByPhone(phone) != null) return Answer.Fail("该手机号已注册");
                    if (!st.VerifiedPhones.TryGetValue(phone, out var at) || DateTime.Now - at > VerifiedLife)
                        return Answer.Fail("请先验证手机号");
                    if (string.IsNullOrWhiteSpace(r["nick_name"])) return Answer.Fail("昵称不能为空");
                    var m = new Member
                    {
                        Id = ServiceState.NextId(st.W.Members, x => x.Id),
                        Phone = phone,
                        NickName = r["nick_name"],
                        Sex = r["sex"],
                        Birthday = r["birthday"],
                        Height = r["height"],
                        Weight = r["weight"],
                        Secret = ServiceState.Hex(16),
                    };
                    st.W.Members.Add(m);
                    st.VerifiedPhones.Remove(phone);
                    var a = Answer.Ok(m.Id);
                    a.Sign = m.Secret;
                    return a;
                }
                case "5": // head photo in the body
                {
                    var m = st.MemberById(r["id"]);
                    return m == null ? Answer.Fail("用户不存在") : Files.StoreHead(r, m);
                }
                case "7": // update details, phone included
                {
                    var m = st.MemberById(r["id"]);
                    if (m == null) return Answer.Fail("用户不存在");
                    string phone = r["phone"];
                    if (phone != null && phone != m.Phone)
                    {
                        if (!IsPhone(phone)) return Answer.Fail("请输入正确的11位手机号");
                        if (st.MemberByPhone(phone) != null) return Answer.Fail("该手机号已注册");
                        m.Phone = phone;
                    }
                    m.NickName = r["nick_name"] ?? m.NickName;
                    m.Height = r["height"] ?? m.Height;
                    m.Weight = r["weight"] ?? m.Weight;
                    m.Sex = r["sex"] ?? m.Sex;
                    m.Address = r["address"] ?? m.Address;
                    m.Birthday = r["birthday"] ?? m.Birthday;
                    m.City = r["city"] ?? m.City;
                    m.Introduction = r["introduction"] ?? m.Introduction;
                    return Answer.Json(UserJson(st, m));
                }
                case "8": // details by phone
                {
                    var m = st.MemberByPhone(r["phone"]);
                    return m == null ? Answer.Fail("用户不存在") : Answer.Json(UserJson(st, m));
                }
                case "9": // check-ins since start_time
                {
                    string uid = r["user_id"];
                    if (st.MemberById(uid) == null) return Answer.Fail("用户不存在");
                    var since = Since(r["start_time"]);
                    return Answer.Json(st.W.Checkins.Where(c => c.UserId == uid && c.Time >= since).OrderByDescending(c => c.Time)
                        .Select(c => new { gym_name = st.Gym(c.GymId)?.Name, gym_address = st.Gym(c.GymId)?.Address, card_type = c.CardType, check_in_time = Stamp(c.Time) }));
                }
                case "16": // balance
                {
                    var m = st.MemberById(r["user_id"]);
                    return m == null ? Answer.Fail("用户不存在") : Answer.Ok(m.Balance.ToString("0.00", CultureInfo.InvariantCulture));
                }
                case "17": // spending since start_time
                {
                    string uid = r["user_id"];
                    if (st.MemberById(uid) == null) return Answer.Fail("用户不存在");
                    var since = Since(r["start_time"]);
                    return Answer.Json(st.W.Spending.Where(s => s.UserId == uid && s.Time >= since).OrderByDescending(s => s.Time)
                        .Select(s => new { gym_name = st.Gym(s.GymId)?.Name ?? "", money = s.Money, type = s.Type, tran_time = Stamp(s.Time), tran_number = s.TranNumber, tran_name = s.TranName }));
                }
                case "18": // points since start_time
                {
                    string uid = r["user_id"];
                    if (st.MemberById(uid) == null) return Answer.Fail("用户不存在");
                    var since = Since(r["start_time"]);
                    return Answer.Json(st.W.Points.Where(p => p.UserId == uid && p.Time >= since).OrderByDescending(p => p.Time)
                        .Select(p => new { integral_time = Stamp(p.Time), description = p.Description, integral = p.Integral }));
                }
            }
            return Answer.Fail("不支持的方法 " + r["method"]);
        }

        /// <summary>The User entity's fields (the login secret is not among them).</summary>
        static object UserJson(ServiceState st, Member m)
        {
            int points = st.W.Points.Where(p => p.UserId == m.Id).Sum(p => int.TryParse(p.Integral, out var v) ? v : 0);
            return new
            {
                id = m.Id, nick_name = m.NickName, phone = m.Phone, sex = m.Sex, birthday = m.Birthday,
                height = m.Height, weight = m.Weight, address = m.Address, city = m.City, introduction = m.Introduction,
                wechat_id = (string)null, wechat_nick_name = (string)null, qq_id = (string)null, qq_nick_name = (string)null,
                integral = points.ToString(CultureInfo.InvariantCulture),
                integral_expire_time = new DateTime(DateTime.Today.Year, 12, 31).ToString(Wire.Day),
                head_photo_ext = m.HeadPhotoExt,
            };
        }

        public static string Stamp(DateTime t) => t.ToString(Wire.Stamp, CultureInfo.InvariantCulture);

        /// <summary>start_time as yyyy-MM-dd; a missing one means from the beginning.</summary>
        public static DateTime Since(string s) =>
            string.IsNullOrEmpty(s) ? DateTime.MinValue : DateTime.Parse(s, CultureInfo.InvariantCulture);
    }
}
