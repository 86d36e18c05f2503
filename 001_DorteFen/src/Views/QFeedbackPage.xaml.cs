/*
 * A feedback page that takes a text problem report plus up to three picked images and sends them.
 * The editor text is restored from application Properties when the page is built and saved back by
 * OnSleep, so a draft can outlast the app sleeping. Submitting sends the text first through
 * AppManager.DoFunction. Only if that succeeds is the returned obj used as the file id for each
 * picture upload through FileManager. OnAddPicture fills imageList and imageBytesList together,
 * and the submit loop reads them by the same index.
 */
using DorteFen.Controller.Http;
using DorteFen.Model.Entity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.ImagePicker;
using AsNum.XFControls.Services;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QFeedbackPage : ContentPage
    {
        /// <summary>
        /// Set by the first focus that clears the prompt text, and cleared again by OnAppearing.
        /// </summary>
        public bool bBeingInput = false;
        public User user { get; set; }
        private IImagePickerService _imagePickerService;
        /// <summary>
        /// This list and imageBytesList grow in step, so entry i of one belongs to entry i of the
        /// other.
        /// </summary>
        public List<Image> imageList = new List<Image>();
        public List<byte[]> imageBytesList = new List<byte[]>();

        public QFeedbackPage(User user)
        {
            _imagePickerService = DependencyService.Get<IImagePickerService>();
            InitializeComponent();
            this.user = user;

            // Restores a draft saved by OnSleep under the "text" key; without one, the editor
            // keeps the text it was given in XAML.
            var properties = Xamarin.Forms.Application.Current.Properties;
            if (properties.ContainsKey("text"))
            {
                edSuggestion.Text = (string)Xamarin.Forms.Application.Current.Properties["text"];
            }
        }

        async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }


        async void OnAddPicture(object sender, EventArgs e)
        {
            // The limit is checked before the picker opens, so a fourth pick is refused with a
            // toast and the count stays at three.
            if (imageList.Count >= 3)
            {
                DependencyService.Get<IToast>().Show("一次最多上传3张图片!");
                return;
            }
            var imageSource = await _imagePickerService.PickImageAsync();

            if (imageSource != null)
            {
                Image image = new Image
                {
                    Source = imageSource,
                    HeightRequest = 60,
                    WidthRequest = 60
                };
                imageLayout.Children.Add(image);
                imageList.Add(image);
                // ImageBytes is read from the service straight after the pick and treated as the
                // bytes of the image just chosen.
                imageBytesList.Add(_imagePickerService.ImageBytes);
            }
        }


        async void OnSubmitSuggestion(object sender, EventArgs e)
        {
            try
            {
                activityIndicator.IsRunning = true;
                //先上传问题描述
                HttpReturn httpReturn = (HttpReturn)AppManager.DoFunction(user, edSuggestion.Text, MethodType.AppManager_MethodType.AppManager_AddFeedback);
                // Success is the exact string "true"; any other value goes to the failure branch.
                if (httpReturn.success.Equals("true")) //提交成功
                    DependencyService.Get<IToast>().Show("提交问题成功，谢谢您的反馈!");
                else
                {
                    DependencyService.Get<IToast>().Show("提交问题失败:" + httpReturn.obj);
                    // obj is then the reason, not a feedback id, so no picture is sent.
                    activityIndicator.IsRunning = false;
                    return;
                }
                //然后上传问题图片
                FileProperty fileProperty = new FileProperty();
                // The obj returned by the text submission becomes the file id shared by every
                // picture upload.
                fileProperty.file_id = httpReturn.obj;
                fileProperty.file_md5 = "";
                fileProperty.file_ext = "png";
                int i = 0;
                // One FileProperty is reused, and each pass overwrites file_cont and imageBytes
                // before uploading; i walks imageBytesList alongside.
                foreach (Image item in imageList)
                {
                    fileProperty.file_cont = item;
                    fileProperty.imageBytes = imageBytesList[i];
                    httpReturn = (HttpReturn)FileManager.DoFunction(user, fileProperty, MethodType.FileManager_MethodType.FileManager_AppFeedbackMedia);
                    #region 保持上传的文件名不重复
                    // Waits three seconds after each upload, so three pictures add about nine
                    // seconds before the spinner stops.
                    await System.Threading.Tasks.Task.Delay(3000);
                    #endregion

                    i++;
                }
                activityIndicator.IsRunning = false;
                fileProperty = null;
            }
            catch (Exception e1)
            {
                // An exception from either step lands here: the full ToString is logged, and only
                // Message is shown to the user.
                string e_str = e1.ToString();
                LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, e_str);
                activityIndicator.IsRunning = false;
                DependencyService.Get<IToast>().Show("提交问题失败:" + e1.Message);
            }
        }

        public void OnSleep()
        {
            var properties = Xamarin.Forms.Application.Current.Properties;
            properties["text"] = edSuggestion.Text;
        }

        void OnEditorFocused(object sender, FocusEventArgs e)
        {
            // The first focus clears the editor, which removes the prompt text. OnAppearing resets
            // the flag, so after returning to the page the next focus clears it again, but only
            // while it still shows the prompt; restored or typed text is kept.
            if (bBeingInput == false && edSuggestion.Text == "您发现的产品问题")
            {
                edSuggestion.Text = "";
                bBeingInput = true;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Re-arms the focus handler each time the page is shown again.
            bBeingInput = false;
        }

        void edSuggestion_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue != null)
                {
                    // Assigning the cut text raises TextChanged again, but that text is exactly
                    // 100 characters, so nothing more is cut. Pasting 130 characters keeps the
                    // first 100.
                    int MAX_LENGTH = 100;
                    if (e.NewTextValue.Length > 0)
                    {
                        if (e.NewTextValue.Length > MAX_LENGTH)
                        {
                            var entry = (Editor)sender;
                            // cut 
                            entry.Text = e.NewTextValue.Substring(0, MAX_LENGTH);
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                string e_str = e1.ToString();
                LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, e_str);
            }
        }
    }
}
