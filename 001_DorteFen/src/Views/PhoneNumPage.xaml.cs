/*
 * Lets a user replace the phone number held on a shared User object. The constructor shows the
 * current number masked; the code button checks the new number, asks the server to text a code to
 * it and runs a countdown; the OK button verifies that code and then saves the user details. The
 * countdown loop and the click handler share bTimerSwitch and nSeconds. GetVerifiCode stores on
 * user whether the new number is already registered, and OnOKAsync refuses to go on when it is.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using DorteFen.Controller.Http;
using DorteFen.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorteFen.Model.Entity;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneNumPage : ContentPage
    {
        public User user { get; set; }
        private bool bTimerSwitch;
        private int nSeconds;

        public PhoneNumPage(User user)
        {
            InitializeComponent();
            this.user = user;
            string num = user.phone;

            // Masks the middle digits, so "13812345678" shows as "138xxxx5678"; the phone must
            // hold at least four characters or Substring throws.
            PhoneNum.Text = num.Substring(0, 3) + "xxxx" + num.Substring(num.Length - 4);
        }

        void OnGetVerifiCode(object sender, EventArgs e)
        {
            // Set before validation because the loop in SetTheTimerAsync reads this flag and
            // clears it itself once the count reaches zero.
            bTimerSwitch = true;

            if (NewNumber.Text == null || NewNumber.Text.Length != 11)
            {
                DependencyService.Get<AsNum.XFControls.Services.IToast>().Show("请输入11位手机号码", false);
                return;
            }

            if (NewNumber.Text.Equals(user.phone))
            {
                DependencyService.Get<AsNum.XFControls.Services.IToast>().Show("更换的手机号不能和旧手机号相同", false);
                return;
            }

            // Not awaited: the handler returns at once and the loop carries on between its
            // one-second delays.
            SetTheTimerAsync();
        }

        async Task SetTheTimerAsync()
        {
            btnVerifiCode.IsEnabled = false;
            bvVerifiCode.BackgroundColor = Color.FromHex("#D9D9D9");

            // 获取验证码
            // 倒计时; a code that was not sent frees the button at once.
            nSeconds = GetVerifiCode() ? 120 : 0;
            // With 120 the button shows "(119S)" down to "(0S)", and the next pass restores it,
            // about 121 seconds in all; with 0 the first pass restores it and the loop ends after
            // one more delay.
            while (bTimerSwitch)
            {
                if (nSeconds == 0)
                {
                    btnVerifiCode.IsEnabled = true;
                    bvVerifiCode.BackgroundColor = Color.FromHex("#f74443");
                    btnVerifiCode.Text = "获取验证码";
                    bTimerSwitch = false;
                }
                else
                {
                    nSeconds -= 1;
                    btnVerifiCode.Text = "(" + nSeconds.ToString() + "S)";
                }

                await Task.Delay(1000);
            }
        }

        bool GetVerifiCode()
        {
            try
            {
                user.ukey = App.UserPreferences.GetString("ukey");
                
                // This is a synchronous request made on the UI thread, so the page blocks until it
                // returns.
                // The code goes to the entered number; the shared user keeps its phone until the
                // change is saved.
                HttpReturn response = (HttpReturn)UserManager.DoFunction(new User { phone = NewNumber.Text, ukey = user.ukey }, MethodType.UserManager_MethodType.UserManager_GetSMSCode);

                // Serves only as a template so the helper can infer the shape of the reply; the
                // empty strings are the starting values.
                var ret = new
                {
                    registered = string.Empty,
                    code = string.Empty,
                };
                ret = JsonHelper.DeserializeAnonymousType(response.obj, ret);

                // Only the exact string "true" counts as registered; any other value leaves the
                // flag false.
                user.registered = ret.registered.Equals("true") ? true : false;
                if (response.success.Equals("true"))
                    DependencyService.Get<AsNum.XFControls.Services.IToast>().Show("验证码发送成功，2分钟后重发", false);
                else if (user.registered)
                    DependencyService.Get<AsNum.XFControls.Services.IToast>().Show("请求短信验证码失败:更换的手机号已经注册", false);
                else
                    DependencyService.Get<AsNum.XFControls.Services.IToast>().Show("请求短信验证码失败:" + ret.code, false);
                // The countdown length depends on this: true starts the two-minute wait, false
                // frees the button.
                return response.success.Equals("true");
            }
            catch (Exception ex)
            {
                // Any failure, including a malformed reply, is logged and reported as not sent, so
                // the button comes back at once without a toast.
                string error = ex.Message;

                LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, error);
                return false;
            }
        }

        async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        void OnOKAsync(object sender, EventArgs e)
        {
            if (NewNumber.Text == null || NewNumber.Text.Length != 11)
            {
                DependencyService.Get<AsNum.XFControls.Services.IToast>().Show("请输入11位手机号码", false);
                return;
            }

            if (Code.Text == null || Code.Text.Length != 4)
            {
                DependencyService.Get<AsNum.XFControls.Services.IToast>().Show("请输入4位手机验证码", false);
                return;
            }

            // Holds the answer from the most recent code request; without one it stays at whatever
            // the user object carried in.
            if (user.registered)
            {
                DependencyService.Get<AsNum.XFControls.Services.IToast>().Show("更换的手机号已经注册" , false);
                return;
            }

            // The entered number and code are checked first and the update sends that number; if
            // either fails the shared user gets its old phone back.
            string oldPhone = user.phone;
            user.phone = NewNumber.Text;
            user.smscode = Code.Text;
            // The verify call sends the whole user, now carrying the new phone and the typed code.
            HttpReturn response = (HttpReturn)UserManager.DoFunction(user, MethodType.UserManager_MethodType.UserManager_VerifySMSCode);
            if (response.success.Equals("true"))
                response = (HttpReturn)UserManager.DoFunction(user, MethodType.UserManager_MethodType.UserManager_UpdateDetail);
            if (response.success.Equals("true"))
            {
                DependencyService.Get<AsNum.XFControls.Services.IToast>().Show("修改用户手机号成功", false);
            }
            else
            {
                user.phone = oldPhone;
                // Shows the obj text of whichever call failed, verify or update.
                DependencyService.Get<AsNum.XFControls.Services.IToast>().Show("修改用户手机号失败:" + response.obj, false);
            }
        }
    }
}
