/*
 * Lets a user pick a card type (single visit, month or year) and a payment channel for one gym,
 * then starts payment. The constructor fetches the gym detail synchronously through GymManager and
 * fills the three price labels from it. The purchase handler builds a PayOrder from the shared
 * user and gymDetail properties and the checked options. It asks WechatManager or AliPayManager to
 * create the order and passes the result to a platform service obtained through DependencyService.
 * Load and payment exceptions are logged through LogManager rather than shown; WeChat client
 * problems appear as toasts.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Forms.Services;
using AsNum.XFControls.Services;

using DorteFen.Model.Entity;
using DorteFen.Controller.Http;
using DorteFen.Controller.Http.Base;
using static DorteFen.Controller.Http.MethodType;
using DorteFen.Utils;
using XLabs.Forms.Controls;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectWayPage : ContentPage
    {
        /// <summary>
        /// Logged-in user; its id goes into the order, and it is passed to every log upload on this
        /// page.
        /// </summary>
        public User user { get; set; }

        /// <summary>
        /// Set only by GetGymDetailById on a successful response; OnPurchaseAsync reads the id and
        /// prices from it.
        /// </summary>
        public GymDetail gymDetail { get; set; }

        public SelectWayPage(User user, string gymId)
        {
            InitializeComponent();

            // Stored before the lookup, so a failure inside the lookup can be logged against this
            // user.
            this.user = user;

            // 根据健身房Id查询健身房详情
            GetGymDetailById(gymId);

            // gymDetail stays null if the lookup fails or throws; the prices then show no amount.
            OncePrice.Text = gymDetail?.per_price + "元";
            MonthPrice.Text = gymDetail?.month_price + "元";
            YearPrice.Text = gymDetail?.year_price + "元";
        }

        /// <summary>
        /// 根据Id查询健身房详情
        /// </summary>
        /// <param name="id">Identifier.</param>
        private void GetGymDetailById(string id)
        {
            try
            {
                // 构建网络请求参数字典
                Dictionary<string, string> dict = new Dictionary<string, string>();
                // The method code is sent as the enum's integer value in text form, next to the
                // gym id.
                dict.Add("method", ((int)GymManager_MethodType.GymManager_GetDetail).ToString());
                dict.Add("id", id);

                // 发送请求 接受数据
                HttpReturn httpReturn = (HttpReturn)GymManager.DoFunction(dict, GymManager_MethodType.GymManager_GetDetail);
                // Any success value other than "true" leaves gymDetail unchanged and writes no log
                // entry.
                if (httpReturn.success.Equals("true"))
                {
                    // Ignoring nulls keeps GymDetail's default field values wherever the JSON
                    // carries null.
                    var setting = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                    };
                    gymDetail = JsonConvert.DeserializeObject<GymDetail>(httpReturn.obj, setting);
                }
            }
            catch (Exception ex)
            {
                // Exceptions here, such as a failed cast or invalid JSON, are logged and
                // swallowed, so the constructor still finishes and sets the labels.
                string error = ex.ToString();
                LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, error);
            }
        }
        private async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// 点击购买 请求三方接口 得到三方支付信息传递给手机支付 非异步
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private async void OnPurchaseAsync(object sender, EventArgs e)
        {
            // Any exception, such as a null gymDetail after a failed detail lookup, is logged and
            // the tap ends without a message.
            try
            {
                // 构建订单数据模型
                PayOrder payOrder = new PayOrder();
                // 用户ID
                payOrder.user_id = user.id;
                // 健身房ID
                payOrder.gym_id = gymDetail.id;

                // 月卡的价格
                if (month_Image.Checked == true)
                {
                    // 卡种类型
                    payOrder.pay_type = Pay_type.Month_Card;
                    // 价格
                    payOrder.price = gymDetail.month_price;
                }
                // 年卡的价格
                if (year_Image.Checked == true)
                {
                    // Replaces the month values set above if both boxes are checked.
                    payOrder.pay_type = Pay_type.Year_Card;
                    payOrder.price = gymDetail.year_price;

                }
                // 單次價格
                if (once_Image.Checked == true)
                {
                    // Checked last, so a single-visit choice wins over month or year; with no box
                    // checked, pay_type and price keep PayOrder's defaults.
                    payOrder.pay_type = Pay_type.Per_Card;
                    payOrder.price = gymDetail.per_price;
                }

                // 微信
                if (wechat_Image.Checked == true)
                {
                    // 请求微信支付统一下单，获取预支付Id prepayId
                    HttpReturn unifyResult = (HttpReturn)WechatManager.UnifyOrder(payOrder);
                    if (unifyResult.success.EndsWith("true"))
                    {
                        // The unified-order response is turned into the key/value dictionary the
                        // platform WeChat helper needs to open payment.
                        Dictionary<string, Object> dictionary = WechatManager.StringToDictionary(unifyResult.obj);
                        // 拉起微信支付进行确认支付
                        int confirmPayResult = DependencyService.Get<IWxHelper>().ConfirmPay(dictionary);
                        // Each of the three known failure codes shows a toast and stops; any other
                        // result falls through to the Alipay check.
                        if (confirmPayResult == (int)IWxConfirmPayResultType.CONFIRMPAY_FAIL)
                        {
                            DependencyService.Get<IToast>().Show("调用微信接口失败", false);
                            return;
                        }
                        else if (confirmPayResult == (int)IWxConfirmPayResultType.CONFIRMPAY_INVALID)
                        {
                            DependencyService.Get<IToast>().Show("微信版本过低", false);
                            return;
                        }
                        else if (confirmPayResult == (int)IWxConfirmPayResultType.CONFIRMPAY_NOWINXIN)
                        {
                            DependencyService.Get<IToast>().Show("您尚未安装微信", false);
                            return;
                        }
                    }
                }
                // 支付宝
                if (pay_zfb_Image.Checked == true)
                {
                    // The order string from the server goes straight to the platform Alipay
                    // helper, and its outcome is not inspected here.
                    HttpReturn unifyResult = (HttpReturn)AliPayManager.UnifyOrder(payOrder);
                    if (unifyResult.success.EndsWith("true"))
                    {
                        // 请求得到订单信息
                        string orderInfo = unifyResult.obj;
                        // 调用支付宝支付
                        DependencyService.Get<IAlipayHelper>().ConfirmPay(orderInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                string error = ex.ToString();
                LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, error);
            }

        }

        private void Onpay_zfb_ImageTapped(object sender, EventArgs e)
        {
            // Returns at once when the Alipay box is not checked; otherwise it stays checked and
            // WeChat is cleared.
            if (!pay_zfb_Image.Checked) return;
            pay_zfb_Image.Checked = true;
            wechat_Image.Checked = false;
        }

        private void Onwechat_ImageTapped(object sender, EventArgs e)
        {
            if (!wechat_Image.Checked) return;
            wechat_Image.Checked = true;
            pay_zfb_Image.Checked = false;
        }

        private void OnOnce_ImageTapped(object sender, EventArgs e)
        {
            // When the single-visit box is checked after the tap, month and year are cleared,
            // leaving one card type selected.
            if (!once_Image.Checked) return;
            once_Image.Checked = true;
            month_Image.Checked = false;
            year_Image.Checked = false;
        }

        private void OnMonth_ImageTapped(object sender, EventArgs e)
        {
            if (!month_Image.Checked) return;
            once_Image.Checked = false;
            month_Image.Checked = true;
            year_Image.Checked = false;
        }

        private void OnYear_ImageTapped(object sender, EventArgs e)
        {
            if (!year_Image.Checked) return;
            once_Image.Checked = false;
            month_Image.Checked = false;
            year_Image.Checked = true;
        }
        /// <summary>
        /// The page was pushed on the navigation stack, so cancelling pops it from there.
        /// </summary>
        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
