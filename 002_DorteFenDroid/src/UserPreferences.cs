/*
 * Keeps the app's settings as strings in the private shared preferences DorteFen, fetching the
 * store on each call. A missing key reads as "", and each change is saved with a synchronous
 * Commit.
 */
using Android.App;
using Android.Content;
using DorteFen.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(DorteFen.Droid.UserPreferences))]
namespace DorteFen.Droid
{
    /// <summary>The app's settings in its shared preferences "DorteFen".</summary>
    public class UserPreferences : IUserPreferences
    {
        static ISharedPreferences Prefs => Application.Context.GetSharedPreferences("DorteFen", FileCreationMode.Private);

        public string GetString(string key) => Prefs.GetString(key, "");

        public void SetString(string key, string value) => Prefs.Edit().PutString(key, value).Commit();

        public void DeleteString(string key) => Prefs.Edit().Remove(key).Commit();
    }
}
