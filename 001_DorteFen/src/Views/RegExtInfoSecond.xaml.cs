/*
 * Second registration step: the user chooses a sex by tapping one of two pictures and picks a
 * birth date, then the same User object is passed on to the next page. The Next button's
 * BindingContext serves as a busy flag, so repeated taps cannot push the page twice.
 */
using System;
using System.Threading.Tasks;
using XLabs.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorteFen.Model.Entity;
using AsNum.XFControls.Services;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegExtInfoSecond : ContentPage
    {
        public User user { get; set; }
        public RegExtInfoSecond(User user)
        {
            InitializeComponent();
            // Moves the picker's initial date back 16 years, clear of the 14-year minimum checked
            // before moving on.
            birthday.Date = birthday.Date.AddYears(-16);
            this.user = user;

        }

        private void OnManImgTapped(object sender, EventArgs e)
        {
            // Both pictures are set so that only the chosen one shows its selected state.
            manImage.Source = "man_on.png"; 
            womanImage.Source = "woman_off.png";

            user.sex = "男";
        }

        private void OnWomanImgTapped(object sender, EventArgs e)
        {
            manImage.Source = "man_off.png";
            womanImage.Source = "woman_on.png";

            user.sex = "女";
        }

        private async void OnNextStepAsync(object sender, EventArgs e){
            if (NextStepBtn.BindingContext == null)
            {
                NextStepBtn.BindingContext = false;
            }
            // True means an earlier tap is still in progress, so this tap is ignored.
            if ((bool)NextStepBtn.BindingContext == true)
            {
                return;
            }
            NextStepBtn.BindingContext = true;
            // sex stays null (or "") until a picture is tapped.
            if(string.IsNullOrEmpty(user.sex)){
                DependencyService.Get<AsNum.XFControls.Services.IToast>().Show("请选择性别!", false);
                NextStepBtn.BindingContext = false;
                return;
            }
            // Refused until the 14th birthday: in December 2024 a birth date of 31 December 2010
            // is still 13.
            if(birthday.Date.AddYears(14)>DateTime.Now.Date){
                DependencyService.Get<AsNum.XFControls.Services.IToast>().Show("暂不对未满14周岁人群提供服务!", false);
                NextStepBtn.BindingContext = false;
                return;
            }
            // Zero-padded year-month-day text, the form the User object carries onward.
            user.birthday = birthday.Date.ToString("yyyy-MM-dd");
            await Navigation.PushAsync(new RegExtInfoThird(user));
        }

        private async void OnPreviousStepAsync(object sender, EventArgs e)
{
    await Navigation.PopAsync();
}

        protected override void OnAppearing(){
            base.OnAppearing();
            // A successful step never clears the busy flag, so it is reset here when the page is
            // shown again.
            NextStepBtn.BindingContext = false;
        }
    }
}
