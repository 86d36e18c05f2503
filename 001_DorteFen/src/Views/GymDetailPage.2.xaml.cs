/*
 * Builds the gym detail page's whole view tree in code: a header with a back tap target and title,
 * an auto-playing carousel bound to FlipSource, venue info, card purchase and payment options,
 * equipment, a weekday course grid and a feedback editor with a submit bar. Tap and check-changed
 * events are wired to the class's handler methods. Each stored control is then registered under
 * its field name in a new name scope.
 */
using System;
using System.Collections.Generic;
using AsNum.XFControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteFen.Views
{
    public partial class GymDetailPage : ContentPage
    {
        /// <summary>
        /// These fields are assigned while InitializeComponent builds the page and are then read
        /// into its name registration.
        /// </summary>
        private Label Name;
        private Label Address;
        private Label OpenHours;
        private Label Telephone;
        private StackLayout PurchaseItem;
        private Label MonthPrice;
        private AsNum.XFControls.CheckBox month_Image;
        private Label YearPrice;
        private AsNum.XFControls.CheckBox year_Image;
        private StackLayout PurchasePay;
        private StackLayout NoticeTap;
        private Border PurchaseBtn;
        private AsNum.XFControls.CheckBox pay_zfb_Image;
        private AsNum.XFControls.CheckBox wechat_Image;
        private StackLayout EquipmentLayout;
        private Grid GymClassGrid;
        private Label lbToday;
        private Label lbOneday;
        private Label lbTwoday;
        private Label lbThreeday;
        private Label lbFourday;
        private Label lbFiveToday;
        private Label lbSixToday;
        private Editor Suggest;
        private TapGestureRecognizer Suggestion;

        /// <summary>
        /// Each field must be assigned before the name registration at the end of this method,
        /// because that step reads the fields.
        /// </summary>
        private void InitializeComponent()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Color.FromHex("#344B56");
            Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 20, 0, 0) : new Thickness(0);

            #region 标题栏

            var headerBackGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            headerBackGesture.Tapped += OnChangePageTapped;
            var backButton = new StackLayout
            {
                Padding = new Thickness(12, 13, 12, 13),
                GestureRecognizers = { headerBackGesture },
                Children =
                {
                    new Image { Source = "navi.png", HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand }
                }
            };
            AbsoluteLayout.SetLayoutBounds(backButton, new Rectangle(0, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(backButton, AbsoluteLayoutFlags.PositionProportional);

            Name = new Label { FontSize = 17, Text = "示例健身", TextColor = Color.White, FontAttributes = FontAttributes.Bold };
            AbsoluteLayout.SetLayoutBounds(Name, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(Name, AbsoluteLayoutFlags.PositionProportional);

            var header = new AbsoluteLayout { BackgroundColor = Color.FromHex("#344B56") };
            header.Children.Add(backButton);
            header.Children.Add(Name);

            #endregion

            #region 轮播图

            var flip = new Flip();
            flip.SetValue(Flip.AutoPlayProperty, true);
            flip.SetValue(Flip.IntervalProperty, 3000);
            flip.SetBinding(Flip.ItemsSourceProperty, "FlipSource");
            flip.SetValue(Flip.ItemTemplateProperty, CreateFlipItemTemplate());
            var flipGrid = new Grid { Margin = new Thickness(0), Padding = new Thickness(0), HeightRequest = 150 };
            flipGrid.Children.Add(flip);

            #endregion

            #region 场馆信息

            var addressGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            addressGesture.Tapped += OnChangePageTapped;
            Address = new Label { FontSize = 16, Text = "示例市示例区示例路1号", TextColor = Color.FromHex("#323232"), HorizontalOptions = LayoutOptions.StartAndExpand };
            OpenHours = new Label { FontSize = 16, Text = "8:30-23:00", TextColor = Color.FromHex("#3D3D3D"), HorizontalOptions = LayoutOptions.Start };
            Telephone = new Label { FontSize = 16, Text = "000-00000000", TextColor = Color.FromHex("#3D3D3D"), HorizontalOptions = LayoutOptions.Start };

            var info = new StackLayout
            {
                Padding = new Thickness(10, 0),
                Spacing = 0,
                BackgroundColor = Color.White,
                Children =
                {
                    new StackLayout
                    {
                        Margin = new Thickness(0),
                        Padding = new Thickness(0, 10),
                        Orientation = StackOrientation.Horizontal,
                        GestureRecognizers = { addressGesture },
                        Children =
                        {
                            new Image { Source = "position.png", HorizontalOptions = LayoutOptions.Start },
                            Address,
                            new Label { FontSize = 16, Text = "到这去", TextColor = Color.DeepSkyBlue, HorizontalOptions = LayoutOptions.End }
                        }
                    },
                    CreateLine(),
                    new StackLayout
                    {
                        Margin = new Thickness(0),
                        Padding = new Thickness(0, 10),
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Image { Source = "time.png", HorizontalOptions = LayoutOptions.Start },
                            new Label { FontSize = 16, Text = "营业时间:", TextColor = Color.FromHex("#B4B4B4"), HorizontalOptions = LayoutOptions.Start },
                            OpenHours
                        }
                    },
                    CreateLine(),
                    new StackLayout
                    {
                        Margin = new Thickness(0),
                        Padding = new Thickness(0, 10),
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Image { Source = "shop_phone.png", HorizontalOptions = LayoutOptions.Start },
                            new Label { FontSize = 16, Text = "电话:", TextColor = Color.FromHex("#B4B4B4"), HorizontalOptions = LayoutOptions.Start },
                            Telephone
                        }
                    }
                }
            };

            #endregion

            #region 购买健身卡

            var monthBorder = new Border
            {
                BackgroundColor = Color.White,
                HeightRequest = 17,
                WidthRequest = 35,
                VerticalOptions = LayoutOptions.Start,
                Content = new Label { FontSize = 11, Text = "30天", TextColor = Color.FromHex("#FF8B39"), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center }
            };
            monthBorder.SetValue(Border.StrokeProperty, Color.FromHex("#FF8B39"));
            monthBorder.SetValue(Border.StrokeThicknessProperty, new Thickness(1));
            monthBorder.SetValue(Border.CornerRadiusProperty, new CornerRadiusConverter().ConvertFromInvariantString("9"));

            MonthPrice = new Label { FontSize = 19, Text = "￥550", TextColor = Color.FromHex("#FF3C3C"), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.EndAndExpand };
            month_Image = CreateHookCheckBox(OnMonth_ImageTapped);

            var yearBorder = new Border
            {
                BackgroundColor = Color.White,
                HeightRequest = 17,
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Content = new Label { FontSize = 11, Text = "365天", TextColor = Color.FromHex("#FF8B39"), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center }
            };
            yearBorder.SetValue(Border.StrokeProperty, Color.FromHex("#FF8B39"));
            yearBorder.SetValue(Border.StrokeThicknessProperty, new Thickness(1));
            yearBorder.SetValue(Border.CornerRadiusProperty, new CornerRadiusConverter().ConvertFromInvariantString("9"));

            YearPrice = new Label { FontSize = 19, Text = "￥2800", TextColor = Color.FromHex("#FF3C3C"), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.EndAndExpand };
            year_Image = CreateHookCheckBox(OnYear_ImageTapped);

            PurchaseItem = new StackLayout
            {
                Margin = new Thickness(0, 6),
                Padding = new Thickness(10),
                BackgroundColor = Color.White,
                Children =
                {
                    new StackLayout
                    {
                        Children =
                        {
                            new Label { FontSize = 15, Text = "购买健身卡", TextColor = Color.FromHex("#323232"), HorizontalOptions = LayoutOptions.Center }
                        }
                    },
                    CreateLine(),
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            new Label { FontSize = 17, Text = "月卡", TextColor = Color.FromHex("#505050"), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start },
                            new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                Children = { monthBorder }
                            },
                            new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.EndAndExpand,
                                Children = { MonthPrice, month_Image }
                            }
                        }
                    },
                    CreateLine(),
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Label { FontSize = 17, Text = "年卡", TextColor = Color.FromHex("#505050"), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start },
                            new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                VerticalOptions = LayoutOptions.EndAndExpand,
                                Children =
                                {
                                    yearBorder,
                                    new Label { FontSize = 12, Text = "新用户下单立享9折优惠", TextColor = Color.FromHex("#FD5C5C"), VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.Start }
                                }
                            },
                            new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.EndAndExpand,
                                Children = { YearPrice, year_Image }
                            }
                        }
                    }
                }
            };

            #endregion

            #region 支付方式

            var noticeGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            noticeGesture.Tapped += OnPurchaseTapped;
            NoticeTap = new StackLayout
            {
                Padding = new Thickness(5),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                GestureRecognizers = { noticeGesture },
                Children =
                {
                    new Image { Source = "notice.png", HorizontalOptions = LayoutOptions.End },
                    new Label { Text = "购卡须知", FontSize = 13, TextColor = Color.FromHex("#B4B4B4"), HorizontalOptions = LayoutOptions.End }
                }
            };

            var purchaseGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            purchaseGesture.Tapped += OnPurchaseBtnTapped;
            PurchaseBtn = new Border
            {
                BackgroundColor = Color.FromHex("#F74443"),
                HeightRequest = 18,
                WidthRequest = 60,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                GestureRecognizers = { purchaseGesture },
                Content = new Label { FontSize = 16, Text = "购买", TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center }
            };
            PurchaseBtn.SetValue(Border.CornerRadiusProperty, new CornerRadiusConverter().ConvertFromInvariantString("11"));

            pay_zfb_Image = CreateHookCheckBox(Onpay_zfb_ImageTapped);
            wechat_Image = CreateHookCheckBox(Onwechat_ImageTapped);

            PurchasePay = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(10, 0),
                BackgroundColor = Color.White,
                Children =
                {
                    new StackLayout
                    {
                        Margin = new Thickness(0),
                        Padding = new Thickness(0, 10),
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Label { FontSize = 16, Text = "选择支付方式", TextColor = Color.FromHex("#505050"), VerticalOptions = LayoutOptions.End },
                            new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.EndAndExpand,
                                VerticalOptions = LayoutOptions.End,
                                Children = { NoticeTap, PurchaseBtn }
                            }
                        }
                    },
                    CreateLine(),
                    new StackLayout
                    {
                        Padding = new Thickness(0, 6),
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.Fill,
                        Spacing = 15,
                        Children =
                        {
                            new Image { Source = "pay_zfb.png", HorizontalOptions = LayoutOptions.Start },
                            new Label { FontSize = 16, Text = "支付宝支付", TextColor = Color.FromHex("#505050"), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center },
                            pay_zfb_Image
                        }
                    },
                    CreateLine(),
                    new StackLayout
                    {
                        Padding = new Thickness(0, 6),
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.Fill,
                        Spacing = 15,
                        Children =
                        {
                            new Image { Source = "wechat.png", HorizontalOptions = LayoutOptions.Start },
                            new Label { FontSize = 16, Text = "微信支付", TextColor = Color.FromHex("#505050"), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center },
                            wechat_Image
                        }
                    }
                }
            };

            #endregion

            #region 详细配置

            EquipmentLayout = new StackLayout { Padding = new Thickness(10, 0), Orientation = StackOrientation.Vertical };
            var equipment = new StackLayout
            {
                Margin = new Thickness(0, 6),
                Padding = new Thickness(10),
                BackgroundColor = Color.White,
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Image { Source = "equipment.png", HorizontalOptions = LayoutOptions.Start },
                            new Label { FontSize = 16, Text = "详细配置", TextColor = Color.FromHex("#323232"), HorizontalOptions = LayoutOptions.Start }
                        }
                    },
                    EquipmentLayout
                }
            };

            #endregion

            #region 健身课程

            lbToday = CreateWeekLabel("日", 1);
            lbOneday = CreateWeekLabel("一", 2);
            lbTwoday = CreateWeekLabel("二", 3);
            lbThreeday = CreateWeekLabel("三", 4);
            lbFourday = CreateWeekLabel("四", 5);
            lbFiveToday = CreateWeekLabel("五", 6);
            lbSixToday = CreateWeekLabel("六", 7);

            GymClassGrid = new Grid
            {
                RowSpacing = 2,
                ColumnSpacing = 2,
                Children = { lbToday, lbOneday, lbTwoday, lbThreeday, lbFourday, lbFiveToday, lbSixToday }
            };

            var course = new StackLayout
            {
                Margin = new Thickness(0, 0),
                Padding = new Thickness(10),
                BackgroundColor = Color.White,
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Image { Source = "date.png", HorizontalOptions = LayoutOptions.Start },
                            new Label { FontSize = 16, Text = "健身课程", TextColor = Color.FromHex("#323232"), HorizontalOptions = LayoutOptions.Start }
                        }
                    },
                    new ScrollView
                    {
                        Orientation = ScrollOrientation.Horizontal,
                        Content = new StackLayout { Children = { GymClassGrid } }
                    }
                }
            };

            #endregion

            #region 反馈建议

            Suggest = new Editor
            {
                TextColor = Color.Black,
                FontSize = 14,
                BackgroundColor = Color.FromHex("#EAEAEA"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var suggestionPanel = new StackLayout
            {
                Margin = new Thickness(0, 6),
                Padding = new Thickness(10),
                HeightRequest = 100,
                BackgroundColor = Color.White,
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Image { Source = "Opinion.png", HorizontalOptions = LayoutOptions.Start },
                            new Label { FontSize = 16, Text = "反馈建议", TextColor = Color.FromHex("#323232"), HorizontalOptions = LayoutOptions.Start }
                        }
                    },
                    Suggest
                }
            };

            Suggestion = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            Suggestion.Tapped += OnSuggestion;
            var submit = new StackLayout
            {
                Margin = new Thickness(0, 0),
                HeightRequest = 50,
                BackgroundColor = Color.FromHex("#F74443"),
                GestureRecognizers = { Suggestion },
                Children =
                {
                    new Label { FontSize = 17, Text = "提交", TextColor = Color.White, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand }
                }
            };

            #endregion

            var body = new StackLayout
            {
                Spacing = 0,
                Children = { flipGrid, info, PurchaseItem, PurchasePay, equipment, course, suggestionPanel, submit }
            };

            Content = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.FromHex("#F7F7F7"),
                Children =
                {
                    header,
                    new ScrollView { Content = body }
                }
            };

            Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            var namedElements = new Dictionary<string, object>
            {
                {"Name", Name},
                {"Address", Address},
                {"OpenHours", OpenHours},
                {"Telephone", Telephone},
                {"PurchaseItem", PurchaseItem},
                {"MonthPrice", MonthPrice},
                {"month_Image", month_Image},
                {"YearPrice", YearPrice},
                {"year_Image", year_Image},
                {"PurchasePay", PurchasePay},
                {"NoticeTap", NoticeTap},
                {"PurchaseBtn", PurchaseBtn},
                {"pay_zfb_Image", pay_zfb_Image},
                {"wechat_Image", wechat_Image},
                {"EquipmentLayout", EquipmentLayout},
                {"GymClassGrid", GymClassGrid},
                {"lbToday", lbToday},
                {"lbOneday", lbOneday},
                {"lbTwoday", lbTwoday},
                {"lbThreeday", lbThreeday},
                {"lbFourday", lbFourday},
                {"lbFiveToday", lbFiveToday},
                {"lbSixToday", lbSixToday},
                {"Suggest", Suggest},
                {"Suggestion", Suggestion}
            };
            foreach (var pair in namedElements)
                nameScope.RegisterName(pair.Key, pair.Value);
        }

        private static BoxView CreateLine()
        {
            // A 0.5-unit light grey rule that separates rows.
            return new BoxView { HeightRequest = 0.5, Color = Color.FromHex("#E6E6E6"), HorizontalOptions = LayoutOptions.FillAndExpand };
        }

        /// <summary>
        /// Each call returns an unchecked box that shows hook_off.png and attaches the given
        /// handler to CheckChanged.
        /// </summary>
        private static AsNum.XFControls.CheckBox CreateHookCheckBox(EventHandler checkChanged)
        {
            var checkBox = new AsNum.XFControls.CheckBox();
            checkBox.SetValue(AsNum.XFControls.CheckBox.OnImgProperty, (ImageSource)"hook_on.png");
            checkBox.SetValue(AsNum.XFControls.CheckBox.OffImgProperty, (ImageSource)"hook_off.png");
            checkBox.SetValue(AsNum.XFControls.CheckBox.CheckedProperty, false);
            checkBox.CheckChanged += checkChanged;
            checkBox.HorizontalOptions = LayoutOptions.EndAndExpand;
            return checkBox;
        }

        /// <summary>
        /// Weekday labels sit in row 0, with columns 1 to 7 holding Sunday to Saturday, so "日" goes
        /// to column 1 and no label uses column 0.
        /// </summary>
        private static Label CreateWeekLabel(string text, int column)
        {
            var label = new Label
            {
                Text = text,
                FontSize = 14,
                TextColor = Color.FromHex("#FF3B3B"),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(label, 0);
            Grid.SetColumn(label, column);
            return label;
        }
    }
}
