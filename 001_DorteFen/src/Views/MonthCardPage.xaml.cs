/*
 * Builds a page that lists the member's month cards and then year cards, each drawn as a tappable
 * card tile in MyCardLayout. The constructor stores the member and fills both lists from the card
 * managers. Each card becomes an AbsoluteLayout showing gym name, remaining days, card number and
 * card kind. Tapping any tile, month or year, runs DiamondCardAsync, which opens PaymentPage with
 * the member and a price of 800. If loading or drawing fails, the error is uploaded to the log and
 * the page keeps whatever tiles it already added.
 */
using DorteFen.Controller.Http;
using DorteFen.Model.Entity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MonthCardPage : ContentPage
    {
        /// <summary>
        /// Set once in the constructor; it is the member whose cards are queried, who is tagged in
        /// error logs and who is passed on to PaymentPage.
        /// </summary>
        public User user { get; set; }

        /// <summary>
        /// Replaced by the manager's result; if that call or its cast throws, the list stays empty.
        /// </summary>
        public List<MonthCard> monthCardList = new List<MonthCard>();
        public List<YearCard> yearCardList = new List<YearCard>();
        /// <summary>
        /// Holds the price from the most recent card tap and is overwritten before each push to
        /// PaymentPage.
        /// </summary>
        private int Monthcard_Money;

        public MonthCardPage(User user)
        {
            // Must run first so MyCardLayout, which is defined in the XAML, exists before tiles
            // are added to it.
            InitializeComponent();
            this.user = user;
            // Month cards are added before year cards, so they appear first in MyCardLayout.
            GetMonthCardList();//获取月卡
            GetYearCardList();//获取年卡
        }
        //获取我的月卡卡片
        private void GetMonthCardList()
        {
            try
            {
                // The cast throws if the manager returns anything other than a List<MonthCard>; a
                // null result passes the cast but makes the foreach throw, and both cases land in
                // the catch below.
                monthCardList = (List<MonthCard>)MonthCardManager.SearchAllMonthCard(user);
                
                foreach (var item in monthCardList)
                {
                    //计算月卡的剩余天数
                    string last_days = "0";
                    // TimeSpan.Days truncates toward zero. An expiry 36 hours away gives 1.5 days,
                    // so 1 and "剩余1天". An expiry 3 hours past gives Days 0, which is not above 0,
                    // so "0". An unparsable expire_time throws and stops the loop.
                    last_days = (DateTime.Parse(item.expire_time) - DateTime.Now).Days > 0 ? (DateTime.Parse(item.expire_time) - DateTime.Now).Days.ToString() : "0";
                    //添加到我的卡片界面
                    var mycardstack = new AbsoluteLayout() { HeightRequest = 100, HorizontalOptions = LayoutOptions.FillAndExpand, };
                            // Added before the labels so it is drawn beneath them. The four labels
                            // that follow sit at proportional corners: top-left (0.05, 0.12),
                            // top-right (0.95, 0.12), bottom-left (0.05, 0.8) and bottom-right
                            // (0.95, 0.8).
                            mycardstack.Children.Add(new Image() { Source = "DiamondCard.png", Aspect = Aspect.Fill });
                    mycardstack.Children.Add(
                                new Label() { FontSize = 17, Text = item.gym_name, TextColor = Color.FromHex("#ffffff"), FontAttributes = FontAttributes.Bold },
                                new Rectangle(0.05, 0.12, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
                    mycardstack.Children.Add(
                                new Label() { FontSize = 16, Text = "剩余" + last_days + "天", TextColor = Color.FromHex("#ffffff"), FontAttributes = FontAttributes.Bold },
                                new Rectangle(0.95, 0.12, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
                    mycardstack.Children.Add(
                                new Label() { FontSize = 16, Text = "卡号:" + item.card_num, TextColor = Color.FromHex("#ffffff"), FontAttributes = FontAttributes.Bold },
                                new Rectangle(0.05, 0.8, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
                    mycardstack.Children.Add(
                                new Label() { FontSize = 16, Text = "月卡", TextColor = Color.FromHex("#ffffff"), FontAttributes = FontAttributes.Bold },
                                new Rectangle(0.95, 0.8, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
                    // A tap on a card (shown as the diamond card) opens PaymentPage.
                    mycardstack.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => await DiamondCardAsync(mycardstack, EventArgs.Empty)) });
                    // Each pass declares its own mycardstack, so each tap command captures its own
                    // tile. DiamondCardAsync ignores that sender.
                    MyCardLayout.Children.Add(mycardstack);
                }
            }
            catch(Exception e)
            {
                // ToString keeps the exception type, message and stack trace for the uploaded log.
                string a = e.ToString();
                LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, a);
            }

        }
        //获取年卡
        private void GetYearCardList()
        {
            try
            {
                // Same flow as the month cards. A failure here only affects year tiles, because
                // month tiles are already in the layout.
                yearCardList = (List<YearCard>)(YearCardManager.SearchYearCard(user));
                foreach (var item in yearCardList)
                {
                    //计算年卡的剩余天数
                    string last_days = "0";
                    // Same truncating rule as for month cards: only a positive whole number of
                    // days is shown; anything else shows "0".
                    last_days = (DateTime.Parse(item.expire_time) - DateTime.Now).Days > 0 ? (DateTime.Parse(item.expire_time) - DateTime.Now).Days.ToString() : "0";
                    //添加到我的卡片界面
                    var mycardstack = new AbsoluteLayout() { HeightRequest = 100, HorizontalOptions = LayoutOptions.FillAndExpand, };
                    mycardstack.Children.Add(new Image() { Source = "DiamondCard.png", Aspect = Aspect.Fill });
                    mycardstack.Children.Add(
                                new Label() { FontSize = 17, Text = item.gym_name, TextColor = Color.FromHex("#ffffff"), FontAttributes = FontAttributes.Bold },
                                new Rectangle(0.05, 0.12, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
                    mycardstack.Children.Add(
                                new Label() { FontSize = 16, Text = "剩余" + last_days + "天", TextColor = Color.FromHex("#ffffff"), FontAttributes = FontAttributes.Bold },
                                new Rectangle(0.95, 0.12, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
                    mycardstack.Children.Add(
                                new Label() { FontSize = 16, Text = "卡号:" + item.card_num, TextColor = Color.FromHex("#ffffff"), FontAttributes = FontAttributes.Bold },
                                new Rectangle(0.05, 0.8, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
                    mycardstack.Children.Add(
                                new Label() { FontSize = 16, Text = "年卡", TextColor = Color.FromHex("#ffffff"), FontAttributes = FontAttributes.Bold },
                                new Rectangle(0.95, 0.8, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
                    // A tap on a card (shown as the diamond card) opens PaymentPage.
                    mycardstack.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => await DiamondCardAsync(mycardstack, EventArgs.Empty)) });
                    // Year tiles go into the same MyCardLayout after the month tiles.
                    MyCardLayout.Children.Add(mycardstack);
                }
            }
            catch (Exception e)
            {
                // Logged with ERROR level under the same member as the month-card failures.
                string a = e.ToString();
                LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, a);
            }

        }

        /// <summary>
        /// Pops this page off the navigation stack, returning to the page that pushed it.
        /// </summary>
        async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        /// <summary>
        ///白金月卡
        /// </summary>
        async Task SilverCardAsync(object sender, EventArgs e)
        {
            // The price and the member are handed to the page it opens.
            Monthcard_Money = 400;
            await Navigation.PushAsync(new PaymentPage(user, Monthcard_Money));
        }
        /// <summary>
        ///黄金月卡
        /// </summary>
        async Task GoldenCardAsync(object sender, EventArgs e)
        {
            // Same flow as the other price handlers, with 600 as the price.
            Monthcard_Money = 600;
            await Navigation.PushAsync(new PaymentPage(user, Monthcard_Money));
        }
        /// <summary>
        ///钻石月卡
        /// </summary>
        async Task DiamondCardAsync(object sender, EventArgs e)
        {
            // Every card tile's tap runs this handler, so both month and year cards open
            // PaymentPage with 800.
            Monthcard_Money = 800;
            await Navigation.PushAsync(new PaymentPage(user, Monthcard_Money));
        }
    }
}
