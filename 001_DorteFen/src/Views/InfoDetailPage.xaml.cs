/*
 * Shows a web address in its Browser view and sets the title only when one is given. It keeps a
 * loading label visible from the start of each navigation until that navigation ends, and pops
 * itself off the navigation stack in its back handler.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoDetailPage : ContentPage
    {
        public InfoDetailPage(string url, string title = null)
        {
            InitializeComponent();
            // 打开消息的html页面
            Browser.Source = url;
            if (title != null)
                TitleLabel.Text = title;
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
