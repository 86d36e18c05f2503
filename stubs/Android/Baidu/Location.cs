// Stand-in for the Baidu location SDK (Com.Baidu.Location): fixes from a settable device position.
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Content;
using Com.Baidu.Mapapi.Model;
using Xamarin.Forms;

namespace Com.Baidu.Location
{
    /// <summary>
    /// Fixes here come from no sensor: Start queues a first fix on the main loop and, for a
    /// ScanSpan of 1000 ms or more, a repeating Forms timer, and the run number that Stop or a
    /// later Start bumps makes every pending callback of an older run give up.
    /// </summary>
    public interface IBDLocationListener
    {
        void OnReceiveLocation(BDLocation location);
        void OnConnectHotSpotMessage(string p0, int p1);
    }

    public class BDLocation : Java.Lang.Object
    {
        public const int TypeGpsLocation = 61;
        public const int TypeCriteriaException = 62;
        public const int TypeNetWorkException = 63;
        public const int TypeOffLineLocation = 66;
        public const int TypeNetWorkLocation = 161;
        public const int TypeServerError = 167;

        public int LocType { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Radius { get; set; }
        public float Direction { get; set; }
    }

    public class LocationClientOption : Java.Lang.Object
    {
        public enum LocationMode { HightAccuracy, BatterySaving, DeviceSensors }

        public LocationMode Mode { get; private set; } = LocationMode.HightAccuracy;
        public string CoorType { get; set; } = "gcj02";
        public int ScanSpan { get; set; }
        public bool OpenGps { get; set; }
        public bool LocationNotify { get; set; }
        public bool EnableSimulateGps { get; set; }
        public bool IsNeedAddress { get; private set; }
        public bool IsNeedLocationDescribe { get; private set; }
        public bool IsNeedLocationPoiList { get; private set; }
        public bool IgnoreKillProcess { get; private set; } = true;
        public bool IgnoreCacheException { get; private set; } = true;

        public void SetLocationMode(LocationMode mode) => Mode = mode;
        public void SetIsNeedAddress(bool need) => IsNeedAddress = need;
        public void SetIsNeedLocationDescribe(bool need) => IsNeedLocationDescribe = need;
        public void SetIsNeedLocationPoiList(bool need) => IsNeedLocationPoiList = need;
        public void SetIgnoreKillProcess(bool ignore) => IgnoreKillProcess = ignore;
        public void SetIgnoreCacheException(bool ignore) => IgnoreCacheException = ignore;
    }

    public class LocationClient : Java.Lang.Object
    {
        static LatLng devicePosition;

        /// <summary>
        /// Where the device is (bd09ll). Unset (or set to null) it is env DORTEFEN_LOCATION "lat,lng",
        /// else 39.9,116.38. The screen's `locate lat lng` sets it.
        /// </summary>
        public static LatLng DevicePosition
        {
            get
            {
                if (devicePosition != null) return devicePosition;
                var env = System.Environment.GetEnvironmentVariable("DORTEFEN_LOCATION");
                var parts = (env ?? "").Split(',');
                if (parts.Length == 2
                    && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                    && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lng))
                    return new LatLng(lat, lng);
                return new LatLng(39.9, 116.38);
            }
            set { devicePosition = value; }
        }

        readonly List<IBDLocationListener> listeners = new List<IBDLocationListener>();
        int run; // bumped by Start and Stop, so the timer of an earlier run ends
        bool started;

        public LocationClient(Context context) { }

        public LocationClientOption LocOption { get; set; } = new LocationClientOption();

        public void RegisterLocationListener(IBDLocationListener listener) => listeners.Add(listener);

        public void UnRegisterLocationListener(IBDLocationListener listener) => listeners.Remove(listener);

        /// <summary>A first fix at once, then one every ScanSpan ms (1000 or more; less means one fix only), on the main loop.</summary>
        public void Start()
        {
            if (started) return;
            started = true;
            int myRun = ++run;
            Device.BeginInvokeOnMainThread(() => { if (myRun == run) Deliver(); });
            int span = LocOption.ScanSpan;
            if (span >= 1000)
                Device.StartTimer(TimeSpan.FromMilliseconds(span), () =>
                {
                    if (myRun != run) return false;
                    Deliver();
                    return true;
                });
        }

        public void Stop()
        {
            started = false;
            run++;
        }

        void Deliver()
        {
            var pos = DevicePosition;
            // Every fix carries DevicePosition as it is, whatever CoorType asks for, and leaves
            // Radius and Direction at 0, unlike the SDK, which reports in the requested coordinate
            // type and fills in the accuracy radius.
            var fix = new BDLocation
            {
                LocType = LocOption.OpenGps ? BDLocation.TypeGpsLocation : BDLocation.TypeNetWorkLocation,
                Latitude = pos.Latitude,
                Longitude = pos.Longitude,
            };
            foreach (var l in listeners.ToArray())
                l.OnReceiveLocation(fix);
        }
    }
}
