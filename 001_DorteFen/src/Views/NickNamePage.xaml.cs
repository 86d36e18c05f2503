using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorteFen.Model.Entity;
using DorteFen.Controller.Http;
using static DorteFen.Controller.Http.MethodType;
using DorteFen.Controller.Event;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NickNamePage
    {
        public User user { get; set; }

        public NickNamePage(User user)
        {
            InitializeComponent();
            this.user = user;
            NickName.Text = this.user.nick_name;
        }

        private async void OK_Clicked(object sender, EventArgs e)
        {
            // The entered text is written into the shared User object before saving, so it changes
            // even if the server call fails.
            user.nick_name = NickName.Text;
            HttpReturn result = (HttpReturn)UserManager.DoFunction(user, UserManager_MethodType.UserManager_UpdateDetail);
            // Listeners get the same User instance after the save call returns; the popup closes
            // last.
            EventController.GetInstance().FireUserInfoUpdate(this, new UserInfoUpdateEventArgs(user));
            await PopupNavigation.PopAsync(true);
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync(true);
        }
    }
}
