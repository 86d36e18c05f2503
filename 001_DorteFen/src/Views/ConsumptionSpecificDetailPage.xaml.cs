/*
 * A XAML-compiled page whose only behaviour is a back handler that pops this page off the
 * navigation stack.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsumptionSpecificDetailPage : ContentPage
	{
		public ConsumptionSpecificDetailPage ()
		{
			InitializeComponent ();
		}

        /// <summary>
        /// Async void matches the EventHandler signature, so nothing awaits it.
        /// </summary>
        async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
