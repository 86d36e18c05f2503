using Lib.Event;
using DorteFen.Config;
using DorteFen.Event.UserCenter;
using DorteFen.Models.UserCenter;
using DorteFen.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Ioc;

using static DorteFen.Net.Api.UserCenterApi;
using static DorteFen.Net.Api.UserAddressApi;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhysicalRecordPage : ContentPage
    {
        /// <summary>
        /// Page for the user's physical record; all markers, the progress bar and the back action
        /// are declared in the XAML.
        /// </summary>
        public PhysicalRecordPage()
        {
            // Must run first, since it builds the XAML elements that named fields refer to.
            InitializeComponent();
        }
    }
}
