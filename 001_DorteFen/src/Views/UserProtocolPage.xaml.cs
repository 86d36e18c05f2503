/*
 * Defines a plain menu-item data holder and a page that shows a fixed web address in an embedded
 * browser, showing a loading label from the start of each navigation until it ends; the back
 * handler pops the page off the navigation stack.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;

namespace DorteFen.Views
{
    public class SetPageMenuItem
    {
        public SetPageMenuItem()
        {

        }

        public int Id { get; set; }
        public bool Tapped { get; set; }
        public string Title { get; set; }
        public Type TargetType { get; set; }
        public string HeadImage { get; set; }


    }      
   
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserProtocolPage : ContentPage
    {
        public UserProtocolPage()
        {
            InitializeComponent();

            // This must follow InitializeComponent, which creates Browser; setting Source starts
            // the load.
            Browser.Source = "http://www.fitnessapp.example/app/html/yonghuxieyi.html";
        }
        private async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private void webOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            this.LoadingLabel.IsVisible = true;
        }

        private void webOnEndNavigating(object sender, WebNavigatedEventArgs e)
        {
            // Hides the label whatever the navigation result, so failed loads also clear it.
            this.LoadingLabel.IsVisible = false;
        }
    }
}
