/*
 * Hosts a web view on a fixed site, showing a loading label while it navigates, clearing list taps
 * and popping itself for the back action.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutUsPage : ContentPage
    {
        List<UsInfoItem> infoList = new List<UsInfoItem>();

        public AboutUsPage()
        {
            InitializeComponent();
            // Browser only exists after InitializeComponent, so the source is set here.
            Browser.Source = "http://www.company-site.example/";
        }

        async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            // Returns to whichever page pushed this one.
            await Navigation.PopAsync();
        }

        void MyInfoList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;
            // Clearing the selection lets the same row be tapped again and raise this event anew.
            if(e.Item is UsInfoItem)
            {
                ((ListView)sender).SelectedItem = null;
            }
        }

        void webOnNavigating(object sender, WebNavigatingEventArgs e)
        {

            LoadingLabel.IsVisible = true;

        }

        void webOnEndNavigating(object sender, WebNavigatedEventArgs e)
        {

            // Pairs with webOnNavigating, hiding the label once a load finishes.
            LoadingLabel.IsVisible = false;

        }

        public class UsInfoItem
        {
            public int Id { get; set; }
            public string Title { get; set; }
            public string DisplayName { get; set; }
        }
    }
}
