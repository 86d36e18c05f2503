/*
 * A Xamarin.Forms page that shows customer-service documents in an embedded web view and opens
 * feedback and service pages. Each of the five tab handlers points Browser at one document and
 * repaints all five tab buttons so that only the chosen one is highlighted. The two feedback
 * handlers use their image's BindingContext as a boolean "already opening" flag. OnAppearing
 * clears that flag each time the page shows again, so the buttons work again after returning. The
 * User given to the constructor is passed on to both feedback pages.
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
	public partial class CustomerServicePage : ContentPage
	{
        /// <summary>
        /// Kept only to pass to QFeedbackPage and PFeedbackPage when they are opened.
        /// </summary>
        public User user { get; set; }
		public CustomerServicePage (User user)
		{
			InitializeComponent ();
            this.user = user;
            // The buy-card and relevant-rules tabs start hidden, and nothing in this class makes
            // them visible again.
            btnBuyCardRules.IsVisible = false;
            btnRelevantRules.IsVisible = false;
            // Starts on the same document that OnChargeRules loads, so charge rules is the default
            // tab.
            Browser.Source = "http://www.fitness-club.example/portal/html/shoufeiguize.html";
		}

        private async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await this.Navigation.PopAsync();
        }

        /// <summary>
        /// Every tab handler follows one pattern: its own tab gets background #7391b3 with a white
        /// label, and the other four get #e6e6e6 with #969696 text. Adding or removing a tab means
        /// changing all five handlers.
        /// </summary>
        void OnChargeRules(object sender, EventArgs e)
        {
            try
            {
                Browser.Source = "http://www.fitness-club.example/portal/html/shoufeiguize.html";
                btnChargeRules.BackgroundColor = Color.FromHex("#7391b3");
                lbChargeRules.TextColor = Color.White;
                btnBuyCardRules.BackgroundColor = Color.FromHex("#e6e6e6");
                lbBuyCardRules.TextColor = Color.FromHex("#969696");
                btnUserProtocol.BackgroundColor = Color.FromHex("#e6e6e6");
                lbUserProtocol.TextColor = Color.FromHex("#969696");
                btnAboutUs.BackgroundColor = Color.FromHex("#e6e6e6");
                lbAboutUs.TextColor = Color.FromHex("#969696");
                btnRelevantRules.BackgroundColor = Color.FromHex("#e6e6e6");
                lbRelevantRules.TextColor = Color.FromHex("#969696");
            }
            catch (Exception ex)
            {
                string messageState = ex.ToString();
            }
            
        }
        void OnBuyCardRules(object sender, EventArgs e)
        {
            Browser.Source = "http://www.fitness-club.example/portal/html/bankaguiding.html";
            btnChargeRules.BackgroundColor = Color.FromHex("#e6e6e6");
            lbChargeRules.TextColor = Color.FromHex("#969696");
            btnBuyCardRules.BackgroundColor = Color.FromHex("#7391b3");
            lbBuyCardRules.TextColor = Color.White;
            btnUserProtocol.BackgroundColor = Color.FromHex("#e6e6e6");
            lbUserProtocol.TextColor = Color.FromHex("#969696");
            btnAboutUs.BackgroundColor = Color.FromHex("#e6e6e6");
            lbAboutUs.TextColor = Color.FromHex("#969696");
            btnRelevantRules.BackgroundColor = Color.FromHex("#e6e6e6");
            lbRelevantRules.TextColor = Color.FromHex("#969696");
        }
        void OnUserProtocol(object sender, EventArgs e)
        {
            Browser.Source = "http://www.fitness-club.example/portal/html/yonghuxieyi.html";
            btnChargeRules.BackgroundColor = Color.FromHex("#e6e6e6");
            lbChargeRules.TextColor = Color.FromHex("#969696");
            btnBuyCardRules.BackgroundColor = Color.FromHex("#e6e6e6");
            lbBuyCardRules.TextColor = Color.FromHex("#969696");
            btnUserProtocol.BackgroundColor = Color.FromHex("#7391b3");
            lbUserProtocol.TextColor = Color.White;
            btnAboutUs.BackgroundColor = Color.FromHex("#e6e6e6");
            lbAboutUs.TextColor = Color.FromHex("#969696");
            btnRelevantRules.BackgroundColor = Color.FromHex("#e6e6e6");
            lbRelevantRules.TextColor = Color.FromHex("#969696");
        }
        void OnlbAboutUs(object sender, EventArgs e)
        {
            // Unlike the other tabs, this one loads the site root instead of a page under
            // portal/html.
            Browser.Source = "http://www.fitness-club.example/";//关于我们
            btnChargeRules.BackgroundColor = Color.FromHex("#e6e6e6");
            lbChargeRules.TextColor = Color.FromHex("#969696");
            btnBuyCardRules.BackgroundColor = Color.FromHex("#e6e6e6");
            lbBuyCardRules.TextColor = Color.FromHex("#969696");
            btnUserProtocol.BackgroundColor = Color.FromHex("#e6e6e6");
            lbUserProtocol.TextColor = Color.FromHex("#969696");
            btnAboutUs.BackgroundColor = Color.FromHex("#7391b3");
            lbAboutUs.TextColor = Color.White;
            btnRelevantRules.BackgroundColor = Color.FromHex("#e6e6e6");
            lbRelevantRules.TextColor = Color.FromHex("#969696");
        }
        void OnRelevantRules(object sender, EventArgs e)
        {
            Browser.Source = "http://www.fitness-club.example/portal/html/xiangguanguiding.html";
            btnChargeRules.BackgroundColor = Color.FromHex("#e6e6e6");
            lbChargeRules.TextColor = Color.FromHex("#969696");
            btnBuyCardRules.BackgroundColor = Color.FromHex("#e6e6e6");
            lbBuyCardRules.TextColor = Color.FromHex("#969696");
            btnUserProtocol.BackgroundColor = Color.FromHex("#e6e6e6");
            lbUserProtocol.TextColor = Color.FromHex("#969696");
            btnAboutUs.BackgroundColor = Color.FromHex("#e6e6e6");
            lbAboutUs.TextColor = Color.FromHex("#969696");
            btnRelevantRules.BackgroundColor = Color.FromHex("#7391b3");
            lbRelevantRules.TextColor = Color.White;
        }

        /// <summary>
        /// BindingContext works as a guard against double navigation. A null value counts as false.
        /// The flag is set to true before the push is awaited. For two quick taps, the first sets
        /// true and pushes, and the second sees true and returns, so only one QFeedbackPage is
        /// opened.
        /// </summary>
        private async void OnQFeedbackAsync(object sender, EventArgs e)
        {
            if (QFeedbackImg.BindingContext == null)
            {
                QFeedbackImg.BindingContext = false;
            }
            if ((bool)QFeedbackImg.BindingContext)
            {
                return;
            }
            QFeedbackImg.BindingContext = true;
            await this.Navigation.PushAsync(new QFeedbackPage(user));
        }

        void OnPFeedbackAsync(object sender, EventArgs e)
        {
            if (PFeedbackImg.BindingContext == null)
            {
                PFeedbackImg.BindingContext = false;
            }
            if ((bool)PFeedbackImg.BindingContext)
            {
                return;
            }
            PFeedbackImg.BindingContext = true;
            // The push is not awaited, but the flag was already set on the line above, so repeated
            // taps are still ignored until OnAppearing resets it.
            this.Navigation.PushAsync(new PFeedbackPage(user));
        }
        private async void OnOServiceAsync(object sender, EventArgs e)
        {
            // The page is shown as a popup through Rg.Plugins.Popup instead of being pushed onto
            // the navigation stack. It has no tap guard like the feedback handlers.
            await this.Navigation.PushPopupAsync(new OServicePage());
        }
        void webOnNavigating(object sender, WebNavigatingEventArgs e)
        {

        }
        void webOnEndNavigating(object sender, WebNavigatedEventArgs e)
        {

        }
		protected override void OnDisappearing ()
		{

		}
        /// <summary>
        /// This runs again when a pushed feedback page is popped. Setting the flags back to false
        /// here lets the feedback buttons open their pages again.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            QFeedbackImg.BindingContext = false;
            PFeedbackImg.BindingContext = false;
            OServiceImg.BindingContext = false;
        }
    }
}
