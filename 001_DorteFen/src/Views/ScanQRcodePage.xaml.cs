/*
 * Runs a QR check-in screen. The barcode view's result handler, moved onto the UI thread, parses
 * the code as JSON gym info and asks GetUserCardInfo whether the user holds an unexpired month or
 * year card for that gym. It then either posts a check-in and opens a success page, or, when no
 * valid card is found, may open a page for choosing another way in. GetUserCardInfo stores each
 * fetched card on the shared user object, and the handler then reads that object to pick the card
 * type. Analysis stops on each result and restarts only after an invalid-code alert or when the
 * page appears again; the scan-line animation loops only while analysis is on.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorteFen.Utils;
using ZXing;
using DorteFen.Controller.Http;
using DorteFen.Model.Entity;
using Newtonsoft.Json;
using System.Threading.Tasks;
using DorteFen.Controller.Event;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanQRcodePage : ContentPage
    {
        public User user { get; set; }

        public ScanQRcodePage(User user)
        {
            InitializeComponent();
            // The platform helper may be absent, so the colour is set only when one is registered;
            // OnDisappearing sets a different colour on leaving.
            var helper = DependencyService.Get<INativeHelper>();
            if(helper != null)
            {
                helper.SetStatusBarColor(40, 38, 50);
            }
            this.user = user;
            try
            {
                barcode.OnScanResult += (result) =>
                {
                    // Navigation, alerts and view properties are touched here, so the handler's
                    // work is moved onto the main thread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                       // Analysis stops before any network call, so further frames produce no new
                       // results while this one is handled.
                       barcode.IsAnalyzing = false;
                       var barResult = result.Text;
                       // A quick text test that the payload carries id and name, and that it
                       // parses as JSON into QRCodeInfo; any other payload is an invalid code.
                       QRCodeInfo qrCodeInfo = null;
                       try { qrCodeInfo = JsonConvert.DeserializeObject<QRCodeInfo>(barResult); } catch (JsonException) { }
                       if (barResult.Contains("id") && barResult.Contains("name") && qrCodeInfo != null)
                       {
                           
                           // This call also fills user.monthCard or user.yearCard, and the
                           // branches below read those fields.
                           if (GetUserCardInfo(this.user.id, qrCodeInfo.id))
                           {
                               // The month card is checked first because GetUserCardInfo queries
                               // it first and returns without asking for a year card when that
                               // query succeeds.
                               if (this.user.monthCard?.gym_id == qrCodeInfo.id)
                               {
                                   Dictionary<string, string> hashParam = new Dictionary<string, string>();
                                   // The method code is sent as the enum's integer value in text,
                                   // for example a value of 3 is sent as "3".
                                   hashParam.Add("method", ((int)MethodType.GymManager_MethodType.GymManager_UserCheckin).ToString());
                                   hashParam.Add("user_id", this.user.id);
                                   hashParam.Add("gym_id", this.user.monthCard.gym_id);
                                   hashParam.Add("card_type", "month");
                                   HttpReturn hr = (HttpReturn)GymManager.DoFunction(hashParam, MethodType.GymManager_MethodType.GymManager_UserCheckin);
                                   // Success is reported as the text "true"; with any other value
                                   // no page opens and analysis stays off until the page appears
                                   // again.
                                   if (hr.success.Equals("true"))
                                   {
                                       await Navigation.PushAsync(new SuccessPage());
                                   }
                               }
                               else if (this.user.yearCard.gym_id == qrCodeInfo.id)
                               {
                                   Dictionary<string, string> hashParam = new Dictionary<string, string>();
                                   hashParam.Add("method", ((int)MethodType.GymManager_MethodType.GymManager_UserCheckin).ToString());
                                   hashParam.Add("user_id", this.user.id);
                                   hashParam.Add("gym_id", this.user.yearCard.gym_id);
                                   hashParam.Add("card_type", "year");
                                   HttpReturn hr = (HttpReturn)GymManager.DoFunction(hashParam, MethodType.GymManager_MethodType.GymManager_UserCheckin);
                                   if (hr.success.Equals("true"))
                                   {
                                       await Navigation.PushAsync(new SuccessPage());
                                   }
                               }
                           }
                           else
                           {
                               // With no valid card, a way to proceed is offered only when this
                               // app-wide flag equals 1; otherwise nothing happens and analysis
                               // stays off.
                               if (App.Show_SpecUi == 1)
                               {
                                   await Navigation.PushAsync(new SelectWayPage(this.user, qrCodeInfo.id));
                               }
                           }
                           qrCodeInfo = null;
                       }
                       else
                       {
                           // Analysis resumes only once the alert is answered, so a code still in
                           // front of the camera does not raise alert upon alert.
                           bool isAgain = await DisplayAlert("扫描二维码", "无效二维码", "确定", "取消");
                           barcode.IsAnalyzing = true;
                           // The earlier animation loop ended if it saw IsAnalyzing false between
                           // legs; it is started again here, and returns at once if it had not.
                           if (barcode.IsAnalyzing)
                           {
                               ScanBarAnimationAsync();
                           }
                       }
                    });
                };
            }
            catch (System.Exception ex)
            {
                string exception = ex.ToString();
                LogManager.UploadLog(this.user, LogLevel.Log_Level.ERROR, exception);
            }
        }

        /// <summary>
        /// 获取指定健身房用户的Vip状态
        /// </summary>
        /// <param name="user_id"></param>
        /// <param name="gym_id"></param>
        /// <returns></returns>
        private bool GetUserCardInfo(string user_id, string gym_id)
        {
            try
            {
                //先查询月卡次卡用户
                HttpReturn monthReturn = (HttpReturn)MonthCardManager.SearchGymMonthCard(user_id, gym_id);
                // A successful month-card search settles the result, and no year-card search is
                // made.
                if (monthReturn.success.Equals("true"))
                {
                    user.monthCard = JsonConvert.DeserializeObject<MonthCard>(monthReturn.obj);
                    if (user.monthCard != null)
                    {
                        // The card counts only if its expiry is later than now; for example, an
                        // expiry one minute ago gives a negative comparison and a false result.
                        if (DateTime.Parse(user.monthCard.expire_time).CompareTo(DateTime.Now) > 0)
                        {
                            return true;
                        }
                    }
                    return false;
                }
                else
                {
                    // The year-card search runs only when the month-card search did not report
                    // success.
                    HttpReturn yearReturn = (HttpReturn)YearCardManager.SearchGymYearCard(user_id, gym_id);
                    if (yearReturn.success.Equals("true"))
                    {
                        user.yearCard = JsonConvert.DeserializeObject<YearCard>(yearReturn.obj);
                        if (user.yearCard != null)
                        {
                            if (DateTime.Parse(user.yearCard.expire_time).CompareTo(DateTime.Now) > 0)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                    // A failed year-card search means no card, so the user is sent down the
                    // no-card branch of the scan handler.
                    return false;
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
                // Any failure, including an expiry text that DateTime.Parse cannot read, is
                // treated as having no valid card.
                return false;
            }
        }


        /// <summary>
        /// 扫描动画
        /// </summary>
        /// <returns></returns>
        private async Task ScanBarAnimationAsync()
        {
            // Each leg takes 1500 ms, moving between -90 and 90 from the centre, and the image is
            // swapped to match the direction of travel.
            // A loop still in its leg goes on by itself; a second loop on the same view would abort
            // the first's TranslateTo, whose continuation aborts the second's, without end.
            if (ScanImg.AnimationIsRunning(nameof(ViewExtensions.TranslateTo)))
                return;
            // Each loop starts by moving the line up; isTop flips after every leg, so the legs
            // alternate up and down.
            bool isTop = true;
            // The condition is checked only between legs, so once analysis is switched off the
            // current 1500 ms leg still runs to its end.
            while (barcode.IsAnalyzing)
            {
                if (isTop)
                {
                    ScanImg.Source = "scanning_top.png";
                    await ScanImg.TranslateTo(0, -90, 1500);
                    isTop = false;
                }
                else
                {
                    ScanImg.Source = "scanning_lower.png";
                    await ScanImg.TranslateTo(0, 90, 1500);
                    isTop = true;
                }
            }
        }

        private void OnTapLight(object sender, EventArgs e)
        {
            // Toggles the camera light from the tap handler, based on the view's current torch
            // state.
            barcode.IsTorchOn = !barcode.IsTorchOn;
        }

        protected override void OnAppearing()
        {
            // This passes false when the page appears, and OnDisappearing passes true on leaving,
            // so the two always go out as a pair.
            EventController.GetInstance().FireRenderMap(this, new MapRenderEventArgs(false));
            base.OnAppearing();
            // Scanning and analysis are both switched on each time the page shows, which also
            // resumes analysis left off after an earlier result.
            barcode.IsScanning = true;
            barcode.IsAnalyzing = true;
            // This call is not awaited, so the loop runs on its own until IsAnalyzing becomes
            // false.
            ScanBarAnimationAsync();
        }

        protected override void OnDisappearing()
        {
            var helper = DependencyService.Get<INativeHelper>();
            if (helper != null)
            {
                helper.SetStatusBarColor(53, 74, 86);
            }
            // Switching analysis off here ends the animation loop after its current leg and stops
            // any new results while the page is hidden.
            barcode.IsAnalyzing = false;
            base.OnDisappearing();
            EventController.GetInstance().FireRenderMap(this, new MapRenderEventArgs(true));
        }

        private async void OnPreviousStepAsync(Object sender, EventArgs e)
        {
            // Returns to the previous page, which makes OnDisappearing run.
            await Navigation.PopAsync();
        }
    }
}
