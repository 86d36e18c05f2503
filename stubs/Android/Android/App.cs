// Stand-in for Xamarin.Android's Android.App: Application (data folder), Activity and [Activity].
using System;
using System.IO;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public class Application : Context
    {
        /// <summary>The folder holding everything the app stores: env DORTEFEN_DATA, read on each use.</summary>
        public static string DataDir
        {
            get
            {
                var dir = System.Environment.GetEnvironmentVariable("DORTEFEN_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Path.GetTempPath(), "dortefen-data");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        static Context context;

        /// <summary>The application context.</summary>
        public static Context Context
        {
            get { return context ?? (context = new Application()); }
        }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState) { }

        /// <summary>What Android does when it starts the activity.</summary>
        public void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024,
    }
}
