/*
 * Builds a feedback page where the user types a problem description of at most 100 characters and
 * attaches up to three picked images. Submitting first sends the text through AppManager. On
 * success, the returned obj is used as the file id to upload each image through FileManager, with
 * a pause after each upload. imageList and imageBytesList are filled together in OnAddPicture and
 * read by the same index in OnSubmitProblem. OnSleep saves the editor text under the "text" key of
 * Application.Current.Properties, and the constructor restores it from there.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AsNum.XFControls;
using AsNum.XFControls.Services;
using DorteFen.Controller.Http;
using DorteFen.Model.Entity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PFeedbackPage : ContentPage
    {
        public User user { get; set; }
        /// <summary>
        /// Set in OnEditorFocused and reset in OnAppearing; it controls whether the placeholder is
        /// cleared on focus.
        /// </summary>
        public bool bBeingInput; 
        Xamarin.Forms.ImagePicker.IImagePickerService _imagePickerService;

        /// <summary>
        /// Parallel to imageBytesList: the entry at each index belongs to the same picked image.
        /// </summary>
        public List<Image> imageList = new List<Image>();
        public List<byte[]> imageBytesList = new List<byte[]>();

        public PFeedbackPage(User user)
        {
            bBeingInput = false;

            // Fetched before InitializeComponent; only OnAddPicture uses this service.
            _imagePickerService = DependencyService.Get<Xamarin.Forms.ImagePicker.IImagePickerService>();
            InitializeComponent();
            this.user = user;

            // If no text was saved, the editor keeps the text it got from InitializeComponent.
            var _Properties = Application.Current.Properties;
            if (_Properties.ContainsKey("text"))
            {
                edProblem.Text = (string)_Properties["text"];
            }

        }

        async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void OnSubmitProblem(object sender, EventArgs e)
        {
            try
            {
                activityIndicator.IsRunning = true;

                // The result is cast with as, so a result of another type becomes null.
                HttpReturn httpReturn = AppManager.DoFunction(user, edProblem.Text, MethodType.AppManager_MethodType.AppManager_AddFeedback) as HttpReturn;

                // success is compared as the string "true", not as a bool.
                if (httpReturn.success.Equals("true"))
                {
                    DependencyService.Get<IToast>().Show("提交问题成功，谢谢您的反馈!"); 
                }
                else
                {
                    DependencyService.Get<IToast>().Show("提交问题失败:" + httpReturn.obj);
                    // obj is then the reason, not a file id, so no picture is sent.
                    activityIndicator.IsRunning = false;
                    return;
                }


                FileProperty feedback = new FileProperty();
                // Ties every uploaded image to the feedback record that the add call returned.
                feedback.file_id = httpReturn.obj;
                feedback.file_md5 = "";
                feedback.file_ext = "png";

                // Index into imageBytesList that keeps step with the foreach; for example, the
                // second image reads imageBytesList[1].
                int k = 0; 

                foreach (Image image in imageList)
                {
                    feedback.file_cont = image;
                    feedback.imageBytes = imageBytesList[k];

                    // The same FileProperty is reused, with file_cont and imageBytes overwritten
                    // for each image.
                    httpReturn = FileManager.DoFunction(user, feedback, MethodType.FileManager_MethodType.FileManager_AppFeedbackMedia) as HttpReturn;

                    // Waits three seconds after every upload, so three images add at least nine
                    // seconds before the indicator stops.
                    await Task.Delay(3000);
                    k++;
                }

                activityIndicator.IsRunning = false;
                feedback = null;

            }
            catch (Exception ex)
            {
                string except = ex.ToString();
                LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, except);
                activityIndicator.IsRunning = false;
                DependencyService.Get<IToast>().Show("提交问题失败:" + ex.Message);
            }
        }

        async void OnAddPicture(object sender, EventArgs e)
        {
            try
            {
                // Checked before the picker opens, so a fourth attempt only shows the toast.
                if (imageList.Count >= 3)
                {
                    DependencyService.Get<IToast>().Show("一次最多上传3张图片!");
                    return;
                }

                ImageSource _imageSource = await _imagePickerService.PickImageAsync();
                if (_imageSource is null)
                {
                    return;
                }

                Image src = new Image { Source = _imageSource };

                src.HeightRequest = 60;
                src.WidthRequest = 60;

                Image newImage = src;

                imageLayout.Children.Add(newImage);

                imageList.Add(newImage);

                // Stored at the same index as the Image just added, so the submit loop can pair
                // them.
                imageBytesList.Add(_imagePickerService.ImageBytes);
                
            }
            catch (Exception ex)
            {

                string except = ex.ToString();
                LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, except);
            }
        }

        void OnEditorFocused(object sender, FocusEventArgs args)
        {
            // Clears the editor only on the first focus after OnAppearing, and only while it
            // still shows the placeholder, so restored or typed text is kept.
            if (!bBeingInput && edProblem.Text == "您遇到的问题")
            {
                edProblem.Text = "";
                bBeingInput = true;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Resetting the flag lets the next focus clear the placeholder again after the page
            // reappears.
            bBeingInput = false;
        }

        public void OnSleep()
        { 
            // Overwrites any earlier saved text; the constructor reads this key back.
            var _Properties = Application.Current.Properties;

            _Properties["text"] = edProblem.Text;
        }

        // 修改多行文字长度，超过100则不输入
        void edProblem_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue != null)
                {
                    int maxLength = 100;
                    // For example, pasting 120 characters sets the text to its first 100. That
                    // raises TextChanged again with a length of 100, which passes this check.
                    if (e.NewTextValue.Length > 0 && e.NewTextValue.Length > maxLength)
                    {
                        ((Editor)sender).Text = e.NewTextValue.Substring(0, maxLength);
                    }
                }
            }
            catch (Exception ex)
            {

                string except = ex.ToString();
                LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, except);
            }
        }
    }
}
