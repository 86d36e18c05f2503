/*
 * Shows the user's phone number in masked form and opens the phone-number page for that user. A
 * flag blocks repeat taps until the page appears again, so each visit pushes at most one page.
 */
using Rg.Plugins.Popup.Extensions;
using DorteFen.Model.Entity;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountBindPage : ContentPage
    {
        public bool bAllowClick;
        public User user { set; get; }
        public AccountBindPage(User user)
        {
            InitializeComponent();

            this.user = user;
            this.bAllowClick = true;

            String sPhoneNum = user.phone;
            // Keeps the first three and last four characters and puts "xxxx" between them, so an
            // 11-digit number becomes 3+4+4 characters. A phone shorter than four characters makes
            // Substring throw.
            PhoneNum.Text = sPhoneNum.Substring(0, 3) + "xxxx" + sPhoneNum.Substring(sPhoneNum.Length - 4);
        }

        private async void OnSetPhoneNumAsync(object sender, EventArgs e)
        {
            if (this.bAllowClick)
            {
                // Cleared before the await, so a second tap during the push does nothing.
                this.bAllowClick = false;
                await Navigation.PushAsync(new PhoneNumPage(user));
            }

        }

        //返回
        private async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private void OnWeixinSwitchToggled(object sender, ToggledEventArgs e)
        {

        }

        private void OnWeiboSwitchToggled(object sender, ToggledEventArgs e)
        {

        }

        private void OnQQSwitchToggled(object sender, ToggledEventArgs e)
        {

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on returning from the pushed page, so the button works again.
            this.bAllowClick = true;
        }

    }
}
