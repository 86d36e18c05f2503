/*
 * Lets the user either book a coach's free hours (cancel_ok true) or cancel bookings with that
 * coach (false), with HourList shared between the two modes. Booking mode fetches free-hour bit
 * strings for today and the next six days and lists the days with their free counts. It lists the
 * free hours of the tapped day, taps toggle hours, and submit sends the picked hours as a bit
 * string for that day. Cancel mode hides the day list, lists the user's bookings with this coach
 * and cancels the one tapped. Each submit that gets past its checks reloads that mode's data.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AsNum.XFControls.Services;
using DorteFen.Controller.Http;
using DorteFen.Model.Entity;
using DorteFen.Utils;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SchedulePage : ContentPage
    {
        /// <summary>
        /// One list row: the text shown, and the day, hour or booking it stands for.
        /// </summary>
        public class ScheduleRow
        {
            public string Text { get; set; }
            /// <summary>
            /// Index is the day (0 = today) in DayList and the hour in booking mode's HourList;
            /// cancel-mode rows leave it at 0 and carry Lesson instead.
            /// </summary>
            public int Index { get; set; }
            public BookLesson Lesson { get; set; }
        }

        public string m_strUser_Id;
        public string m_strCoach_Id;
        public string m_strGym_Id;
        // true: book the coach's free hours (MyCoachPage's "预约时间"); false: cancel a booking.
        public bool m_bCancel_Ok;

        // 近7天教练空闲时段, free_sec_bits 每个字符一小时 (第k个字符为k:00-k+1:00), "1" 为空闲
        DateTime[] m_days = new DateTime[7];
        string[] m_freeBits = new string[7];
        /// <summary>
        /// Stays -1 until a day is tapped; while it is -1 no hours are listed and booking is
        /// refused.
        /// </summary>
        int m_nDay = -1;
        /// <summary>
        /// Picked hours of day m_nDay, as character positions in that day's free bits.
        /// </summary>
        List<int> m_pickedHours = new List<int>();
        List<BookLesson> m_lessons = new List<BookLesson>();
        /// <summary>
        /// The booking picked for cancelling, matched by reference when rows are drawn.
        /// </summary>
        BookLesson m_pickedLesson;

        public SchedulePage(string user_id, string coach_id, string gym_id, bool cancel_ok)
        {
            InitializeComponent();
            m_strUser_Id = user_id;
            m_strCoach_Id = coach_id;
            m_strGym_Id = gym_id;
            m_bCancel_Ok = cancel_ok;

            if (cancel_ok)
            {
                LoadFreeSections();
            }
            else
            {
                TitleLabel.Text = "取消预约";
                SubmitLabel.Text = "取消预约";
                DayList.IsVisible = false;
                LoadBookLessons();
            }
        }

        async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /*查询教练近7天的空闲时段*/
        void LoadFreeSections()
        {
            // Requests run one after another; a day whose request fails or throws keeps "" and so
            // shows 0 free hours.
            for (int i = 0; i < 7; i++)
            {
                m_days[i] = DateTime.Now.Date.AddDays(i);
                m_freeBits[i] = "";
                try
                {
                    HttpReturn hr = (HttpReturn)PersonalCoachManager.SearchFreeSection(m_strCoach_Id, m_days[i]);
                    if (hr.success.Equals("true") && !string.IsNullOrEmpty(hr.obj))
                    {
                        // obj is one CoachFreeSection, or a list of them
                        List<CoachFreeSection> sections = hr.obj.TrimStart().StartsWith("[")
                            ? JsonHelper.DeserializeJsonToList<CoachFreeSection>(hr.obj)
                            : new List<CoachFreeSection> { JsonHelper.DeserializeJsonToObject<CoachFreeSection>(hr.obj) };
                        foreach (CoachFreeSection section in sections)
                        {
                            // Of several sections for one day only the longest bit string is kept;
                            // for example, lengths 12 and 24 keep the 24-character one.
                            if (section != null && section.free_sec_bits != null && section.free_sec_bits.Length > m_freeBits[i].Length)
                            {
                                m_freeBits[i] = section.free_sec_bits;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ex.ToString();
                }
            }
            // m_nDay survives a reload, so the same day's refreshed hours are listed again.
            ShowDays();
            ShowHours();
        }

        void ShowDays()
        {
            string[] dayOfWeek = new string[] { "日", "一", "二", "三", "四", "五", "六" };
            List<ScheduleRow> rows = new List<ScheduleRow>();
            for (int i = 0; i < 7; i++)
            {
                // Counts the '1' characters: splitting "0110" on '1' gives three pieces, so 2 free
                // hours, and "" gives one piece, so 0.
                int free = m_freeBits[i].Split('1').Length - 1;
                // DayOfWeek counts from Sunday as 0, which is the first entry of dayOfWeek.
                rows.Add(new ScheduleRow
                {
                    Index = i,
                    Text = m_days[i].ToString("yyyy-MM-dd") + " 周" + dayOfWeek[(int)m_days[i].DayOfWeek] + "  空闲" + free + "小时" + (i == m_nDay ? "  (已选)" : ""),
                });
            }
            DayList.ItemsSource = rows;
        }

        void ShowHours()
        {
            List<ScheduleRow> rows = new List<ScheduleRow>();
            if (m_nDay >= 0)
            {
                string bits = m_freeBits[m_nDay];
                // For example, bits "0011" give the rows 2:00-3:00 (Index 2) and 3:00-4:00 (Index
                // 3).
                for (int k = 0; k < bits.Length; k++)
                {
                    if (bits[k] == '1')
                    {
                        rows.Add(new ScheduleRow { Index = k, Text = k + ":00-" + (k + 1) + ":00" + (m_pickedHours.Contains(k) ? "  (已选)" : "") });
                    }
                }
            }
            HourList.ItemsSource = rows;
        }

        /*查询用户与该教练的预约*/
        void LoadBookLessons()
        {
            m_lessons.Clear();
            m_pickedLesson = null;
            try
            {
                // Any answer that is not a List<BookLesson> leaves the list empty; only bookings
                // with this coach are kept.
                var lessonList = PersonalLessonManager.SearchBookLesson(new User { id = m_strUser_Id }) as List<BookLesson>;
                if (lessonList != null)
                {
                    m_lessons = lessonList.FindAll(lesson => lesson.coach_id == m_strCoach_Id);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            ShowBookLessons();
        }

        void ShowBookLessons()
        {
            List<ScheduleRow> rows = new List<ScheduleRow>();
            foreach (BookLesson lesson in m_lessons)
            {
                string hours = "";
                // For example, book_sec_bits "0001" adds " 3:00-4:00", and null bits leave the day
                // alone.
                for (int k = 0; lesson.book_sec_bits != null && k < lesson.book_sec_bits.Length; k++)
                {
                    if (lesson.book_sec_bits[k] == '1')
                    {
                        hours += " " + k + ":00-" + (k + 1) + ":00";
                    }
                }
                rows.Add(new ScheduleRow { Lesson = lesson, Text = lesson.book_day + hours + (lesson == m_pickedLesson ? "  (已选)" : "") });
            }
            HourList.ItemsSource = rows;
        }

        void OnDayTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            // Picks are shown by the (已选) text, so the ListView highlight is dropped; items that
            // are not ScheduleRows are ignored.
            if (!(e.Item is ScheduleRow row))
                return;
            // 只能选同一天的时段, 换一天则清空已选
            if (row.Index != m_nDay)
            {
                m_nDay = row.Index;
                m_pickedHours.Clear();
            }
            ShowDays();
            ShowHours();
        }

        void OnHourTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            if (!(e.Item is ScheduleRow row))
                return;
            // In cancel mode HourList holds bookings, so a tap replaces the picked booking.
            if (!m_bCancel_Ok)
            {
                // 取消模式: 选中一条预约
                m_pickedLesson = row.Lesson;
                ShowBookLessons();
                return;
            }
            // In booking mode a tap toggles the hour.
            if (m_pickedHours.Contains(row.Index))
            {
                m_pickedHours.Remove(row.Index);
            }
            else
            {
                m_pickedHours.Add(row.Index);
            }
            ShowHours();
        }

        void OnSubmitTapped(object sender, EventArgs e)
        {
            try
            {
                HttpReturn hr;
                if (m_bCancel_Ok)
                {
                    // These refusals return before the refresh at the end.
                    if (m_nDay < 0 || m_pickedHours.Count == 0)
                    {
                        DependencyService.Get<IToast>().Show("请选择预约时段", false);
                        return;
                    }
                    // 预约时段: 与空闲时段等长, 选中的小时为 "1"
                    char[] bits = new string('0', m_freeBits[m_nDay].Length).ToCharArray();
                    // For example, free bits "011100" with hours 2 and 3 picked give "001100";
                    // picks come from '1' positions of this same string, so their indexes stay in
                    // range.
                    foreach (int k in m_pickedHours)
                    {
                        bits[k] = '1';
                    }
                    // Only the picked hours are set, not all the free ones, and the day is sent as
                    // yyyy-MM-dd.
                    hr = (HttpReturn)PersonalLessonManager.BookUserLesson(m_strCoach_Id, m_strUser_Id, m_strGym_Id, m_days[m_nDay].ToString("yyyy-MM-dd"), new string(bits));
                }
                else
                {
                    if (m_pickedLesson == null)
                    {
                        DependencyService.Get<IToast>().Show("请选择要取消的预约", false);
                        return;
                    }
                    // Sends the booking's id with all of its booked bits.
                    hr = (HttpReturn)PersonalLessonManager.CancelUserLesson(m_pickedLesson.id, m_pickedLesson.book_sec_bits);
                }

                // A failed cast or any other exception skips the toast and is swallowed below.
                if (hr.success.Equals("true"))
                {
                    DependencyService.Get<IToast>().Show(m_bCancel_Ok ? "预约成功" : "取消预约成功", false);
                }
                else
                {
                    DependencyService.Get<IToast>().Show((m_bCancel_Ok ? "预约失败:" : "取消预约失败:") + hr.obj, false);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            // 刷新
            if (m_bCancel_Ok)
            {
                // Picks are cleared before the reload, since the new free bits may differ.
                m_pickedHours.Clear();
                LoadFreeSections();
            }
            else
            {
                LoadBookLessons();
            }
        }
    }
}
