/*
 * Runs a page that sends an SMS code to the typed phone number and then checks it, to sign the
 * user in or pass them on to registration. When the page first shows, it sends a code and starts a
 * countdown loop that keeps the resend button disabled, and the loop runs while bTimerSwitch is
 * true. The send step stores on the shared User whether the server reports the phone as
 * registered. The verify step reads that flag to pick the next page. The login button's
 * BindingContext holds a bool busy flag that blocks repeated submits until a failure, an exception
 * or a reappearance of the page clears it.
 */
using System;
using System.Linq;
using LeoJHarris.EnhancedEntry.Plugin.Abstractions;
using DorteFen.Model.Entity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorteFen.Utils;
using DorteFen.Controller.Http;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using AsNum.XFControls;
using AsNum.XFControls.Services;

namespace DorteFen.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VerifyCode : ContentPage
	{
        /// <summary>
        /// Passed on to the next pages, with phone, ukey, registered, smscode and sign filled in
        /// here.
        /// </summary>
        public User user { set; get; }

        /// <summary>
        /// Loop condition of SetTheTimerAsync; setting it false ends the loop after the current
        /// one-second wait.
        /// </summary>
        private Boolean bTimerSwitch = false;

        /// <summary>
        /// Set on the first appearance, so each page instance sends a code through OnAppearing only
        /// once.
        /// </summary>
        private Boolean bCodeSent = false;

        /// <summary>
        /// Seconds left in the countdown, shown on the button while it runs.
        /// </summary>
        int nSeconds;

        public VerifyCode (User user)
		{
			InitializeComponent ();

            this.user = user;

            this.Phone.Text = user.phone;
        }

        /// <summary>
        /// The send request runs synchronously before the first tick, so the button is disabled and
        /// greyed before any network wait.
        /// </summary>
        async Task SetTheTimerAsync()
        {
            btnVerifiCode.IsEnabled = false;

            bvVerifiCode.BackgroundColor = Color.FromHex("#D9D9D9");

            // A code that was not sent frees the button at once.
            nSeconds = GetVerifiCode() ? 120 : 0;

            // With 120 seconds, the button reads "(119S)" after the first tick and "(0S)" after
            // the 120th. The next pass finds zero, re-enables the button and clears the switch, so
            // a resend waits about 120 seconds. With 0, the button is freed on the first pass.
            while (bTimerSwitch == true)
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
                    nSeconds = nSeconds - 1;

                    btnVerifiCode.Text = "(" + nSeconds + "S)";
                }
                await Task.Delay(1000);
            }

        }

        void OnGetVerifiCode(object sender, EventArgs e)
        {
            bTimerSwitch = true;

            // The task is not awaited, so the countdown goes on after the handler returns.
            SetTheTimerAsync();
        }

        bool GetVerifiCode()
        {
            try
            {
                // The typed text is copied first, so the request uses the number currently in the
                // entry.
                this.user.phone = this.Phone.Text;

                if (this.user.phone == null)
                {
                    DependencyService.Get<IToast>().Show("请输入手机号！", false);

                    return false;
                }                

                // Uses the ukey stored in preferences by an earlier login.
                this.user.ukey = App.UserPreferences.GetString("ukey");

                HttpReturn hr = (HttpReturn)UserManager.DoFunction(this.user, MethodType.UserManager_MethodType.UserManager_GetSMSCode);

                // The anonymous template gives the shape expected in hr.obj, with both fields as
                // strings, so registered is compared to the text "true".
                var temp = new { registered = string.Empty, code = string.Empty };
                temp = JsonHelper.DeserializeAnonymousType(hr.obj, temp);

                // RegLoginAsync later reads this flag to choose the next page, so a code must be
                // requested before verifying.
                if (temp.registered.Equals("true"))
                {
                    this.user.registered = true;
                }
                else
                {
                    this.user.registered = false;
                }
                
                if (hr.success.Equals("true"))
                {
                    // Toasts for success and failure appear only when App.Show_SpecUi is 1.
                    if (App.Show_SpecUi == 1)
                    {
                        DependencyService.Get<IToast>().Show("验证码发送成功，2分钟后重发", false);
                    }                    
                }
                else
                {
                    if (App.Show_SpecUi == 1)
                    {
                        DependencyService.Get<IToast>().Show("请求短信验证码失败:" + temp.code, false);
                    }                    
                }

                return hr.success.Equals("true");
            }
            catch (Exception exception)
            {
                // Any exception is logged through LogManager and counted as not sent, so the
                // countdown starts at 0 and frees the button.
                string msg = exception.Message;

                LogManager.UploadLog(this.user, LogLevel.Log_Level.ERROR, msg);

                return false;
            }

        }

        async void RegLoginAsync(object sender, EventArgs e)
        {
            try
            {
                // The code must be exactly four characters before any request is made.
                if (string.IsNullOrEmpty(this.Code.Text) || this.Code.Text.Length != 4)
                {
                    DependencyService.Get<IToast>().Show("请输入4位验证码", false);

                    return;
                }

                // A null BindingContext counts as not busy.
                if (this.RegLoginBtn.BindingContext == null)
                {
                    this.RegLoginBtn.BindingContext = false;
                }

                // Taps are ignored while a submit is running or after one has succeeded.
                if ((bool)this.RegLoginBtn.BindingContext)
                {
                    return;
                }

                this.RegLoginBtn.BindingContext = true;

                this.user.phone = this.Phone.Text;

                this.user.smscode = this.Code.Text;

                // Each attempt builds a new ukey from the phone number plus the current time,
                // encrypted with EncryptDES.
                this.user.ukey = DependencyService.Get<ICryptUtil>().EncryptDES(this.user.phone + DateTime.Now.ToString(), "CHANGEME");

                HttpReturn hr = (HttpReturn)UserManager.DoFunction(this.user, MethodType.UserManager_MethodType.UserManager_VerifySMSCode);

                if (hr.success.Equals("true"))
                {
                    // Registered users have their phone, sign and ukey saved and go to the main
                    // page. Others take the same User to the registration page.
                    if (this.user.registered == true)
                    {
                        App.UserPreferences.SetString("phone", this.user.phone);

                        App.UserPreferences.SetString("sign", this.user.sign);

                        App.UserPreferences.SetString("ukey", this.user.ukey);

                        await Navigation.PushAsync(new UserMainPage(this.user));
                    }
                    else
                    {                        
                        await Navigation.PushAsync(new RegExtInfoFirst(this.user));
                    }                    
                }
                else
                {
                    DependencyService.Get<IToast>().Show("验证码验证失败:"+hr.obj, false);

                    // The busy flag is cleared only on failure, so a success keeps the button
                    // locked until OnAppearing resets it.
                    this.RegLoginBtn.BindingContext = false;
                }

                hr = null;

            }
            catch (Exception exception)
            {
                // Exceptions also release the flag so the user can try again.
                this.RegLoginBtn.BindingContext = false;

                string msg = exception.Message;

                LogManager.UploadLog(this.user, LogLevel.Log_Level.ERROR, msg);
            }
            
        }

        async void RegAgreementAsync(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new UserProtocolPage());
        }

        void OnWebCodeFocused(object sender, FocusEventArgs e)
        {
            // Only on Android does focusing the code field warn about a missing or incomplete
            // code.
            if (Device.RuntimePlatform == Device.Android)
            {
                if (string.IsNullOrEmpty(this.Code.Text) || this.Code.Text.Length != 4)
                {
                    DependencyService.Get<IToast>().Show("请输入4位验证码", false);
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The code is sent when the page first shows; coming back to it (e.g. from the
            // agreement) leaves the running countdown as it is.
            if (!this.bCodeSent)
            {
                this.bCodeSent = true;

                this.bTimerSwitch = true;

                this.SetTheTimerAsync();
            }

            // Runs on every appearance, so coming back from a pushed page allows another submit.
            this.RegLoginBtn.BindingContext = false;
        }

        /// <summary>
        /// Pushing another page keeps this one in the stack, so the countdown keeps running in that
        /// case.
        /// </summary>
        protected override void OnDisappearing()
        {
            // The countdown stops once the page has left its navigation for good.
            if (!Navigation.NavigationStack.Contains(this))
            {
                this.bTimerSwitch = false;
            }
        }

    }
}
