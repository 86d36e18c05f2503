/*
 * A gym detail page that fills its labels from a GymDetail record and draws a seven-day lesson
 * timetable in a grid. Equipment comes from the description field, split on "|*|". Lessons come
 * from a GymManager search request. The page also hosts month/year plan and payment-method
 * checkboxes, takes WeChat payment callbacks through the shared EventController, and posts user
 * feedback through GymManager. Errors during setup or feedback are uploaded through LogManager
 * with the current user, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Collections;
using DorteFen.Model;
using DorteFen.Model.Entity;
using DorteFen.Controller.Http;
using AsNum.XFControls;
using AsNum.XFControls.Services;
using DorteFen.Controller.Event;
using Rg.Plugins.Popup.Services;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GymDetailPage : ContentPage
    {
        public User user { get; set; }
        public GymDetail gymDetail { get; set; }
        public bool bAllowClick;

        public List<SearchLesson> gymLessonList = new List<SearchLesson>();

        /// <summary>
        /// Static carousel items; the page is its own BindingContext, so XAML can bind to this
        /// property by name.
        /// </summary>
        public IEnumerable<FlipItem> FlipSource { get; } = new List<FlipItem>
        {
            new FlipItem { Desc = "健身房场馆", Img = "gym_1.png"},
            new FlipItem { Desc = "健身实景", Img = "gym_2.png"},
        };
        public GymDetailPage(User user,GymDetail gymDetail)
        {
            InitializeComponent();
            // The handler is attached to the shared event controller, so payment responses reach
            // this page instance until OnDisappearing finds it popped.
            EventController.GetInstance().OnWxResp += OnWxResp;
            bAllowClick = true;

            this.user = user;
            this.gymDetail = gymDetail;

            // When Show_SpecUi is 0, the purchase section is hidden, but the rest of the page is
            // built as usual.
            if (App.Show_SpecUi == 0)
            {
                PurchaseItem.IsVisible = false;
                PurchasePay.IsVisible = false;
            }

            InitGymClass();

            // Set after InitGymClass, so bindings resolve only once the page's fields are in
            // place.
            this.BindingContext = this;
        }
        /*课程初始化*/
        private void InitGymClass()
        {
            try
            {
                Name.Text = gymDetail.name;
                Address.Text = gymDetail.address;
                // Hours are shown whole, e.g. open_time 9 and close_time 21 give "9:00-21:00".
                OpenHours.Text = gymDetail.open_time + ":00-" + gymDetail.close_time + ":00";
                Telephone.Text = gymDetail.phone;
                MonthPrice.Text = gymDetail.month_price;
                YearPrice.Text = gymDetail.year_price;

                // Indexed by DayOfWeek, where Sunday is 0, so entry 0 of the label set is always
                // today's weekday.
                string[] dayOfWeek = new string[] {"日","一","二","三","四","五","六" };
                string[] day = new string[7];
                DateTime[] datetime = new DateTime[7];
                for(int i=0;i<7;i++)
                {
                    datetime[i] = DateTime.Now.AddDays(i);
                    day[i] = dayOfWeek[(int)datetime[i].DayOfWeek];
                }
                lbToday.Text = day[0];
                lbOneday.Text = day[1];
                lbTwoday.Text = day[2];
                lbThreeday.Text = day[3];
                lbFourday.Text = day[4];
                lbFiveToday.Text = day[5];
                lbSixToday.Text = day[6];

                // When there is no description, a sample equipment list is used instead. Empty
                // pieces from the split are kept and become blank labels.
                string[] strAry = (gymDetail.description == null) ? "例：跑步机 * 10|*|动感单车 * 8|*|哑铃 * 50|*|杠铃 * 20".Split(new string[] { "|*|" }, StringSplitOptions.None) : gymDetail.description.Split(new string[] { "|*|" }, StringSplitOptions.None);

                if (strAry.Length > 0)
                {
                    foreach (string str in strAry)
                    {
                        EquipmentLayout.Children.Add(new Label
                        {
                            Text = str,
                            FontSize = 15,
                            TextColor = Color.FromHex("#969696"),
                            HorizontalOptions = LayoutOptions.Start,
                        });
                    }
                }
                /*获取今日营业时间*/
                int open_time =Convert.ToInt32(gymDetail.open_time);
                int close_time = Convert.ToInt32(gymDetail.close_time);

                // Each opening hour gets one row in column 0, starting at row 1, e.g. 9 to 21
                // gives 12 rows, 9:00 in row 1 through 20:00 in row 12; if close_time is not above
                // open_time no rows are added.
                for (int j = 0; j < close_time-open_time; j++)
                {
                    GymClassGrid.Children.Add(new Label
                    {
                        Text = (open_time + j) + ":00",
                        FontSize = 12,
                        TextColor = Color.FromHex("#ff3b3b"),
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                    }, 0, j + 1);
                }
                Dictionary<string, string> HttpData = new Dictionary<string, string>();
                HttpData["method"] = ((int)MethodType.GymManager_MethodType.GymManager_SearchLesson).ToString();
                HttpData["gym_id"] = gymDetail.id;
               
                // Any failure here or in the loop below, such as a failed cast, lands in the catch
                // block, and the lessons not yet drawn are left out.
                gymLessonList = (List<SearchLesson>)GymManager.DoFunction(HttpData, MethodType.GymManager_MethodType.GymManager_SearchLesson);
                foreach (SearchLesson gymlesson in gymLessonList)
                {
                    int lessonDay = 0;
                    int startRow = lessonDay + 1;
                    int startColumn = 0;
                    int lastColumn = startColumn + 1;

                    // A lesson is placed only if its lesson_day string matches one of the next
                    // seven days in yyyy-MM-dd form. Today maps to column 1 and six days ahead to
                    // column 7. Later or earlier dates leave lessonDay at 0 and are skipped.
                    for (int m = 0; m < 7; m++)
                    {
                        if (gymlesson.lesson_day == DateTime.Now.AddDays(m).ToString("yyyy-MM-dd"))
                        {
                            lessonDay = m + 1;
                            break;
                        }
                    }

                    if (lessonDay > 0)
                    {
                        startRow = lessonDay + 1;
                        // Bit k of lesson_bits maps to row k+1, the row of hour open_time+k. For
                        // "0011100", top is 3 and the exclusive bottom is 6, so rows 3 to 5 are
                        // covered. With no "1" at all, top is 0 and bottom 1.
                        startColumn = gymlesson.lesson_bits.IndexOf("1") + 1;
                        lastColumn = gymlesson.lesson_bits.LastIndexOf("1") + 2;


                        // Grid.Children.Add takes left, right, top and bottom, so the label spans
                        // the one day column and the rows from the first to the last set bit.
                        GymClassGrid.Children.Add(new Label
                        {
                            Text = gymlesson.lesson_content,
                            FontSize = 12,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                        }, lessonDay, startRow, startColumn, lastColumn);

                        // A half-transparent box over the same cells shades the lesson span, 10
                        // units high per covered row.
                        GymClassGrid.Children.Add(new BoxView
                        {
                            HeightRequest = 10 * (lastColumn - startColumn),
                            Color = Color.FromHex("#eaeaea"),
                            Opacity = 0.5,
                        }, lessonDay, startRow, startColumn, lastColumn);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logging the exception ends setup quietly. Labels filled before the failure stay
                // on screen.
                string strEx = ex.ToString();
                LogManager.UploadLog(this.user, LogLevel.Log_Level.ERROR, strEx);
            }
        }

        /*微信支付回调*/
        void OnWxResp(object sender, WxRespEventArgs args)
        {
            // Only PAY events are handled. Cancel and failure results fall through with no action.
            if (args.EventType == WX_EVENT_TYPE.PAY)
            {
                switch (args.RetCode)
                {
                    case (int)WX_PAY_RESP.USER_CANCEL:
                    case (int)WX_PAY_RESP.FAIL:
                        break;
                    case (int)WX_PAY_RESP.SUCCESS:
                        if (month_Image.Checked == true) /*月包*/
                        {
                        }
                        else if (year_Image.Checked == true) /*年包*/
                        {
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Acts only when the Alipay box is already checked, keeping it checked and clearing the
        /// WeChat box.
        /// </summary>
        void Onpay_zfb_ImageTapped(object sender, EventArgs e)
        {
            if (!pay_zfb_Image.Checked) return;
            pay_zfb_Image.Checked = true;
            wechat_Image.Checked = false;
        }
        /// <summary>
        /// Mirror of the Alipay handler: a checked WeChat box clears the Alipay box.
        /// </summary>
        void Onwechat_ImageTapped(object sender, EventArgs e)
        {
            if (!wechat_Image.Checked) return;
            wechat_Image.Checked = true;
            pay_zfb_Image.Checked = false;
        }
        /*月包选中*/
        void OnMonth_ImageTapped(object sender, EventArgs e)
        {
            // Acts only when the month box is checked, clearing the year box so at most one plan
            // stays selected.
            if (!month_Image.Checked) return;
            month_Image.Checked = true;
            year_Image.Checked = false;
        }
        /*年包选中*/
        void OnYear_ImageTapped(object sender, EventArgs e)
        {
            if (!year_Image.Checked) return;
            month_Image.Checked = false;
            year_Image.Checked = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Re-armed each time the page is shown again, e.g. on return from a page pushed above
            // it.
            bAllowClick = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // A page that has left the navigation stack is gone for good, so the shared controller
            // lets go of it; one only covered by another page keeps its handler.
            if (!Navigation.NavigationStack.Contains(this))
            {
                EventController.GetInstance().OnWxResp -= OnWxResp;
            }
        }
        void OnSuggestion(object sender, EventArgs e)
        {
            HttpReturn hr;
            try
            {
                // The reply's success field is compared as the string "true". On any other value,
                // the reply's obj is shown to the user as the failure text.
                hr = (HttpReturn)GymManager.AddFeedback(user, gymDetail.id,Suggest.Text);
                if (hr.success.Equals("true"))
                {
                    DependencyService.Get<IToast>().Show("提交问题成功，谢谢您的反馈!", false);
                }
                else
                {
                    DependencyService.Get<IToast>().Show("提交问题失败:" + hr.obj, false);
                }
            }
            catch(Exception ex)
            {
                // Exceptions from the request or reply are uploaded with the current user, and no
                // toast is shown for them.
                string strEx = ex.ToString();
                LogManager.UploadLog(this.user, LogLevel.Log_Level.ERROR, strEx);
            }
        }
    }
}
