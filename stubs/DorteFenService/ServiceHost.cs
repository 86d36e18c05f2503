// Stand-in for the DorteFen back end: the servlets under /DorteFenService/servlet and the /media file server, proxy-form.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace DorteFenService
{
    public static class ServiceHost
    {
        public const string FileUrl = "http://www.fitness-service.example/media";

        /// <summary>The state of the instance started last (tests read it).</summary>
        public static ServiceState State { get; private set; }

        /// <summary>Starts the service on 127.0.0.1:port (0 picks a free port, see PortOf); returns once it listens.</summary>
        public static WebApplication Start(int port, string dataDir, string seedFile = null)
        {
            var state = new ServiceState(dataDir, seedFile ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(o =>
            {
                o.Listen(IPAddress.Loopback, port);
                o.RequestHeaderEncodingSelector = _ => Encoding.UTF8;
                o.Limits.MaxRequestHeadersTotalSize = 1 << 20; // LogManager sends whole stack traces in `sign`
            });
            builder.Services.AddSingleton(state);
            var app = builder.Build();
            app.MapPost("/DorteFenService/servlet/{name}", ctx => Servlet(ctx, state));
            app.MapPost("/media/servlet/{name}", ctx => Servlet(ctx, state));
            app.MapGet("/media/resources/{**path}", ctx => Resource(ctx, state));
            app.Start();
            State = state;
            return app;
        }

        public static int PortOf(WebApplication app) => new Uri(app.Urls.First()).Port;

        static async Task Servlet(HttpContext ctx, ServiceState st)
        {
            var ms = new MemoryStream();
            await ctx.Request.Body.CopyToAsync(ms);
            var r = new Req
            {
                S = st,
                Servlet = (string)ctx.Request.RouteValues["name"],
                Body = ms.ToArray(),
            };
            string sign = ctx.Request.Headers["sign"].ToString();
            string token = ctx.Request.Headers["token"].ToString();
            Answer a;
            lock (st)
            {
                r.Session = st.SessionFor(token);
                a = Dispatch(r, sign);
                r.NewToken ??= st.Issue(r.Session);
            }
            var h = ctx.Response.Headers;
            h["param"] = Wire.Ret(true, Wire.Encrypt(r.NewToken));
            if (a.Sign != null) h["sign"] = a.Sign;
            if (a.Raw != null)
            {
                ctx.Response.ContentType = a.RawType;
                await ctx.Response.Body.WriteAsync(a.Raw);
                return;
            }
            ctx.Response.ContentType = "application/json; charset=utf-8";
            await ctx.Response.WriteAsync(Wire.Ret(a.Success, a.Obj));
        }

        static Answer Dispatch(Req r, string sign)
        {
            bool plain = r.Servlet is "WxPayUnifyOrder" or "AliPayUnifyOrder" or "LogManager";
            if (!plain && r.Servlet == "FileManager" && sign == "fake") return Answer.Ok(FileUrl);
            r.P = Wire.Params(plain ? sign : Wire.Decrypt(sign));
            if (r.P == null) return Answer.Fail("签名错误");
            try
            {
                return r.Servlet switch
                {
                    "Login" => Members.Login(r),
                    "UserManager" => Members.UserManager(r),
                    "GymManager" => Gyms.GymManager(r),
                    "MonthCardManager" => Gyms.Cards(r, "month"),
                    "YearCardManager" => Gyms.Cards(r, "year"),
                    "SysManager" => Gyms.SysManager(r),
                    "AppManager" => Gyms.AppManager(r),
                    "PersonalLessonManager" => Coaching.Lessons(r),
                    "PersonalCoachManager" => Coaching.Coaches(r),
                    "WxPayUnifyOrder" => Files.Order(r, "wechat"),
                    "AliPayUnifyOrder" => Files.Order(r, "alipay"),
                    "FileManager" => Files.Upload(r),
                    "LogManager" => Files.Log(r),
                    _ => Answer.Fail("未知的服务 " + r.Servlet),
                };
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentNullException)
            {
                return Answer.Fail("参数错误");
            }
        }

        static async Task Resource(HttpContext ctx, ServiceState st)
        {
            string path = ((string)ctx.Request.RouteValues["path"] ?? "").Replace('\\', '/');
            byte[] bytes;
            string type;
            lock (st) (bytes, type) = Files.Resource(st, path);
            if (bytes == null)
            {
                ctx.Response.StatusCode = 404;
                return;
            }
            ctx.Response.ContentType = type;
            await ctx.Response.Body.WriteAsync(bytes);
        }
    }

    /// <summary>One request: the servlet, its decoded params, the caller's session and the posted body.</summary>
    sealed class Req
    {
        public ServiceState S;
        public string Servlet;
        public Dictionary<string, string> P;
        public Session Session;
        public string NewToken;
        public byte[] Body;
        public string this[string key] => P != null && P.TryGetValue(key, out var v) ? v : null;
    }

    /// <summary>An HttpReturn, or a raw body; Sign goes out as the `sign` header.</summary>
    sealed class Answer
    {
        public bool Success;
        public string Obj;
        public byte[] Raw;
        public string RawType;
        public string Sign;
        public static Answer Ok(string obj) => new Answer { Success = true, Obj = obj ?? "" };
        public static Answer Fail(string msg) => new Answer { Success = false, Obj = msg };
        public static Answer Json(object o) => Ok(Wire.Json(o));
    }

    static class Wire
    {
        static readonly byte[] Key = Encoding.UTF8.GetBytes("CHANGEME");
        static readonly JsonSerializerOptions Out = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        public const string Stamp = "yyyy-MM-dd HH:mm:ss";
        public const string Day = "yyyy-MM-dd";

        public static string Json(object o) => JsonSerializer.Serialize(o, Out);
        public static string Ret(bool ok, string obj) => Json(new { success = ok ? "true" : "false", obj });

        static DES Des()
        {
            var d = DES.Create();
            d.Key = Key;
            d.IV = Key;
            d.Mode = CipherMode.CBC;
            d.Padding = PaddingMode.PKCS7;
            return d;
        }

        public static string Encrypt(string text)
        {
            using var d = Des();
            var b = Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(d.CreateEncryptor().TransformFinalBlock(b, 0, b.Length));
        }

        public static string Decrypt(string b64)
        {
            try
            {
                using var d = Des();
                var b = Convert.FromBase64String(b64);
                return Encoding.UTF8.GetString(d.CreateDecryptor().TransformFinalBlock(b, 0, b.Length));
            }
            catch (Exception) { return null; }
        }

        /// <summary>The params JSON object; strings as sent, other values as their JSON text.</summary>
        public static Dictionary<string, string> Params(string json)
        {
            if (string.IsNullOrEmpty(json)) return null;
            try
            {
                var d = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(json);
                return d.ToDictionary(kv => kv.Key, kv => kv.Value.ValueKind switch
                {
                    JsonValueKind.String => kv.Value.GetString(),
                    JsonValueKind.Null => null,
                    _ => kv.Value.GetRawText(),
                });
            }
            catch (JsonException) { return null; }
        }
    }
}
