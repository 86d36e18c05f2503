/*
 * Page with no logic beyond loading its XAML layout and a handler that pops it off the navigation
 * stack.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyGymHistory : ContentPage
    {
        public MyGymHistory()
        {
            InitializeComponent();
        }

        async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
