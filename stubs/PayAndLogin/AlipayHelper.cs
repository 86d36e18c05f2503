// Stand-in for the Alipay SDK: shows the order it was given and pays nothing.
using System;
using DorteFen.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(PayAndLogin.AlipayHelper))]
namespace PayAndLogin
{
    public class AlipayHelper : IAlipayHelper
    {
        public void ConfirmPay(string orderInfo)
        {
            Console.WriteLine("alipay order: " + orderInfo);
        }
    }
}
