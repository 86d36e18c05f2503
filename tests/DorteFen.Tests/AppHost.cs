using System;
using System.IO;
using System.Net;
using System.Net.Http;
using DorteFenService;
using Microsoft.AspNetCore.Builder;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace DorteFen.Tests
{
    /// <summary>
    /// The back end's stand-in for the whole run, and the app started as the launcher starts it,
    /// each time on a clean data folder. The app's HttpClients reach the stand-in through the proxy.
    /// </summary>
    public sealed class AppHost : IDisposable
    {
        public const string SeedPhone = "13800138000";
        public const string SeedSecret = "5eed0000000000000000000000000001";

        readonly WebApplication service;

        public AppHost()
        {
            service = ServiceHost.Start(0, NewFolder("service"));
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ServiceHost.PortOf(service));
        }

        public ServiceState State => ServiceHost.State;

        static string NewFolder(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "dortefen-tests", name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Starts the app on a new data folder, with the given preferences stored first.</summary>
        public string Start(params (string key, string value)[] prefs)
        {
            string data = NewFolder("app");
            Environment.SetEnvironmentVariable("DORTEFEN_DATA", data);
            if (prefs.Length > 0)
            {
                var editor = Android.App.Application.Context.GetSharedPreferences("DorteFen", Android.Content.FileCreationMode.Private).Edit();
                foreach (var (key, value) in prefs) editor.PutString(key, value);
                editor.Commit();
            }
            return Screen.Start();
        }

        /// <summary>Restarts the app on the same data folder, as a second launch would.</summary>
        public string Restart()
        {
            Screen.Stop();
            return Screen.Start();
        }

        /// <summary>Starts the app as the seeded member signed in earlier.</summary>
        public string StartSignedIn() => Start(("phone", SeedPhone), ("sign", SeedSecret), ("login", "log_sucess"));

        public string Run(string command) => Screen.Run(command);

        public void Dispose()
        {
            Screen.Stop();
            service.StopAsync().Wait();
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppHost> { }
}
