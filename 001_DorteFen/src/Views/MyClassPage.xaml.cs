/*
 * Builds a page that shows each of the user's personal lessons as a card with the gym name, hours
 * used against total hours, a progress bar and two buttons. The constructor stores the user and
 * calls GetMyLessonList, which queries PersonalLessonManager and appends one card per lesson to
 * MyClassLayout. Each button carries its lesson's gym_id in AutomationId, so the two shared tap
 * handlers read it back from the sender and push MyCoachPage with a flag that selects booking or
 * cancelling. The cancel button is greyed and disabled when the user has no booked lessons.
 */
using DorteFen.Controller.Http;
using DorteFen.Model.Entity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ctrls = AsNum.XFControls;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyClassPage : ContentPage
    {
        /// <summary>
        /// The user whose lessons are listed; it is passed to every manager query and on to
        /// MyCoachPage.
        /// </summary>
        public User user { get; set; }
        public GymDetail gym { get; set; }
        /// <summary>
        /// GetMyLessonList overwrites this with the query result, so the initial empty list only
        /// lasts until the constructor runs it.
        /// </summary>
        public List<PersonalLesson> myLessonList = new List<PersonalLesson>();

        public MyClassPage(User user)
        {
            // Must run before GetMyLessonList, because it sets up the XAML-declared MyClassLayout
            // that the cards are added to.
            InitializeComponent();

            this.user = user;

            // Cards are built synchronously inside the constructor, so the list is filled before
            // the page is first shown.
            GetMyLessonList();
        }

        /// <summary>
        /// One try covers the query and the whole loop, so if building any card throws, the cards
        /// already appended stay and the remaining lessons are skipped.
        /// </summary>
        private void GetMyLessonList()
        {
            try
            {
                // If the manager returns anything other than a List<PersonalLesson>, the as cast
                // gives null. The foreach then throws, the catch absorbs it, and the page stays
                // empty.
                myLessonList = PersonalLessonManager.SearchUserLesson(user) as List<PersonalLesson>;
                foreach (PersonalLesson item in myLessonList)
                {

                    // AutomationId holds the lesson's gym_id, which OnAppointment reads back from
                    // the tapped Border instead of capturing the loop item.
                    ctrls.Border appointmentBorder = new ctrls.Border
                    {
                        AutomationId = item.gym_id,
                        BackgroundColor = Color.FromHex("#f74443"),
                        HeightRequest = 30,
                        WidthRequest = 90,
                        CornerRadius = 16,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Content = new Label()
                        {
                            FontSize = 14,
                            Text = "预约",
                            TextColor = Color.White,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center
                        }
                    };
                    // Each card gets its own recognizer, but all of them share OnAppointment; the
                    // sender identifies which card was tapped.
                    TapGestureRecognizer appointmentTap = new TapGestureRecognizer();
                    appointmentTap.Tapped += OnAppointment;
                    appointmentBorder.GestureRecognizers.Add(appointmentTap);

                    ctrls.Border cancelClassBorder = new ctrls.Border
                    {
                        AutomationId = item.gym_id,
                        BackgroundColor = Color.FromHex("#f74443"),
                        HeightRequest = 30,
                        WidthRequest = 90,
                        CornerRadius = 16,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Content = new Label()
                        {
                            FontSize = 14,
                            Text = "消课",
                            TextColor = Color.White,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center
                        }
                    };

                    // The query takes only the user, not the current item, so every card's cancel
                    // button ends up in the same enabled or disabled state.
                    var bookLesson = PersonalLessonManager.SearchBookLesson(user) as List<BookLesson>;

                    // A null result and an empty list are both treated as having no booked
                    // lessons.
                    if (bookLesson == null || bookLesson.Count == 0)
                    {
                        // The grey colour is only visual; setting IsEnabled to false is what keeps
                        // the tap from reaching OnCancelClass.
                        cancelClassBorder.BackgroundColor = Color.FromHex("#b4b4b4");
                        cancelClassBorder.IsEnabled = false;
                    }

                    // The recognizer is attached even when the button is disabled, and
                    // OnCancelClass also repeats the booking check on its own.
                    TapGestureRecognizer cancelClassTap = new TapGestureRecognizer();
                    cancelClassTap.Tapped += OnCancelClass;
                    cancelClassBorder.GestureRecognizers.Add(cancelClassTap);

                    // The card stacks the gym name, a divider, the hours row, a second divider and
                    // the two buttons, in that order.
                    ctrls.Border MyClassFrame = new ctrls.Border
                    {
                        BackgroundColor = Color.White,
                        StrokeThickness = 1,
                        Stroke = Color.FromHex("#e6e6e6"),
                        CornerRadius = 5,
                        Content = new StackLayout
                        {
                            Spacing = 0,
                            Children =
                            {
                                new Label
                                {
                                    Margin = new Thickness(12,7),
                                    FontSize = 17,
                                    Text = item.gym_name,
                                    TextColor = Color.FromHex("#323232"),
                                    HorizontalOptions = LayoutOptions.Start
                                },
                                new BoxView
                                {
                                    Color = Color.FromHex("#e6e6e6"),
                                    HeightRequest = 0.5,
                                    HorizontalOptions = LayoutOptions.FillAndExpand
                                },
                                new StackLayout
                                {
                                    Margin = new Thickness(12,7),
                                    Spacing = 10,
                                    Orientation = StackOrientation.Horizontal,
                                    Children =
                                    {
                                        new Label
                                        {
                                            FontSize = 15,
                                            Text = "课时",
                                            TextColor = Color.FromHex("#323232"),
                                            HorizontalOptions = LayoutOptions.Start,
                                            VerticalOptions = LayoutOptions.Center
                                        },
                                        new StackLayout
                                        {
                                            Padding= new Thickness(20,0),
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            Children =
                                            {
                                                new StackLayout
                                                {
                                                    Orientation = StackOrientation.Horizontal,
                                                    HorizontalOptions = LayoutOptions.Center,
                                                    Children =
                                                    {
                                                        new Label
                                                        {
                                                            // Shows the used count. The ProgressBar below
                                                            // converts both counts to double before dividing, so
                                                            // 3 used of 10 total gives 0.3, a bar 30% full.
                                                            FontSize = 15,
                                                            Text = "已上"+item.used_hours+"节",
                                                            TextColor = Color.FromHex("#323232"),
                                                            HorizontalOptions = LayoutOptions.Center
                                                        },
                                                        new Label
                                                        {
                                                            FontSize = 13,
                                                            Text = "/共"+item.total_hours+"节",
                                                            TextColor = Color.FromHex("#646464"),
                                                            HorizontalOptions = LayoutOptions.Center,
                                                            VerticalOptions = LayoutOptions.End,
                                                            FontAttributes = FontAttributes.Italic
                                                        }
                                                    }
                                                },
                                                new ProgressBar
                                                {
                                                    Progress = Convert.ToDouble(item.used_hours)/ Convert.ToDouble(item.total_hours),
                                                    VerticalOptions = LayoutOptions.FillAndExpand
                                                }
                                            }
                                        }
                                    }
                                },
                                new BoxView
                                {
                                    Color = Color.FromHex("#e6e6e6"),
                                    HeightRequest = 0.5,
                                    HorizontalOptions = LayoutOptions.FillAndExpand
                                },
                                new StackLayout
                                {
                                    Margin = new Thickness(12),
                                    Orientation = StackOrientation.Horizontal,
                                    Children =
                                    {
                                       appointmentBorder,
                                       cancelClassBorder
                                    }
                                },
                            }
                        }
                    };
                    // Cards are appended in the order the query returned the lessons.
                    this.MyClassLayout.Children.Add(MyClassFrame);
                }
            }
            catch (Exception e)
            {
                // The message is only captured, and nothing is shown to the user when loading
                // fails.
                string msg = e.Message;
            }
        }

        private void OnAppointment(object sender, EventArgs e)
        {
            try
            {
                // The cast holds because this handler is attached only to the Border views built
                // in GetMyLessonList.
                ctrls.Border border = (ctrls.Border)sender;

                // true tells MyCoachPage to open in booking mode for this gym.
                bool isBook = true;

                // PushAsync is started without being awaited, so the handler returns at once and
                // the try block only covers starting the navigation.
                Navigation.PushAsync(new MyCoachPage(user, border.AutomationId, isBook));
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
            }
        }

        private void OnCancelClass(object sender, EventArgs e)
        {
            try
            {
                // Bookings are queried again at tap time, so a cancel button that was enabled when
                // the page loaded does nothing if no bookings remain.
                var lessonList = PersonalLessonManager.SearchBookLesson(user) as List<BookLesson>;

                if(lessonList == null || lessonList.Count == 0)
                {
                    return;
                }

                // The sender is the cancel Border, whose AutomationId carries the same gym_id as
                // the appointment button on its card.
                ctrls.Border border = (ctrls.Border)sender;

                // false tells MyCoachPage to open in cancel mode instead of booking.
                bool isBook = false;

                Navigation.PushAsync(new MyCoachPage(user, border.AutomationId, isBook));
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
            }
        }

        /// <summary>
        /// async void matches the event-handler signature. It pops this page and returns to the one
        /// beneath it on the navigation stack.
        /// </summary>
        private async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Clearing SelectedItem removes the selection highlight, so tapping the same row again
        /// still counts as a new selection.
        /// </summary>
        private void MyClassList_ItemTapped(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// A row shape holding ready-to-display text for gym name, hours and validity, plus the
        /// progress fraction as a double.
        /// </summary>
        public class MyClassItem
        {
            public string GymName { get; set; }
            public string AlreadyOn { get; set; }
            public string InTotal { get; set; }
            public double Progress { get; set; }
            public string Validity { get; set; }
        }
    }
}
