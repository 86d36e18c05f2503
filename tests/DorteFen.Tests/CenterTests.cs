using System;
using System.IO;
using System.Linq;
using Xunit;

namespace DorteFen.Tests
{
    /// <summary>News, customer service and feedback, the user centre, invitation, manual and points (jobs 8, 9, 10, 13, 14).</summary>
    [Collection("app")]
    public class CenterTests
    {
        readonly AppHost app;

        public CenterTests(AppHost app) { this.app = app; }

        /// <summary>
        /// Writes the file that the pick command hands to the image picker. Each call rewrites the
        /// same path with only the eight PNG signature bytes, and the picker reads those bytes as
        /// they are.
        /// </summary>
        static string Picture()
        {
            string file = Path.Combine(Path.GetTempPath(), "dortefen-tests", "picked.png");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
            return file;
        }

        /// <summary>
        /// Builds the remaining-days text the test expects the app to show. TimeSpan.Days
        /// truncates, so an expiry 10 days and 20 hours ahead gives 剩余10天.
        /// </summary>
        static string Days(DateTime expire) => "剩余" + (expire - DateTime.Now).Days + "天";

        [Fact]
        public void NewsListOpensDetail()
        {
            app.StartSignedIn();
            string news = app.Run("tap InfoBtn");
            Assert.Contains("== NewInfoPage", news);
            Assert.Contains("节假日营业时间调整通知", news);
            Assert.Contains("会员积分规则更新", news);
            Assert.DoesNotContain("年度会员答谢活动回顾", news); // older than the three months asked for
            // The #n suffix chooses among several elements with the same image; here it opens the
            // second news row, whose detail shows that row's page url and title.
            string detail = app.Run("tap info1.png#2");
            Assert.Contains("== InfoDetailPage", detail);
            Assert.Contains("url=http://www.fitness-service.example/media/resources/sysinfo/20180226100000.html", detail);
            Assert.Contains("新店开业：型动空间(天安门东)", detail);
            app.Run("back");
            Assert.Contains("sysinfo/20180207092000.html", app.Run("tap info1.png#1"));
        }

        [Fact]
        public void CustomerServiceTabsFeedbackAndPhone()
        {
            app.StartSignedIn();
            app.Run("tap supportImage");
            Assert.Contains("url=http://www.fitness-club.example/portal/html/yonghuxieyi.html", app.Run("tap 用户协议"));
            Assert.Contains("url=http://www.fitness-club.example/portal/html/shoufeiguize.html", app.Run("tap 收费规则"));
            // Sets the file the next image pick answers, so each addjpg.png tap below adds this
            // picture.
            app.Run("pick " + Picture());

            app.Run("tap QFeedbackImg");
            app.Run("type edSuggestion 扫码后没有反应");
            app.Run("tap addjpg.png");
            Assert.Contains("toast: 提交问题成功，谢谢您的反馈!", app.Run("tap 提交意见"));
            app.Run("back");
            app.Run("tap PFeedbackImg");
            app.Run("type edProblem 跑步机坏了");
            // Three pictures fill the page's limit. The fourth tap is refused with a toast and
            // adds nothing, as the count of three asserted below shows.
            for (int i = 0; i < 3; i++) app.Run("tap addjpg.png");
            Assert.Contains("toast: 一次最多上传3张图片!", app.Run("tap addjpg.png"));
            Assert.Contains("toast: 提交问题成功，谢谢您的反馈!", app.Run("tap 提交问题"));
            app.Run("wait 6600"); // the page waits 3 s after each picture it sends

            // The service's feedback list lives across tests, so the newest row with this text is
            // the one just sent.
            var q = app.State.Feedbacks().Last(f => f.Description == "扫码后没有反应");
            var p = app.State.Feedbacks().Last(f => f.Description == "跑步机坏了");
            // Both rows are app feedback from user id "1", with one and three pictures stored.
            Assert.Equal(("app", "1", 1), (q.Kind, q.UserId, q.Pictures.Count));
            Assert.Equal(("app", "1", 3), (p.Kind, p.UserId, p.Pictures.Count));

            app.Run("back");
            app.Run("tap OServiceImg");
            // Confirming the call dialog opens the tel uri and leaves the customer service page in
            // place.
            string called = app.Run("tap 确定");
            Assert.Contains("open uri: tel:13000000000", called);
            Assert.Contains("== CustomerServicePage", called);
        }

        [Fact]
        public void UserCenterShowsMemberAndOpensEachEntry()
        {
            app.StartSignedIn();
            string shown = app.Run("tap UserCenterBtn");
            Assert.Contains("Label username \"" + app.State.UserByPhone(AppHost.SeedPhone).NickName + "\"", shown);
            Assert.Contains("Label phonenum \"" + AppHost.SeedPhone + "\"", shown);
            Assert.Contains("Label integrat \"积分:140\"", shown);
            Assert.Contains("Label CardRank \"已办理月卡\"", shown);
            // The expected days come from this member's month card that expires last.
            var month = app.State.Cards().Where(c => c.UserId == "1" && c.Kind == "month").Max(c => c.Expire);
            Assert.Contains("Label RemainDays \"" + Days(month) + "\"", shown);

            string[] pages = { "MyWalletPage", "CardRecordPage", "InviteFriendPage", "UserManualPage", "MyScorePage", "MyClassPage" };
            // Menu items are numbered from 1, so entry i of pages is item i + 1, and each back
            // must return to the user centre.
            for (int i = 0; i < pages.Length; i++)
            {
                Assert.Contains("page: " + pages[i], app.Run("item MenuItemsListView " + (i + 1)));
                Assert.Contains("page: UserCenterPage", app.Run("back"));
            }
            Assert.Contains("page: SetAndExitPage", app.Run("tap SetTapped"));
            app.Run("back");
            Assert.Contains("page: MyInfoGridPage", app.Run("tap SetMyInfoTapped"));
        }

        [Fact]
        public void InviteSharesThroughWechatAndManualShows()
        {
            app.StartSignedIn();
            app.Run("tap UserCenterBtn");
            app.Run("item MenuItemsListView 3");
            Assert.Contains("share: http://www.fitshare.example | 享健身 | 秀身健身，享受人生 | scene 0", app.Run("tap sh_weixin.png"));
            Assert.Contains("share: http://www.fitshare.example | 享健身 | 秀身健身，享受人生 | scene 1", app.Run("tap sh_pengyouquan.png"));
            app.Run("back");
            string manual = app.Run("item MenuItemsListView 4");
            Assert.Contains("== UserManualPage", manual);
            Assert.Contains("WebView Browser url=http://www.fitness-portal.example/portal/html/yonghuzhinan.html", manual);
        }

        [Fact]
        public void ScoreHistoryTabsAndRule()
        {
            app.StartSignedIn();
            app.Run("tap UserCenterBtn");
            string score = app.Run("item MenuItemsListView 5");
            Assert.Contains("Label myScore \"140\"", score);
            Assert.Contains("ListView ScoreDetailList (3 rows)", score);
            // The expected row is dated yesterday, built from the current date rather than a fixed
            // day.
            Assert.Contains(DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") + " 18:35:00 | 签到奖励 | 5", score);
            Assert.DoesNotContain("注册奖励", score); // older than the 30 days asked for
            // The usage tab lists nothing for this member; switching back brings the three detail
            // rows back.
            Assert.Contains("ListView ScoreDetailList (0 rows)", app.Run("tap 积分使用"));
            Assert.Contains("ListView ScoreDetailList (3 rows)", app.Run("tap 积分明细"));
            Assert.Contains("url=http://www.fitness-service.example/media/resources/html/jifenguize.html", app.Run("tap 积分规则"));
        }

        [Fact]
        public void FeedbackTextIsRequiredAndCutTo100()
        {
            app.StartSignedIn();
            app.Run("tap supportImage");
            app.Run("tap QFeedbackImg");
            int before = app.State.Feedbacks().Count;
            app.Run("focus edSuggestion"); // the first focus clears the prompt text
            app.Run("pick " + Picture());
            app.Run("tap addjpg.png");
            // With the text empty, the submit is refused before anything reaches the service, as
            // the unchanged count shows.
            Assert.Contains("toast: 提交问题失败:反馈内容不能为空", app.Run("tap 提交意见"));
            Assert.Equal(before, app.State.Feedbacks().Count);

            // Thirty five-character pieces make a 150-character text. The entry keeps only its
            // first 100, and that is what the service stores.
            string text = string.Concat(Enumerable.Range(0, 30).Select(i => "问题" + (i % 10) + "说明"));
            Assert.Contains("\"" + text.Substring(0, 100) + "\"", app.Run("type edSuggestion " + text));
            app.Run("tap 提交意见");
            Assert.Equal(text.Substring(0, 100), app.State.Feedbacks().Last().Description);

            app.Run("back");
            // Both feedback pages start from this stored property, so the same text shows in
            // either entry.
            Xamarin.Forms.Application.Current.Properties["text"] = "扫码后没有反应"; // a draft saved earlier
            app.Run("tap QFeedbackImg");
            Assert.Contains("edSuggestion \"扫码后没有反应\"", app.Run("focus edSuggestion"));
            app.Run("back");
            app.Run("tap PFeedbackImg");
            Assert.Contains("edProblem \"扫码后没有反应\"", app.Run("focus edProblem"));
        }

        [Fact]
        public void CardStateFollowsTheMembersCards()
        {
            // Captures user "1"'s cards from the shared service state so the finally block can
            // hand them back.
            var month = app.State.Cards().Where(c => c.UserId == "1" && c.Kind == "month").ToList();
            var year = app.State.Cards().Single(c => c.UserId == "1" && c.Kind == "year");
            try
            {
                // Moving the month cards to user "0" leaves only the year card, so the centre
                // shows the year rank and its days.
                month.ForEach(c => c.UserId = "0");
                app.StartSignedIn();
                string shown = app.Run("tap UserCenterBtn");
                Assert.Contains("Label CardRank \"已办理年卡\"", shown);
                Assert.Contains("Label RemainDays \"" + Days(year.Expire) + "\"", shown);

                // With no card left, the restarted app shows the not-started text and an empty
                // RemainDays label.
                year.UserId = "0";
                app.Restart();
                shown = app.Run("tap UserCenterBtn");
                Assert.Contains("Label CardRank \"您尚未开始健身\"", shown);
                Assert.Contains("  Label RemainDays\n", shown);
            }
            finally
            {
                // Restores the owners even after a failed assertion, because later tests read the
                // same cards.
                month.ForEach(c => c.UserId = "1");
                year.UserId = "1";
            }
        }

        [Fact]
        public void PagesOpenAgainAfterComingBack()
        {
            app.StartSignedIn();
            app.Run("tap UserCenterBtn");
            app.Run("item MenuItemsListView 5");
            app.Run("tap 积分规则");
            app.Run("back");
            // A page opened a second time after going back must open again as it did the first
            // time.
            Assert.Contains("page: ScoreRulePage", app.Run("tap 积分规则"));
            app.Run("back");
            app.Run("back");
            Assert.Contains("page: MyScorePage", app.Run("item MenuItemsListView 5"));
            app.Run("back");
            app.Run("back");

            app.Run("tap supportImage");
            app.Run("tap PFeedbackImg");
            app.Run("back");
            Assert.Contains("page: PFeedbackPage", app.Run("tap PFeedbackImg"));
            app.Run("back");
            app.Run("tap OServiceImg");
            // Cancelling the call dialog opens no uri and stays on the customer service page.
            string cancelled = app.Run("tap 取消");
            Assert.DoesNotContain("open uri:", cancelled);
            Assert.Contains("== CustomerServicePage", cancelled);
        }
    }
}
