/*
 * Collects a nickname and an optional avatar for the passed-in User during registration, then
 * pushes the second step page with that same User. The next button's BindingContext doubles as a
 * busy flag, which is cleared whenever the page appears.
 */
using LeoJHarris.EnhancedEntry.Plugin.Abstractions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.ImagePicker;
using Xamarin.Forms.Xaml;
using DorteFen.Model.Entity;
using ImageCircle.Forms.Plugin.Abstractions;
using DorteFen.Behaviors;
using AsNum.XFControls;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegExtInfoFirst : ContentPage
    {
        private IImagePickerService _imagePickerService;
        public RegExtInfoFirst(User user)
        {
            _imagePickerService = DependencyService.Get<IImagePickerService>();
            InitializeComponent();
            this.user = user;
        }

        public User user { get; set; }

        /// <summary>
        /// 下一步操作
        /// </summary>
        private async void OnNextStepAsync(object sender, System.EventArgs e)
        {
            // A null context is treated as not busy, so the bool cast below cannot fail.
            if (NextStepBtn.BindingContext == null)
            {
                NextStepBtn.BindingContext = false;
            }

            // Ignores repeated taps; after a successful push the flag stays true until OnAppearing
            // clears it when the page shows again.
            if ((bool)NextStepBtn.BindingContext)
            {
                return;
            }

            NextStepBtn.BindingContext = true;

            // Accepts 4 to 30 characters inclusive, so "abc" is rejected and the flag is released
            // for another try.
            if (string.IsNullOrEmpty(UserName.Text) || UserName.Text.Length < 4 || UserName.Text.Length > 30)
            {
                DependencyService.Get<AsNum.XFControls.Services.IToast>().Show("用户昵称必须限制在4-30个字符", false);
                NextStepBtn.BindingContext = false;
                return;
            }

            this.user.nick_name = UserName.Text;
            this.user.headimg = UserHeadImg;
            await Navigation.PushAsync(new RegExtInfoSecond(this.user));
        }

        /// <summary>
        /// 头像上传操作
        /// </summary>
        private async void OnUserHeadImg(object sender, System.EventArgs e)
        {
            var selectImage = await _imagePickerService.PickImageAsync();
            // A cancelled pick returns null and leaves the current image and bytes untouched.
            if (selectImage != null)
            {
                UserHeadImg.Source = selectImage;
                user.imgbytes = _imagePickerService.ImageBytes;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            NextStepBtn.BindingContext = false;
        }

        protected override void OnDisappearing()
        {
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, keeping the user on this step.
            return true;
        }
    }
}
