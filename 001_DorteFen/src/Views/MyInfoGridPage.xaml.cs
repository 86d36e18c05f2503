/*
 * Shows and edits a User's profile: nickname, avatar, sex, phone, birthday and city. The
 * constructor fills the controls through InitializeMyInfo and subscribes to the EventController
 * singleton's UserInfoUpdate, whose handler swaps in the new user and refills them. Leaving by the
 * back button or the previous-step handler fires that same event with the current user, so other
 * listeners receive the edits. Avatar and birthday changes are saved to the server at once, while
 * nickname, phone and city are edited on pages handed this user. SetHeadImgTapped.BindingContext
 * doubles as a bool flag that OnAppearing resets and the avatar handler sets.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using Rg.Plugins.Popup.Extensions;
using DorteFen.Controller.Event;
using DorteFen.Controller.Http;
using DorteFen.Model.Entity;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.ImagePicker;
using Xamarin.Forms.Xaml;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyInfoGridPage : ContentPage
    {
        private IImagePickerService _imagePickerService;
        public User user { get; set; }
        public MyInfoGridPage(User user)
        {
            _imagePickerService = DependencyService.Get<IImagePickerService>();
            InitializeComponent();
            this.user = user;
            // Cleared here and refilled in InitializeMyInfo only when the user has no uploaded
            // avatar, with the default image for their sex; with an uploaded avatar it stays null.
            user.headimg.Source = null;
            InitializeMyInfo();
            // The handler is removed only in OnDisappearing, once the page has left the navigation
            // stack.
            EventController.GetInstance().UserInfoUpdate += UserInfoUpdate;
        }

        private void InitializeMyInfo()
        {
            // Any exception, such as an unparsable birthday, is logged and ends the filling, so
            // controls after the failing line keep their old values.
            try
            {
                nickname.Text = user.nick_name;

                // For user id 42 this gives FileUrl + "/resources/user/42/42.png". Caching is off
                // so a freshly uploaded avatar is fetched again, not served from cache. A user
                // without an uploaded avatar (no head_photo_ext) gets the default by sex below.
                string remote_url = RemoteUrl.FileUrl + "/resources/user/" + user.id + "/" + user.id + ".png";
                headImg.Source = string.IsNullOrEmpty(user.head_photo_ext) ? null : new UriImageSource
                {
                    Uri = new Uri(remote_url),
                    CachingEnabled = false,
                };

                if (headImg.Source == null)
                {
                    if (user.sex == "女")
                    {
                        headImg.Source = "head_woman.png";
                        user.headimg.Source = "head_woman.png";
                        sex.Text = user.sex;
                    }
                    else
                    {
                        headImg.Source = "head_man.png";
                        user.headimg.Source = "head_man.png";
                        sex.Text = user.sex;
                    }
                }
                else
                {
                    sex.Text = user.sex;
                }

                phone.Text = user.phone;

                // The birthday is normalised to yyyy-MM-dd: an empty one becomes DateTime.MinValue
                // and is stored as "0001-01-01", while a parsable value such as "2000/5/3" is
                // stored as "2000-05-03".
                if (string.IsNullOrEmpty(user.birthday))
                {
                    birthday.Date = DateTime.MinValue;
                    user.birthday = DateTime.MinValue.ToString("yyyy-MM-dd");
                }
                else
                {
                    birthday.Date = Convert.ToDateTime(user.birthday);
                    user.birthday = Convert.ToDateTime(user.birthday).ToString("yyyy-MM-dd");
                }

                address.Text = user.city;
            }
            catch (Exception e)
            {
                string log = e.ToString();
                LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, log);
            }
        }

        private void UserInfoUpdate(object sender, UserInfoUpdateEventArgs e)
        {
            // Replacing the reference means later edits, and the event fired on leaving, use the
            // new user.
            user = e.NewUserInfo;
            InitializeMyInfo();
        }

        private async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            // Fired before popping, so listeners get the user with this page's edits.
            EventController.GetInstance().FireUserInfoUpdate(this, new UserInfoUpdateEventArgs(user));
            await Navigation.PopAsync();
        }

        private async void OnSetHeadImgAsync(object sender, EventArgs e)
        {
            // The flag is still null when the avatar is tapped before OnAppearing has set it.
            if (SetHeadImgTapped.BindingContext == null)
            {
                SetHeadImgTapped.BindingContext = false;
            }
            if ((bool)SetHeadImgTapped.BindingContext == false)
            {
                // Set before the picker is awaited, so further taps are ignored until OnAppearing
                // resets it to false.
                SetHeadImgTapped.BindingContext = true;
                ImageSource imageSource = await _imagePickerService.PickImageAsync();
                if (imageSource != null)
                {
                    // The picked image is shown at once, even if the upload below fails.
                    headImg.Source = imageSource;

                    FileProperty file = new FileProperty();
                    // Using the user id as the file id matches the path InitializeMyInfo loads the
                    // avatar from, resources/user/{id}/{id}.png.
                    file.file_id = user.id;
                    file.file_md5 = "";
                    file.file_ext = "png";
                    file.file_cont.Source = imageSource;
                    file.imageBytes = _imagePickerService.ImageBytes;
                    // A stored avatar is the user's from now on, also for pages opened later.
                    if (((HttpReturn)FileManager.DoFunction(user, file, MethodType.FileManager_MethodType.FileManager_UserHead)).success.Equals("true"))
                        user.head_photo_ext = file.file_ext;
                }
            }

        }

        private async void OnSetNickNameAsync(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new NickNamePage(user));
        }

        private async Task OnSetPhoneNumAsync(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new PhoneNumPage(user));
        }

        private void OnSetBirthday(object sender, EventArgs e)
        {

        }

        private void OnSetBirthdayAsync(object sender, DateChangedEventArgs e)
        {
            // The birthday is saved to the server on every date selection, not when leaving the
            // page. A refused save keeps the old birthday in the shared user.
            string oldBirthday = user.birthday;
            // Uses the same yyyy-MM-dd form that InitializeMyInfo stores.
            user.birthday = birthday.Date.ToString("yyyy-MM-dd");
            HttpReturn http_ret = (HttpReturn)UserManager.DoFunction(user, MethodType.UserManager_MethodType.UserManager_UpdateDetail);
            if (!http_ret.success.Equals("true"))
            {
                user.birthday = oldBirthday;
                DependencyService.Get<AsNum.XFControls.Services.IToast>().Show("修改生日失败:" + http_ret.obj, false);
            }
        }

        private async void OnSetCityAsync(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new CityPage(user));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SetHeadImgTapped.BindingContext = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Once the page has left its navigation for good it stops listening, so the singleton
            // no longer keeps it alive or refills it.
            if (!Navigation.NavigationStack.Contains(this)) EventController.GetInstance().UserInfoUpdate -= UserInfoUpdate;
        }

        protected override bool OnBackButtonPressed()
        {
            // Fires the same event as the previous-step handler, so the hardware back button also
            // passes on the edits before the base handling runs.
            EventController.GetInstance().FireUserInfoUpdate(this, new UserInfoUpdateEventArgs(user));
            return base.OnBackButtonPressed();
        }
    }
}
