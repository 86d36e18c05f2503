/*
 * Lets a user top up a wallet balance. The constructor loads the current balance into a label and
 * subscribes to WeChat responses. The tile handlers highlight one preset amount and store it in
 * lodamt. RegLoginAsync turns that amount, or a typed custom amount, into a recharge PayOrder and
 * sends it through WeChat or Alipay, depending on which box is checked. The WeChat path stores the
 * ordered amount in paidamt, and OnWxResp adds paidamt to the label when a pay result with code 0
 * arrives.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LeoJHarris.EnhancedEntry.Plugin.Abstractions;
using DorteFen.Model.Entity;
using AsNum.XFControls;
using AsNum.XFControls.Services;
using DorteFen.Utils;
using DorteFen.Controller.Http;
using DorteFen.Controller.Event;
using Newtonsoft.Json.Linq;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BalancePage : ContentPage
    {

        /// <summary>
        /// Amount in yuan that is charged. It stays 0 until a preset is tapped or a custom amount
        /// is typed, so an order can be placed for 0.
        /// </summary>
        private float lodamt;

        /// <summary>
        /// Amount of the last order handed to WeChat, added to the shown balance once it is paid.
        /// </summary>
        private float paidamt;

        /// <summary>
        /// The user whose id goes on each order; its remainMoney is overwritten with the server
        /// value when the balance fetch succeeds.
        /// </summary>
        public DorteFen.Model.Entity.User user { get; set; }

        public BalancePage(Model.Entity.User user)
        {
            InitializeComponent();
            this.user = user;
            // This label is the source that later additions build on, so its text must stay
            // parseable as a number. The balance is fetched as MyWalletPage fetches it, whichever
            // page opened this one.
            HttpReturn returnRemainMoney = (HttpReturn)UserManager.DoFunction(this.user, MethodType.UserManager_MethodType.UserManager_GetRemainMoney);
            // Here success must equal "true" exactly, while RegLoginAsync accepts any success
            // string ending in "true". When the fetch fails, the remainMoney already stored on the
            // user is shown unchanged.
            if (returnRemainMoney.success.Equals("true"))
                this.user.remainMoney = returnRemainMoney.obj;
            remainMoney.Text = this.user.remainMoney;
            // The handler is attached to the EventController singleton, so WeChat pay results
            // raised anywhere in the app reach OnWxResp while it stays attached.
            EventController.GetInstance().OnWxResp += OnWxResp;
        }

        async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            // Pops this page with animation and returns to whichever page pushed it.
            await Navigation.PopAsync(true);
        }

        /// <summary>
        /// Each preset handler follows the same pattern. It paints its own tile red with a white
        /// label and resets the other four tiles to white with grey stroke and text. It then clears
        /// the custom entry and sets lodamt.
        /// </summary>
        private void fifty_Tapped(object sender, EventArgs e)
        {
            fifty.BackgroundColor = Color.FromHex("#f74443");
            fifty.Stroke = Color.FromHex("#f74443");
            fifty_Label.TextColor = Color.FromHex("#ffffff");

            One_hundred.BackgroundColor = Color.FromHex("#ffffff");
            One_hundred.Stroke = Color.FromHex("#b3c7d3");
            One_hundred_Label.TextColor = Color.FromHex("#b3c7d3");

            Two_hundred.BackgroundColor = Color.FromHex("#ffffff");
            Two_hundred.Stroke = Color.FromHex("#b3c7d3");
            Two_hundred_Label.TextColor = Color.FromHex("#b3c7d3");

            Three_hundred.BackgroundColor = Color.FromHex("#ffffff");
            Three_hundred.Stroke = Color.FromHex("#b3c7d3");
            Three_hundred_Label.TextColor = Color.FromHex("#b3c7d3");

            Five_hundred.BackgroundColor = Color.FromHex("#ffffff");
            Five_hundred.Stroke = Color.FromHex("#b3c7d3");
            Five_hundred_Label.TextColor = Color.FromHex("#b3c7d3");

            // Clearing the entry is what lets the preset count, because RegLoginAsync uses the
            // entry's number instead whenever the entry is not empty.
            Additional_amount.Text = "";

            // For example, tapping this tile and then submitting with an empty entry sends price
            // "50".
            this.lodamt = 50;
        }

        private void One_hundred_Tapped(object sender, EventArgs e)
        {
            fifty.BackgroundColor = Color.FromHex("#ffffff");
            fifty.Stroke = Color.FromHex("#b3c7d3");
            fifty_Label.TextColor = Color.FromHex("#b3c7d3");

            One_hundred.BackgroundColor = Color.FromHex("#f74443");
            One_hundred.Stroke = Color.FromHex("#f74443");
            One_hundred_Label.TextColor = Color.FromHex("#ffffff");

            Two_hundred.BackgroundColor = Color.FromHex("#ffffff");
            Two_hundred.Stroke = Color.FromHex("#b3c7d3");
            Two_hundred_Label.TextColor = Color.FromHex("#b3c7d3");

            Three_hundred.BackgroundColor = Color.FromHex("#ffffff");
            Three_hundred.Stroke = Color.FromHex("#b3c7d3");
            Three_hundred_Label.TextColor = Color.FromHex("#b3c7d3");

            Five_hundred.BackgroundColor = Color.FromHex("#ffffff");
            Five_hundred.Stroke = Color.FromHex("#b3c7d3");
            Five_hundred_Label.TextColor = Color.FromHex("#b3c7d3");

            Additional_amount.Text = "";

            this.lodamt = 100;
        }

        private void Two_hundred_Tapped(object sender, EventArgs e)
        {
            fifty.BackgroundColor = Color.FromHex("#ffffff");
            fifty.Stroke = Color.FromHex("#b3c7d3");
            fifty_Label.TextColor = Color.FromHex("#b3c7d3");

            One_hundred.BackgroundColor = Color.FromHex("#ffffff");
            One_hundred.Stroke = Color.FromHex("#b3c7d3");
            One_hundred_Label.TextColor = Color.FromHex("#b3c7d3");

            Two_hundred.BackgroundColor = Color.FromHex("#f74443");
            Two_hundred.Stroke = Color.FromHex("#f74443");
            Two_hundred_Label.TextColor = Color.FromHex("#ffffff");

            Three_hundred.BackgroundColor = Color.FromHex("#ffffff");
            Three_hundred.Stroke = Color.FromHex("#b3c7d3");
            Three_hundred_Label.TextColor = Color.FromHex("#b3c7d3");

            Five_hundred.BackgroundColor = Color.FromHex("#ffffff");
            Five_hundred.Stroke = Color.FromHex("#b3c7d3");
            Five_hundred_Label.TextColor = Color.FromHex("#b3c7d3");

            Additional_amount.Text = "";

            this.lodamt = 200;
        }

        private void Three_hundred_Tapped(object sender, EventArgs e)
        {
            fifty.BackgroundColor = Color.FromHex("#ffffff");
            fifty.Stroke = Color.FromHex("#b3c7d3");
            fifty_Label.TextColor = Color.FromHex("#b3c7d3");

            One_hundred.BackgroundColor = Color.FromHex("#ffffff");
            One_hundred.Stroke = Color.FromHex("#b3c7d3");
            One_hundred_Label.TextColor = Color.FromHex("#b3c7d3");

            Two_hundred.BackgroundColor = Color.FromHex("#ffffff");
            Two_hundred.Stroke = Color.FromHex("#b3c7d3");
            Two_hundred_Label.TextColor = Color.FromHex("#b3c7d3");

            Three_hundred.BackgroundColor = Color.FromHex("#f74443");
            Three_hundred.Stroke = Color.FromHex("#f74443");
            Three_hundred_Label.TextColor = Color.FromHex("#ffffff");

            Five_hundred.BackgroundColor = Color.FromHex("#ffffff");
            Five_hundred.Stroke = Color.FromHex("#b3c7d3");
            Five_hundred_Label.TextColor = Color.FromHex("#b3c7d3");

            Additional_amount.Text = "";

            this.lodamt = 300;
        }

        private void Five_hundred_Tapped(object sender, EventArgs e)
        {
            fifty.BackgroundColor = Color.FromHex("#ffffff");
            fifty.Stroke = Color.FromHex("#b3c7d3");
            fifty_Label.TextColor = Color.FromHex("#b3c7d3");

            One_hundred.BackgroundColor = Color.FromHex("#ffffff");
            One_hundred.Stroke = Color.FromHex("#b3c7d3");
            One_hundred_Label.TextColor = Color.FromHex("#b3c7d3");

            Two_hundred.BackgroundColor = Color.FromHex("#ffffff");
            Two_hundred.Stroke = Color.FromHex("#b3c7d3");
            Two_hundred_Label.TextColor = Color.FromHex("#b3c7d3");

            Three_hundred.BackgroundColor = Color.FromHex("#ffffff");
            Three_hundred.Stroke = Color.FromHex("#b3c7d3");
            Three_hundred_Label.TextColor = Color.FromHex("#b3c7d3");

            Five_hundred.BackgroundColor = Color.FromHex("#f74443");
            Five_hundred.Stroke = Color.FromHex("#f74443");
            Five_hundred_Label.TextColor = Color.FromHex("#ffffff");

            Additional_amount.Text = "";

            this.lodamt = 500;
        }

        /// <summary>
        /// Resets all five tiles to unselected and clears the custom entry. It leaves lodamt at
        /// whatever an earlier tap or submit set, so the next order still uses that earlier amount.
        /// </summary>
        private void Seven_hundred_Tapped(object sender, EventArgs e)
        {
            fifty.BackgroundColor = Color.FromHex("#ffffff");
            fifty.Stroke = Color.FromHex("#b3c7d3");
            fifty_Label.TextColor = Color.FromHex("#b3c7d3");

            One_hundred.BackgroundColor = Color.FromHex("#ffffff");
            One_hundred.Stroke = Color.FromHex("#b3c7d3");
            One_hundred_Label.TextColor = Color.FromHex("#b3c7d3");

            Two_hundred.BackgroundColor = Color.FromHex("#ffffff");
            Two_hundred.Stroke = Color.FromHex("#b3c7d3");
            Two_hundred_Label.TextColor = Color.FromHex("#b3c7d3");

            Three_hundred.BackgroundColor = Color.FromHex("#ffffff");
            Three_hundred.Stroke = Color.FromHex("#b3c7d3");
            Three_hundred_Label.TextColor = Color.FromHex("#b3c7d3");

            Five_hundred.BackgroundColor = Color.FromHex("#ffffff");
            Five_hundred.Stroke = Color.FromHex("#b3c7d3");
            Five_hundred_Label.TextColor = Color.FromHex("#b3c7d3");

            Additional_amount.Text = "";
        }

        /// <summary>
        /// 客户端支付 支付宝支付类型
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Onpay_zfb_ImageTapped(object sender, EventArgs e)
        {
            // Setting Checked from inside a CheckChanged handler raises the other box's event
            // again; a box being cleared does nothing, so the two handlers do not set each other
            // off without end.
            if (!this.pay_zfb_Image.Checked) return;
            this.pay_zfb_Image.Checked = true;
            this.wechat_Image.Checked = false;
        }
        /// <summary>
        /// 客户端支付 微信支付类型
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Onwechat_ImageTapped(object sender, EventArgs e)
        {
            // Mirrors the Alipay handler: only a box that becomes checked clears the other one, so
            // a tap on one method unchecks the other.
            if (!this.wechat_Image.Checked) return;
            this.wechat_Image.Checked = true;
            this.pay_zfb_Image.Checked = false;
        }

        private void OnWxResp(object sender, WxRespEventArgs args)
        {
            // Only pay events are handled; other WeChat event types fall through untouched.
            switch (args.EventType)
            {
                case WX_EVENT_TYPE.PAY:
                    switch (args.RetCode)
                    {
                        case 0:
                            // The amount added here is the one the order was placed with, even if
                            // a preset is tapped after paying and before the answer arrives.
                            // Single.Parse throws when remainMoney.Text is not a number, for
                            // example when user.remainMoney was null or blank.
                            remainMoney.Text= (Single.Parse(remainMoney.Text) + paidamt).ToString();
                            break;
                        // Codes -2 and -1 leave the balance label and paidamt as they were, and
                        // nothing is shown to the user for them.
                        case -2:
                            break;
                        case -1:
                            break;
                    }
                    break;
            }
        }

        async void RegLoginAsync(object sender, EventArgs e)
        {
            try
            {
                // Text of the Entry can be null before the user types anything, and Equals would
                // then throw, which the catch below logs and shows. A non-empty custom amount
                // always overrides the preset. Single.Parse throws on input such as "1.2.3", and no
                // order is placed.
                if (!Additional_amount.Text.Equals(""))
                {
                    lodamt = Single.Parse(Additional_amount.Text);
                }
     
                // The recharge order carries an empty gym_id and uses lodamt as text for price. A
                // typed 88.5 becomes "88.5", and a page where nothing was tapped or typed sends
                // "0".
                PayOrder payOrder = new PayOrder();
                payOrder.pay_type = Pay_type.Wallet_Recharge;
                payOrder.price = lodamt.ToString();
                payOrder.user_id = user.id;
                payOrder.gym_id = "";

                // The two payment branches are separate ifs, not else-if, so an order is placed
                // for every box that is checked at submit time.
                if (this.wechat_Image.Checked)
                {
                    HttpReturn returninfo = (HttpReturn)WechatManager.UnifyOrder(payOrder);

                    if (returninfo.success.EndsWith("true"))
                    {
                        // The server's obj string is turned into the parameter dictionary that the
                        // native WeChat helper receives.
                        Dictionary<string, object> dictionary = WechatManager.StringToDictionary(returninfo.obj);
                        // This is set before ConfirmPay, so the amount is already in place when
                        // OnWxResp runs. For example, lodamt 100 and a label of "120" give "220"
                        // after a code 0 result.
                        paidamt = lodamt;

                        // Results 1, 2 and 3 mean the WeChat call failed, the installed WeChat is
                        // too old, or WeChat is not installed, and each shows a short toast. Any
                        // other value shows nothing.
                        switch (DependencyService.Get<IWxHelper>().ConfirmPay(dictionary))
                        {
                            case 1:
                                DependencyService.Get<IToast>().Show("调用微信接口失败",false);
                                break;
                            case 2:
                                DependencyService.Get<IToast>().Show("微信版本过低",false);
                                break;
                            case 3:
                                DependencyService.Get<IToast>().Show("您尚未安装微信",false);
                                break;
                        }
                    }
                }

                if (this.pay_zfb_Image.Checked)
                {
                    // The Alipay path does not set paidamt, and this page has no Alipay result
                    // handler, so a successful Alipay payment does not change the balance shown
                    // here.
                    HttpReturn returninfo = (HttpReturn)AliPayManager.UnifyOrder(payOrder);
                    if (returninfo.success.EndsWith("true"))
                    {
                        // obj is passed on unchanged as the order string for the native Alipay
                        // helper.
                        string payInof = returninfo.obj;
                        DependencyService.Get<IAlipayHelper>().ConfirmPay(payInof);
                    }
                }
            }
            catch (Exception e2)
            {
                // Any exception from parsing, the HTTP calls or the native helpers ends here. Its
                // full text, stack trace included, is uploaded as an ERROR log for this user, and
                // then a generic recharge-failed toast is shown.
                String err = e2.ToString();
                LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, err);
                DependencyService.Get<IToast>().Show("充值失败", false);
            }

        }

        /// <summary>
        /// Only unhighlights the tiles and leaves lodamt alone. If the entry is then left empty,
        /// the earlier preset is still charged even though no tile looks selected.
        /// </summary>
        private void Additional_amount_Focused(object sender, FocusEventArgs e)
        {
            fifty.BackgroundColor = Color.FromHex("#ffffff");
            fifty.Stroke = Color.FromHex("#b3c7d3");
            fifty_Label.TextColor = Color.FromHex("#b3c7d3");

            One_hundred.BackgroundColor = Color.FromHex("#ffffff");
            One_hundred.Stroke = Color.FromHex("#b3c7d3");
            One_hundred_Label.TextColor = Color.FromHex("#b3c7d3");

            Two_hundred.BackgroundColor = Color.FromHex("#ffffff");
            Two_hundred.Stroke = Color.FromHex("#b3c7d3");
            Two_hundred_Label.TextColor = Color.FromHex("#b3c7d3");

            Three_hundred.BackgroundColor = Color.FromHex("#ffffff");
            Three_hundred.Stroke = Color.FromHex("#b3c7d3");
            Three_hundred_Label.TextColor = Color.FromHex("#b3c7d3");

            Five_hundred.BackgroundColor = Color.FromHex("#ffffff");
            Five_hundred.Stroke = Color.FromHex("#b3c7d3");
            Five_hundred_Label.TextColor = Color.FromHex("#b3c7d3");
        }
    }
}
