using AsNum.XFControls;
using DorteFen.Controller.Event;
using DorteFen.Model.Entity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SexModifyPage
    {
        public User user { get; set; }
        public SexModifyPage(User user)
        {
            InitializeComponent();
            this.user = user;
        }

        private void OnManImgTapped(object sender, System.EventArgs e)
        {
            // Both boxes are set explicitly so that exactly one stays checked. The XAML starts
            // with the man image checked, whatever the user's stored value.
            manImage.Checked = true;
            womanImage.Checked = false;
            // This writes to the shared user record at tap time, before OK is pressed.
            user.sex = "男";
        }

        private void OnWomanImgTapped(object sender, System.EventArgs e)
        {
            manImage.Checked = false;
            womanImage.Checked = true;
            user.sex = "女";
        }

        async void OK_Clicked(object sender, System.EventArgs e)
        {
            // Listeners get the same user instance and are notified before the pop-up closes.
            EventController.GetInstance().FireUserInfoUpdate(this, new UserInfoUpdateEventArgs(user));
            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
        }

        async void Cancel_Clicked(object sender, System.EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
        }
    }
}
