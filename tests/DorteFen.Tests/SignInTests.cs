/*
 * These xUnit tests drive the sign-in, registration and settings screens of the app through
 * AppHost. Each step sends a text command with Run and checks the returned screen text for page
 * headers ("=="), navigations ("page:"), toasts and labels. Picture and SMS codes are read from
 * app.State instead of being typed blind, and stored members are checked afterwards with
 * UserByPhone. Register builds on ToVerifyCode, which restarts the app signed out, so either
 * helper can open a test. Each test registers its own phone numbers, so members created in one
 * test never collide with another's.
 */
using System.IO;
using System.Linq;
using DorteFen.Controller.Http;
using Xunit;

namespace DorteFen.Tests
{
    /// <summary>
    /// xUnit runs tests in one named collection one after another, so their commands to the
    /// injected AppHost never interleave.
    /// </summary>
    [Collection("app")]
    public class SignInTests
    {
        readonly AppHost app;

        public SignInTests(AppHost app) { this.app = app; }

        /// <summary>Starts signed out, types the phone and the right picture code: VerifyCode's screen.</summary>
        string ToVerifyCode(string phone)
        {
            app.Start();
            app.Run("type Phone " + phone);
            // The picture code is keyed by RemoteUrl.Token, and it is read only after the phone is
            // typed. The returned text is the screen shown once the code is accepted.
            return app.Run("type WebCode " + app.State.PictureCodeFor(RemoteUrl.Token));
        }

        /// <summary>Signs up a new member through the three steps, with only what they require: no picture picked, so the default reg_user_pic.png is their head picture.</summary>
        string Register(string phone, string nick)
        {
            ToVerifyCode(phone);
            // The SMS code exists only after the picture code is accepted, because that step is
            // what sends it.
            app.Run("type Code " + app.State.SmsCodeFor(phone));
            app.Run("tap 注册/登录");
            app.Run("type UserName " + nick);
            app.Run("tap 下一步");
            app.Run("tap manImage");
            app.Run("tap 下一步");
            // The id is read in the same declaration but after the tap, because the member is
            // stored only when the last step completes.
            string shown = app.Run("tap 完成"), id = app.State.UserByPhone(phone).Id;
            // Picking no picture must store a copy of the bundled default under
            // DataDir/resources/user/<id>/<id>.png, byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(System.AppContext.BaseDirectory, "Resources", "drawable", "reg_user_pic.png")),
                File.ReadAllBytes(Path.Combine(app.State.DataDir, "resources", "user", id, id + ".png")));
            return shown;
        }

        /// <summary>
        /// Returns a four-digit code that always differs from the given one: "0000" gives "1111",
        /// and anything else gives "0000".
        /// </summary>
        static string Other(string code) => code == "0000" ? "1111" : "0000";

        [Fact]
        public void PictureCodeOpensVerifyCode()
        {
            string shown = app.Start();
            Assert.Contains("== RequireCode", shown);
            Assert.Contains("WebCodeImg", shown);
            // The picture code image is loaded from a stream rather than a file path.
            Assert.Contains("src=(stream)", shown);

            app.Run("type Phone 1380013");
            // A seven-digit phone is refused as soon as the picture code field gets focus.
            Assert.Contains("toast: 请输入11位手机号", app.Run("focus WebCode"));

            app.Run("type Phone " + AppHost.SeedPhone);
            string code = app.State.PictureCodeFor(RemoteUrl.Token);
            // Same trick as Other: if the real code is "1111" the wrong one is "2222", otherwise
            // "1111".
            string wrong = code == "1111" ? "2222" : "1111";
            // A wrong picture code raises a toast and keeps the user on RequireCode.
            string refused = app.Run("type WebCode " + wrong);
            Assert.Contains("toast: ", refused);
            Assert.Contains("== RequireCode", refused);

            // Tapping the image issues a new code, so the next line reads it again instead of
            // reusing the one from above.
            app.Run("tap WebCodeImg");
            Assert.Contains("== VerifyCode", app.Run("type WebCode " + app.State.PictureCodeFor(RemoteUrl.Token)));
        }

        [Fact]
        public void SmsCodeSignsMemberInAndIsRemembered()
        {
            string shown = ToVerifyCode(AppHost.SeedPhone);
            Assert.Contains("toast: 验证码发送成功，2分钟后重发", shown);
            // The resend button counts down from 119 seconds. After a one-second wait it must show
            // a lower value that still starts with 11.
            Assert.Contains("btnVerifiCode \"(119S)\"", shown);
            string waited = app.Run("wait 1000");
            Assert.Contains("btnVerifiCode \"(11", waited);
            Assert.DoesNotContain("(119S)", waited);
            string sent = app.State.SmsCodeFor(AppHost.SeedPhone);
            // Opening the agreement and coming back must not resend the SMS: no new toast, no
            // restarted countdown, and the stored code is unchanged.
            app.Run("tap 《用户注册协议》");
            string back = app.Run("back");
            Assert.DoesNotContain("验证码发送成功", back);
            Assert.DoesNotContain("(119S)", back);
            Assert.Equal(sent, app.State.SmsCodeFor(AppHost.SeedPhone));

            app.Run("type Code 12");
            // A two-digit code is refused locally for length, before any check against the stored
            // code.
            Assert.Contains("toast: 请输入4位验证码", app.Run("tap 注册/登录"));
            string code = app.State.SmsCodeFor(AppHost.SeedPhone);
            app.Run("type Code " + Other(code));
            Assert.Contains("toast: 验证码验证失败:", app.Run("tap 注册/登录"));
            app.Run("type Code " + code);
            Assert.Contains("page: UserMainPage", app.Run("tap 注册/登录"));

            // After a restart the signed-in member goes straight to UserMainPage.
            Assert.Contains("== UserMainPage", app.Restart());
        }

        [Fact]
        public void NewMemberRegistersWithHeadPicture()
        {
            const string phone = "13570001001";
            // The GUID in "N" format gives a unique name, so reruns never reuse an old file.
            string png = Path.Combine(Path.GetTempPath(), "dortefen-tests", "head-" + System.Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(png, System.Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC"));
            ToVerifyCode(phone);
            app.Run("type Code " + app.State.SmsCodeFor(phone));
            // An unknown phone with a valid SMS code goes to the first registration step instead
            // of the main page.
            Assert.Contains("page: RegExtInfoFirst", app.Run("tap 注册/登录"));
            app.Run("pick " + png);
            // The picked file shows as the head image source before anything is saved.
            Assert.Contains("src=" + png, app.Run("tap UserHeadImg"));
            app.Run("type UserName 新会员abc");
            app.Run("tap 下一步");
            app.Run("tap womanImage");
            app.Run("date birthday 1995-03-08");
            Assert.Contains("page: RegExtInfoThird", app.Run("tap 下一步"));
            app.Run("type mHeight 165");
            app.Run("type mWeight 52");
            Assert.Contains("page: UserMainPage", app.Run("tap 完成"));
            Assert.Contains("Label username \"新会员abc\"", app.Run("tap UserCenterBtn"));

            var m = app.State.UserByPhone(phone);
            // The woman choice is stored as the sex value "女", and the picked date is stored as
            // yyyy-MM-dd text.
            Assert.Equal(("新会员abc", "女", "1995-03-08", "165", "52"), (m.NickName, m.Sex, m.Birthday, m.Height, m.Weight));
            string head = Path.Combine(app.State.DataDir, "resources", "user", m.Id, m.Id + ".png");
            Assert.Equal(File.ReadAllBytes(png), File.ReadAllBytes(head));
        }

        [Fact]
        public void RegistrationStepsRefuseShortNameNoSexAndUnder14()
        {
            const string phone = "13570001002";
            ToVerifyCode(phone);
            app.Run("type Code " + app.State.SmsCodeFor(phone));
            app.Run("tap 注册/登录");
            app.Run("type UserName abc");
            // A three-character nickname is refused, and four is the shortest one accepted.
            Assert.Contains("toast: 用户昵称必须限制在4-30个字符", app.Run("tap 下一步"));
            app.Run("type UserName abcd");
            Assert.Contains("page: RegExtInfoSecond", app.Run("tap 下一步"));
            // Tapping next without choosing a sex keeps the user on the second step.
            string refused = app.Run("tap 下一步");
            Assert.Contains("toast: 请选择性别!", refused);
            Assert.Contains("== RegExtInfoSecond", refused);
            app.Run("tap manImage");
            // The age check is checked at its edge: 13 years ago is refused, 14 years ago plus one
            // day is still one day short and refused, and exactly 14 years ago passes.
            app.Run("date birthday " + System.DateTime.Today.AddYears(-13).ToString("yyyy-MM-dd"));
            Assert.Contains("toast: 暂不对未满14周岁人群提供服务!", app.Run("tap 下一步"));
            app.Run("date birthday " + System.DateTime.Today.AddYears(-14).AddDays(1).ToString("yyyy-MM-dd"));
            Assert.Contains("toast: 暂不对未满14周岁人群提供服务!", app.Run("tap 下一步"));
            app.Run("date birthday " + System.DateTime.Today.AddYears(-14).ToString("yyyy-MM-dd"));
            Assert.Contains("page: RegExtInfoThird", app.Run("tap 下一步"));
            // Nothing is stored until the last step completes.
            Assert.Null(app.State.UserByPhone(phone));

            var seed = app.State.UserByPhone(AppHost.SeedPhone);
            seed.Phone = phone; // taken meanwhile: the back end refuses, and 完成 works again after
            try { Assert.Contains("toast: 注册用户信息失败:该手机号已注册", app.Run("tap 完成")); }
            finally { seed.Phone = AppHost.SeedPhone; }
            // The inputs survive the failed submit, so a second tap of 完成 registers the member.
            Assert.Contains("page: UserMainPage", app.Run("tap 完成"));
        }

        [Fact]
        public void AutoLoginRefusedSecretAndWeChat()
        {
            // StartSignedIn lands on the main page without any code entry.
            Assert.Contains("== UserMainPage", app.StartSignedIn());

            // A refused sign value sends the user back to RequireCode with the remembered phone
            // already filled in.
            string shown = app.Start(("phone", AppHost.SeedPhone), ("sign", "refused"), ("login", "log_sucess"));
            Assert.Contains("== RequireCode", shown);
            Assert.Contains("Phone \"" + AppHost.SeedPhone + "\"", shown);
            Assert.Contains("toast: 您尚未安装微信", app.Run("tap weixin.png"));

            // Even with the seed secret, a login value other than log_sucess still shows
            // RequireCode.
            Assert.Contains("== RequireCode", app.Start(("phone", AppHost.SeedPhone), ("sign", AppHost.SeedSecret), ("login", "other")));
        }

        [Fact]
        public void SettingsChangePhoneClearCacheAndLogOut()
        {
            const string phone = "13570001003", newPhone = "13570001004";
            Register(phone, "settings1");
            app.Run("tap UserCenterBtn");
            app.Run("tap SetTapped");
            // The phone is masked to its first three and last four digits: 13570001003 shows as
            // 135xxxx1003.
            Assert.Contains("PhoneNum \"135xxxx1003\"", app.Run("item MenuItemsListView 1"));
            app.Run("tap 更换手机号");
            app.Run("type NewNumber " + newPhone);
            Assert.Contains("toast: 验证码发送成功，2分钟后重发", app.Run("tap btnVerifiCode"));
            app.Run("type Code " + app.State.SmsCodeFor(newPhone));
            Assert.Contains("toast: 修改用户手机号成功", app.Run("tap 确定"));
            // The change keeps the member record, nickname included, and moves it to the new
            // number.
            Assert.Equal("settings1", app.State.UserByPhone(newPhone).NickName);
            Assert.Null(app.State.UserByPhone(phone));

            // Two backs return to the settings menu list for the items below.
            app.Run("back");
            app.Run("back");
            Assert.Contains("url=http://www.fitness-service.example/media/resources/html/fengxianpinggu.html", app.Run("item MenuItemsListView 2"));
            app.Run("back");
            Assert.Contains("== UserProtocolPage", app.Run("item MenuItemsListView 3"));
            app.Run("back");
            Assert.Contains("== AboutUsPage", app.Run("item MenuItemsListView 4"));
            app.Run("back");
            Assert.Contains("sheet: 是否清除缓存？", app.Run("item MenuItemsListView 5"));
            Assert.DoesNotContain("error:", app.Run("back")); // dismissed: no answer
            app.Run("item MenuItemsListView 5");
            // Confirming the clear-cache sheet must not sign the member out, since the logout
            // below still starts from a signed-in page.
            app.Run("answer 确定");

            Assert.Contains("== RequireCode", app.Run("tap 退出登录"));
            // The logout persists, so a restart also shows RequireCode.
            Assert.Contains("== RequireCode", app.Restart());
        }

        [Fact]
        public void PhoneChangeRefusesShortSameAndRegisteredNumbers()
        {
            const string taken = "13570001005";
            Register(taken, "taken1");
            // From here on, the seed member is the one changing numbers.
            app.StartSignedIn();
            app.Run("tap UserCenterBtn");
            app.Run("tap SetTapped");
            app.Run("item MenuItemsListView 1");
            app.Run("tap 更换手机号");
            // Both refusals come from tapping the code button, before any SMS is sent.
            app.Run("type NewNumber 1357000");
            Assert.Contains("toast: 请输入11位手机号码", app.Run("tap btnVerifiCode"));
            app.Run("type NewNumber " + AppHost.SeedPhone);
            Assert.Contains("toast: 更换的手机号不能和旧手机号相同", app.Run("tap btnVerifiCode"));

            const string free = "13570001007";
            app.Run("type NewNumber " + free);
            app.Run("type Code 1234");
            Assert.Contains("toast: 修改用户手机号失败:", app.Run("tap 确定")); // no code asked for
            app.Run("tap btnVerifiCode");
            string code = app.State.SmsCodeFor(free);
            app.Run("type Code " + Other(code));
            Assert.Contains("toast: 修改用户手机号失败:", app.Run("tap 确定")); // wrong code
            // The code was sent to 13570001007, so typing a different number with that code must
            // fail.
            app.Run("type NewNumber 13570001008");
            app.Run("type Code " + code);
            Assert.Contains("toast: 修改用户手机号失败:", app.Run("tap 确定")); // number changed after the code
            // None of the failed attempts changed the seed member's phone.
            Assert.Equal(AppHost.SeedPhone, app.State.UserByPhone(AppHost.SeedPhone).Phone);
            app.Run("back");
            app.Run("tap 更换手机号");

            app.Run("type NewNumber " + taken);
            app.Run("tap btnVerifiCode");
            app.Run("type Code " + app.State.SmsCodeFor(taken));
            // The taken number passes the code check but is refused at submit, and neither member
            // changes.
            Assert.Contains("toast: 更换的手机号已经注册", app.Run("tap 确定"));
            Assert.Equal(AppHost.SeedPhone, app.State.UserByPhone(AppHost.SeedPhone).Phone);
            Assert.Equal("taken1", app.State.UserByPhone(taken).NickName);
        }

        [Fact]
        public void PageFailureReachesLogServlet()
        {
            const string phone = "13570001006";
            Register(phone, "logger1");
            var m = app.State.UserByPhone(phone);
            // Month 13 and day 45 make the stored birthday unparseable, so opening the info page
            // throws.
            m.Birthday = "1990-13-45";
            app.Restart();
            app.Run("tap UserCenterBtn");
            Assert.Contains("== MyInfoGridPage", app.Run("tap SetMyInfoTapped"));
            // The log line is found by the "phone/" prefix it carries.
            string line = app.State.LogLines().First(l => l.Contains(phone + "/"));
            // Each line holds a bracketed level, phone/id and the exception type. The bad value
            // appears in the message, which the next assert checks.
            Assert.Contains("[5] " + phone + "/" + m.Id + ": System.FormatException", line);
            Assert.Contains("1990-13-45", line);
        }
    }
}
