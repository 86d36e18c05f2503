/*
 * A page with back navigation and two share buttons that pass the same URL, title and description
 * to the IWxHelper service. The constructor and OnDisappearing each set a fixed status bar color
 * through INativeHelper, so one color is in place while the page is shown and is replaced when it
 * goes away.
 */
using DorteFen.Utils;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InviteFriendPage : ContentPage
    {
        public InviteFriendPage ()
        {
            InitializeComponent ();

            // When no INativeHelper is registered, the status bar is left unchanged.
            var native = DependencyService.Get<INativeHelper>();
            if (native != null)
            {
                native.SetStatusBarColor(30, 32, 48);
            }
        }

        /// <summary>
        /// 上一步
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            // Pops this page off the navigation stack, returning to the page that pushed it.
            await Navigation.PopAsync();
        }

        /// <summary>
        /// 活动规则
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnRuleOfActivityAsync(object sender, EventArgs e)
        {

        }

        private void OnWeiXinImg(object sender, EventArgs e)
        {
            var wx = DependencyService.Get<IWxHelper>();
            // Identical to the call in OnFriendImg except for the last argument, which is 0 here
            // and 1 there.
            wx.ShareUrl("http://www.fitshare.example", "享健身", "秀身健身，享受人生", null, 0);
        }

        private void OnFriendImg(object sender, EventArgs e)
        {
            var wx = DependencyService.Get<IWxHelper>();
            wx.ShareUrl("http://www.fitshare.example", "享健身", "秀身健身，享受人生", null, 1);
        }

        protected override void OnDisappearing()
        {
            var native = DependencyService.Get<INativeHelper>();
            if (native != null)
            {
                // Sets a different color from the constructor's before the base handler runs.
                native.SetStatusBarColor(53, 74, 86);
            }
            base.OnDisappearing();
        }
    }

}
