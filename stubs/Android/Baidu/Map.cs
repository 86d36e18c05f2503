// Stand-in for the Baidu map SDK (Com.Baidu.Mapapi.Map): a map that keeps its overlays, status and location,
// and describes them as text for the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Com.Baidu.Mapapi.Model;
using Com.Baidu.Mapapi.Utils;

namespace Com.Baidu.Mapapi.Map
{
    /// <summary>
    /// MapView owns one BaiduMap, which keeps its overlays, camera and location state in memory and
    /// draws nothing. The Describe and Raise hooks let the screen read that state as text and fire
    /// the map's events by hand. Every camera change, whether set, animated or pinched, goes
    /// through Apply and ends by raising MapStatusChangeFinish with the new status.
    /// </summary>
    public class MapView : ViewGroup
    {
        public static string CustomMapStylePath { get; private set; }
        public static bool MapCustomEnabled { get; private set; }

        public static void SetCustomMapStylePath(string path) => CustomMapStylePath = path;
        public static void SetMapCustomEnable(bool enable) => MapCustomEnabled = enable;

        public MapView(Context context) : base(context) { }

        public BaiduMap Map { get; } = new BaiduMap();
        public bool ZoomControlsShown { get; private set; } = true;
        public bool Destroyed { get; private set; }

        public void ShowZoomControls(bool show) => ZoomControlsShown = show;

        public void OnDestroy()
        {
            Map.Clear();
            Destroyed = true;
        }
    }

    public class BaiduMap
    {
        public interface IOnMapLoadedCallback
        {
            void OnMapLoaded();
        }

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(Marker p0) { P0 = p0; }
            public Marker P0 { get; }
        }

        public class MapClickEventArgs : EventArgs
        {
            public MapClickEventArgs(LatLng p0) { P0 = p0; }
            public LatLng P0 { get; }
        }

        public class MapStatusChangeFinishEventArgs : EventArgs
        {
            public MapStatusChangeFinishEventArgs(MapStatus p0) { P0 = p0; }
            public MapStatus P0 { get; }
        }

        public event EventHandler<MarkerClickEventArgs> MarkerClick;
        public event EventHandler<MapClickEventArgs> MapClick;
        public event EventHandler<MapStatusChangeFinishEventArgs> MapStatusChangeFinish;

        readonly List<Overlay> overlays = new List<Overlay>();
        LatLng center = new LatLng(39.914935, 116.403119);
        float zoom = 12;
        MyLocationData myLocationData;
        IOnMapLoadedCallback loadedCallback;

        public bool MyLocationEnabled { get; set; }
        /// <summary>
        /// Only a flag here: nothing reads it, not even Describe, while the SDK draws a traffic
        /// layer when it is set.
        /// </summary>
        public bool TrafficEnabled { get; set; }
        public MyLocationConfiguration MyLocationConfiguration { get; private set; }
        public MapStatus MapStatus => new MapStatus(new LatLng(center.Latitude, center.Longitude), zoom);

        public Overlay AddOverlay(OverlayOptions options)
        {
            var overlay = options.Create(this);
            overlays.Add(overlay);
            return overlay;
        }

        public IList<Overlay> AddOverlays(IList<OverlayOptions> options)
        {
            return options.Select(AddOverlay).ToList();
        }

        internal void Remove(Overlay overlay) => overlays.Remove(overlay);

        public void Clear() => overlays.Clear();

        public void SetMapStatus(MapStatusUpdate update) => Apply(update);

        /// <summary>
        /// Moves at once, the same as SetMapStatus, where the SDK animates over time and raises the
        /// finish event only when the animation ends.
        /// </summary>
        public void AnimateMapStatus(MapStatusUpdate update) => Apply(update);

        // Moves the camera, then tells MapStatusChangeFinish as the map does once a change ends.
        void Apply(MapStatusUpdate update)
        {
            if (update.Target != null) center = new LatLng(update.Target.Latitude, update.Target.Longitude);
            if (!float.IsNaN(update.Zoom)) zoom = update.Zoom;
            MapStatusChangeFinish?.Invoke(this, new MapStatusChangeFinishEventArgs(MapStatus));
        }

        /// <summary>
        /// The callback is only stored and never called here, unlike the SDK, which calls
        /// OnMapLoaded once the map has finished loading.
        /// </summary>
        public void SetOnMapLoadedCallback(IOnMapLoadedCallback callback) => loadedCallback = callback;

        public void SetMyLocationData(MyLocationData data) => myLocationData = data;

        public void SetMyLocationConfigeration(MyLocationConfiguration configuration) => MyLocationConfiguration = configuration;

        // ---- hooks for the screen ----

        /// <summary>One line for the camera, one for the device's position if shown, one per overlay.</summary>
        public IList<string> Describe()
        {
            var lines = new List<string> { "map: centre " + center + " zoom " + zoom.ToString(CultureInfo.InvariantCulture) };
            if (MyLocationEnabled && myLocationData != null)
                lines.Add(FormattableString.Invariant($"me: {myLocationData.Latitude:F5},{myLocationData.Longitude:F5}"));
            foreach (var o in overlays)
                lines.Add(o.Describe());
            return lines;
        }

        /// <summary>Taps the first marker whose description contains text.</summary>
        public bool RaiseMarkerClick(string text)
        {
            var marker = overlays.OfType<Marker>().FirstOrDefault(m => m.Describe().Contains(text));
            if (marker == null) return false;
            MarkerClick?.Invoke(this, new MarkerClickEventArgs(marker));
            return true;
        }

        /// <summary>Taps the map (off any marker), at its centre.</summary>
        public void RaiseMapClick()
        {
            MapClick?.Invoke(this, new MapClickEventArgs(new LatLng(center.Latitude, center.Longitude)));
        }

        /// <summary>Pinches to a zoom level.</summary>
        public void RaiseZoom(float zoomLevel)
        {
            Apply(new MapStatusUpdate(null, zoomLevel));
        }
    }

    public class MapStatus
    {
        public MapStatus(LatLng target, float zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        /// <summary>Null when a Builder left it unset (the map keeps its own).</summary>
        public LatLng Target { get; }

        /// <summary>NaN when a Builder left it unset (the map keeps its own).</summary>
        public float Zoom { get; }

        public class Builder
        {
            LatLng target;
            float zoom = float.NaN;

            public Builder Target(LatLng latLng) { target = latLng; return this; }
            public Builder Zoom(float level) { zoom = level; return this; }
            public MapStatus Build() => new MapStatus(target, zoom);
        }
    }

    public class MapStatusUpdate
    {
        internal MapStatusUpdate(LatLng target, float zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        internal LatLng Target { get; }
        internal float Zoom { get; }
    }

    public static class MapStatusUpdateFactory
    {
        public static MapStatusUpdate NewMapStatus(MapStatus status) => new MapStatusUpdate(status.Target, status.Zoom);
        public static MapStatusUpdate NewLatLng(LatLng latLng) => new MapStatusUpdate(latLng, float.NaN);
    }

    public class MyLocationData
    {
        public float Accuracy { get; set; }
        public float Direction { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public class Builder
        {
            readonly MyLocationData data = new MyLocationData();

            public Builder Accuracy(float radius) { data.Accuracy = radius; return this; }
            public Builder Direction(float direction) { data.Direction = direction; return this; }
            public Builder Latitude(double latitude) { data.Latitude = latitude; return this; }
            public Builder Longitude(double longitude) { data.Longitude = longitude; return this; }
            public MyLocationData Build() => data;
        }
    }

    public class MyLocationConfiguration
    {
        public enum LocationMode { Normal, Following, Compass }

        public MyLocationConfiguration(LocationMode mode, bool enableDirection, BitmapDescriptor customMarker)
        {
            Mode = mode;
            EnableDirection = enableDirection;
            CustomMarker = customMarker;
        }

        public LocationMode Mode { get; }
        public bool EnableDirection { get; }
        public BitmapDescriptor CustomMarker { get; }
    }

    /// <summary>An icon, known by what it was made from: a view's texts and image, a drawable, or an asset.</summary>
    public class BitmapDescriptor : Java.Lang.Object
    {
        internal string Texts = "";
        internal bool TextHidden;
        internal string Image;

        public bool Recycled { get; private set; }

        protected override void Dispose(bool disposing) => Recycled = true;

    }

    public static class BitmapDescriptorFactory
    {
        /// <summary>Keeps the texts of the view's TextViews (in layout order), whether they show, and its image.</summary>
        public static BitmapDescriptor FromView(View view)
        {
            var texts = new List<TextView>();
            string image = null;
            Walk(view, texts, ref image);
            return new BitmapDescriptor
            {
                Texts = string.Join(" ", texts.Select(t => t.Text)),
                TextHidden = texts.Count > 0 && texts.All(t => t.Visibility != ViewStates.Visible),
                Image = image,
            };
        }

        static void Walk(View v, List<TextView> texts, ref string image)
        {
            if (v is TextView t) texts.Add(t);
            if (v is ImageView i && image == null && i.ImageResourceId != 0) image = Resources.GetName(i.ImageResourceId, "Drawable");
            if (v is ViewGroup g)
                for (int k = 0; k < g.ChildCount; k++)
                    Walk(g.GetChildAt(k), texts, ref image);
        }

        public static BitmapDescriptor FromBitmap(Bitmap bitmap)
        {
            return bitmap == null ? null : new BitmapDescriptor { Image = bitmap.Name };
        }

        /// <summary>An image file of the app's Assets folder; null if there is no such file.</summary>
        public static BitmapDescriptor FromAsset(string assetName)
        {
            var file = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", assetName);
            return File.Exists(file) ? new BitmapDescriptor { Image = assetName } : null;
        }

        /// <summary>
        /// No scaling by screen density is done, unlike the SDK; this gives exactly what FromAsset
        /// gives.
        /// </summary>
        public static BitmapDescriptor FromAssetWithDpi(string assetName) => FromAsset(assetName);
    }

    public abstract class OverlayOptions
    {
        internal abstract Overlay Create(BaiduMap map);
    }

    public abstract class Overlay : Java.Lang.Object
    {
        internal BaiduMap Map;

        public Bundle ExtraInfo { get; set; }
        public int ZIndex { get; set; }

        public void Remove() => Map?.Remove(this);

        internal abstract string Describe();
    }

    public class Marker : Overlay
    {
        public LatLng Position { get; set; }
        public BitmapDescriptor Icon { get; set; }
        public string Title { get; set; }
        public float Rotate { get; set; }

        internal override string Describe()
        {
            // "marker: <texts of the icon's view, else the title>[ (text hidden)] | icon <image> | lat,lng"
            var label = Icon != null && Icon.Texts != "" ? Icon.Texts : Title ?? "";
            if (Icon != null && Icon.TextHidden) label += " (text hidden)";
            return ("marker: " + label).TrimEnd() + " | icon " + Icon?.Image + " | " + Position;
        }
    }

    public class Polyline : Overlay
    {
        public IList<LatLng> Points { get; set; }
        public int Color { get; set; }
        public int Width { get; set; }
        public bool Dotted { get; set; }

        internal override string Describe()
        {
            double metres = 0;
            for (int i = 1; i < Points.Count; i++)
                metres += DistanceUtil.GetDistance(Points[i - 1], Points[i]);
            return FormattableString.Invariant($"route: {Math.Round(metres)} m, {Points.Count} points, {Points[0]} to {Points[Points.Count - 1]}{(Dotted ? ", dotted" : "")}");
        }
    }

    public class MarkerOptions : OverlayOptions
    {
        public enum MarkerAnimateType { None, Drop, Grow, Jump }

        BitmapDescriptor icon;
        Bundle extraInfo;
        string title;
        int zIndex;
        float rotate;

        public LatLng Position { get; private set; }
        public MarkerAnimateType AnimateType { get; private set; }
        public bool IsPerspective { get; private set; }
        public float AnchorX { get; private set; } = 0.5f;
        public float AnchorY { get; private set; } = 1f;

        public MarkerOptions InvokePosition(LatLng position) { Position = position; return this; }
        public MarkerOptions InvokeIcon(BitmapDescriptor descriptor) { icon = descriptor; return this; }
        public MarkerOptions InvokeExtraInfo(Bundle bundle) { extraInfo = bundle; return this; }
        public MarkerOptions InvokeTitle(string text) { title = text; return this; }
        public MarkerOptions InvokeAnimateType(MarkerAnimateType type) { AnimateType = type; return this; }
        public MarkerOptions InvokeZIndex(int z) { zIndex = z; return this; }
        public MarkerOptions InvokeRotate(float degrees) { rotate = degrees; return this; }
        public MarkerOptions Perspective(bool perspective) { IsPerspective = perspective; return this; }
        public MarkerOptions Anchor(float x, float y) { AnchorX = x; AnchorY = y; return this; }

        internal override Overlay Create(BaiduMap map)
        {
            // As the SDK: a marker needs a position and an icon.
            if (Position == null) throw new InvalidOperationException("when you add marker, you must set the position");
            if (icon == null) throw new InvalidOperationException("when you add marker, you must set the icon");
            // Anchor, animation type and perspective stay on the options and are not carried to
            // the Marker, so nothing placed or described depends on them, unlike the SDK.
            return new Marker { Map = map, Position = Position, Icon = icon, ExtraInfo = extraInfo, Title = title, ZIndex = zIndex, Rotate = rotate };
        }
    }

    public class PolylineOptions : OverlayOptions
    {
        IList<LatLng> points;
        IList<Java.Lang.Integer> textureIndex;
        IList<BitmapDescriptor> customTextures;
        int width = 5;
        bool dotted;
        bool focus;
        Bundle extraInfo;
        int color = unchecked((int)0xff000000);
        int zIndex;

        public PolylineOptions InvokePoints(IList<LatLng> list) { points = list; return this; }
        public PolylineOptions TextureIndex(IList<Java.Lang.Integer> list) { textureIndex = list; return this; }
        public PolylineOptions InvokeWidth(int w) { width = w; return this; }
        public PolylineOptions DottedLine(bool d) { dotted = d; return this; }
        public PolylineOptions Focus(bool f) { focus = f; return this; }
        public PolylineOptions InvokeExtraInfo(Bundle bundle) { extraInfo = bundle; return this; }
        public PolylineOptions InvokeColor(int c) { color = c; return this; }
        public PolylineOptions InvokeZIndex(int z) { zIndex = z; return this; }
        public PolylineOptions InvokeCustomTextureList(IList<BitmapDescriptor> list) { customTextures = list; return this; }

        internal override Overlay Create(BaiduMap map)
        {
            // As the SDK: a line needs at least two points.
            if (points == null || points.Count < 2) throw new InvalidOperationException("points count can not less than 2");
            // Texture index, custom textures and focus are kept but never used, so a textured line
            // is described and stored like a plain one.
            return new Polyline { Map = map, Points = points.ToList(), Color = color, Width = width, Dotted = dotted, ExtraInfo = extraInfo, ZIndex = zIndex };
        }
    }
}
