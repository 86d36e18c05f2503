using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorteFen.Controller.Http;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiskAssessmentPage : ContentPage
    {
        public RiskAssessmentPage()
        {
            InitializeComponent();
            // 运动风险自我评估页由文件服务器提供
            Browser.Source = RemoteUrl.FileUrl + "/resources/html/fengxianpinggu.html";
        }

        async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        void webOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            LoadingLabel.IsVisible = true;
        }

        void webOnEndNavigating(object sender, WebNavigatedEventArgs e)
        {
            LoadingLabel.IsVisible = false;
        }
    }
}
