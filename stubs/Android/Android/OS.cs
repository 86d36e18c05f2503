// Stand-in for Xamarin.Android's Android.OS: Bundle and Environment.
using System.Collections.Generic;
using System.IO;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public bool ContainsKey(string key) => values.ContainsKey(key);
        public void PutInt(string key, int value) => values[key] = value;
        public int GetInt(string key) => values.TryGetValue(key, out var v) && v is int i ? i : 0;
        public void PutString(string key, string value) => values[key] = value;
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;
        public void PutBoolean(string key, bool value) => values[key] = value;
        public bool GetBoolean(string key) => values.TryGetValue(key, out var v) && v is bool b && b;
    }

    public static class Environment
    {
        /// <summary>A folder of the device's public storage: "sdcard/&lt;type&gt;" under the data folder.</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var dir = Path.Combine(Android.App.Application.DataDir, "sdcard", type ?? "");
            // The stub creates the folder, whereas Android returns the path without creating it.
            Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }
    }
}
