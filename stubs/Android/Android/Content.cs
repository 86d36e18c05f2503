// Stand-in for Xamarin.Android's Android.Content: Context, assets, resources, shared preferences.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Android.Content.Res;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
    }

    public class Context : Java.Lang.Object
    {
        public AssetManager Assets { get; } = new AssetManager();
        public Resources Resources { get; } = new Resources();

        /// <summary>The app's private files folder, under the data folder.</summary>
        public Java.IO.File FilesDir
        {
            get
            {
                var dir = Path.Combine(Android.App.Application.DataDir, "files");
                Directory.CreateDirectory(dir);
                return new Java.IO.File(dir);
            }
        }

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            // The mode is ignored here, and a new object reading a JSON file is made on each call;
            // Android keeps one shared instance per name in memory.
            return new SharedPreferences(Path.Combine(Android.App.Application.DataDir, "shared_prefs", name + ".json"));
        }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        bool Contains(string key);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
        void Apply();
    }

    // A JSON object of string values in one file, read on each access.
    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly string file;
        readonly Dictionary<string, string> pending = new Dictionary<string, string>();

        public SharedPreferences(string file) { this.file = file; }

        Dictionary<string, string> Load()
        {
            if (!File.Exists(file))
                return new Dictionary<string, string>();
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) ?? new Dictionary<string, string>();
        }

        public string GetString(string key, string defValue)
        {
            return Load().TryGetValue(key, out var v) ? v : defValue;
        }

        public bool Contains(string key) => Load().ContainsKey(key);

        public ISharedPreferencesEditor Edit()
        {
            // Returns this same object with its pending changes cleared, so a second Edit drops
            // the uncommitted changes of the first; Android gives a separate editor on each Edit.
            pending.Clear();
            return this;
        }

        // A null value removes the key, as on Android.
        public ISharedPreferencesEditor PutString(string key, string value)
        {
            pending[key] = value;
            return this;
        }

        public ISharedPreferencesEditor Remove(string key)
        {
            pending[key] = null;
            return this;
        }

        public bool Commit()
        {
            var all = Load();
            foreach (var p in pending)
            {
                if (p.Value == null) all.Remove(p.Key);
                else all[p.Key] = p.Value;
            }
            pending.Clear();
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonSerializer.Serialize(all));
            return true;
        }

        /// <summary>
        /// Writes the file at once, as Commit does; Android's Apply updates memory and writes to
        /// disk in the background.
        /// </summary>
        public void Apply() => Commit();
    }
}

namespace Android.Content.Res
{
    /// <summary>Reads the files of the folder "Assets" beside the running app.</summary>
    public class AssetManager
    {
        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
        }
    }

    /// <summary>Resource ids are the ints of the head's generated class DorteFen.Droid.Resource.</summary>
    public class Resources
    {
        public const string ResourceClassName = "DorteFen.Droid.Resource";

        static Type ResourceClass()
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = a.GetType(ResourceClassName);
                if (t != null) return t;
            }
            throw new InvalidOperationException(ResourceClassName + " is not loaded");
        }

        static FieldInfo[] Fields(string kind)
        {
            var nested = ResourceClass().GetNestedType(kind);
            return nested == null ? new FieldInfo[0] : nested.GetFields(BindingFlags.Public | BindingFlags.Static);
        }

        /// <summary>The id of a resource of one kind ("Id", "Layout", "Drawable"), or 0.</summary>
        public static int GetIdentifier(string name, string kind)
        {
            var f = Fields(kind).FirstOrDefault(x => x.Name == name);
            return f == null ? 0 : (int)f.GetValue(null);
        }

        /// <summary>The name of a resource id of one kind, or null.</summary>
        public static string GetName(int id, string kind)
        {
            return Fields(kind).FirstOrDefault(x => (int)x.GetValue(null) == id)?.Name;
        }
    }
}
