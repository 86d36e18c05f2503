/*
 * Builds a body-record screen entirely in code: a header with a back button and title above a
 * column of three rounded cards for grades three, two and one. The cards come from shared static
 * factories for borders, dividers and measurement grids, and all their text, measurements and
 * dates are fixed strings. Tap handlers on the grade three and grade two cards toggle a card's
 * body and hide the body of the card below it when showing, with the isAnimation field as a guard.
 * The back button pops the page off the navigation stack.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhysicalRecordPage : ContentPage
    {
        /// <summary>
        /// Shared palette: HeaderColor fills both the header and the page background, so the
        /// 20-unit iOS top padding shows the header colour; LineColor strokes card borders and
        /// dividers.
        /// </summary>
        static readonly Color HeaderColor = Color.FromRgb(52, 75, 86);
        static readonly Color LineColor = Color.FromRgb(230, 230, 230);
        static readonly Color CardColor = Color.FromRgb(247, 247, 247);
        static readonly Color TitleColor = Color.FromRgb(50, 50, 50);
        static readonly Color HintColor = Color.FromRgb(180, 180, 180);
        static readonly Color ValueColor = Color.FromRgb(100, 100, 100);
        static readonly Color CaptionColor = Color.FromRgb(150, 150, 150);
        static readonly Color HighlightColor = Color.FromRgb(254, 115, 115);

        /// <summary>
        /// Kept as fields so the tap handlers can read and toggle each card and its Content after
        /// construction.
        /// </summary>
        AsNum.XFControls.Border gradeone;
        AsNum.XFControls.Border gradetwo;
        AsNum.XFControls.Border gradethree;
        /// <summary>
        /// Progress is set to 0.5 in InitializeComponent, so the bar is drawn half full.
        /// </summary>
        ProgressBar progressBar;

        /// <summary>
        /// Checked by each grade tap handler; GradeTwo_Tapped and GradeThree_Tapped set it before
        /// toggling and clear it again within the same synchronous call.
        /// </summary>
        bool isAnimation = false;
        int viewPosition;

        /// <summary>
        /// Calls the class's own InitializeComponent below, which builds the whole view tree in
        /// code.
        /// </summary>
        public PhysicalRecordPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the layout in one pass. The navigation bar is hidden and replaced by a custom
        /// header whose back image and title are placed proportionally, at x 0 and 0.5 and y 0.5,
        /// at their natural size. All three cards are created and their tap recognizers attached
        /// before they go into the content stack, ordered three, two, one from top to bottom with
        /// 10 units of spacing. Only the grade three card has its own body; grades two and one
        /// share CreateGradeContent. The grade one card gets no tap recognizer here.
        /// </summary>
        void InitializeComponent()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = HeaderColor;
            Padding = new OnPlatform<Thickness> { iOS = new Thickness(0, 20, 0, 0) };

            //返回
            var back = new StackLayout
            {
                Padding = new Thickness(12, 13, 12, 13),
                Children =
                {
                    new Image
                    {
                        Source = "navi.png",
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    }
                }
            };
            var backTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backTap.Tapped += OnPreviousStepAsync;
            back.GestureRecognizers.Add(backTap);
            AbsoluteLayout.SetLayoutBounds(back, new Rectangle(0, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(back, AbsoluteLayoutFlags.PositionProportional);

            var title = new Label
            {
                FontSize = 17,
                Text = "身体档案",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold
            };
            AbsoluteLayout.SetLayoutBounds(title, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(title, AbsoluteLayoutFlags.PositionProportional);

            var header = new AbsoluteLayout
            {
                BackgroundColor = HeaderColor,
                Children = { back, title }
            };

            //等级三
            progressBar = new ProgressBar
            {
                Progress = 0.5,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            gradethree = CreateGradeBorder(Color.White);
            var gradeThreeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            gradeThreeTap.Tapped += GradeThree_Tapped;
            gradethree.GestureRecognizers.Add(gradeThreeTap);
            gradethree.Content = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    new Label
                    {
                        Margin = new Thickness(12, 7, 12, 7),
                        FontSize = 17,
                        Text = "等级三",
                        TextColor = TitleColor,
                        HorizontalOptions = LayoutOptions.Start
                    },
                    CreateDivider(),
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Image { Source = "xiang_off.png", Margin = new Thickness(10) },
                            new StackLayout
                            {
                                Margin = new Thickness(10),
                                Orientation = StackOrientation.Vertical,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Children =
                                {
                                    new StackLayout
                                    {
                                        Orientation = StackOrientation.Horizontal,
                                        HorizontalOptions = LayoutOptions.EndAndExpand,
                                        Children =
                                        {
                                            new Label
                                            {
                                                FontSize = 16,
                                                Text = "连续健身",
                                                TextColor = HintColor,
                                                HorizontalOptions = LayoutOptions.End
                                            },
                                            new Label
                                            {
                                                FontSize = 19,
                                                Text = "15天",
                                                TextColor = HighlightColor,
                                                FontAttributes = FontAttributes.Italic,
                                                VerticalOptions = LayoutOptions.Center,
                                                HorizontalOptions = LayoutOptions.End
                                            },
                                            new Label
                                            {
                                                FontSize = 16,
                                                Text = "解锁",
                                                TextColor = HintColor,
                                                HorizontalOptions = LayoutOptions.End
                                            }
                                        }
                                    },
                                    new StackLayout
                                    {
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        Children =
                                        {
                                            new Label
                                            {
                                                FontSize = 13,
                                                Text = "10天",
                                                TextColor = ValueColor,
                                                FontAttributes = FontAttributes.Italic,
                                                HorizontalOptions = LayoutOptions.Center
                                            },
                                            progressBar
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            };

            //等级二
            gradetwo = CreateGradeBorder(CardColor);
            var gradeTwoTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            gradeTwoTap.Tapped += GradeTwo_Tapped;
            gradetwo.GestureRecognizers.Add(gradeTwoTap);
            gradetwo.Content = CreateGradeContent("等级二");

            //等级一
            gradeone = CreateGradeBorder(CardColor);
            gradeone.Content = CreateGradeContent("等级一");

            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Children =
                {
                    header,
                    new StackLayout
                    {
                        BackgroundColor = Color.White,
                        Padding = new Thickness(10),
                        Spacing = 10,
                        Children = { gradethree, gradetwo, gradeone }
                    }
                }
            };
        }

        /// <summary>
        /// Returns a card border with a 1-unit LineColor stroke and a corner radius parsed from the
        /// string "7" by the library's converter; the caller chooses the background, white for
        /// grade three and CardColor for the other two.
        /// </summary>
        static AsNum.XFControls.Border CreateGradeBorder(Color background)
        {
            var border = new AsNum.XFControls.Border();
            border.SetValue(AsNum.XFControls.Border.StrokeProperty, LineColor);
            border.SetValue(AsNum.XFControls.Border.StrokeThicknessProperty, new Thickness(1));
            border.BackgroundColor = background;
            border.SetValue(AsNum.XFControls.Border.CornerRadiusProperty, new AsNum.XFControls.CornerRadiusConverter().ConvertFromInvariantString("7"));
            return border;
        }

        /// <summary>
        /// A 1-unit-high line in LineColor that stretches across the card, placed under each card
        /// title.
        /// </summary>
        static BoxView CreateDivider()
        {
            return new BoxView
            {
                HeightRequest = 1,
                Color = LineColor,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
        }

        /// <summary>
        /// Builds the body for grades two and one: a title row with the grade name and an opening
        /// date, a divider, then an icon beside a measurement grid. Only the grade name varies;
        /// every measurement and the date are fixed strings.
        /// </summary>
        static StackLayout CreateGradeContent(string grade)
        {
            // Two equal-height rows and seven columns: columns 0–2 hold the caption, value and
            // unit of the first pair, column 3 is a fixed 10-unit gap, and columns 4–6 hold the
            // second pair.
            var measures = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(10) },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            // Each call passes the row, then the column. For example, row 0 puts the weight
            // caption in column 0, its bold value 63.2 in column 1 and kg in column 2; row 1 lays
            // out the waist measurement the same way.
            AddGridLabel(measures, 0, 0, "体重", 15, CaptionColor);
            AddGridLabel(measures, 1, 0, "腰围", 15, CaptionColor);
            AddGridLabel(measures, 0, 1, "63.2", 20, ValueColor, true);
            AddGridLabel(measures, 1, 1, "76", 20, ValueColor, true);
            AddGridLabel(measures, 0, 2, "kg", 12, ValueColor);
            AddGridLabel(measures, 1, 2, "cm", 12, ValueColor);
            AddGridLabel(measures, 0, 4, "胸围", 15, CaptionColor);
            AddGridLabel(measures, 1, 4, "身高", 15, CaptionColor);
            AddGridLabel(measures, 0, 5, "85", 20, ValueColor, true);
            AddGridLabel(measures, 1, 5, "179", 20, ValueColor, true);
            AddGridLabel(measures, 0, 6, "cm", 12, ValueColor);
            AddGridLabel(measures, 1, 6, "cm", 12, ValueColor);

            return new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    new StackLayout
                    {
                        // Thickness(12, 7) gives 12 units on the left and right and 7 on the top
                        // and bottom.
                        Padding = new Thickness(12, 7),
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Label
                            {
                                FontSize = 17,
                                Text = grade,
                                TextColor = TitleColor,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center
                            },
                            new Label
                            {
                                FontSize = 14,
                                Text = "开启时间：",
                                TextColor = HintColor,
                                HorizontalOptions = LayoutOptions.EndAndExpand,
                                VerticalOptions = LayoutOptions.Center
                            },
                            new Label
                            {
                                FontSize = 14,
                                Text = "2017-09-09",
                                TextColor = ValueColor,
                                HorizontalOptions = LayoutOptions.End,
                                VerticalOptions = LayoutOptions.Center
                            }
                        }
                    },
                    CreateDivider(),
                    new StackLayout
                    {
                        Margin = new Thickness(10),
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 10,
                        Children =
                        {
                            new Image { Source = "xiang_on.png" },
                            measures
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Adds one centred label to the grid, made bold only when asked. The parameters take the
        /// row before the column.
        /// </summary>
        static void AddGridLabel(Grid grid, int row, int column, string text, double fontSize, Color color, bool bold = false)
        {
            var label = new Label
            {
                FontSize = fontSize,
                Text = text,
                TextColor = color,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            if (bold)
            {
                label.FontAttributes = FontAttributes.Bold;
            }
            // Grid.Children.Add takes left (the column) before top (the row), so the arguments
            // appear swapped relative to this method's parameters.
            grid.Children.Add(label, column, row);
        }

        protected override void OnAppearing()
        {

        }
        /// <summary>
        /// Back-button handler that pops this page off the navigation stack. It is async void
        /// because it is an event handler.
        /// </summary>
        async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        //等级一
        void GradeOne_Tapped(object sender, EventArgs e)
        {
            // Unlike the other handlers, this one toggles the card itself rather than its Content,
            // and it never sets the guard. Hiding the card removes the whole card from the stack
            // layout.
            if (!isAnimation)
            {
                if (!gradeone.IsVisible)
                {
                    gradeone.IsVisible = true;
                }
                else
                {
                    gradeone.IsVisible = false;
                }
            }
        }
        //等级二
        void GradeTwo_Tapped(object sender, EventArgs e)
        {
            if (!isAnimation)
            {
                // Raised before any change, so the flag only blocks a second toggle while this
                // call is running.
                isAnimation = true;
                // Only the content is toggled, so the card stays visible and can be tapped again.
                // Showing card two's content hides card one's. Hiding it leaves card one's as it is.
                if (!gradetwo.Content.IsVisible)
                {
                    gradetwo.Content.IsVisible = true;
                    // Example: with card two's body hidden and card one's shown, a tap shows card
                    // two's body and hides card one's.
                    if (gradeone.Content.IsVisible)
                    {
                        gradeone.Content.IsVisible = false;
                    }
                }
                else
                {
                    gradetwo.Content.IsVisible = false;
                }
                isAnimation = false;
            }
        }
        //等级三
        void GradeThree_Tapped(object sender, EventArgs e)
        {
            if (!isAnimation)
            {
                isAnimation = true;
                // Showing card three's content hides card two's only. Card one's keeps its current
                // visibility.
                if (!gradethree.Content.IsVisible)
                {
                    gradethree.Content.IsVisible = true;
                    // Example: starting with all three bodies hidden, a tap shows card three's
                    // body; card two's stays hidden and card one's is left untouched.
                    if (gradetwo.Content.IsVisible)
                    {
                        gradetwo.Content.IsVisible = false;
                    }
                }
                else
                {
                    gradethree.Content.IsVisible = false;
                }
                isAnimation = false;
            }
        }
        bool scrollingUp = true;

        //向上加载更多
        void ListView_ItemDisappearing(object sender, Xamarin.Forms.ItemVisibilityEventArgs e)
        {

            // A refresh in progress or a null item ends the handler before the index is worked
            // out.
            if ((sender as ListView).IsRefreshing)
                return;
            if (e.Item == null)
                return;
            // Finds the position by counting the items before the first one that is the same
            // reference as e.Item. For example, with items a, b, c and b disappearing, the result
            // is 1; an item that is not in the source gives the full count.
            var index = (sender as ListView).ItemsSource.Cast<object>().TakeWhile((item) => item != e.Item).Count();
            // Count is never negative, so this branch runs for every non-null item that reaches
            // this point.
            if (index >= 0)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                });
            }
        }

        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }

        void Patientlistview_Refreshing(object sender, EventArgs e)
        {


        }
    }
}
