// Stand-in for the DorteFen back end's file server (/media), LogManager and the WeChat/Alipay unified-order servlets.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace DorteFenService
{
    static class Files
    {
        static string Ext(string ext) => string.IsNullOrEmpty(ext) ? "png" : new string(ext.Where(char.IsAsciiLetterOrDigit).ToArray());

        static Answer CheckBody(Req r)
        {
            if (r.Body.Length == 0) return Answer.Fail("文件为空");
            string md5 = r["md5"];
            if (!string.IsNullOrEmpty(md5) && !md5.Equals(Convert.ToHexString(MD5.HashData(r.Body)), StringComparison.OrdinalIgnoreCase))
                return Answer.Fail("文件校验失败");
            return null;
        }

        static string Save(ServiceState st, string rel, byte[] body)
        {
            string full = Path.Combine(st.DataDir, "resources", rel);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllBytes(full, body);
            return "/resources/" + rel;
        }

        /// <summary>servlet/FileManager: 1 a feedback picture (app_feedback_id), 3 a member's head picture (user_id).</summary>
        public static Answer Upload(Req r)
        {
            var st = r.S;
            switch (r["method"])
            {
                case "1":
                {
                    var f = st.W.Feedback.FirstOrDefault(x => x.Id == r["app_feedback_id"] && x.Kind == "app");
                    if (f == null) return Answer.Fail("反馈不存在");
                    var bad = CheckBody(r);
                    if (bad != null) return bad;
                    string path = Save(st, "feedback/" + f.Id + "/" + (f.Pictures.Count + 1) + "." + Ext(r["file_ext"]), r.Body);
                    f.Pictures.Add(path);
                    return Answer.Ok(path);
                }
                case "3":
                {
                    var m = st.MemberById(r["user_id"]);
                    return m == null ? Answer.Fail("用户不存在") : StoreHead(r, m);
                }
            }
            return Answer.Fail("不支持的方法 " + r["method"]);
        }

        /// <summary>Stores the body as the member's head picture, served at /media/resources/user/{id}/{id}.png.</summary>
        public static Answer StoreHead(Req r, Member m)
        {
            var bad = CheckBody(r);
            if (bad != null) return bad;
            m.HeadPhotoExt = "png";
            return Answer.Ok(Save(r.S, "user/" + m.Id + "/" + m.Id + ".png", r.Body));
        }

        /// <summary>servlet/LogManager: the JSON itself in `sign` (phone, id, content, level); appended to the log.</summary>
        public static Answer Log(Req r)
        {
            r.S.AddLog(DateTime.Now.ToString(Wire.Stamp, CultureInfo.InvariantCulture) + " [" + r["level"] + "] " + r["phone"] + "/" + r["id"] + ": " + r["content"]);
            return Answer.Ok("");
        }

        static readonly string[] PayNames = { "月卡", "年卡", "单次", "钱包充值" };

        /// <summary>WxPayUnifyOrder / AliPayUnifyOrder: the JSON itself in `sign` (price, user_id, pay_type, gym_id). Nothing is paid here.</summary>
        public static Answer Order(Req r, string channel)
        {
            var st = r.S;
            if (st.MemberById(r["user_id"]) == null) return Answer.Fail("用户不存在");
            if (!int.TryParse(r["pay_type"], out int type) || type < 0 || type > 3) return Answer.Fail("支付类型错误");
            if (!decimal.TryParse(r["price"], NumberStyles.Number, CultureInfo.InvariantCulture, out var price) || price <= 0) return Answer.Fail("金额错误");
            GymInfo g = null;
            if (type < 3)
            {
                g = st.Gym(r["gym_id"]);
                if (g == null) return Answer.Fail("场馆不存在");
                string expected = type == 0 ? g.MonthPrice : type == 1 ? g.YearPrice : g.PerPrice;
                if (!decimal.TryParse(expected, NumberStyles.Number, CultureInfo.InvariantCulture, out var e) || e != price)
                    return Answer.Fail("金额与场馆价格不符");
            }
            var now = DateTime.Now;
            var o = new Order
            {
                Id = now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + (st.W.Orders.Count + 1).ToString("0000", CultureInfo.InvariantCulture),
                Channel = channel, UserId = r["user_id"], GymId = g?.Id ?? "", PayType = type, Price = price, Created = now,
            };
            st.W.Orders.Add(o);
            string stamp = new DateTimeOffset(now).ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
            string amount = price.ToString("0.00", CultureInfo.InvariantCulture);
            if (channel == "wechat")
            {
                // Values carry no ',' or '=' so WechatManager.StringToDictionary reads them whole.
                var kv = new (string K, string V)[]
                {
                    ("appid", "wxd0r7efe000000000"), ("partnerid", "1900000109"), ("prepayid", "wx" + ServiceState.Hex(14)),
                    ("package", "WXPay"), ("noncestr", ServiceState.Hex(8)), ("timestamp", stamp), ("out_trade_no", o.Id),
                };
                string signed = string.Join("&", kv.OrderBy(x => x.K, StringComparer.Ordinal).Select(x => x.K + "=" + x.V)) + "&key=CHANGEME";
                string sign = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(signed)));
                return Answer.Ok("{" + string.Join(", ", kv.Select(x => x.K + "=" + x.V)) + ", sign=" + sign + "}");
            }
            string subject = (g != null ? g.Name + " " : "") + PayNames[type];
            string biz = Wire.Json(new { out_trade_no = o.Id, total_amount = amount, subject, product_code = "QUICK_MSECURITY_PAY" });
            string query = "app_id=2021000000000000&biz_content=" + WebUtility.UrlEncode(biz) + "&charset=utf-8&method=alipay.trade.app.pay" +
                "&sign_type=RSA2&timestamp=" + WebUtility.UrlEncode(now.ToString(Wire.Stamp, CultureInfo.InvariantCulture)) + "&version=1.0";
            return Answer.Ok(query + "&sign=" + WebUtility.UrlEncode(Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(query + "CHANGEME")))));
        }

        /// <summary>/media/resources/{path}: stored uploads, the seed's pages, and generated coach head pictures.</summary>
        public static (byte[], string) Resource(ServiceState st, string path)
        {
            if (path.Split('/').Any(p => p == "..")) return (null, null);
            string full = Path.Combine(st.DataDir, "resources", path);
            if (File.Exists(full))
            {
                var bytes = File.ReadAllBytes(full);
                return (bytes, Sniff(path, bytes));
            }
            if (st.W.Pages.TryGetValue(path, out var page)) return (Encoding.UTF8.GetBytes(page), "text/html; charset=utf-8");
            var parts = path.Split('/');
            if (parts.Length == 3 && parts[0] == "coach")
            {
                var c = st.CoachById(parts[1]);
                if (c != null && parts[2] == c.Id + "." + c.HeadPhotoExt) return (Png.Text(c.Id), "image/png");
            }
            return (null, null);
        }

        static string Sniff(string path, byte[] b)
        {
            if (b.Length > 3 && b[0] == 0x89 && b[1] == (byte)'P' && b[2] == (byte)'N' && b[3] == (byte)'G') return "image/png";
            if (b.Length > 2 && b[0] == 0xFF && b[1] == 0xD8) return "image/jpeg";
            string ext = Path.GetExtension(path).ToLowerInvariant();
            return ext switch { ".png" => "image/png", ".jpg" or ".jpeg" => "image/jpeg", ".html" => "text/html; charset=utf-8", _ => "application/octet-stream" };
        }
    }
}
