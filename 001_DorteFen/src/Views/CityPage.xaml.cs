/*
 * A popup that edits a user's city. The constructor fills the City entry from the user. OK stores
 * the typed text on the user and sends it through the UserManager update-detail call. On success
 * it fires the user-info update event; on failure it shows a toast with the returned obj. Either
 * way the popup then closes. Both buttons ignore repeat taps by marking their own BindingContext.
 */
namespace DorteFen.Views {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class CityPage : global::Rg.Plugins.Popup.Pages.PopupPage {

        public global::DorteFen.Model.Entity.User user { get; set; }

        public CityPage (global::DorteFen.Model.Entity.User user)
        {
            InitializeComponent ();
            this.user = user;
            this.City.Text = user.city;
        }
            
        async void OK_Clicked (object sender, System.EventArgs e) {
            if (this.OKBtn.BindingContext == (object)"true") {
                return;
            }
            this.OKBtn.BindingContext = "true";

            // The city is set before the update and the event so both carry the new value, and the
            // dialog closes only afterwards. A refused update puts the old city back instead.
            string oldCity = this.user.city;
            this.user.city = this.City.Text;
            // This call is not awaited, so the popup stays open until it returns.
            var httpRetrun=(Model.Entity.HttpReturn)Controller.Http.UserManager.DoFunction(this.user, Controller.Http.MethodType.UserManager_MethodType.UserManager_UpdateDetail);

            if (httpRetrun.success.Equals("true"))
                Controller.Event.EventController.GetInstance().FireUserInfoUpdate(this, new Controller.Event.UserInfoUpdateEventArgs(this.user));
            else {
                this.user.city = oldCity;
                global::Xamarin.Forms.DependencyService.Get<global::AsNum.XFControls.Services.IToast>().Show("修改城市失败:" + httpRetrun.obj, false);
            }

            // This runs whether or not the update succeeded.
            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
        }

        async void Cancel_Clicked (object sender, System.EventArgs e) {
            // This uses the same literal-marker guard as OK, so a second tap cannot pop a second
            // page.
            if (this.CancelBtn.BindingContext == (object)"true"){
                return;
            }
            this.CancelBtn.BindingContext = "true";

            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
        }
    }
}
