/*
 * A Xamarin.Forms login page takes a phone number and a four-character picture code, checks them
 * with the server, and on success pushes the VerifyCode page with the same user object. The
 * constructor fills in a saved phone number, subscribes to WeChat login results and loads the code
 * image. The image is fetched again when tapped and each time the page appears, and the typed code
 * is cleared whenever the page disappears. A WeChat button starts a login whose result comes back
 * later through OnWxResp.
 */
using DorteFen.Model.Entity;
using DorteFen.Controller.Event;
using DorteFen.Controller.Http;
using DorteFen.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AsNum.XFControls.Services;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequireCode : ContentPage
    {
        /// <summary>
        /// Shared state: the constructor seeds phone, and verification overwrites webcode and phone
        /// before handing this same instance to VerifyCode.
        /// </summary>
        public User user { get; set; }

        public RequireCode()
        {
            InitializeComponent();
            if(App.Show_SpecUi == 0)
                BottomPanel.IsVisible = false;
            user = new User();
            user.phone = App.UserPreferences.GetString("phone");
            // OnWxResp receives WeChat results raised through the single EventController instance.
            EventController.GetInstance().OnWxResp += OnWxResp;//微信登陆响应事件

            // An empty or missing saved phone leaves the field blank with a generic greeting;
            // otherwise the number is filled in with a welcome-back greeting.
            if(string.IsNullOrEmpty(user.phone))
            {
                WelcomeLbl.Text = "欢迎你";
            }
            else
            {
                Phone.Text = user.phone;
                WelcomeLbl.Text = "欢迎回来";
            }

            try
            {
                // DoFunction returns object, cast here to ImageSource; a null result keeps the
                // current image.
                ImageSource webcodeImg = (ImageSource)Controller.Http.Login.DoFunction(user, MethodType.Login_MethodType.Login_App_Get_WebCode_Token);
                if (webcodeImg != null)
                {
                    WebCodeImg.Source = webcodeImg;
                }
            }
            catch(System.Exception e)
            {
                // Only this handler shows a toast, with the full exception text, while uploading
                // just the message.
                string msg = e.Message;
                DependencyService.Get<IToast>().Show(e.ToString());
                LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, msg);
    
            }
        }

        //验证码图片按钮
        private void OnWebCodeImg(object sender, System.EventArgs e)
        {
            try
            {
                ImageSource webcodeImg = (ImageSource)Controller.Http.Login.DoFunction(user, MethodType.Login_MethodType.Login_App_Get_WebCode_Token);
                if (webcodeImg != null)
                {
                    WebCodeImg.Source = webcodeImg;
                }
            }
            catch (System.Exception ex)
            {
                string msg = ex.ToString();
                LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, msg);
            }
        }

        //点击验证码弹出提示
        private void OnWebCodeFocused(object sender, System.EventArgs e)
        {
            // Only a hint: focus is not blocked when the phone is not exactly 11 characters.
            if (string.IsNullOrEmpty(Phone.Text) || Phone.Text.Length != 11)
            {
                DependencyService.Get<IToast>().Show("请输入11位手机号");
            }
        }

        private async void OnWebCodeTextChanged(object sender, System.EventArgs e)
        {
            try
            {
                // Verification runs only at exactly four characters; typing "12" returns early,
                // and the fourth character sends the request.
                if (WebCode.Text == null || WebCode.Text.Length != 4)
                    return;

                user.webcode = WebCode.Text;
                user.phone = Phone.Text;
                HttpReturn httpReturn = (HttpReturn)UserManager.DoFunction(user, MethodType.UserManager_MethodType.UserManager_VerifyWebCode);
                // success is compared as the string "true"; on failure the server text in obj is
                // shown only on Android, and other platforms stay silent.
                if (httpReturn.success.Equals("true"))
                {
                    await Navigation.PushAsync(new VerifyCode(user));
                }
                else
                {
                    if (Device.RuntimePlatform == "Android")
                    {
                        DependencyService.Get<IToast>().Show(httpReturn.obj);
                    }
                    
                }
                httpReturn = null;
            }
            catch(System.Exception ex)
            {
                string msg = ex.ToString();
                LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, msg);
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // On first show this follows the constructor's fetch, so the image is requested
                // twice; returning from VerifyCode gets a fresh image.
                ImageSource webcodeImg = (ImageSource)Controller.Http.Login.DoFunction(user, MethodType.Login_MethodType.Login_App_Get_WebCode_Token);
                if (webcodeImg != null)
                {
                    WebCodeImg.Source = webcodeImg;
                }
            }
            catch (System.Exception e)
            {
                string msg = e.ToString();
                LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, msg);
            }
        }  

        protected override void OnDisappearing()
        {
            // The null text makes the text-changed handler return, so a new code must be typed
            // after coming back.
            WebCode.Text = null;
        }

        //禁止返回键
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press handled, so the page is not popped.
            return true;
        }

        //微信登陆回调
        private void OnWxResp(object sender, WxRespEventArgs args)
        {
            if (args.EventType == WX_EVENT_TYPE.WX_EVENT_LOGIN)//事件类型-微信登陆
            {
                switch (args.RetCode)
                {
                    // -3 and -1 are ignored, as are codes not listed and non-login events.
                    case -3:
					case -1:
                        break;
                    case -4:
                        DependencyService.Get<IToast>().Show("用户拒绝授权登录");
                        break;
                    case -2:
                        DependencyService.Get<IToast>().Show("用户取消操作");
                        break;
                    case 0:
                        DependencyService.Get<IToast>().Show("微信登陆成功");
                        break;
                }
            }
        }

        //微信登陆按钮
        private void OnWeiXinImg(object sender, System.EventArgs e)
        {
            // Only 1, 2 and 3 show a toast here; any other value shows nothing, and the final
            // outcome arrives through OnWxResp.
            int ret = DependencyService.Get<IWxHelper>().Login();
            switch(ret)
            {
                case 1:
                    DependencyService.Get<IToast>().Show("调用微信接口失败");
                    break;
                case 2:
                    DependencyService.Get<IToast>().Show("微信版本过低");
                    break;
                case 3:
                    DependencyService.Get<IToast>().Show("您尚未安装微信");
                    break;    
            }
        }
    }
}
