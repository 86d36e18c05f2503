/*
 * Lists the personal coaches that PersonalCoachManager.SearchCoach returns for a user and gym, and
 * builds one card per coach in code. The constructor stores the user id, the gym id and a mode
 * flag, picks the button text from that flag, and then fills the list. Each card shows a round
 * head photo, the coach's name, star images, the total lessons taught and a tappable button. The
 * button's AutomationId carries the coach id, which OnAppointment reads to open SchedulePage with
 * the same user, gym and flag.
 */
using AsNum.XFControls;
using Newtonsoft.Json;
using DorteFen.Controller.Http;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorteFen.Model.Entity;
using DorteFen.Controller;
using DorteFen.Model;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyCoachPage : ContentPage
    {
        /// <summary>
        /// The user passed to the constructor; SearchCoach receives it for the coach lookup, and
        /// its id is copied into m_strUser_Id.
        /// </summary>
        public User user { get; set; }
		public GymDetail gym { get; set; }
		
		/// <summary>
		/// Copied from the constructor arguments so that OnAppointment can pass them on to
		/// SchedulePage without each card having to carry them.
		/// </summary>
		public string m_strUser_Id;
		public string m_strGym_Id;
		/// <summary>
		/// Every card's button label uses this text, so it must be set before GetMyCoachList runs.
		/// </summary>
		public string m_strBtn_Txt;
		/// <summary>
		/// Decides both texts on each card and is forwarded unchanged to SchedulePage.
		/// </summary>
		public bool m_bCancel_Ok;
		
		/// <summary>
		/// Replaced wholesale by the search result, so it only holds the coaches from the latest
		/// lookup.
		/// </summary>
		public List<PersonalCoach> myCoachList = new List<PersonalCoach>();

        public MyCoachPage(User user, string gym_id, bool cancel_ok)
        {
            // Creates MyCoachLayout from the XAML, and GetMyCoachList adds cards to it, so this
            // call has to come first.
            InitializeComponent();
            this.user = user;
			m_strUser_Id = user.id;
			m_strGym_Id = gym_id;
			m_bCancel_Ok = cancel_ok;
			// True gives the button text for booking a time, and false gives the text for
			// cancelling a booking.
			if(cancel_ok)
			{
				m_strBtn_Txt = "预约时间";
			}
			else
			{
				m_strBtn_Txt = "取消预约";
				
			}
            // Runs last because each card copies m_strBtn_Txt and m_bCancel_Ok while it is being
            // built.
            GetMyCoachList(gym_id);
        }

        private void GetMyCoachList(string gym_id)
        {
            try
            {
                    // The cast needs the result to be a List of PersonalCoach at runtime; any
                    // other type throws and lands in the catch below, which leaves the page
                    // without cards.
                    myCoachList = (List<PersonalCoach>)PersonalCoachManager.SearchCoach(user, gym_id);

                    foreach (PersonalCoach coach in myCoachList)
                    {
                        // Photos sit at a fixed path under the file server; for example, id c1
                        // with extension jpg gives FileUrl + /resources/coach/c1/c1.jpg.
                        string strHeadImgUrl = RemoteUrl.FileUrl + "/resources/coach/" + coach.id + "/" + coach.id+"."+ coach.head_photo_ext;

                        // This is the tappable button, and AutomationId holds the coach id so the
                        // shared tap handler can tell which coach was chosen.
                        AsNum.XFControls.Border border = new AsNum.XFControls.Border
                        {
							AutomationId = coach.id,
                            BackgroundColor = Color.FromHex("#f8666c"),
                            HeightRequest = 30,
                            WidthRequest = 90,
                            CornerRadius=16,
                            HorizontalOptions=LayoutOptions.Start,
                            Content = new Label { Text = m_strBtn_Txt, TextColor = Color.White, FontSize = 14, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center }
                        };
						
						// Each card gets its own recognizer, but all of them route to the one
						// OnAppointment handler.
						TapGestureRecognizer append_tap = new TapGestureRecognizer();
                        append_tap.Tapped += this.OnAppointment;
                        border.GestureRecognizers.Add(append_tap);
						
						// Two rows of 22 units and two equal-width columns; the name goes
						// top-left, the stars bottom-left and the lesson total bottom-right.
						Grid grid = new Grid
                        {                                             
                            RowSpacing = 0,
                            VerticalOptions = LayoutOptions.Center,
							HorizontalOptions=LayoutOptions.FillAndExpand,
                            RowDefinitions = {
                                new RowDefinition { Height = new GridLength(22)},
                                new RowDefinition { Height = new GridLength(22)}
                            },
                            ColumnDefinitions = {
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                            }
                        };
                        Label nameLabel = new Label
                        {
                            Text = coach.nick_name,
                            FontSize = 17,
                            TextColor = Color.FromHex("#323232"),
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.StartAndExpand
                        };

                        var starStackLayout = new StackLayout
                        {
                            Spacing = 10,
                            Orientation = StackOrientation.Horizontal,
                            VerticalOptions = LayoutOptions.Center
                        };
                        // Adds one star.png per whole star, so a count of zero or less adds no
                        // images.
                        int stars = Convert.ToInt32(coach.stars);
                        for (int i = 0; i < stars; i++)
                        {
                            starStackLayout.Children.Add(new Image
                            {
                                Source = "star.png",
                                VerticalOptions = LayoutOptions.Center,
								HorizontalOptions=LayoutOptions.Start
                            });
                        }
                        // Reads as the total number of lessons the coach has taught so far.
                        Label hoursLabel = new Label
                        {
                            Text = "累计上课" + coach.total_hours + "节",
                            FontSize = 12,
                            TextColor = Color.FromHex("#646464"),
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.EndAndExpand
                        };
                        grid.Children.Add(nameLabel, 0, 0);
                        grid.Children.Add(starStackLayout, 0, 1);
                        grid.Children.Add(hoursLabel, 1, 1);

                        // new Uri throws on a URL that is not absolute, which ends the loop in the
                        // catch.
                        XLabs.Forms.Controls.CircleImage headImg = new XLabs.Forms.Controls.CircleImage
                        {
                            HorizontalOptions = LayoutOptions.Start,
                            Source = ImageSource.FromUri(new Uri(strHeadImgUrl)),
                            HeightRequest = 60,
                            WidthRequest = 60
                        };

                        // Builds the card: a header row with the photo and the grid, a 1-unit
                        // divider line, then the button beside a hint that says either that
                        // courses in the next 7 days can be booked or that booked courses can be
                        // cancelled.
                        AsNum.XFControls.Border border1 = new AsNum.XFControls.Border
                        {
                            CornerRadius=5,
                            StrokeThickness=1,
                            Stroke=Color.FromHex("#e6e6e6"),
                            BackgroundColor = Color.White,
                            Content= new StackLayout
                            {
                                Spacing=0,
                                Children =
                                                            {
                                                                    new StackLayout
                                                                    {
                                                                        // A 12-unit margin on every side pads the header
                                                                        // row, and the same margin is used on the button
                                                                        // row.
                                                                        Margin=new Thickness(12),
                                                                        Spacing=12,
                                                                        Orientation=StackOrientation.Horizontal,
                                                                        Children=
                                                                        {
                                                                                headImg,grid
                                                                        }
                                                                    },
                                                                    new BoxView
                                                                    {
                                                                        HeightRequest=1,
                                                                        Color=Color.FromHex("#e6e6e6"),
                                                                        HorizontalOptions=LayoutOptions.FillAndExpand
                                                                    },
                                                                    new StackLayout
                                                                    {
                                                                        Margin=new Thickness(12),
                                                                        Orientation=StackOrientation.Horizontal,
                                                                        Children =
                                                                        {
                                                                             border,
                                                                              new Label { Text =m_bCancel_Ok?"可约近7天的课程": "可取消已约的课程" , TextColor = Color.FromHex("#323232"), FontSize = 14, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start }
                                                                        }
                                                                    }
                                                                 

                                            }
                            }

                        };
                        // Cards are appended in list order, and MyCoachLayout is not cleared
                        // first, so every card added stays on the page.
                        MyCoachLayout.Children.Add(border1);
                    }
            }
            catch (Exception ex)
            {
                // An exception stops the loop, so cards already added stay visible and the
                // remaining coaches get no card.
                ex.ToString();
            }
        }

        async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            // Removes this page from the navigation stack and returns to the page that pushed it.
            await Navigation.PopAsync();
        }

        void OnAppointment(object sender, EventArgs e)
        {
            try
            { 
				// The handler is attached to the card buttons, whose AutomationId was set to the
				// coach id when the card was built.
				Border flatButton = (Border)sender;
				string user_id = m_strUser_Id;
				string coach_id = flatButton.AutomationId;
				string gym_id = m_strGym_Id;
				bool cancel_ok = m_bCancel_Ok;
				// Opens SchedulePage for this user, coach and gym, and passes on the same mode
				// flag that chose this page's texts.
				Navigation.PushAsync(new SchedulePage(user_id, coach_id, gym_id,cancel_ok));
			}
            catch (Exception ex)
            {
                // Any exception raised while reading the sender or creating SchedulePage ends the
                // handler here without navigating.
                ex.ToString();
            }
           
        }
    }
}
