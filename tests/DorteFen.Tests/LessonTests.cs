/*
 * End-to-end tests of booking and cancelling private lessons through MyClassPage, MyCoachPage and
 * SchedulePage, and of editing the profile on MyInfoGridPage. They are driven by AppHost text
 * commands and checked against page text and back-end state. The helpers repeat common navigation:
 * Center signs in and opens the user centre, ReopenClasses goes from the schedule back to a
 * freshly built class list, and the cancel helper clears the member's bookings so the shared back
 * end holds none for the next test. Profile tests save the seeded member's fields first and
 * restore them in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace DorteFen.Tests
{
    /// <summary>Private lessons (MyClassPage, MyCoachPage, SchedulePage) and the profile (MyInfoGridPage).</summary>
    [Collection("app")]
    public class LessonTests
    {
        readonly AppHost app;

        public LessonTests(AppHost app) { this.app = app; }

        /// <summary>
        /// Signs in and opens the user centre, returning that page's text.
        /// </summary>
        string Center()
        {
            app.StartSignedIn();
            return app.Run("tap UserCenterBtn");
        }

        /// <summary>From SchedulePage back to UserCenterPage and into 我的课程 again (MyClassPage greys 消课 when built).</summary>
        string ReopenClasses()
        {
            // Three backs leave SchedulePage, the coach page and MyClassPage, landing on the user
            // centre. Menu item 6 then builds MyClassPage anew, so its 消课 state is recomputed.
            app.Run("back"); app.Run("back"); app.Run("back");
            return app.Run("item MenuItemsListView 6");
        }

        /// <summary>Cancels the member's bookings with 王教练 through 消课, leaving the schedule page open.</summary>
        string CancelAllWithWang()
        {
            // Enters cancel mode through the first coach's 取消预约. It then cancels row 1 and submits
            // until the hour list is empty, requiring the success toast on every pass.
            app.Run("tap 消课");
            string shown = app.Run("tap 取消预约");
            while (!shown.Contains("HourList (0 rows)"))
            {
                app.Run("item HourList 1");
                shown = app.Run("tap SubmitBtn");
                Assert.Contains("toast: 取消预约成功", shown);
            }
            return shown;
        }

        [Fact]
        public void PrivateLessonIsBookedAndCancelled()
        {
            Center();
            // Menu item 6 opens the class cards; the first card is for gym 1, with 3 of 10 lessons
            // taken.
            string shown = app.Run("item MenuItemsListView 6");
            Assert.Contains("== MyClassPage", shown);
            Assert.Contains("Label \"动力健身(前门店)\"", shown);
            Assert.Contains("\"已上3节\"", shown);
            Assert.Contains("\"/共10节\"", shown);

            app.Run("tap 预约");
            shown = app.Run("tap 预约时间");
            Assert.Contains("== SchedulePage", shown);
            // Day row 2 is tomorrow, the day the booking is checked against below, and its first
            // free hour is 9:00-10:00.
            shown = app.Run("item DayList 2");
            Assert.Contains("1. 9:00-10:00", shown);
            app.Run("item HourList 1");
            shown = app.Run("tap SubmitBtn");
            Assert.Contains("toast: 预约成功", shown);
            // A booked hour drops out of the free list.
            Assert.DoesNotContain("9:00-10:00", shown);
            string day = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
            // The stored booking has character 9 of Bits set to '1' for the 9:00 hour picked.
            Assert.Contains(app.State.Bookings(), b => b.UserId == "1" && b.CoachId == "1"
                && b.Day.ToString("yyyy-MM-dd") == day && b.Bits[9] == '1');

            // With a booking present, the rebuilt page leaves 消课 enabled.
            Assert.DoesNotContain("disabled", ReopenClasses());
            CancelAllWithWang();
            Assert.DoesNotContain(app.State.Bookings(), b => b.UserId == "1");

            shown = ReopenClasses();
            // With no bookings, the rebuilt MyClassPage shows 消课 disabled; '\r' is stripped so the
            // match works with either line ending.
            Assert.Contains("Border [tap] disabled\n      Label \"消课\"", shown.Replace("\r", ""));
            // Tapping the disabled control reports it, and the app stays on MyClassPage.
            Assert.Contains("is disabled", app.Run("tap 消课"));
            Assert.Contains("== MyClassPage", app.Run("show"));
        }

        /// <summary>
        /// Finds the first line that contains text and a ". " separator and returns its leading
        /// number, for example 3 for "  3. …". First throws if no line matches.
        /// </summary>
        static int RowOf(string shown, string text) =>
            int.Parse(shown.Split('\n').First(l => l.Contains(text) && l.Trim().Contains(". ")).Trim().Split('.')[0]);

        [Fact]
        public void EachCardOpensItsGymsCoaches()
        {
            Center();
            app.Run("item MenuItemsListView 6");
            // Each card's 预约 button (#n picks the nth) opens only the coaches of that card's gym.
            string shown = app.Run("tap 预约#2");
            Assert.Contains("\"张教练\"", shown);
            Assert.DoesNotContain("王教练", shown);
            app.Run("back");
            shown = app.Run("tap 预约#1");
            Assert.Contains("\"王教练\"", shown);
            Assert.Contains("\"李教练\"", shown);
            Assert.DoesNotContain("张教练", shown);
        }

        [Fact]
        public void ScheduleNeedsAPickAndKeepsToOneDayAndCoach()
        {
            Center();
            app.Run("item MenuItemsListView 6");
            app.Run("tap 预约");
            app.Run("tap 预约时间");
            int before = app.State.Bookings().Count;
            // Submitting with no hour chosen is refused with a toast.
            Assert.Contains("toast: 请选择预约时段", app.Run("tap SubmitBtn"));
            app.Run("item DayList 2");
            Assert.Contains("(已选)", app.Run("item HourList 1"));
            string shown = app.Run("item DayList 3");
            // Switching to another day drops the pick made on day 2. Only the text after
            // "HourList" is searched, so the day list itself is not matched.
            Assert.DoesNotContain("(已选)", shown.Substring(shown.IndexOf("HourList")));
            Assert.Contains("toast: 请选择预约时段", app.Run("tap SubmitBtn"));
            // Neither refused submit created a booking.
            Assert.Equal(before, app.State.Bookings().Count);
            app.Run("item DayList 2");
            app.Run("item HourList 1");
            Assert.Contains("toast: 预约成功", app.Run("tap SubmitBtn"));

            // 李教练 has none of the member's bookings (they are all with 王教练)
            ReopenClasses();
            app.Run("tap 消课");
            // #2 opens cancel mode for the second coach, who has none of the member's bookings, so
            // the list is empty and submitting asks for a choice.
            shown = app.Run("tap 取消预约#2");
            Assert.Contains("== SchedulePage", shown);
            Assert.Contains("HourList (0 rows)", shown);
            Assert.Contains("toast: 请选择要取消的预约", app.Run("tap SubmitBtn"));
            // The single booking made above still exists; the failed cancel removed nothing.
            Assert.Equal(before + 1, app.State.Bookings().Count);
            // Backs out to MyClassPage and cancels the remaining booking, so later tests start
            // without it.
            app.Run("back"); app.Run("back");
            CancelAllWithWang();
        }

        [Fact]
        public void CancelledHoursAreFreeAgain()
        {
            Center();
            app.Run("item MenuItemsListView 6");
            app.Run("tap 预约");
            app.Run("tap 预约时间");
            // Day row 3 is two days ahead; two adjacent hours are picked and booked in one submit.
            string day = DateTime.Today.AddDays(2).ToString("yyyy-MM-dd");
            app.Run("item DayList 3");
            app.Run("item HourList 1");
            app.Run("item HourList 2");
            string shown = app.Run("tap SubmitBtn");
            Assert.Contains("toast: 预约成功", shown);
            // The booking list shows that date followed by its weekday word.
            Assert.Contains(day + " 周", shown);
            Assert.DoesNotContain("9:00-10:00", shown);
            Assert.DoesNotContain(" 10:00-11:00", shown);

            ReopenClasses();
            app.Run("tap 消课");
            shown = app.Run("tap 取消预约");
            // Both hours booked together appear on one cancel row; RowOf finds that row's number
            // so it can be picked.
            app.Run("item HourList " + RowOf(shown, day + " 9:00-10:00 10:00-11:00"));
            Assert.Contains("toast: 取消预约成功", app.Run("tap SubmitBtn"));
            Assert.DoesNotContain(app.State.Bookings(), b => b.Day == DateTime.Today.AddDays(2));

            app.Run("back"); app.Run("back");
            app.Run("tap 预约");
            app.Run("tap 预约时间");
            shown = app.Run("item DayList 3");
            // The cancelled hours are offered again as that day's first two rows.
            Assert.Contains("1. 9:00-10:00", shown);
            Assert.Contains("2. 10:00-11:00", shown);
        }

        [Fact]
        public void ProfileChangesAreSavedAndShown()
        {
            // Saves the seeded member's profile fields so finally can restore them, because later
            // tests use the same back-end user.
            var me = app.State.UserByPhone(AppHost.SeedPhone);
            var (nick, birthday, city, head) = (me.NickName, me.Birthday, me.City, me.HeadPhotoExt);
            // A uniquely named temp file receives fixed image bytes and serves as the picked head
            // photo.
            string png = Path.Combine(Path.GetTempPath(), "dortefen-tests", "head-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(png, Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC"));
            try
            {
                Center();
                Assert.Contains("== MyInfoGridPage", app.Run("tap SetMyInfoTapped"));
                // pick sets what the photo picker returns next; tapping headImg then uses it and
                // shows the local file.
                app.Run("pick " + png);
                Assert.Contains("headImg src=" + png, app.Run("tap headImg"));

                app.Run("tap nickname");
                app.Run("type NickName 铁人三项");
                Assert.Contains("nickname \"铁人三项\"", app.Run("tap 确定"));
                // The date command saves the birthday directly, with no confirm step.
                app.Run("date birthday 1991-02-03");
                app.Run("tap address");
                app.Run("type City 上海");
                Assert.Contains("address \"上海\"", app.Run("tap 确定"));
                // Leaving through navi.png shows the user centre with the new nickname and a head
                // photo now served from the back end. The downloaded bytes must equal the picked
                // file.
                string shown = app.Run("tap navi.png");
                Assert.Contains("== UserCenterPage", shown);
                Assert.Contains("username \"铁人三项\"", shown);
                string url = "http://www.fitness-service.example/media/resources/user/1/1.png";
                Assert.Contains("headImg src=" + url, shown);
                Assert.Equal(File.ReadAllBytes(png), new HttpClient().GetByteArrayAsync(url).Result);
                // The back end's user object itself now holds the new values.
                Assert.Equal(("铁人三项", "1991-02-03", "上海"), (me.NickName, me.Birthday, me.City));

                // After a restart, the profile page reads the saved values back.
                app.Restart();
                app.Run("tap UserCenterBtn");
                shown = app.Run("tap SetMyInfoTapped");
                Assert.Contains("nickname \"铁人三项\"", shown);
                Assert.Contains("birthday date=1991-02-03", shown);
                Assert.Contains("address \"上海\"", shown);
                Assert.Contains("headImg src=" + url, shown);
            }
            finally
            {
                (me.NickName, me.Birthday, me.City, me.HeadPhotoExt) = (nick, birthday, city, head);
                // Resets the picker so later tests get no photo from it.
                app.Run("pick none");
                File.Delete(png);
            }
        }

        [Fact]
        public void ProfileCancelsAndEmptyPickChangeNothing()
        {
            var me = app.State.UserByPhone(AppHost.SeedPhone);
            var (nick, city, birthday) = (me.NickName, me.City, me.Birthday);
            Center();
            // Counts the MyInfoGridPage handlers on the event before the page opens, to compare
            // with the count after it closes.
            int listening = InfoPagesListening();
            app.Run("tap SetMyInfoTapped");
            // With nothing picked, tapping the head keeps the default image.
            app.Run("pick none");
            Assert.Contains("headImg src=head_man.png", app.Run("tap headImg")); // the seeded member has no picture

            app.Run("tap nickname");
            app.Run("type NickName 不要了");
            // 取消 discards the typed text and shows the stored value.
            Assert.Contains("nickname \"" + nick + "\"", app.Run("tap 取消"));
            app.Run("tap address");
            app.Run("type City 广州");
            Assert.Contains("address \"" + city + "\"", app.Run("tap 取消"));
            me.Id = "0"; // the back end refuses the save: the city stays as it was
            try
            {
                app.Run("tap address");
                app.Run("type City 深圳");
                string shown = app.Run("tap 确定");
                Assert.Contains("toast: 修改城市失败:", shown);
                Assert.Contains("address \"" + city + "\"", shown);
                // While the id is wrong, a birthday change is refused in the same way.
                Assert.Contains("toast: 修改生日失败:", app.Run("date birthday 1985-01-01"));
            }
            finally { me.Id = "1"; }
            // Going back shows the user centre with the unchanged nickname.
            Assert.Contains("username \"" + nick + "\"", app.Run("back"));
            Assert.Equal(listening, InfoPagesListening()); // the closed page no longer listens
            Assert.Contains("birthday date=" + birthday, app.Run("tap SetMyInfoTapped"));
            Assert.Equal((nick, city, birthday), (me.NickName, me.City, me.Birthday));
        }

        /// <summary>
        /// Reads the non-public UserInfoUpdate field by reflection from the instance that
        /// GetInstance returns, and counts the handlers whose target is a MyInfoGridPage. A null
        /// delegate counts as 0.
        /// </summary>
        static int InfoPagesListening() =>
            (typeof(DorteFen.Controller.Event.EventController).GetField("UserInfoUpdate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(DorteFen.Controller.Event.EventController.GetInstance()) as Delegate)?.GetInvocationList().Count(d => d.Target is DorteFen.Views.MyInfoGridPage) ?? 0;
    }
}
