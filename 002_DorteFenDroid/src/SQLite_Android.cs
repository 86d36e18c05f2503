/*
 * Opens SQLite connections, plain or async, on DorteFen.db3 in the app's files folder; each call
 * opens a new connection and works out the path again.
 */
using System.IO;
using Android.App;
using DorteFen.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(DorteFen.Droid.SQLite_Android))]
namespace DorteFen.Droid
{
    /// <summary>The app's database, DorteFen.db3 in its files folder.</summary>
    public class SQLite_Android : ISQLite
    {
        static string DbPath => Path.Combine(Application.Context.FilesDir.AbsolutePath, "DorteFen.db3");

        public SQLite.Net.SQLiteConnection GetConnection() => new SQLite.Net.SQLiteConnection(DbPath);

        public SQLite.Net.Async.SQLiteAsyncConnection GetAsyncConnection() => new SQLite.Net.Async.SQLiteAsyncConnection(DbPath);
    }
}
