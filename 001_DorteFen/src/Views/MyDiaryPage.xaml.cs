/*
 * A Xamarin.Forms page whose layout is built by InitializeComponent, with a handler that leaves
 * the page by popping it from the navigation stack.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyDiaryPage : ContentPage
    {
        //---------------------------------------------
        //  默认构造器
        //---------------------------------------------
        public MyDiaryPage()
        {
            InitializeComponent();
        }

        private async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            // Returns to whichever page pushed this one.
            await Navigation.PopAsync();
        }
    }
}
