/*
 * Unit tests for two helpers. AsyncLock is checked with three concurrent holders, which must never
 * overlap and must enter in call order. WechatManager.StringToDictionary is checked on
 * brace-wrapped key=value answers, on empty input and on values that themselves contain '=' or
 * commas.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DorteFen.Controller.Http;
using DorteFen.Utils;
using Xunit;

namespace DorteFen.Tests
{
    public class ControllerLayerTests
    {
        [Fact]
        public async Task AsyncLockLetsOneHolderInAtATime()
        {
            var asyncLock = new AsyncLock();
            int inside = 0, most = 0;
            var order = new List<int>();
            async Task Hold(int n)
            {
                using (await asyncLock.LockAsync())
                {
                    // `most` keeps the peak number of holders inside at once. Because the delay
                    // runs while the lock is held, any overlap would raise it to 2 or 3.
                    most = System.Math.Max(most, ++inside);
                    await Task.Delay(20);
                    order.Add(n);
                    inside--;
                }
            }
            // Hold(1) starts first and takes the lock; the other two queue behind it, and the
            // order assertion requires them to be let in as they were called.
            await Task.WhenAll(Hold(1), Hold(2), Hold(3));
            Assert.Equal(1, most);
            Assert.Equal(new[] { 1, 2, 3 }, order);
        }

        [Fact]
        public void WechatOrderAnswerParsesIntoPayParams()
        {
            var order = WechatManager.StringToDictionary("{appid=wx1, partnerid=77, prepayid=wx20}");
            Assert.Equal("wx1", order["appid"]);
            Assert.Equal("77", order["partnerid"]);
            Assert.Equal("wx20", order["prepayid"]);
            // Empty input gives null, while "{}" gives an empty dictionary. The next case keeps
            // "Sign=WXPay" and the body value whole: an inner '=' and a comma with no space after
            // it stay part of the value.
            Assert.Null(WechatManager.StringToDictionary(""));
            Assert.Empty(WechatManager.StringToDictionary("{}"));
            order = WechatManager.StringToDictionary("{package=Sign=WXPay, body=月卡,年卡, sign=C0}");
            Assert.Equal("Sign=WXPay", order["package"]);
            Assert.Equal("月卡,年卡", order["body"]);
            Assert.Equal("C0", order["sign"]);
        }
    }
}
