/*
 * Drives the app end to end through AppHost text commands (tap, scan, type, item, back) and checks
 * both the rendered page text and the fake back end's records in app.State. The areas covered are
 * the gym detail page, scanning gym codes to check in or be offered cards, the wallet with its
 * card list, top-ups and spending, and the check-in record. The host's state carries over between
 * tests in the "app" collection, so order and check-in checks count only what was added after a
 * baseline taken first. Tests that can spin the main loop run inside NoHang, so a hang fails after
 * 60 seconds.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace DorteFen.Tests
{
    /// <summary>A gym's detail page, scanning a gym's code, the wallet and the check-in record (jobs 6, 7, 11, 12).</summary>
    [Collection("app")]
    public class GymTests
    {
        /// <summary>
        /// Payloads of gym codes: JSON holding a gym id and name. As the tests below show, the
        /// seeded member has a valid month card for gym 1, only the year card covers gym 2, gym 3's
        /// month card has lapsed, and gym 4 has no card at all.
        /// </summary>
        const string Qianmen = "{\"id\":\"1\",\"name\":\"动力健身(前门店)\"}";
        const string Xidan = "{\"id\":\"2\",\"name\":\"乐享健身(西单店)\"}";
        const string Hepingmen = "{\"id\":\"3\",\"name\":\"力美健(和平门店)\"}";
        const string Tiananmen = "{\"id\":\"4\",\"name\":\"型动空间(天安门东)\"}";

        /// <summary>
        /// Host shared by the "app" collection; tests that alter its seeded data restore it in
        /// finally blocks.
        /// </summary>
        readonly AppHost app;

        public GymTests(AppHost app) { this.app = app; }

        // The scan page's line animation once spun the main loop for good: a hang fails the test, not the run.
        static void NoHang(Action body)
        {
            // The body runs on a pool thread. If the 60-second delay finishes first, WhenAny
            // returns the delay and the assertion fails.
            var run = Task.Run(body);
            Assert.True(Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(60))).Result == run, "the app hung");
            // GetResult rethrows the body's own exception, unwrapped, so a failed assertion inside
            // the body reports as itself.
            run.GetAwaiter().GetResult();
        }

        // The orders the back end made since `before` orders.
        DorteFenService.Order[] NewOrders(int before) => app.State.Orders().Skip(before).ToArray();

        [Fact]
        public void GymDetailShowsGymTakesFeedbackAndOrdersCards()
        {
            app.StartSignedIn();
            // Selecting gym 1's marker first makes the detail button act on that gym.
            app.Run("marker 动力健身(前门店)");
            string page = app.Run("tap 详情");
            Assert.Contains("== GymDetailPage", page);
            Assert.Contains("Name \"动力健身(前门店)\"", page);
            Assert.Contains("Address \"北京市东城区前门大街12号\"", page);
            Assert.Contains("OpenHours \"7:00-22:00\"", page);
            Assert.Contains("Telephone \"010-63010001\"", page);
            Assert.Contains("MonthPrice \"299\"", page);
            Assert.Contains("YearPrice \"2599\"", page);
            Assert.Contains("Label \"龙门架 * 2\"", page);
            Assert.Contains("Label \"21:00\"", page);
            Assert.Contains("Label \"普拉提\"", page); // in four days
            Assert.DoesNotContain("尊巴", page); // in eight days: past the seven-day grid

            app.Run("type Suggest 更衣室太挤");
            Assert.Contains("toast: 提交问题成功，谢谢您的反馈!", app.Run("tap 提交"));
            // The feedback is stored against gym 1, the gym whose page is open.
            Assert.Contains(app.State.Feedbacks(), f => f.GymId == "1" && f.Description == "更衣室太挤");

            // Baseline count, so NewOrders sees only the orders made below.
            int before = app.State.Orders().Count;
            app.Run("tap month_Image");
            app.Run("tap wechat_Image");
            // WeChat is absent on the test device, so this toast appears; the order is still
            // created on the back end, as the order assertions show.
            Assert.Contains("toast: 您尚未安装微信", app.Run("tap 购买"));
            app.Run("tap year_Image");
            app.Run("tap pay_zfb_Image");
            Assert.Contains("alipay order: ", app.Run("tap 购买"));
            // Tapping a checked card type again unchecks it.
            Assert.Contains("CheckBox year_Image unchecked", app.Run("tap year_Image"));
            var orders = NewOrders(before);
            // The orders pair month with PayType 0 and year with PayType 1, at gym 1's month and
            // year prices. Neither order is ever marked paid.
            Assert.Equal(new[] { ("wechat", 0, 299m), ("alipay", 1, 2599m) }, orders.Select(o => (o.Channel, o.PayType, o.Price)));
            Assert.All(orders, o => Assert.True(o.GymId == "1" && o.UserId == "1" && !o.Paid));

            Assert.Contains("== PurchaseNoticePage", app.Run("tap 购卡须知"));
            Assert.Contains("== GymDetailPage", app.Run("back"));
            // back pops one page at a time: first the detail page, then the main map page.
            Assert.Contains("== UserMainPage", app.Run("back"));
        }

        [Fact]
        public void ScanChecksInOrOffersCards() => NoHang(() =>
        {
            app.StartSignedIn();
            Assert.Contains("== ScanQRcodePage", app.Run("tap scannerImage"));
            int checkins = app.State.Checkins().Count;
            Assert.Contains("== SuccessPage", app.Run("scan " + Qianmen));
            // Exactly one check-in is added, using the month card and dated today.
            var checkin = Assert.Single(app.State.Checkins().Skip(checkins));
            Assert.Equal(("1", "1", "month", DateTime.Today), (checkin.UserId, checkin.GymId, checkin.CardType, checkin.Time.Date));
            // back from the success page returns to the scanner, so scanning can continue.
            Assert.Contains("== ScanQRcodePage", app.Run("back"));

            // Gym 4, where the member holds no card, leads to SelectWayPage showing that gym's
            // once, month and year prices.
            string offer = app.Run("scan " + Tiananmen);
            Assert.Contains("== SelectWayPage", offer);
            Assert.Contains("OncePrice \"45元\"", offer);
            Assert.Contains("MonthPrice \"399元\"", offer);
            Assert.Contains("YearPrice \"3599元\"", offer);
            int before = app.State.Orders().Count;
            app.Run("tap month_Image");
            app.Run("tap wechat_Image");
            Assert.Contains("toast: 您尚未安装微信", app.Run("tap 确定"));
            var order = Assert.Single(NewOrders(before));
            // Confirming a month card with WeChat creates one unpaid order for gym 4 at its month
            // price, even though WeChat is missing.
            Assert.Equal(("wechat", "4", 0, 399m, false), (order.Channel, order.GymId, order.PayType, order.Price, order.Paid));
            Assert.Contains("CheckBox wechat_Image unchecked", app.Run("tap wechat_Image"));
            app.Run("back");

            // A code that is not gym JSON raises one invalid-code alert with confirm and cancel
            // buttons.
            Assert.Contains("alert: 扫描二维码 | 无效二维码 [确定 / 取消]", app.Run("scan https://example.com/?gym=1"));
            app.Run("scan https://example.com/?gym=1"); // still in front of the camera
            string answered = app.Run("answer 确定");
            Assert.Contains("== ScanQRcodePage", answered);
            Assert.DoesNotContain("alert:", answered); // one alert for it, not one per sighting
            Assert.Contains("alert: 扫描二维码 | 无效二维码", app.Run("scan https://example.com/?id=1&name=2")); // both words, no JSON
            app.Run("answer 确定");
            // The light button toggles the torch: the first tap turns it on, the second turns it
            // off.
            Assert.Contains("torch: on", app.Run("tap 打开灯光"));
            Assert.Contains("torch: off", app.Run("tap 打开灯光"));
            Assert.Contains("== SuccessPage", app.Run("scan " + Qianmen)); // scanning goes on after the alert
        });

        [Fact]
        public void ScanUsesTheValidCardOfThatGymOnly() => NoHang(() =>
        {
            app.StartSignedIn();
            app.Run("tap scannerImage");
            int checkins = app.State.Checkins().Count;
            Assert.Contains("== SuccessPage", app.Run("scan " + Xidan)); // no month card there: the year card counts
            var checkin = Assert.Single(app.State.Checkins().Skip(checkins));
            // Gym 2 has no month card for this member, so the check-in uses the year card.
            Assert.Equal(("2", "year"), (checkin.GymId, checkin.CardType));
            app.Run("back");

            string offer = app.Run("scan " + Hepingmen); // its month card expired five days ago
            Assert.Contains("== SelectWayPage", offer);
            Assert.Contains("MonthPrice \"259元\"", offer);
            // The lapsed card makes no check-in: the count is still one above the baseline.
            Assert.Equal(checkins + 1, app.State.Checkins().Count);
            // Cancel goes back from the offer to the scanner.
            Assert.Contains("== ScanQRcodePage", app.Run("tap 取消"));
        });

        [Fact]
        public void CodeOfAGymTheBackEndLacksStillOffersCards() => NoHang(() =>
        {
            app.StartSignedIn();
            app.Run("tap scannerImage");
            string offer = app.Run("scan {\"id\":\"99\",\"name\":\"无此馆\"}");
            Assert.Contains("== SelectWayPage", offer);
            // The back end has no prices for an unknown id, so only the unit "元" is shown.
            Assert.Contains("OncePrice \"元\"", offer);
            Assert.Contains("== ScanQRcodePage", app.Run("tap 取消"));
        });

        [Fact]
        public void YearCardAloneChecksIn() => NoHang(() =>
        {
            // The member's month cards are moved to user 0 so only the year card remains. The
            // finally block gives them back so later tests see the seeded cards.
            var month = app.State.Cards().Where(c => c.UserId == "1" && c.Kind == "month").ToList();
            try
            {
                month.ForEach(c => c.UserId = "0");
                app.StartSignedIn();
                app.Run("tap scannerImage");
                Assert.Contains("== SuccessPage", app.Run("scan " + Xidan));
                // The newest check-in is at gym 2 and uses the year card.
                Assert.Equal(("2", "year"), (app.State.Checkins().Last().GymId, app.State.Checkins().Last().CardType));
            }
            finally
            {
                month.ForEach(c => c.UserId = "1");
            }
        });

        [Fact]
        public void WalletShowsCardsBalanceAndSpendingAndTopsUp()
        {
            app.StartSignedIn();
            app.Run("tap UserCenterBtn");
            string wallet = app.Run("item MenuItemsListView 1");
            // The counts of two month cards and one year card, the balance and the spending-record
            // count all come from the seeded data.
            Assert.Contains("MonthCard_Label \"您有2张月卡、1张年卡\"", wallet);
            Assert.Contains("Balance_Label \"剩余128.50元\"", wallet);
            Assert.Contains("ConsumptionDetail_Label \"您有3条消费记录\"", wallet); // the last 30 days

            string cards = app.Run("tap 卡包");
            // Each card row lists gym name, days left, card number and kind in that order; \s+
            // allows any indentation between labels.
            Assert.Matches("\"动力健身\\(前门店\\)\"\\s+Label \"剩余20天\"\\s+Label \"卡号:M20180001\"\\s+Label \"月卡\"", cards);
            // The lapsed gym-3 card shows 0 days left rather than a negative count.
            Assert.Matches("\"力美健\\(和平门店\\)\"\\s+Label \"剩余0天\"", cards);
            Assert.Matches("\"乐享健身\\(西单店\\)\"\\s+Label \"剩余200天\"\\s+Label \"卡号:Y20180001\"\\s+Label \"年卡\"", cards);
            // Tapping the year card opens its PaymentPage, which shows an upgrade price and the
            // current balance.
            string pay = app.Run("tap 卡号:Y20180001");
            Assert.Contains("== PaymentPage", pay);
            Assert.Contains("Label_Money \"800元（升级）\"", pay);
            Assert.Contains("Label_Balance \"余额128.50元\"", pay);
            app.Run("tap pay_zfb_Image");
            pay = app.Run("tap wechat_Image");
            // The two pay channels act as one choice: picking WeChat unchecks Alipay, and tapping
            // the checked one again clears it.
            Assert.Contains("CheckBox pay_zfb_Image unchecked", pay);
            Assert.Contains("CheckBox wechat_Image checked", pay);
            Assert.Contains("CheckBox wechat_Image unchecked", app.Run("tap wechat_Image"));
            app.Run("back");
            app.Run("back");

            // The balance page repeats the wallet's balance.
            Assert.Contains("remainMoney \"128.50\"", app.Run("tap 余额"));
            int before = app.State.Orders().Count;
            // A preset 100 is used for the first top-up; the amount typed afterwards is used for
            // the second.
            app.Run("tap 100元");
            app.Run("tap wechat_Image");
            Assert.Contains("toast: 您尚未安装微信", app.Run("tap 充 值"));
            app.Run("type Additional_amount 66.5");
            app.Run("tap pay_zfb_Image");
            Assert.Contains("alipay order: ", app.Run("tap 充 值"));
            Assert.Contains("CheckBox pay_zfb_Image unchecked", app.Run("tap pay_zfb_Image"));
            var orders = NewOrders(before);
            // Both top-ups carry PayType 3 and belong to user 1, and neither is paid.
            Assert.Equal(new[] { ("wechat", 3, 100m), ("alipay", 3, 66.5m) }, orders.Select(o => (o.Channel, o.PayType, o.Price)));
            Assert.All(orders, o => Assert.True(o.UserId == "1" && !o.Paid));
            app.Run("back");

            string spending = app.Run("tap 明细");
            Assert.Contains("== ConsumptionDetailPage", spending);
            // Three rows within the last 30 days, newest first: row 1 is two days ago and row 3 is
            // twenty-five days ago.
            Assert.Contains("(3 rows)", spending);
            Assert.Contains("1. 动力健身(前门店) | " + DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd") + " 12:30:00 | 299", spending);
            Assert.Contains("3. " + DateTime.Today.AddDays(-25).ToString("yyyy-MM-dd") + " 09:40:00 | 200", spending);
        }

        [Fact]
        public void TopUpWithoutAValidAmountMakesNoOrder()
        {
            app.StartSignedIn();
            app.Run("tap UserCenterBtn");
            app.Run("item MenuItemsListView 1");
            app.Run("tap 余额");
            // Baselines for both the order count and the log length.
            int before = app.State.Orders().Count, logs = app.State.LogLines().Count;
            app.Run("tap wechat_Image");
            string shown = app.Run("tap 充 值"); // no amount chosen
            app.Run("type Additional_amount 五十");
            shown += app.Run("tap 充 值");
            // Neither tap reaches the payment step, so no WeChat toast appears.
            Assert.DoesNotContain("toast: 您尚未安装微信", shown);
            Assert.Equal(before, app.State.Orders().Count);
            // The non-numeric amount is logged as a FormatException that includes the text typed.
            Assert.Contains(app.State.LogLines().Skip(logs), l => l.Contains("FormatException") && l.Contains("五十"));
        }

        [Fact]
        public void CardRecordListsTheNewCheckInFirst() => NoHang(() =>
        {
            app.StartSignedIn();
            app.Run("tap scannerImage");
            // Checks in at gym 1, then backs out to the scanner and then to the main page.
            app.Run("scan " + Qianmen);
            app.Run("back");
            app.Run("back");
            app.Run("tap UserCenterBtn");
            string record = app.Run("item MenuItemsListView 2");
            Assert.Contains("== CardRecordPage", record);
            // The new check-in is row 1, with today's date and any time; the trailing \n makes the
            // match cover the whole row.
            Assert.Matches("1\\. 动力健身\\(前门店\\) \\| " + DateTime.Today.ToString("yyyy-MM-dd") + " \\d\\d:\\d\\d:\\d\\d\n", record);
            Assert.Contains("乐享健身(西单店) | " + DateTime.Today.AddDays(-8).ToString("yyyy-MM-dd") + " 07:40:00", record);
            // The 30-day window leaves out an older seeded check-in.
            Assert.DoesNotContain(DateTime.Today.AddDays(-100).ToString("yyyy-MM-dd"), record); // older than the 30 days asked for
        });
    }
}
