using DorteFen.Controller.Http;
using Xunit;

namespace DorteFen.Tests
{
    [Collection("app")]
    public class SignInTests
    {
        readonly AppHost app;

        public SignInTests(AppHost app) { this.app = app; }

        [Fact]
        public void PictureCodeOpensVerifyCode()
        {
            string shown = app.Start();
            Assert.Contains("== RequireCode", shown);
            Assert.Contains("WebCodeImg", shown);
            Assert.Contains("src=(stream)", shown);

            app.Run("type Phone 1380013");
            Assert.Contains("toast: 请输入11位手机号", app.Run("focus WebCode"));

            app.Run("type Phone " + AppHost.SeedPhone);
            string code = app.State.PictureCodeFor(RemoteUrl.Token);
            string wrong = code == "1111" ? "2222" : "1111";
            string refused = app.Run("type WebCode " + wrong);
            Assert.Contains("toast: ", refused);
            Assert.Contains("== RequireCode", refused);

            app.Run("tap WebCodeImg");
            Assert.Contains("== VerifyCode", app.Run("type WebCode " + app.State.PictureCodeFor(RemoteUrl.Token)));
        }
    }
}
