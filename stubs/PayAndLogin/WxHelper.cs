// Stand-in for the WeChat SDK (login, pay, share): WeChat is not installed here.
using System;
using System.Collections.Generic;
using DorteFen.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(PayAndLogin.WxHelper))]
namespace PayAndLogin
{
    public class WxHelper : IWxHelper
    {
        /// <summary>What Login and ConfirmPay answer: 3 = not installed (IWxConfirmPayResultType). Only a test changes it.</summary>
        public static int Answer = (int)IWxConfirmPayResultType.CONFIRMPAY_NOWINXIN;

        public int Login() => Answer;

        public int ConfirmPay(Dictionary<string, object> order) => Answer;

        public void ShareUrl(string url, string title, string description, byte[] thumb, int scene)
        {
            Console.WriteLine($"share: {url} | {title} | {description} | scene {scene}");
        }
    }
}
