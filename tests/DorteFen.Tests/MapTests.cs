/*
 * End-to-end tests of the map on UserMainPage, driven through AppHost commands. They cover gym
 * markers near the device, marker text hidden when zoomed out, the switch between per-visit and
 * month prices, tapping a gym for its route and panel, place search with its stored history, and
 * the badge or offer shown depending on the cards the member holds. After the device location
 * changes, the tests wait over a second before reading the refetched markers. Tests that alter
 * shared seeded data, by reassigning cards or removing a gym, put it back in finally blocks.
 */
using System;
using System.Linq;
using Xunit;

namespace DorteFen.Tests
{
    /// <summary>The map on UserMainPage (issue 6 jobs 1-4) and its card badge and offer banner (issue 7 job 5).</summary>
    [Collection("app")]
    public class MapTests
    {
        readonly AppHost app;

        public MapTests(AppHost app) { this.app = app; }

        /// <summary>
        /// Expected line for gym 1's marker at normal zoom with per-visit prices: name and price,
        /// then icon, then coordinates.
        /// </summary>
        const string Qianmen = "marker: 动力健身(前门店) 35元/次 | icon location_gym | 39.90120,116.38420";

        [Fact]
        public void GymsNearTheDeviceShowHideAndFollowIt()
        {
            string map = app.StartSignedIn();
            // The map opens centred on the device location at zoom 15.
            Assert.Contains("map: centre 39.90000,116.38000 zoom 15", map);
            Assert.Contains(Qianmen, map);
            Assert.Contains("marker: 铁馆健身(虎坊桥) 25元/次", map);
            Assert.DoesNotContain("沪上健身", map); // outside the bounds sent

            // At zoom 11 the marker text is hidden; at zoom 12 it shows again.
            Assert.Contains("marker: 动力健身(前门店) 35元/次 (text hidden)", app.Run("zoom 11"));
            Assert.Contains(Qianmen, app.Run("zoom 12"));

            app.Run("locate 31.23 121.47");
            // Moving the device and waiting over a second refetches gyms around the new spot and
            // drops the earlier ones.
            map = app.Run("wait 1100");
            Assert.Contains("marker: 沪上健身(人民广场) 50元/次 | icon location_gym", map);
            Assert.DoesNotContain("动力健身", map);

            // The map's style file cannot be written: the map still shows its gyms.
            string style = System.IO.Path.Combine(Android.App.Application.DataDir, "sdcard", "custom_config.json");
            // Replacing the style file with a directory of the same name makes writing it fail;
            // the restart must still show gym 1.
            System.IO.File.Delete(style);
            System.IO.Directory.CreateDirectory(style);
            Assert.Contains(Qianmen, app.Restart());
        }

        [Fact]
        public void PriceSwitchAndRefresh()
        {
            app.StartSignedIn();
            // monthImage switches every marker to month prices, so no per-visit price remains.
            string map = app.Run("tap monthImage");
            Assert.Contains("marker: 动力健身(前门店) 299元/月", map);
            Assert.Contains("marker: 铁馆健身(虎坊桥) 199元/月", map);
            Assert.DoesNotContain("元/次", map);
            Assert.Contains(Qianmen, app.Run("tap perImage"));

            app.Run("zoom 11");
            app.Run("locate 39.95 116.40");
            app.Run("wait 1100");
            // After zooming out and moving, refresh recentres the map on the device at zoom 15
            // again.
            Assert.Contains("map: centre 39.95000,116.40000 zoom 15", app.Run("tap refreshImage"));
        }

        [Fact]
        public void TappingAGymShowsItsRouteAndPanel()
        {
            app.StartSignedIn();
            string map = app.Run("marker 动力健身");
            // The tapped gym's icon changes to the chosen variant, and a two-point route of 382 m
            // is drawn from the device to the gym.
            Assert.Contains("marker: 动力健身(前门店) 35元/次 | icon location_gym_ch", map);
            Assert.Contains("route: 382 m, 2 points, 39.90000,116.38000 to 39.90120,116.38420", map);
            Assert.Contains("Label RemainDistance \"382\"", map);
            Assert.Contains("Label RemainTime \"5\"", map); // 382 m at walking speed

            // A click on empty map clears the selection, the route and the panel.
            map = app.Run("mapclick");
            Assert.DoesNotContain("location_gym_ch", map);
            Assert.DoesNotContain("route:", map);
            Assert.DoesNotContain("RemainDistance", map);

            app.Run("marker 乐享健身");
            map = app.Run("tap GymDetailBtn");
            Assert.Contains("== GymDetailPage", map);
            Assert.Contains("乐享健身(西单店)", map);

            // A gym the back end no longer has: no panel, so no details of the gym tapped before.
            app.Run("back");
            // Reaches the back end's gym list through the non-public W field by reflection. One
            // gym is removed, then reinserted at the same index in finally.
            var gyms = ((DorteFenService.World)typeof(DorteFenService.ServiceState)
                .GetField("W", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(app.State)).Gyms;
            int at = gyms.FindIndex(g => g.Name == "力美健(和平门店)");
            var gone = gyms[at];
            gyms.RemoveAt(at);
            try
            {
                map = app.Run("marker 力美健");
                // The route is still drawn, but with no gym data the panel's detail button is
                // absent.
                Assert.Contains("route: ", map);
                Assert.DoesNotContain("GymDetailBtn", map);
            }
            finally
            {
                gyms.Insert(at, gone);
            }
        }

        [Fact]
        public void SearchedPlaceIsMarkedWithItsGymsAndKept()
        {
            app.StartSignedIn();
            app.Run("locate 31.23 121.47");
            Assert.DoesNotContain("动力健身", app.Run("wait 1100"));
            app.Run("tap SearchBtn");
            app.Run("tap 清空历史记录"); // the test process keeps one database

            string found = app.Run("type SearchBar 公园");
            // The search word matches exactly two places.
            Assert.Contains("1. 奥林匹克公园\n", found);
            Assert.Contains("2. 天坛公园\n", found);
            Assert.DoesNotContain("3. ", found);
            // Picking the second place centres the map on it with a start marker and shows gyms
            // near it, not those near the device.
            string map = app.Run("item PlaceList 2");
            Assert.Contains("map: centre 39.88220,116.40660", map);
            Assert.Contains("marker: 天坛公园 | icon dest_start | 39.88220,116.40660", map);
            Assert.Contains(Qianmen, map);
            Assert.DoesNotContain("沪上健身", map);

            app.Run("tap SearchBtn");
            app.Run("type SearchBar 北京站");
            Assert.Contains("marker: 北京站 | icon dest_start", app.Run("item PlaceList 1"));
            app.Run("tap SearchBtn");
            string history = app.Run("wait 1000"); // the history is read from SQLite off the loop
            // The history lists past picks in the order they were made, each with a delete icon.
            Assert.Contains("1. 天坛公园 | src=delete.png\n    2. 北京站 | src=delete.png\n", history);
            app.Run("type SearchBar 公园");
            // Typing filters the history; clearing the text shows both entries again once the read
            // finishes.
            Assert.Contains("(0 rows)", app.Run("type SearchBar 无此地点"));
            app.Run("type SearchBar");
            Assert.Contains("(2 rows)", app.Run("wait 1000"));

            // delete.png removes the first entry; clearing then removes the rest, and the history
            // is still empty when search is reopened.
            app.Run("tap delete.png");
            history = app.Run("wait 1000");
            Assert.Contains("(1 rows)\n    1. 北京站 | src=delete.png\n", history);
            Assert.Contains("(0 rows)", app.Run("tap 清空历史记录"));
            app.Run("back");
            app.Run("tap SearchBtn");
            Assert.Contains("(0 rows)", app.Run("wait 1000"));
        }

        [Fact]
        public void MemberSeesCardBadgeOthersTheOffer()
        {
            // All of the member's cards; the year card's expiry gives the days shown.
            var cards = app.State.Cards().Where(c => c.UserId == "1").ToList();
            var year = cards.Single(c => c.Kind == "year");
            try
            {
                app.StartSignedIn();
                string map = app.Run("marker 动力健身");
                // With a year card held, the panel shows the diamond badge and the year card's
                // days left.
                Assert.Contains("Image CardRank src=vip_diamonds.png", map);
                Assert.Contains("Label RemainDays \"" + (year.Expire - DateTime.Now).Days + "\"", map);

                // With every card moved to user 0, the restarted map shows the offer banner
                // instead.
                cards.ForEach(c => c.UserId = "0");
                map = app.Restart();
                Assert.Contains("越健身越优惠，请点击", map);
                Assert.Contains("== OneForMonthPage", app.Run("tap 次卡月优惠"));
                // The offer page leads to the balance page, which shows the seeded balance.
                string balance = app.Run("tap 去充值");
                Assert.Contains("== BalancePage", balance);
                Assert.Contains("remainMoney \"128.50\"", balance);
            }
            finally
            {
                cards.ForEach(c => c.UserId = "1");
            }
        }

        [Fact]
        public void ZoomedOutGymsStayHiddenThroughSwitchCheckAndRefetch()
        {
            app.StartSignedIn();
            app.Run("zoom 11");
            // Hidden text at zoom 11 survives a switch to month prices, a marker tap that swaps in
            // the chosen icon, and a switch back. Zoom 12 then shows the text with the chosen icon
            // kept.
            Assert.Contains("marker: 动力健身(前门店) 299元/月 (text hidden) | icon location_gym |", app.Run("tap monthImage"));
            Assert.Contains("marker: 动力健身(前门店) 299元/月 (text hidden) | icon location_gym_ch", app.Run("marker 动力健身"));
            string map = app.Run("tap perImage");
            Assert.Contains("marker: 动力健身(前门店) 35元/次 (text hidden) | icon location_gym_ch", map);
            Assert.Contains("marker: 乐享健身(西单店) 40元/次 (text hidden) | icon location_gym |", map);
            Assert.Contains("marker: 动力健身(前门店) 35元/次 | icon location_gym_ch", app.Run("zoom 12"));

            app.Run("zoom 11");
            app.Run("tap monthImage");
            app.Run("locate 31.23 121.47");
            // The hidden state also applies to markers fetched after a move, which are shown with
            // month prices.
            Assert.Contains("marker: 沪上健身(人民广场) 459元/月 (text hidden)", app.Run("wait 1100"));
        }

        [Fact]
        public void RouteRefreshKeepsTheWalkingFigures()
        {
            app.StartSignedIn();
            app.Run("marker 动力健身");
            app.Run("locate 39.8950 116.3800"); // the driving refresh (every 6 s) measures from here
            string map = app.Run("wait 6500");
            // The distance and time still match the walking route first drawn, not a value
            // measured from the new spot.
            Assert.Contains("Label RemainDistance \"382\"", map);
            Assert.Contains("Label RemainTime \"5\"", map);
        }

        [Fact]
        public void PanelShowsTheCardHeldElseTheOffer()
        {
            var cards = app.State.Cards().Where(c => c.UserId == "1").ToList();
            var month = cards.Where(c => c.Kind == "month").ToList();
            try
            {
                // Only the month cards stay with the member, so the badge is gold and the days
                // come from the latest month-card expiry.
                cards.Except(month).ToList().ForEach(c => c.UserId = "0");
                app.StartSignedIn();
                string map = app.Run("marker 动力健身");
                Assert.Contains("Image CardRank src=vip_gold.png", map);
                Assert.Contains("Label RemainDays \"" + (month.Max(c => c.Expire) - DateTime.Now).Days + "\"", map);

                // With no cards, the panel shows the request-card image and 未办理 and no banner; the
                // offer banner returns once the panel is closed.
                cards.ForEach(c => c.UserId = "0");
                app.Restart();
                map = app.Run("marker 动力健身");
                Assert.Contains("Image CardRank src=requestcard.png", map);
                Assert.Contains("Label \"未办理\"", map);
                Assert.DoesNotContain("越健身越优惠", map);
                Assert.Contains("越健身越优惠，请点击", app.Run("mapclick"));
            }
            finally
            {
                cards.ForEach(c => c.UserId = "1");
            }
        }
    }
}
