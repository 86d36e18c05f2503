/*
 * Final registration step: it stores the entered height and weight on the shared User, builds a
 * ukey, registers the user through UserManager and, on success, uploads the head image, saves
 * sign, ukey and phone to preferences and opens UserMainPage. The finish button's BindingContext
 * acts as a busy flag against double taps. It is cleared on appearing, on a failed reply and on an
 * exception.
 */
using DorteFen.Model.Entity;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AsNum.XFControls.Services;
using DorteFen.Utils;
using AsNum.XFControls;
using DorteFen.Controller.Http;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegExtInfoThird : ContentPage
    {
        /// <summary>
        /// The User from the earlier steps; this page fills in more fields on the same object and
        /// sends it.
        /// </summary>
        public User user { get; set; }
        public RegExtInfoThird(User user)
        {
            InitializeComponent();

            this.user = user;
        }

        /// <summary>
        /// 上一步按钮执行动作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await this.Navigation.PopAsync();
        }


        async void OnFinishAsync(object sender, EventArgs e)
        {


            // A null context counts as not busy, so the first tap can pass.
            if (this.NextStepBtn.BindingContext == null)
            {
                this.NextStepBtn.BindingContext = false;
            }

            // While a registration is running, further taps return here without doing anything.
            if ((bool)this.NextStepBtn.BindingContext == true)
                return;

            this.NextStepBtn.BindingContext = true;

            user.height = mHeight.Text;
            user.weight = mWeight.Text;

            ICryptUtil cryptUtil = DependencyService.Get<ICryptUtil>();
            // The ukey is the DES encryption of the phone plus the current time text, so each
            // attempt gets a different value.
            user.ukey = cryptUtil.EncryptDES(user.phone + DateTime.Now.ToString(),
                                                 "CHANGEME");

            try
            {
                HttpReturn httpReturn = (HttpReturn)Controller.Http.UserManager.DoFunction(user, MethodType.UserManager_MethodType.UserManager_Register);

                // On success, obj holds the new user id, which is then used as file_id for the
                // head image.
                if (httpReturn.success.Equals("true"))
                {
                    user.id = httpReturn.obj;

                    if(user.sign != null)
                    {
                        App.UserPreferences.SetString("sign", user.sign);
                    }
                    //保存用户图像
                    FileProperty fileProperty = new FileProperty()
                    {
                        file_id = user.id,
                        file_md5 = "",
                        file_ext = "png",
                        file_cont = user.headimg,
                        imageBytes = user.imgbytes
                    };

                    // The upload result replaces httpReturn but is never checked, so navigation
                    // goes ahead even if the upload fails.
                    httpReturn = (HttpReturn)Controller.Http.FileManager.DoFunction(user, fileProperty, MethodType.FileManager_MethodType.FileManager_UserHead);

                    //更新ukey
                    if (user.ukey != null)
                    {
                        App.UserPreferences.SetString("ukey", user.ukey);
                    }

                    //用户名，因为注册完后会自动登陆
                    if(user.phone != null)
                    {
                        App.UserPreferences.SetString("phone", user.phone);
                    }

                    // The busy flag stays true after success and is only cleared when OnAppearing
                    // runs again.
                    await this.Navigation.PushAsync(new UserMainPage(user));
                }
                else
                {
                    DependencyService.Get<IToast>().Show("注册用户信息失败:" + httpReturn.obj, false);
                    // Clearing the flag lets the user tap again to retry.
                    this.NextStepBtn.BindingContext = false;
                }
                
                httpReturn = null;

            }
            catch(Exception ex)
            {
                // The exception message is logged with the user, shown in a toast, and the flag is
                // cleared so the user can retry.
                string errMsg = ex.Message;
                //写入日志
                Controller.Http.LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, errMsg);
                DependencyService.Get<IToast>().Show("注册用户信息失败:" + errMsg, false);
                this.NextStepBtn.BindingContext = false;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Each time the page shows, including after coming back from UserMainPage, the button
            // starts out not busy.
            this.NextStepBtn.BindingContext = false;
        }


    }
}
