/*
 * A popup page with two buttons: one hands a tel: URI to the device and then closes the popup, the
 * other only closes it. Both share bAllowClick, so the first handled tap disables both.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OServicePage : Rg.Plugins.Popup.Pages.PopupPage
	{
        /// <summary>
        /// Cleared by the first handled tap, which keeps one popup from being popped twice.
        /// </summary>
        public bool bAllowClick;

        public OServicePage ()
		{
			InitializeComponent ();
            bAllowClick = true;
        }

        async void OK_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (bAllowClick)
                {
                    // Cleared before awaiting, so a second tap during the close animation is
                    // ignored.
                    bAllowClick = false;

                    Device.OpenUri(new Uri("tel:13000000000"));

                    await PopupNavigation.PopAsync(true);
                }
            }
            catch (Exception ex)
            {
                string s = ex.ToString();
            }
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (bAllowClick)
                {
                    bAllowClick = false;

                    await PopupNavigation.PopAsync(true);
                }
            }
            catch (Exception ex)
            {
                string s = ex.ToString();
            }
        }

    }
}
