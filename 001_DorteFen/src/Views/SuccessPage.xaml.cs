/*
 * Shows a success screen whose only handler sends the user back by popping the current page off
 * the navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SuccessPage : ContentPage
    {
        public SuccessPage()
        {
            InitializeComponent();
        }

        async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await Navigation.PopAsync();     // 返回上一页
        }
    }
}
