/*
 * Shows the signed-in member's profile: name, phone, points, card status, head image and a
 * six-entry menu that opens further pages. The constructor fills the labels from the given User,
 * builds the menu and subscribes to the shared EventController's UserInfoUpdate event. That event
 * swaps in a new User and refreshes the name, phone and head image, and OnDisappearing drops the
 * subscription once the page leaves the stack. Each menu item's Tapped flag and the BindingContext
 * of SetTapped and SetMyInfoTapped act as navigation guards. They are set before a page is pushed
 * and cleared in OnAppearing, so a second tap before returning is ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorteFen.Model.Entity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorteFen.Controller.Event;
using DorteFen.Controller.Http;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]  
    public partial class UserCenterPage : ContentPage
	{
        /// <summary>
        /// The current member; it is replaced by UserInfoUpdate and passed on to the pages this one
        /// opens.
        /// </summary>
        public User user { get; set; }
        /// <summary>
        /// Menu rows bound to MenuItemsListView; each row's Tapped flag is reset in OnAppearing.
        /// </summary>
        public List<UserCenterPageMenuItem> infoList = new List <UserCenterPageMenuItem>();

        public UserCenterPage (User user)
		{
			InitializeComponent ();
            this.user = user;
            username.Text = this.user.nick_name;
            phonenum.Text = this.user.phone;
            integrat.Text = "积分:" + this.user.integral;
            // A month card is checked first, so when both cards are set only the month card is
            // shown.
            if (user.monthCard != null)
            {
                // DateTime.Parse throws on a string it cannot read. TimeSpan.Days truncates toward
                // zero, so expiry 2.5 days ahead gives 2. Expiry 12 hours ago gives 0 and still
                // shows the 0-day text.
                int remainDays = (DateTime.Parse(this.user.monthCard.expire_time) - DateTime.Now).Days;      //与当前时间相差天数
                // When the card expired a day or more ago, RemainDays keeps whatever text it
                // already had.
                if (remainDays >= 0)
                {
                    RemainDays.Text = "剩余" + remainDays + "天";
                }
                CardRank.Text = "已办理月卡";
            }
            else if (user.yearCard != null)
            {
                int remainDays = (DateTime.Parse(this.user.yearCard.expire_time) - DateTime.Now).Days;      //与当前时间相差天数
                if (remainDays >= 0)
                {
                    RemainDays.Text = "剩余" + remainDays + "天";
                }
                CardRank.Text = "已办理年卡";
            }
            else
            {
                RemainDays.Text = "";
                CardRank.Text = "您尚未开始健身";
            }
            // Must run after user is assigned, since it reads the id, sex and head_photo_ext.
            LoadHeadImage();
            // Id picks the page opened in UserCenter_ItemTapped, so a new entry needs a matching
            // case there.
            infoList.Add(new UserCenterPageMenuItem() { Id = 0, Tapped = false, HeadImage = "me_money.png", Title = "我的钱包" });
            infoList.Add(new UserCenterPageMenuItem() { Id = 2, Tapped = false, HeadImage = "me_history.png", Title = "打卡记录" });
            infoList.Add(new UserCenterPageMenuItem() { Id = 3, Tapped = false, HeadImage = "me_invitation.png", Title = "邀请好友" });
            infoList.Add(new UserCenterPageMenuItem() { Id = 4, Tapped = false, HeadImage = "me_guide.png", Title = "用户指南" });
            infoList.Add(new UserCenterPageMenuItem() { Id = 5, Tapped = false, HeadImage = "me_jifen.png", Title = "我的积分" });
            infoList.Add(new UserCenterPageMenuItem() { Id = 6, Tapped = false, HeadImage = "kecheng.png", Title = "我的课程" });
            MenuItemsListView.ItemsSource = infoList;
            // The singleton controller holds this handler, and so this page, until OnDisappearing
            // removes it.
            EventController.GetInstance().UserInfoUpdate += UserInfoUpdate;  //监听用户中心页面的信息更新事件
        }

        /// <summary>
        /// 用户中心头像载入
        /// </summary>
        private void LoadHeadImage()
        {
            // The id is both folder and file name; for id 42 the path ends in
            // /resources/user/42/42.png. With caching off, the image is fetched again each time,
            // so a newly uploaded picture shows.
            string url = RemoteUrl.FileUrl + "/resources/user/" + user.id + "/" + user.id + ".png";
            headImg.Source = new UriImageSource { Uri = new Uri(url), CachingEnabled = false };
            // A member who never uploaded a head image has no head_photo_ext; the default by sex
            // stands in for it.
            if (string.IsNullOrEmpty(user.head_photo_ext))
            {
                // Any other sex value, including null or empty, falls through to the man image.
                // The default is also written to user.headimg, so the User carries it too.
                if (user.sex == "女")
                {
                    headImg.Source = "head_woman.png";
                    user.headimg.Source = "head_woman.png";
                    return;
                }
                headImg.Source = "head_man.png";
                user.headimg.Source = "head_man.png";
            }
        }

        /// <summary>
        /// 监听用户信息更新的方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserInfoUpdate(object sender, UserInfoUpdateEventArgs e)
        {
            // Only name, phone and head image are refreshed here. Points and card labels keep
            // their constructor values, and no default-by-sex image is applied.
            this.user = e.NewUserInfo;
            username.Text = user.nick_name;
            phonenum.Text = user.phone;
            string url = RemoteUrl.FileUrl + "/resources/user/" + user.id + "/" + user.id + ".png";
            headImg.Source = new UriImageSource { Uri = new Uri(url), CachingEnabled = false };
        }

        /// <summary>
        /// 头部回退按钮处理方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// 头部设置按钮处理方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        async void OnSetAsync(object sender, EventArgs e)
        {
            // BindingContext serves as the tapped flag; the null check keeps the bool cast below
            // from throwing before OnAppearing has set it.
            if (SetTapped.BindingContext == null)
            {
                SetTapped.BindingContext = false;            //防止快速点击
            }
            if ((bool)SetTapped.BindingContext)
            {
                return;
            }
            // Set before the push is awaited, so a repeat tap during navigation returns at the
            // check above.
            SetTapped.BindingContext = true;
            await Navigation.PushAsync(new SetAndExitPage(user));
        }

        /// <summary>
        /// 菜单选项选中处理方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void UserCenter_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Selections of any other item type are left as they are.
            if (!(e.SelectedItem is UserCenterPageMenuItem))
            {
                return;
            }
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// 菜单选项点击处理方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void UserCenter_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // as yields null for any other item type, which the check below turns into a no-op.
            UserCenterPageMenuItem mitem = e.Item as UserCenterPageMenuItem;
            if (mitem == null)
            {
                return;
            }
            ((ListView)sender).SelectedItem = null;
            // Every case follows the same guard: return if Tapped is already set, set it, then
            // push. The flag stays set until OnAppearing runs on return.
            switch (mitem.Id)
            {
                case 0://我的钱包
                    if (mitem.Tapped)
                    {
                        return;
                    }
                    mitem.Tapped = true;
                    // The push is started without awaiting it; the flag set just before is what
                    // blocks a second tap.
                    Navigation.PushAsync(new MyWalletPage(user));
                    break;
                case 1://挑战记录                    
                    if (mitem.Tapped)
                    {
                        return;
                    }
                    mitem.Tapped = true;
                    Navigation.PushAsync(new PhysicalRecordPage());
                    break;
                case 2://打卡记录                    
                    if (mitem.Tapped)
                    {
                        return;
                    }
                    mitem.Tapped = true;
                    Navigation.PushAsync(new CardRecordPage(user));//打卡记录
                    break;
                case 3://邀请好友
                    if (mitem.Tapped)
                    {
                        return;
                    }
                    mitem.Tapped = true;
                    Navigation.PushAsync(new InviteFriendPage());
                    break;
                case 4://用户指南
                    if (mitem.Tapped)
                    {
                        return;
                    }
                    mitem.Tapped = true;
                    Navigation.PushAsync(new UserManualPage());
                    break;
                case 5://我的积分
                    if (mitem.Tapped)
                    {
                        return;
                    }
                    mitem.Tapped = true;
                    Navigation.PushAsync(new MyScorePage(user));
                    break;
                case 6://我的课程

                    if (mitem.Tapped)
                    {
                        return;
                    }
                    mitem.Tapped = true;
                    Navigation.PushAsync(new MyClassPage(user));
                    break;
                // Ids without a case do nothing, and their Tapped flag is not touched.
                default:
                    break;
            }
        }

        /// <summary>
        /// 我的信息的点击响应方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        async void SetMyInfoAsync(object sender, EventArgs e)
        {
            // Same guard as OnSetAsync, using SetMyInfoTapped's BindingContext as the flag.
            if (SetMyInfoTapped.BindingContext == null)
            {
                SetMyInfoTapped.BindingContext = false;            //防止快速点击
            }
            if ((bool)SetMyInfoTapped.BindingContext)
            {
                return;
            }
            SetMyInfoTapped.BindingContext = true;
            await Navigation.PushAsync(new MyInfoGridPage(user));
        }

        /// <summary>
        /// 页面再次进入时重置相关功能状态
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on first display and again on return from any pushed page, re-enabling every
            // menu row.
            for (int i = 0; i < infoList.Count; i++)
            {
                infoList[i].Tapped = false;
            }
            // Without these resets the header buttons would stay blocked after the first visit to
            // their pages.
            SetMyInfoTapped.BindingContext = false;          //我的信息处点击状态重置为未点击
            SetTapped.BindingContext = false;               //设置按钮处点击状态重置为未点击            
        }

        protected override void OnDisappearing()
        {
            // A page that has left the navigation stack is gone for good, so the shared controller
            // lets go of it; one only covered by another page keeps its handler.
            if (!Navigation.NavigationStack.Contains(this))
            {
                EventController.GetInstance().UserInfoUpdate -= UserInfoUpdate;
            }
        }

    }
}
