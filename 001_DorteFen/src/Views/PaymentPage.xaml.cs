using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using AsNum.XFControls;
using XLabs.Platform.Device;
using Rg.Plugins.Popup.Extensions;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentPage : ContentPage
    {
        public PaymentPage(DorteFen.Model.Entity.User user, int money)
        {
            InitializeComponent();
            Label_Money.Text = money + "元（升级）";
            Label_Balance.Text = "余额" + user.remainMoney + "元";
        }

        //返回
        async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            // Needs this page to have been pushed onto a NavigationPage stack.
            await Navigation.PopAsync();
        }

        //支付宝
        void Onpay_zfb_ImageTapped(object sender, EventArgs e)
        {
            // Wired to CheckChanged rather than a tap, so it runs on every change of this box;
            // ticking one method clears the other two to keep at most one ticked. A box being
            // cleared does nothing, so the handlers do not set each other off again.
            if (!pay_zfb_Image.Checked) return;
            pay_zfb_Image.Checked = true;
            wechat_Image.Checked = false;
            balance_Image.Checked = false;
        }

        //微信
        void Onwechat_ImageTapped(object sender, EventArgs e)
        {
            if (!wechat_Image.Checked) return;
            wechat_Image.Checked = true;
            pay_zfb_Image.Checked = false;
            balance_Image.Checked = false;
        }

        //余额
        void Onbalance_ImageTapped(object sender, EventArgs e)
        {
            if (!balance_Image.Checked) return;
            balance_Image.Checked = true;
            pay_zfb_Image.Checked = false;
            wechat_Image.Checked = false;
        }

        //支付
        void RegLoginAsync(object sender, EventArgs e)
        {
            // Resolves the platform's IWxHelper through DependencyService, so each platform
            // project must register an implementation.
            DependencyService.Get<DorteFen.Utils.IWxHelper>().Login();
        }
    }
}
