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
            // The entered text is written into the shared User object before saving, and the old
            // name is put back if the server call fails.
            string oldNickName = user.nick_name;
            user.nick_name = NickName.Text;
            HttpReturn result = (HttpReturn)UserManager.DoFunction(user, UserManager_MethodType.UserManager_UpdateDetail);
            // Listeners get the same User instance after a saved call returns; the popup closes
            // last.
            if (result.success.Equals("true"))
                EventController.GetInstance().FireUserInfoUpdate(this, new UserInfoUpdateEventArgs(user));
            else
            {
                user.nick_name = oldNickName;
                DependencyService.Get<AsNum.XFControls.Services.IToast>().Show("修改昵称失败:" + result.obj, false);
            }
            await PopupNavigation.PopAsync(true);
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync(true);
        }
    }
}
