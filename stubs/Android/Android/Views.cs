// Stand-in for Xamarin.Android's Android.Views and Android.Widget: a tree of views built from the head's layout files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        protected View() : this(Android.App.Application.Context) { }

        public Context Context { get; protected set; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }

        public View FindViewById(int id)
        {
            if (Id == id) return this;
            if (this is ViewGroup g)
            {
                for (int i = 0; i < g.ChildCount; i++)
                {
                    var found = g.GetChildAt(i).FindViewById(id);
                    if (found != null) return found;
                }
            }
            return null;
        }

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        /// <summary>
        /// Builds the views of Resources/layout/&lt;name&gt;.axml (copied beside the app), the name being the
        /// field of Resource.Layout that holds layoutId; android:id="@+id/x" takes Resource.Id.x.
        /// </summary>
        public static View Inflate(Context context, int layoutId, ViewGroup root)
        {
            var name = Resources.GetName(layoutId, "Layout") ?? throw new ArgumentException("no layout " + layoutId);
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".axml");
            var view = Build(context, XDocument.Load(file).Root);
            root?.AddView(view);
            // Returns the new view even when a root is given; Android's View.Inflate returns the
            // root instead.
            return view;
        }

        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        static View Build(Context context, XElement e)
        {
            View v;
            switch (e.Name.LocalName)
            {
                case "ImageView": v = new ImageView(context); break;
                case "TextView": v = new TextView(context); break;
                // Any tag with child elements becomes a plain ViewGroup here, so layout attributes
                // have no effect.
                default: v = e.HasElements ? new ViewGroup(context) : new View(context); break;
            }
            var id = (string)e.Attribute(AndroidNs + "id");
            if (id != null)
                v.Id = Resources.GetIdentifier(id.Substring(id.IndexOf('/') + 1), "Id");
            var text = (string)e.Attribute(AndroidNs + "text");
            // Text such as "@string/x" is not resolved here and stays empty, whereas Android would
            // read the string resource.
            if (v is TextView tv && text != null && !text.StartsWith("@"))
                tv.Text = text;
            foreach (var child in e.Elements())
                ((ViewGroup)v).AddView(Build(context, child));
            return v;
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        protected ViewGroup() { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => children[index];
        public void AddView(View child) => children.Add(child);
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; } = "";
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        /// <summary>The drawable id last set, 0 if none.</summary>
        public int ImageResourceId { get; private set; }

        public void SetImageResource(int resId) => ImageResourceId = resId;
    }
}
