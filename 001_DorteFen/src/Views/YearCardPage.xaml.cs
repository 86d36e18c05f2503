/*
 * Shows a member's annual cards: the constructor keeps the member, and GetYearCardList asks
 * YearCardManager.SearchYearCard for that member's cards. For each card it builds an
 * AbsoluteLayout holding a card image and three white bold labels, and appends it to MyCardLayout.
 * Any exception during the search or building is caught, so cards added before it stay on screen.
 * The back handler pops this page.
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
    /// <summary>
    /// 我的年卡页面类
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class YearCardPage : ContentPage
    {
        //会员信息
        public User user { get; set; }
        //年卡列表
        public List<YearCard> yearCardList = new List<YearCard>();
        public YearCardPage(User user)
        {
            // InitializeComponent must run first so XAML elements such as MyCardLayout exist
            // before GetYearCardList adds to them.
            InitializeComponent();
            this.user = user;
        }

        private void GetYearCardList()
        {
            try
            {
                // If SearchYearCard returns anything other than a List<YearCard>, the cast throws
                // and the catch below runs, leaving yearCardList as it was.
                yearCardList = (List<YearCard>)YearCardManager.SearchYearCard(user);
                foreach (YearCard yearCard in yearCardList)
                {
                    // 包含标题和时间的布局
                    Xamarin.Forms.AbsoluteLayout YearCardLayout = new Xamarin.Forms.AbsoluteLayout
                    {
                        HeightRequest = 100,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };
                    //动态控件
                    Image YearCardImage = new Image
                    {
                        Source = "DiamondCard.png",
                        Aspect = Aspect.AspectFit
                    };
                    Label gymNameLabel = new Label
                    {
                        FontSize = 17,
                        Text = "星辰运动馆",
                        TextColor = Color.FromHex("#ffffff"),
                        FontAttributes = FontAttributes.Bold
                    };
                    Label cardTypeLabel = new Label
                    {
                        FontSize = 16,
                        Text = "2800元/年",
                        TextColor = Color.FromHex("#ffffff"),
                        FontAttributes = FontAttributes.Bold
                    };
                    Label daysLabel = new Label
                    {
                        FontSize = 16,
                        Text = "剩余123天",
                        TextColor = Color.FromHex("#ffffff"),
                        FontAttributes = FontAttributes.Bold
                    };
                    //layout布局
                    YearCardLayout.Children.Add(YearCardImage);
                    // With PositionProportional, x and y are fractions of the space left beside
                    // the label: x .05 sits near the left edge, .95 near the right, y .12 near the
                    // top and .80 near the bottom; AutoSize fits each label to its text.
                    YearCardLayout.Children.Add(gymNameLabel, new Rectangle(.05, .12, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
                    YearCardLayout.Children.Add(cardTypeLabel, new Rectangle(.95, .12, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
                    YearCardLayout.Children.Add(daysLabel, new Rectangle(.05, .80, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
                    // Cards are only appended, so a second run adds them all again.
                    MyCardLayout.Children.Add(YearCardLayout);
                }
            }
            catch (Exception e)
            {
                // The message is kept only in this local, so nothing is shown to the user.
                var message = e.Message;
            }

        }

        // 点击后退按钮
        private async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
