/*
 * Popup that edits a user's birthday: OK writes the picked date into the passed-in User, sends it
 * through UserManager, and restores the old value with a toast on failure; either button closes
 * the popup.
 */
using Rg.Plugins.Popup.Services;
using DorteFen.Controller.Event;
using DorteFen.Controller.Http;
using DorteFen.Model.Entity;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteFen.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class BirthdayPage : Rg.Plugins.Popup.Pages.PopupPage
	{
        public User user { get; set; }
        public BirthdayPage (User user)
		{
            InitializeComponent();
            this.user = user;
        }

        async void OK_Clicked(object sender, EventArgs e)
        {
            // On the first tap the button's BindingContext is set to "true" as a flag, so later
            // taps return before anything runs again.
            if (OKBtn.BindingContext == "true") return;
            OKBtn.BindingContext = "true";

            string oldBirthday = user.birthday;
            // The shared user is changed before the request because DoFunction sends that object;
            // 7 March 1990 goes out as "1990-03-07".
            user.birthday = Birthday.Date.ToString("yyyy-MM-dd");
            HttpReturn httpReturn = (HttpReturn)UserManager.DoFunction(user, MethodType.UserManager_MethodType.UserManager_UpdateDetail);
            // Raised after a saved update so listeners receive the changed user; a refused one
            // puts the old birthday back.
            if (httpReturn.success.Equals("true"))
                EventController.GetInstance().FireUserInfoUpdate(this, new UserInfoUpdateEventArgs(user));
            else
            {
                user.birthday = oldBirthday;
                DependencyService.Get<AsNum.XFControls.Services.IToast>().Show("修改生日失败:" + httpReturn.obj, false);
            }

            // The popup closes after success and failure alike.
            await PopupNavigation.PopAsync(true);
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            if (CancelBtn.BindingContext == "true") return;
            CancelBtn.BindingContext = "true";

            await PopupNavigation.PopAsync(true);
        }

    }
}
