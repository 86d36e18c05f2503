// Stand-in for Xamarin.Android's Android.Graphics: Color, and bitmaps known by the drawable they came from.
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color
    {
        public byte A, R, G, B;

        public static Color Argb(int alpha, int red, int green, int blue)
        {
            return new Color { A = (byte)alpha, R = (byte)red, G = (byte)green, B = (byte)blue };
        }

        public static explicit operator int(Color c) => (c.A << 24) | (c.R << 16) | (c.G << 8) | c.B;
    }

    public class Bitmap : Java.Lang.Object
    {
        public Bitmap(string name) { Name = name; }

        /// <summary>The drawable's name, e.g. "arrow".</summary>
        public string Name { get; }
    }

    public static class BitmapFactory
    {
        /// <summary>The bitmap of a drawable id of the head's Resource class; null if there is none.</summary>
        public static Bitmap DecodeResource(Resources res, int id)
        {
            var name = Resources.GetName(id, "Drawable");
            return name == null ? null : new Bitmap(name);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }
}
