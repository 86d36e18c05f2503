// Stand-in for the Baidu search SDK (Com.Baidu.Mapapi.Search.Poi / .Route): places from baidu-places.json,
// routes as one straight line; results are raised on the main loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Com.Baidu.Mapapi.Model;
using Com.Baidu.Mapapi.Utils;
using Xamarin.Forms;

namespace Com.Baidu.Mapapi.Search.Poi
{
    /// <summary>
    /// Place search reads baidu-places.json from the app folder on every call and filters it in
    /// memory, and route planning makes one straight step between the two points at a fixed speed.
    /// Both build their result at once and only hand it over from the main loop, where it is
    /// dropped if the search object was disposed in between.
    /// </summary>
    public class PoiInfo
    {
        public string Uid { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string PhoneNum { get; set; }
        public string PostCode { get; set; }
        public LatLng Location { get; set; }
    }

    public class PoiResult
    {
        /// <summary>Null when nothing was found, as the SDK answers.</summary>
        public IList<PoiInfo> AllPoi { get; set; }
    }

    public class PoiDetailResult
    {
        public string Address { get; set; }
    }

    public class PoiIndoorResult
    {
        public int PoiNum { get; set; }
    }

    public interface IOnGetPoiSearchResultListener
    {
        void OnGetPoiResult(PoiResult p0);
        void OnGetPoiDetailResult(PoiDetailResult p0);
        void OnGetPoiIndoorResult(PoiIndoorResult p0);
    }

    public class PoiCitySearchOption
    {
        internal string city, keyword;
        internal int pageNum, pageCapacity = 10;

        public PoiCitySearchOption City(string c) { city = c; return this; }
        public PoiCitySearchOption Keyword(string k) { keyword = k; return this; }
        public PoiCitySearchOption PageNum(int n) { pageNum = n; return this; }
        public PoiCitySearchOption PageCapacity(int n) { pageCapacity = n; return this; }
    }

    public class PoiSearch : Java.Lang.Object
    {
        IOnGetPoiSearchResultListener listener;
        bool destroyed;

        public static PoiSearch NewInstance() => new PoiSearch();

        public void SetOnGetPoiSearchResultListener(IOnGetPoiSearchResultListener l) => listener = l;

        protected override void Dispose(bool disposing) => destroyed = true;

        class Place
        {
            public string uid { get; set; }
            public string name { get; set; }
            public string address { get; set; }
            public string city { get; set; }
            public string phone { get; set; }
            public string postcode { get; set; }
            public double lat { get; set; }
            public double lng { get; set; }
        }

        /// <summary>
        /// The places of baidu-places.json in the city (either name containing the other, "北京" ~ "北京市")
        /// whose name or address contains the keyword (ignoring case), one page of them.
        /// </summary>
        public bool SearchInCity(PoiCitySearchOption option)
        {
            if (string.IsNullOrEmpty(option?.city) || string.IsNullOrEmpty(option.keyword))
                throw new ArgumentException("option or city or keyword can not be null");
            var file = Path.Combine(AppContext.BaseDirectory, "baidu-places.json");
            // A missing or malformed file throws here, inside the call, rather than coming back
            // through the listener.
            var places = JsonSerializer.Deserialize<List<Place>>(File.ReadAllText(file));
            var key = option.keyword.Trim();
            var found = places
                .Where(p => p.city.Contains(option.city) || option.city.Contains(p.city))
                .Where(p => p.name.Contains(key, StringComparison.OrdinalIgnoreCase) || p.address.Contains(key, StringComparison.OrdinalIgnoreCase))
                .Skip(option.pageNum * option.pageCapacity).Take(option.pageCapacity)
                .Select(p => new PoiInfo
                {
                    Uid = p.uid, Name = p.name, Address = p.address, City = p.city,
                    PhoneNum = p.phone, PostCode = p.postcode, Location = new LatLng(p.lat, p.lng),
                })
                .ToList();
            var result = new PoiResult { AllPoi = found.Count == 0 ? null : found };
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!destroyed) listener?.OnGetPoiResult(result);
            });
            return true;
        }
    }
}

namespace Com.Baidu.Mapapi.Search.Route
{
    public class RouteNode
    {
        public RouteNode(LatLng location) { Location = location; }
        public LatLng Location { get; }
    }

    public class PlanNode
    {
        PlanNode(LatLng location) { Location = location; }
        public LatLng Location { get; }
        public static PlanNode WithLocation(LatLng location) => new PlanNode(location);
    }

    public class RouteStep
    {
        public RouteNode Entrance { get; internal set; }
        public RouteNode Exit { get; internal set; }
        /// <summary>Degrees clockwise from north at the step's start.</summary>
        public int Direction { get; internal set; }
        public IList<LatLng> WayPoints { get; internal set; }
        public int Distance { get; internal set; }
    }

    public class RouteLine<TStep> where TStep : RouteStep, new()
    {
        /// <summary>Metres.</summary>
        public int Distance { get; private set; }
        /// <summary>Seconds.</summary>
        public int Duration { get; private set; }
        public RouteNode Starting { get; private set; }
        public RouteNode Terminal { get; private set; }
        public IList<TStep> AllStep { get; private set; }

        /// <summary>One straight step from start to end, travelled at speed metres a second.</summary>
        internal void Straight(LatLng from, LatLng to, double speed)
        {
            // Copies, so a caller changing its LatLng in place later does not move the route.
            from = new LatLng(from.Latitude, from.Longitude);
            to = new LatLng(to.Latitude, to.Longitude);
            double metres = DistanceUtil.GetDistance(from, to);
            Distance = (int)Math.Round(metres);
            // For example 1200 m gives 1000 s at the walking 1.2 m/s and 150 s at the driving 8
            // m/s, whereas the SDK times a real road route.
            Duration = (int)Math.Round(metres / speed);
            Starting = new RouteNode(from);
            Terminal = new RouteNode(to);
            AllStep = new List<TStep>
            {
                new TStep
                {
                    Entrance = new RouteNode(from), Exit = new RouteNode(to),
                    Direction = DistanceUtil.Bearing(from, to), WayPoints = new List<LatLng> { from, to }, Distance = Distance,
                },
            };
        }
    }

    public class WalkingRouteLine : RouteLine<WalkingRouteLine.WalkingStep>
    {
        public class WalkingStep : RouteStep { }
    }

    public class DrivingRouteLine : RouteLine<DrivingRouteLine.DrivingStep>
    {
        public class DrivingStep : RouteStep
        {
            /// <summary>Traffic states per segment: null, as the SDK answers when the search asked no traffic policy.</summary>
            public int[] GetTrafficList() => null;
        }
    }

    public class WalkingRouteResult
    {
        public IList<WalkingRouteLine> RouteLines { get; internal set; }
    }

    public class DrivingRouteResult
    {
        public IList<DrivingRouteLine> RouteLines { get; internal set; }
    }

    public class GetWalkingRouteResultEventArgs : EventArgs
    {
        public GetWalkingRouteResultEventArgs(WalkingRouteResult p0) { P0 = p0; }
        public WalkingRouteResult P0 { get; }
    }

    public class GetDrivingRouteResultEventArgs : EventArgs
    {
        public GetDrivingRouteResultEventArgs(DrivingRouteResult p0) { P0 = p0; }
        public DrivingRouteResult P0 { get; }
    }

    public class WalkingRoutePlanOption
    {
        internal PlanNode from, to;
        public WalkingRoutePlanOption From(PlanNode node) { from = node; return this; }
        public WalkingRoutePlanOption To(PlanNode node) { to = node; return this; }
    }

    public class DrivingRoutePlanOption
    {
        internal PlanNode from, to;
        public DrivingRoutePlanOption From(PlanNode node) { from = node; return this; }
        public DrivingRoutePlanOption To(PlanNode node) { to = node; return this; }
    }

    public class RoutePlanSearch : Java.Lang.Object
    {
        public const double WalkingSpeed = 1.2; // m/s
        public const double DrivingSpeed = 8;   // m/s

        bool destroyed;

        public event EventHandler<GetWalkingRouteResultEventArgs> GetWalkingRouteResult;
        public event EventHandler<GetDrivingRouteResultEventArgs> GetDrivingRouteResult;

        public static RoutePlanSearch NewInstance() => new RoutePlanSearch();

        protected override void Dispose(bool disposing) => destroyed = true;

        public bool WalkingSearch(WalkingRoutePlanOption option)
        {
            var line = new WalkingRouteLine();
            line.Straight(option.from.Location, option.to.Location, WalkingSpeed);
            var result = new WalkingRouteResult { RouteLines = new List<WalkingRouteLine> { line } };
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!destroyed) GetWalkingRouteResult?.Invoke(this, new GetWalkingRouteResultEventArgs(result));
            });
            return true;
        }

        public bool DrivingSearch(DrivingRoutePlanOption option)
        {
            var line = new DrivingRouteLine();
            line.Straight(option.from.Location, option.to.Location, DrivingSpeed);
            var result = new DrivingRouteResult { RouteLines = new List<DrivingRouteLine> { line } };
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!destroyed) GetDrivingRouteResult?.Invoke(this, new GetDrivingRouteResultEventArgs(result));
            });
            return true;
        }
    }
}
