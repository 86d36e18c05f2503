using AsNum.XFControls;
using AsNum.XFControls.Services;
using DorteFen.Controller.Http;
using DorteFen.Model.Entity;
using DorteFen.Utils;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteFen.Views
{
    public partial class GymDetailPage : ContentPage
    {
        /// <summary>
        /// The flag is cleared before the await, so further taps while the notice page is being
        /// pushed do not push it a second time.
        /// </summary>
        async void OnPurchaseTapped(object sender, EventArgs e)
        {
            if (bAllowClick)
            {
                bAllowClick = false;
                await Navigation.PushAsync(new PurchaseNoticePage());
            }
        }
        async void OnChangePageTapped(object sender, EventArgs e)
        {
            // Returns to the previous page on the navigation stack.
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Builds a PayOrder from the current user and gym, then starts payment through each
        /// checked provider. The month and year checks are separate ifs, so when both are checked
        /// the year card wins because it is applied last. When neither is checked, pay_type and
        /// price keep their defaults.
        /// </summary>
        async void OnPurchaseBtnTapped(object sender, EventArgs e)
        {
            PayOrder order = new PayOrder();
            order.user_id = user.id;
            order.gym_id = gymDetail.id;
            if (month_Image.Checked)
            {
                order.pay_type = Pay_type.Month_Card;
                order.price = gymDetail.month_price;
            }
            if (year_Image.Checked)
            {
                order.pay_type = Pay_type.Year_Card;
                order.price = gymDetail.year_price;
            }
            // WeChat and Alipay are also tested independently, so if both are checked, both order
            // requests run in turn.
            if (wechat_Image.Checked)
            {
                HttpReturn httpReturn =
                 (HttpReturn)WechatManager.UnifyOrder(order);
                // success is a string, and only a value ending in "true" continues to payment.
                if (httpReturn.success.EndsWith("true"))
                {
                    // The order payload in obj is turned into key/value pairs for the
                    // platform-specific WeChat helper.
                    Dictionary<string, object> keyValues =
                        WechatManager.StringToDictionary(httpReturn.obj);
                    int result = DependencyService.Get<IWxHelper>().ConfirmPay(keyValues);
                    // The helper's result codes map to toasts: 1 means the WeChat call failed, 2
                    // an outdated WeChat, and 3 WeChat not installed. Any other value shows
                    // nothing.
                    switch (result)
                    {
                        case 1:
                            DependencyService.Get<IToast>().Show("调用微信接口失败", false);
                            break;
                        case 2:
                            DependencyService.Get<IToast>().Show("微信版本过低", false);
                            break;
                        case 3:
                            DependencyService.Get<IToast>().Show("您尚未安装微信", false);
                            break;
                        default:
                            break;
                    }
                }
            }

            if (pay_zfb_Image.Checked)
            {
                HttpReturn httpReturn =
                    (HttpReturn)AliPayManager.UnifyOrder(order);
                if (httpReturn.success.EndsWith("true"))
                {
                    // For Alipay, obj is passed to the platform helper unchanged.
                    string _prepay_id = httpReturn.obj;
                    DependencyService.Get<IAlipayHelper>().ConfirmPay(_prepay_id);
                }
            }
        }

        DataTemplate CreateFlipItemTemplate()
        {
            // Both views sit in the grid's single cell, so the white label is drawn over the
            // full-bleed image, anchored at bottom-left with a 10-unit margin.
            return new DataTemplate(() =>
            {
                Grid grid = new Grid();

                Image image = new Image();
                image.SetBinding(Image.SourceProperty, "Img");
                image.Aspect = Aspect.Fill;
                grid.Children.Add(image);

                Label label = new Label();
                label.SetBinding(Label.TextProperty, "Desc");
                label.HorizontalTextAlignment = TextAlignment.Start;
                label.VerticalTextAlignment = TextAlignment.End;
                label.TextColor = Color.White;
                label.Margin = new Thickness(10);
                grid.Children.Add(label);

                return grid;
            });
        }
    }
    /// <summary>
    /// Item type whose Desc and Img properties match the binding paths used by the flip template.
    /// </summary>
    public class FlipItem
    {
        public string Desc { get; set; }
        public string Img { get; set; }
    }
}
