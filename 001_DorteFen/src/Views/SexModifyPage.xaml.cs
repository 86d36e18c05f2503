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
        string sex;
        public SexModifyPage(User user)
        {
            InitializeComponent();
            this.user = user;
            sex = user.sex;
            // The XAML starts with the man image checked; a stored female value checks the woman.
            if (sex == "女") womanImage.Checked = true;
        }

        private void OnManImgTapped(object sender, System.EventArgs e)
        {
            if (!manImage.Checked) return;
            // Both boxes are set explicitly so that exactly one stays checked.
            manImage.Checked = true;
            womanImage.Checked = false;
            // The choice is kept here and written to the shared user record only by OK.
            sex = "男";
        }

        private void OnWomanImgTapped(object sender, System.EventArgs e)
        {
            if (!womanImage.Checked) return;
            manImage.Checked = false;
            womanImage.Checked = true;
            sex = "女";
        }

        async void OK_Clicked(object sender, System.EventArgs e)
        {
            user.sex = sex;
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
