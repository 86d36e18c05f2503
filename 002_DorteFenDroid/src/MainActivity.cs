/*
 * Launcher activity that starts Xamarin.Forms, gives App the Android settings store, and then
 * loads the App.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace DorteFen.Droid
{
    /// <summary>
    /// Size and orientation changes are declared as handled, so rotation does not recreate the
    /// activity or rerun OnCreate.
    /// </summary>
    [Activity(Label = "DorteFen", Icon = "@drawable/icon", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            global::Xamarin.Forms.Forms.Init(this, bundle);
            // App's constructor reads App.UserPreferences, so it is set first.
            App.Init(new UserPreferences());
            LoadApplication(new App());
        }
    }
}
