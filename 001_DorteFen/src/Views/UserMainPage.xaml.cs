/*
 * Drives the signed-in member's main map screen. The constructor marks the session logged in and
 * subscribes to the shared event controller's marker and route events. It then reloads the
 * member's detail and first month and year cards, and picks the card badge, remaining days and
 * banners. MarkerCheck and the price-mode taps then swap the gym panel and the two banners, while
 * the price and refresh taps forward events to the map through its handler. Navigation taps use
 * each control's BindingContext as a busy flag that OnAppearing clears, and the page consumes the
 * back button.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AsNum.XFControls;

using DorteFen.Controller.Http;
using DorteFen.Controller.Event;
using DorteFen.Model.Entity;
using Newtonsoft.Json;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserMainPage : ContentPage
    {
        /// <summary>
        /// Holds the detail from the last successful marker fetch, and GymDetailsAsync passes it
        /// on. A failed fetch leaves the earlier value in place.
        /// </summary>
        public GymDetail gymDetail
        {
            get;
            set;
        }
        /// <summary>
        /// Starts as the constructor argument and is replaced by the server copy when the detail
        /// fetch succeeds. The cards are then attached to whichever object is current.
        /// </summary>
        public User user
        {
            get;
            set;
        }

        public UserMainPage(User user)
        {

            InitializeComponent();
            try
            {
                this.user = user;

                // The flag is set on the object passed in and written to app preferences under
                // "login" before the detail reload, so it is stored even if a later step throws.
                this.user.login = "log_sucess";
                App.UserPreferences.SetString("login",this.user.login);

                // Subscribing to the singleton lets MarkerCheck and RouteUpdate run whenever the
                // shared controller raises those events.
                EventController.GetInstance().MarkerCheck += MarkerCheck;
                EventController.GetInstance().RouteUpdate += RouteUpdate;
                // Runs synchronously inside the constructor. A success string other than "true"
                // keeps the user that was passed in.
                HttpReturn httpReturn = (HttpReturn)UserManager.DoFunction(this.user, MethodType.UserManager_MethodType.UserManager_GetDetail);
                if (httpReturn.success.Equals("true"))
                {
                    JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
                    // With nulls ignored, null JSON fields are skipped and the matching properties
                    // keep their defaults on the new object.
                    jsonSettings.NullValueHandling = NullValueHandling.Ignore;
                    this.user = JsonConvert.DeserializeObject<User>(httpReturn.obj, jsonSettings);
                }
                // Only the first card of each list is used. A null or empty result leaves the card
                // field as it came with the current user object.
                List<MonthCard> monthCards = (List<MonthCard>)MonthCardManager.SearchAllMonthCard(this.user);
                if (monthCards != null && monthCards.Count > 0)
                {
                    this.user.monthCard = monthCards[0];
                }
                List<YearCard> yearCards = (List<YearCard>)YearCardManager.SearchYearCard(this.user);
                if (yearCards != null && yearCards.Count > 0)
                {
                    this.user.yearCard = yearCards[0];
                }
                // The map receives the final user, with any cards attached.
                map.user = this.user;
                // With no card at all the top banner is shown; otherwise only the badge and
                // remaining-days text are set.
                if (this.user.monthCard == null && this.user.yearCard == null)
                {
                    topBtn.IsVisible = true;
                }
                else
                {
                    if (this.user.monthCard != null)
                    {
                        CardRank.Source = Xamarin.Forms.ImageSource.FromFile("vip_gold.png");
                        // TimeSpan.Days truncates toward zero, so an expiry 10.6 days ahead shows
                        // "10", while one 0.4 days ahead or any past date shows "0".
                        // DateTime.Parse reads the string with the current culture.
                        RemainDays.Text = (DateTime.Parse(this.user.monthCard.expire_time) - DateTime.Now).Days > 0 ? (DateTime.Parse(this.user.monthCard.expire_time) - DateTime.Now).Days.ToString() : "0";
                    }
                    // Checked after the month card, so a member holding both ends with the diamond
                    // badge and the year card's days.
                    if (this.user.yearCard != null)
                    {
                        CardRank.Source = Xamarin.Forms.ImageSource.FromFile("vip_diamonds.png");
                        RemainDays.Text = (DateTime.Parse(this.user.yearCard.expire_time) - DateTime.Now).Days > 0 ? (DateTime.Parse(this.user.yearCard.expire_time) - DateTime.Now).Days.ToString() : "0";
                    }
                }
                // The gym panel starts hidden until a marker is selected.
                topPanel.IsVisible = false;
            }
            catch (Exception e)
            {
                // Any failure, such as a bad cast or an unparsable expiry, is logged with
                // whichever user object is current. The page still opens with the steps completed
                // so far.
                string reson = e.Message;
                LogManager.UploadLog(this.user, LogLevel.Log_Level.ERROR, reson);
            }
        }

        /// <summary>
        /// Selecting a marker fetches that gym's detail and, once it has it, shows the panel while
        /// hiding both banners. Deselecting hides the panel and brings back the banner for the
        /// active price mode.
        /// </summary>
        public void MarkerCheck(object sender, MarkerCheckEventArgs arg)
        {
            try
            {
                if (arg.Checked)
                {
                    // The request carries the selected marker's ukey and a fixed method value of
                    // 4.
                    Dictionary<string, string> id = new Dictionary<string, string>();
                    id.Add("method", 4.ToString());
                    id.Add("ukey", arg.Ukey);
                    HttpReturn httpReturn = (HttpReturn)GymManager.DoFunction(id, MethodType.GymManager_MethodType.GymManager_GetDetail);
                    if (httpReturn.success.Equals("true"))
                    {
                        JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
                        jsonSettings.NullValueHandling = NullValueHandling.Ignore;
                        gymDetail = JsonConvert.DeserializeObject<GymDetail>(httpReturn.obj, jsonSettings);
                    }
                    // A member without either card gets the request-card image and the no-card
                    // layout instead of remaining days.
                    if(user.monthCard == null && user.yearCard == null)
                    {
                        CardRank.Source = "requestcard.png";
                        RemainDaysLayout.IsVisible = false;
                        NoCardLayout.IsVisible = true;
                    }
                    else
                    {
                        // The badge the constructor chose for the member's card stays.
                        RemainDaysLayout.IsVisible = true;
                        NoCardLayout.IsVisible = false;
                    }
                    // Without the tapped gym's detail the panel stays shut, so its details button
                    // never opens another gym.
                    topPanel.IsVisible = httpReturn.success.Equals("true");
                    // Both banners hide on every selection, whether or not the fetch succeeded.
                    topBtn.IsVisible = false;
                    topMonthBtn.IsVisible = false;
                }
                else
                {
                    topPanel.IsVisible = false;
                    // Deselection restores the banner for whichever price image is checked. If
                    // neither is checked, both banners stay hidden.
                    if (perImage.Checked)
                    {
                        topBtn.IsVisible = true;
                        topMonthBtn.IsVisible = false;
                    }
                    if (monthImage.Checked)
                    {
                        topBtn.IsVisible = false;
                        // As on switching to monthly prices: only a member without a month card.
                        topMonthBtn.IsVisible = user.monthCard == null;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors such as a null reply are logged instead of being thrown back to the event
                // raiser.
                string reson = e.Message;
                LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, reson);
            }
        }

        public void RouteUpdate(object sender, RouteUpdateEventArgs arg)
        {
            
            try
            {
                // Distance and duration are shown with their default ToString formatting, in
                // whatever units the event supplies.
                RemainDistance.Text = arg.Distance.ToString();
                RemainTime.Text = arg.Duration.ToString();
            }
            catch (Exception e)
            {
                string reson = e.Message;
                LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, reson);
            }
        }

        async void OnUserCenterTapped(object sender, EventArgs e)
        {
            // BindingContext doubles as a busy flag. A null value on the first tap counts as
            // false, and a true flag drops the tap. Setting it true before the await stops a quick
            // second tap from pushing a second page, and OnAppearing resets it when this page
            // shows again.
            if(UserCenterBtn.BindingContext == null)
            {
                UserCenterBtn.BindingContext = false;
            }
            if ((bool)UserCenterBtn.BindingContext)
            {
                return;
            }
            UserCenterBtn.BindingContext = true;
            await Navigation.PushAsync(new UserCenterPage(this.user));
        }

        async void OnInfoClicked(object sender, EventArgs e)
        {
            // Same busy-flag guard as the user-center tap.
            if (InfoBtn.BindingContext == null)
            {
                InfoBtn.BindingContext = false;
            }
            if ((bool)InfoBtn.BindingContext)
            {
                return;
            }
            InfoBtn.BindingContext = true;
            await Navigation.PushAsync(new NewInfoPage());
        }
        async void OnSearchClicked(object sender, EventArgs e)
        {
            // Same busy-flag guard, here for the search page.
            if (SearchBtn.BindingContext == null)
            {
                SearchBtn.BindingContext = false;
            }
            if ((bool)SearchBtn.BindingContext)
            {
                return;
            }
            SearchBtn.BindingContext = true;
            await Navigation.PushAsync(new SearchPage());
        }

        void OnPerImgTapped(object sender, EventArgs e)
        {
            // The handler runs only when perImage reports checked. The two Checked assignments
            // below then keep exactly one price image selected.
            if (!perImage.Checked) return;
            try
            {
                // With the gym panel open both banners stay hidden; otherwise the per-price banner
                // shows.
                if (topPanel.IsVisible)
                {
                    topBtn.IsVisible = false;
                    topMonthBtn.IsVisible = false;
                }
                else
                {
                    topBtn.IsVisible = true;
                    topMonthBtn.IsVisible = false;
                }
                perImage.Checked = true;
                monthImage.Checked = false;
                // The null check makes the event a no-op when nothing has set the map's handler.
                if (map.MapEventHandler != null)
                {
                    map.MapEventHandler(this, new MapPageManageEventArgs(MAP_PAGE_EVENTS.PER_PRICE_CLICK));
                }
            }
            catch (Exception reason)
            {
                string code = reason.Message;
                LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, code);
            }

        }
        void OnMonthImgTapped(object sender, EventArgs e)
        {
            // Mirrors the per-price tap for the monthly mode.
            if (!monthImage.Checked) return;
            try
            {
                if (topPanel.IsVisible)
                {
                    topBtn.IsVisible = false;
                    topMonthBtn.IsVisible = false;
                }
                else
                {
                    topBtn.IsVisible = false;
                    // With the panel closed, the monthly banner is switched on only for a member
                    // without a month card. For a member who has one, its visibility is left as it
                    // was.
                    if(user.monthCard == null)
                    {
                        topMonthBtn.IsVisible = true;
                    }
                }
                monthImage.Checked = true;
                perImage.Checked = false;
                if (map.MapEventHandler != null)
                {
                    map.MapEventHandler(this, new MapPageManageEventArgs(MAP_PAGE_EVENTS.MONTH_PRICE_CLICK));
                }
            }
            catch (Exception reason)
            {
                string code = reason.Message;
                LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, code);
            }
        }
        void OnRefreshImgTapped(object sender, EventArgs e)
        {
            try
            {
                // Refresh only forwards REFRESH_CLICK to the map and changes no banners.
                if (map.MapEventHandler != null)
                {
                    map.MapEventHandler(this, new MapPageManageEventArgs(MAP_PAGE_EVENTS.REFRESH_CLICK));
                }
            }
            catch (Exception reason)
            {
                string code = reason.Message;
                LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, code);
            }
        }
        async void OnScannerImgTapped(object sender, EventArgs e)
        {
            // Same busy-flag guard; the scanner page receives the current user.
            if (scannerImage.BindingContext == null)
            {
                scannerImage.BindingContext = false;
            }
            if ((bool)scannerImage.BindingContext)
            {
                return;
            }
            scannerImage.BindingContext = true;
            await Navigation.PushAsync(new ScanQRcodePage(user));
        }
        async void OnSupportImgTapped(object sender, EventArgs e)
        {
            // Same busy-flag guard; the customer service page receives the current user.
            if (supportImage.BindingContext == null)
            {
                supportImage.BindingContext = false;
            }
            if ((bool)supportImage.BindingContext)
            {
                return;
            }
            supportImage.BindingContext = true;
            await Navigation.PushAsync(new CustomerServicePage(user));
        }
        async void GymDetailsAsync(object sender, EventArgs e)
        {
            if (GymDetailBtn.BindingContext == null)
            {
                GymDetailBtn.BindingContext = false;
            }
            if ((bool)GymDetailBtn.BindingContext)
            {
                return;
            }
            GymDetailBtn.BindingContext = true;
            // Passes whatever gymDetail holds, which is the last successfully fetched gym.
            await Navigation.PushAsync(new GymDetailPage(user, gymDetail));
        }
        async void MonthCardAsync(object sender, EventArgs e)
        {
            // CardRank is the badge image, so tapping the badge opens the month-card page behind
            // the same guard.
            if (CardRank.BindingContext == null)
            {
                CardRank.BindingContext = false;
            }
            if ((bool)CardRank.BindingContext)
            {
                return;
            }
            CardRank.BindingContext = true;
            await Navigation.PushAsync(new OneForMonthPage(this.user));
        }




        #region 屏蔽掉系统的后退键和手势
        protected override bool OnBackButtonPressed()
        {
            // Returning true tells Xamarin.Forms the back press is handled, so the hardware back
            // button never pops this page.
            return true;
        }
        #endregion
        #region if page.isInvisible then insertPageBefore
        protected override void OnDisappearing()
        {
            // When exactly two pages are on the stack as this page disappears, a new RequireCode
            // page is inserted directly beneath this one. Any other stack size inserts nothing.
            if (Navigation.NavigationStack.Count == 2)
            {
                Navigation.InsertPageBefore(new RequireCode(), this);
            }
        }
        #endregion
        #region OnAppearing and set bindermodel to false
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clearing every busy flag here re-enables each navigation tap once the user returns
            // from the page it pushed.
            this.UserCenterBtn.BindingContext = false;
            this.InfoBtn.BindingContext = false;
            this.SearchBtn.BindingContext = false;
            this.CardRank.BindingContext = false;
            this.scannerImage.BindingContext = false;
            this.supportImage.BindingContext = false;
            this.GymDetailBtn.BindingContext = false;
        }
        #endregion
    }
}
