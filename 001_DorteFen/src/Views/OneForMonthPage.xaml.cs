/*
 * Xamarin.Forms page that loads a fixed web page into its Browser view, then lets the user go back
 * a page or on to a BalancePage for the same user.
 */
using DorteFen.Model.Entity;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OneForMonthPage : ContentPage
    {
        public User user { get; set; }
        public OneForMonthPage(User user)
        {
            InitializeComponent();
            // Kept so OnBalanceAsync can hand this user to BalancePage.
            this.user = user;
            this.Browser.Source = "http://www.fitness-app.example/site/html/cikayouhui.html";
        }


        async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await this.Navigation.PopAsync();
        }
        async void OnBalanceAsync(object sender, EventArgs e)
        {
			await this.Navigation.PushAsync(new BalancePage(this.user));
		}
    }
}
