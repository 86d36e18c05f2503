using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorteFen.Controller.Http;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScoreRulePage : ContentPage
    {
        public ScoreRulePage()
        {
            InitializeComponent();
            // 积分规则页由文件服务器提供
            Browser.Source = RemoteUrl.FileUrl + "/resources/html/jifenguize.html";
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
