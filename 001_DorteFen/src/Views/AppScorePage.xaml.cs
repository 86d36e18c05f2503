/*
 * Shows a fixed web page in Browser, keeps LoadingLabel visible while a load is under way, and
 * pops itself off the navigation stack on the previous-step handler.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppScorePage : ContentPage
    {
        public AppScorePage()
        {
            InitializeComponent();

            // Browser exists only after InitializeComponent has run.
            Browser.Source = "https://www.pgyer.com/UlJe";
        }

        private async void OnPreviousStepAsync(object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private void webOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // Hidden again by webOnEndNavigating once the load ends.
            LoadingLabel.IsVisible = true;
        }

        private void webOnEndNavigating(object sender, WebNavigatedEventArgs e)
        {
            LoadingLabel.IsVisible = false;
        }
    }
}
