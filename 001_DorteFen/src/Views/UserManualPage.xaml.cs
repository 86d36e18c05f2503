/*
 * A Xamarin.Forms page that loads a fixed web page into Browser and shows LoadingLabel while a
 * navigation is in progress.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserManualPage : ContentPage
    {
        //---------------------------------------------
        //  默认构造器
        //---------------------------------------------
        public UserManualPage()
        {
            InitializeComponent();
            // Browser exists only after InitializeComponent has built the layout, so the address
            // is set here, which starts the first load.
            Browser.Source = "http://www.fitness-portal.example/portal/html/yonghuzhinan.html";
        }

        private async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private void webOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // Shown again each time a new navigation begins.
            LoadingLabel.IsVisible = true;
        }

        private void webOnEndNavigating(object sender, WebNavigatedEventArgs e)
        {
            // Hidden when the navigation ends.
            LoadingLabel.IsVisible = false;
        }
    }
}
