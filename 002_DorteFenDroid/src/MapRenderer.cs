/*
 * Shows the gym map page on Android: a Xamarin.Forms renderer wraps a Baidu MapView, follows the
 * device location, loads nearby gyms from the server and draws them as labelled markers. Every
 * overlay it adds (gym, searched POI, route pieces) goes into MarkerList with a "type" entry in
 * its extra-info bundle, and ClearMarkers later removes overlays by that tag. OnElementChanged
 * wires the map, the shared EventController, the POI and route searchers and the location client,
 * and Dispose or an element change unhooks them. Location fixes drive gym reloads and, once a gym
 * is selected, repeated route searches whose results are drawn only on some calls. Marker icons
 * are rendered from the map_maker layout, so any change of price mode, zoom text or selection
 * re-inflates that view and swaps the icon.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Com.Baidu.Location;
using Com.Baidu.Mapapi.Map;
using Com.Baidu.Mapapi.Model;
using Com.Baidu.Mapapi.Search.Poi;
using Com.Baidu.Mapapi.Search.Route;
using Com.Baidu.Mapapi.Utils;
using DorteFen.Controller.Event;
using DorteFen.Controller.Http;
using DorteFen.Droid;
using DorteFen.Model.Entity;
using DorteFen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(BMap), typeof(MapRenderer))]
namespace DorteFen.Droid
{
    /// <summary>
    /// Also serves as the location listener, the map-loaded callback and the POI search listener,
    /// so the SDK calls back into this same instance.
    /// </summary>
    public class MapRenderer : ViewRenderer<BMap, MapView>, IBDLocationListener, BaiduMap.IOnMapLoadedCallback, IOnGetPoiSearchResultListener
	{
		protected MapView NativeMap => Control;

		protected BMap Map => Element;

        /// <summary>
        /// Holds every overlay this renderer has put on the map. Each one carries an ExtraInfo
        /// bundle whose "type" entry decides which ClearMarkers call removes it and which handlers
        /// restyle it.
        /// </summary>
        List<Overlay> MarkerList = new List<Overlay>();
		/// <summary>
		/// Half-width of the gym query box in degrees of longitude. With latiOffset it gives a box
		/// of 7.6 by 5.0 degrees around the query centre.
		/// </summary>
		const float longtiOffset = 3.8f;
		const float latiOffset = 2.5f;

		/// <summary>
		/// Starting point used for the first centering and route origins until a location fix
		/// arrives. OnReceiveLocation later overwrites its fields in place rather than replacing
		/// the object.
		/// </summary>
		LatLng myLocation = new LatLng(39.9, 116.38);

		/// <summary>
		/// The gyms from the most recent successful server fetch. GetGymNearby clears it and then
		/// replaces it.
		/// </summary>
		List<Gym> GymList = new List<Gym>();

		/// <summary>
		/// Null until gyms have been fetched once. While it stays null, each location fix
		/// re-centres the map.
		/// </summary>
		LatLng lastCenterPoint;

		/// <summary>
		/// The gym marker currently shown as checked, or null. While it is set, location fixes
		/// trigger driving-route searches toward it.
		/// </summary>
		Overlay selGymMarker = null;

		/// <summary>
		/// Created in OnElementChanged for each new element and stopped in Dispose or when the
		/// element is replaced.
		/// </summary>
		public LocationClient mLocationClient = null;

		/// <summary>
		/// True after a searched POI is shown. While it is set, location fixes no longer redraw
		/// gyms around the user, so the gyms near the POI stay on screen until the refresh button
		/// clears it.
		/// </summary>
		bool isSearchMode = false;
		// The price the 次卡/月卡 switch last chose; new gym markers show it.
		bool monthPrice = false;

        /// <summary>
        /// One POI searcher for the renderer's lifetime. Its results arrive through OnGetPoiResult
        /// because this instance is registered as its listener.
        /// </summary>
        protected PoiSearch poiSearcher = PoiSearch.NewInstance();

        /// <summary>
        /// Raises GetWalkingRouteResult and GetDrivingRouteResult, which OnElementChanged
        /// subscribes to.
        /// </summary>
        protected RoutePlanSearch routeSearcher = RoutePlanSearch.NewInstance();

		/// <summary>
		/// Counts route results since the last selection change. Routes are redrawn only when the
		/// count is a multiple of 10, so the first result after a marker click draws and later ones
		/// redraw every tenth time.
		/// </summary>
		int routeCalcCount = 0;

        /// <summary>
        /// The items of the last POI search, stored so that PoiShow can find the one picked by its
        /// Uid. It is null until a search has returned.
        /// </summary>
        List<PoiItem> searchResult = null;

        /// <summary>
        /// Copies the bundled custom_config.json asset to the root of public external storage and
        /// points the map's custom style at that copy, because the style path must be a file path.
        /// Any failure is logged and leaves the default style.
        /// </summary>
        public MapRenderer():base()
        {
            try {
                //设置地图的自定义样式
                String customStorageDir = Android.OS.Environment.GetExternalStoragePublicDirectory("").ToString();
                // The target is the top of the public external storage directory, so the file is
                // shared with other apps and overwritten on each construction.
                var configFile = customStorageDir + "/custom_config.json";

                // Creates an empty file first so the path exists. The asset content then replaces
                // it in full.
                if(!System.IO.File.Exists(configFile))
                {
                       System.IO.File.Create(configFile).Dispose();
                }

                using(var reader = new System.IO.StreamReader(Context.Assets.Open("custom_config.json")))
                {
                    var content = reader.ReadToEnd();
                    System.IO.File.WriteAllText(configFile,content);
                }

                // Both style settings are static on MapView, so they apply to map views created
                // after this point.
                MapView.SetCustomMapStylePath(configFile);
                MapView.SetMapCustomEnable(true);
            }catch(Exception e)
            {
                // No element is set yet while the renderer is being constructed.
                LogManager.UploadLog(new User(), LogLevel.Log_Level.ERROR, e.ToString());
            }
        }

        /// <summary>
        /// Removes from both the map and MarkerList every overlay whose stored type equals the
        /// given one, and leaves the others. For example, with list [gym, route, route],
        /// ClearMarkers(ROUTE) leaves [gym]. Failures are logged, and overlays already removed stay
        /// removed.
        /// </summary>
        void ClearMarkers(MarkerType type)
        {
			try
			{
                // Walks from the end so that removing item i does not shift the items still to be
                // visited.
                for (int i = MarkerList.Count - 1; i >= 0; i--)
				{
                    switch (type) {
                        case MarkerType.ROUTE:
                            // Remove() takes the overlay off the map. The list removal that
                            // follows drops this renderer's reference to it.
                            if (MarkerList[i].ExtraInfo.GetInt("type") == (int)MarkerType.ROUTE)
                            {
                                MarkerList[i].Remove();
                                MarkerList.Remove(MarkerList[i]);
                            }
                            break;
                        case MarkerType.GYM:
                            if (MarkerList[i].ExtraInfo.GetInt("type") == (int)MarkerType.GYM)
                            {
                                MarkerList[i].Remove();
                                MarkerList.Remove(MarkerList[i]);
                            }
                            break;
                        case MarkerType.POI:
							if (MarkerList[i].ExtraInfo.GetInt("type") == (int)MarkerType.POI)
							{
                                MarkerList[i].Remove();
                                MarkerList.Remove(MarkerList[i]);
							}
							break;
                    }
				}
			}catch(Exception e)
            {
                LogManager.UploadLog(this.Map.user, LogLevel.Log_Level.ERROR, e.ToString());
            }
        }

        /// <summary>
        /// Returns freshly fetched gyms only when the centre has moved more than 1000 m from the
        /// last fetched centre, or on the first call. Otherwise it returns null, and callers take
        /// null as "keep the current markers". A server or parse failure is logged and also returns
        /// null, leaving lastCenterPoint unchanged so the next fix tries again.
        /// </summary>
        List<Gym> GetGymNearby(LatLng centerPonit)
		{
			try
			{
				// For example, a fix 300 m from the last fetch returns null without a request,
				// while one 1200 m away fetches again.
				if (lastCenterPoint == null || DistanceUtil.GetDistance(centerPonit, lastCenterPoint) > 1000)
				{
                    GymList.Clear();
                    var _params = new Dictionary<string, string>();
					_params.Add("method", ((int)MethodType.GymManager_MethodType.GymManager_GetList).ToString());
					// The box is centre ± the offsets. A centre at (39.9, 116.38) sends longitudes
					// about 112.58 to 120.18 and latitudes about 37.4 to 42.4. The values are cast
					// to float before formatting.
					_params.Add("min_longtitude", ((float)centerPonit.Longitude - longtiOffset).ToString());
					_params.Add("max_longtitude", ((float)centerPonit.Longitude + longtiOffset).ToString());
					_params.Add("min_latitude", ((float)centerPonit.Latitude - latiOffset).ToString());
					_params.Add("max_latitude", ((float)centerPonit.Latitude + latiOffset).ToString());

                    // A synchronous server call on the calling thread. Its result is cast straight
                    // to List<Gym>.
                    GymList = (List<Gym>)GymManager.DoFunction(_params, MethodType.GymManager_MethodType.GymManager_GetList);

					// This is stored only after a successful fetch, so the 1000 m threshold is
					// measured from the last point that actually loaded gyms. A copy, because
					// OnReceiveLocation changes myLocation in place.
					lastCenterPoint = new LatLng(centerPonit.Latitude, centerPonit.Longitude);

					return GymList;
				}
				// Null means "no move large enough". DrawGymNearBy then leaves the existing gym
				// markers in place.
				return null;
			}catch(Exception e)
            {
                LogManager.UploadLog(this.Map.user, LogLevel.Log_Level.ERROR, e.ToString());
                return null;
            }
		}

        /// <summary>
        /// Releases what OnElementChanged set up: both searchers, the shared-event subscriptions,
        /// the marker and map click handlers and the location client. It then clears and destroys
        /// the native map view before the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                // The searchers are fields created once per renderer, so after this the renderer
                // cannot search again.
                routeSearcher.Dispose();

                poiSearcher.Dispose();

                EventController.GetInstance().PoiSearchClicked -= PoiSearchClicked;

                EventController.GetInstance().PoiShow -= PoiShow;

                EventController.GetInstance().RenderMap -= RenderMap;

                this.Map.MapEventHandler -= this.MapEventHandler;

                NativeMap.Map.MarkerClick -= OnMarkerClick;

                NativeMap.Map.MapClick -= OnMapClick;

                // Stops location updates before the map is destroyed, so no later
                // OnReceiveLocation calls touch a destroyed map.
                mLocationClient.Stop();

                mLocationClient.UnRegisterLocationListener(this); 

                NativeMap.Map.Clear();

                NativeMap.Map.SetOnMapLoadedCallback(null);

                NativeMap.OnDestroy();

            }

            base.Dispose(disposing);
        }

		/// <summary>
		/// Handles buttons on the Forms map page. The two price buttons set the mode for future
		/// markers and re-render the existing type-0 markers with the chosen price. Refresh leaves
		/// search mode, resets zoom to 15 and re-centres on the user.
		/// </summary>
		public void MapEventHandler(object sender, MapPageManageEventArgs e)
		{
			try
			{
				switch (e.EventType)
				{
					case MAP_PAGE_EVENTS.MONTH_PRICE_CLICK:
						// Stored so that gyms drawn later by DrawGymNearBy show the same price
						// kind.
						monthPrice = true;

						for (int i = MarkerList.Count - 1; i >= 0; i--)
                        {
                            // Only markers whose stored type is 0 are re-rendered. Route and POI
                            // overlays keep their icons.
                            if (MarkerList[i].ExtraInfo.GetInt("type") == 0)
                            {
								var view = View.Inflate(this.Context, Resource.Layout.map_maker, null);

								var img = view.FindViewById(Resource.Id.img) as ImageView;
								// Keeps the selection highlight: a checked marker is drawn with
								// the checked icon again.
								img.SetImageResource(MarkerList[i].ExtraInfo.GetBoolean("checked") ? Resource.Drawable.location_gym_ch : Resource.Drawable.location_gym);

								var title = view.FindViewById(Resource.Id.text) as TextView;
								var price = view.FindViewById(Resource.Id.price) as TextView;

								title.Text = MarkerList[i].ExtraInfo.GetString("name");
                                // The "price" entry is rewritten so that later re-renders by
                                // CheckGymMarker and SetGymMarkerTextVisible show the price just
                                // chosen.
                                MarkerList[i].ExtraInfo.PutString("price", MarkerList[i].ExtraInfo.GetString("month_price"));
								price.Text = MarkerList[i].ExtraInfo.GetString("month_price");
								// Keeps the zoom rule: if texts were hidden below zoom 12, the new
								// icon hides them as well.
								if (MarkerList[i].ExtraInfo.ContainsKey("textVisible") && !MarkerList[i].ExtraInfo.GetBoolean("textVisible"))
									title.Visibility = price.Visibility = ViewStates.Invisible;

								// The inflated view is turned into a bitmap descriptor. The old
								// icon descriptor is disposed before the new one is assigned.
								var descriptor = BitmapDescriptorFactory.FromView(view);
                                (MarkerList[i] as Marker).Icon.Dispose();
                                (MarkerList[i] as Marker).Icon = descriptor;
								
                            }
						}
						break;
					case MAP_PAGE_EVENTS.PER_PRICE_CLICK:
						// Same steps as the month case, but with the per-visit price.
						monthPrice = false;
						for (int i = MarkerList.Count - 1; i >= 0; i--)
						{
                            if (MarkerList[i].ExtraInfo.GetInt("type") == 0)
							{
								var view = View.Inflate(this.Context, Resource.Layout.map_maker, null);

								var img = view.FindViewById(Resource.Id.img) as ImageView;
								img.SetImageResource(MarkerList[i].ExtraInfo.GetBoolean("checked") ? Resource.Drawable.location_gym_ch : Resource.Drawable.location_gym);

								var title = view.FindViewById(Resource.Id.text) as TextView;
								var price = view.FindViewById(Resource.Id.price) as TextView;

								title.Text = MarkerList[i].ExtraInfo.GetString("name");
                                MarkerList[i].ExtraInfo.PutString("price", MarkerList[i].ExtraInfo.GetString("per_price"));
                                price.Text = MarkerList[i].ExtraInfo.GetString("per_price");
                                if (MarkerList[i].ExtraInfo.ContainsKey("textVisible") && !MarkerList[i].ExtraInfo.GetBoolean("textVisible"))
                                    title.Visibility = price.Visibility = ViewStates.Invisible;

								var descriptor = BitmapDescriptorFactory.FromView(view);

                                (MarkerList[i] as Marker).Icon.Dispose();
                                (MarkerList[i] as Marker).Icon = descriptor;
							}
						}
						break;
					case MAP_PAGE_EVENTS.REFRESH_CLICK:
						// With search mode off, the next location fix calls DrawGymNearBy around
						// the user again.
						isSearchMode = false;
                        // Zoom is set first, then the centre is animated. Zoom 15 keeps gym texts
                        // visible under the rule in OnMapStatusChangeFinish.
                        NativeMap.Map.SetMapStatus(MapStatusUpdateFactory.NewMapStatus(new MapStatus.Builder().Zoom(15).Build()));
						UpdateCenter(myLocation);
						break;

				}
			}catch(Exception er)
            {
                LogManager.UploadLog(this.Map.user, LogLevel.Log_Level.ERROR, er.ToString());
            }
		}

        /// <summary>
        /// Moves the map centre with an animation and keeps the current zoom.
        /// </summary>
        void UpdateCenter(LatLng center)
        {
			NativeMap.Map.AnimateMapStatus(MapStatusUpdateFactory.NewLatLng(center));
		}

        #region BaiduMap.IOnMapLoadedCallback
        /// <summary>
        /// Enables the custom style again once the map has loaded, so the style set in the
        /// constructor takes effect on this view.
        /// </summary>
        public void OnMapLoaded()
        {
            MapView.SetMapCustomEnable(true);
        }
         
        #endregion

        /// <summary>
        /// Changes of SearchKey are not passed on to the base renderer. Searching is started
        /// through the PoiSearchClicked event instead.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(BMap.SearchKeyProperty.PropertyName == e.PropertyName)
            {
                
            }else
            {
                base.OnElementPropertyChanged(sender, e);
            }
        }

        /// <summary>
        /// Hides or shows every child view of the native map view as the shared RenderMap event
        /// asks, and then hides the zoom controls again.
        /// </summary>
        public void RenderMap(object sender, MapRenderEventArgs arg)
        {
            try {
                // Only the child views change visibility. The MapView itself and its overlays stay
                // as they are.
                if(!arg.WillRender) {
                    for (int i = 0; i<Control.ChildCount; i++) {
                        Control.GetChildAt(i).Visibility = ViewStates.Invisible;
                    }
                } else {
                    for (int i = 0; i < Control.ChildCount; i++) {
                        Control.GetChildAt(i).Visibility = ViewStates.Visible;
                    }
                }

                // Re-applied after the children are made visible again, so the zoom buttons stay
                // hidden.
                NativeMap.ShowZoomControls(false);
            }catch(Exception e)
            {
                LogManager.UploadLog(this.Map.user, LogLevel.Log_Level.ERROR, e.ToString());
            }
        }

        /// <summary>
        /// Shows the POI the user picked from the last search results: it replaces any previous POI
        /// marker, adds a marker at the POI, centres on it and loads gyms around it. If no item's
        /// Uid matches, only the old POI marker is removed.
        /// </summary>
        public void PoiShow(object sender, PoiShowEventArgs arg)
        {
            try
            {
                // Only one POI marker exists at a time.
                ClearMarkers(MarkerType.POI);

                // searchResult is null until OnGetPoiResult has run. The loop then throws, and the
                // catch logs it.
                foreach (var poi in searchResult)
                {
                    if (poi.Uid.Equals(arg.Uid))
                    {
                        // Set before drawing, so location fixes stop replacing the gyms loaded
                        // around this POI.
                        isSearchMode = true;

                        var latLng = new LatLng(poi.Latitude, poi.Longtitude);
                        Bitmap bitmap = BitmapFactory.DecodeResource(Context.Resources, Droid.Resource.Drawable.dest_start);
                        BitmapDescriptor mBitmap = BitmapDescriptorFactory.FromBitmap(bitmap);

                        var bundle = new Bundle();
                        bundle.PutInt("type", (int)MarkerType.POI);

                        OverlayOptions option = new MarkerOptions()
                                .InvokePosition(latLng) 
                                .InvokeIcon(mBitmap)
                                .InvokeExtraInfo(bundle)
                                .InvokeTitle(poi.Name)
                                .InvokeAnimateType(MarkerOptions.MarkerAnimateType.Grow);

                        var overlay = (Marker)NativeMap.Map.AddOverlay(option);
                        MarkerList.Add(overlay);

                        // Reads the position back from the options that were just built, which is
                        // the same latLng.
                        UpdateCenter(((MarkerOptions)option).Position);

                        // Still subject to the 1000 m rule in GetGymNearby. A POI within 1000 m of
                        // the last fetched centre keeps the current gyms.
                        DrawGymNearBy(latLng);

                        break;
                    }
                }
            }catch(Exception e)
            {
                LogManager.UploadLog(this.Map.user, LogLevel.Log_Level.ERROR, e.ToString());
            }
        }

        /// <summary>
        /// Starts an asynchronous search for the typed keyword in one fixed city, asking for the
        /// first page of up to 50 results. The answer arrives in OnGetPoiResult.
        /// </summary>
        public void PoiSearchClicked(object sender, PoiSearchClickedEventArgs arg)
        {
            poiSearcher.SearchInCity(new PoiCitySearchOption()
                                 .City("北京")
                                 .Keyword(arg.SearchKey)
                                 .PageNum(0).PageCapacity(50));
        }

		/// <summary>
		/// Attaches the renderer to a Forms BMap. It creates the native MapView if needed, tears
		/// down the previous element's wiring when the element is replaced, and then wires the new
		/// element. The setup ends by creating and starting a new location client, which is why
		/// mLocationClient exists only after an element has been set.
		/// </summary>
		protected override void OnElementChanged(ElementChangedEventArgs<BMap> e)
		{
			base.OnElementChanged(e);

			// The first call has no control yet. Later calls reuse the control unless the old
			// element is torn down below.
			if (Control == null)
			{
				
				SetNativeControl(new MapView(Context));
            }

			// Unhooks every handler added for the old element so events no longer reach it. The
			// old map view is then destroyed and location updates stop.
			if (e.OldElement != null)
            {
                EventController.GetInstance().RenderMap -= RenderMap;
                EventController.GetInstance().PoiSearchClicked -= PoiSearchClicked;
                EventController.GetInstance().PoiShow -= PoiShow;
                routeSearcher.GetWalkingRouteResult -= GetWalkingRouteResult;
                routeSearcher.GetDrivingRouteResult -= GetDrivingRouteResult;
                e.OldElement.MapEventHandler -= this.MapEventHandler;

				NativeMap.Map.MarkerClick -= OnMarkerClick;

				NativeMap.Map.MapClick -= OnMapClick;

				NativeMap.Map.MapStatusChangeFinish -= OnMapStatusChangeFinish;

				var map = e.OldElement;
				// Unsubscribe
				var mapview = Control;
                // Clears the overlays from the native map. MarkerList is not emptied here.
                mapview.Map.Clear();

                mapview.Map.SetOnMapLoadedCallback(null);

                mapview.OnDestroy();

                // The client belongs to the old element's session. A new client is created in the
                // setup below.
                mLocationClient.Stop();
                mLocationClient.UnRegisterLocationListener(this);

                // The new element gets a map view of its own, not the destroyed one.
                if (e.NewElement != null)
                {
                    SetNativeControl(new MapView(Context));
                }

			}

            // Setup order matters: handlers are attached before the location client starts, so the
            // first fix finds the map and searchers already wired.
            if (e.NewElement != null)
            {
                MapView.SetMapCustomEnable(true);
 
                this.Map.MapEventHandler += MapEventHandler;

                NativeMap.ShowZoomControls(false);
                // Shows the location layer. OnReceiveLocation feeds it through SetMyLocationData.
                NativeMap.Map.MyLocationEnabled = true;
                NativeMap.Map.TrafficEnabled = false;

                NativeMap.Map.MarkerClick += OnMarkerClick; 

                NativeMap.Map.MapStatusChangeFinish += OnMapStatusChangeFinish;

				NativeMap.Map.MapClick += OnMapClick;

                //搜索监听
                poiSearcher.SetOnGetPoiSearchResultListener(this);

                // Route results are handled by the two methods in the route region, which draw
                // onto this map.
                routeSearcher.GetWalkingRouteResult += GetWalkingRouteResult;
                routeSearcher.GetDrivingRouteResult += GetDrivingRouteResult;

                // These three subscriptions are to a shared singleton. Dispose and an element
                // change remove them again.
                EventController.GetInstance().PoiSearchClicked += PoiSearchClicked;

                EventController.GetInstance().RenderMap += RenderMap;

				EventController.GetInstance().PoiShow += PoiShow;

                // Centres on the default myLocation at first. The first real fix re-centres,
                // because lastCenterPoint is still null then.
                UpdateCenter(myLocation);

				NativeMap.Map.SetMapStatus(MapStatusUpdateFactory.NewMapStatus(new MapStatus.Builder().Zoom(15).Build()));

				// The arrow bitmap replaces the default location icon in Normal mode, with
				// direction shown.
				Bitmap bitmap = BitmapFactory.DecodeResource(Context.Resources, Droid.Resource.Drawable.arrow);
				BitmapDescriptor mBitmap = BitmapDescriptorFactory.FromBitmap(bitmap);

				NativeMap.Map.SetMyLocationConfigeration(new MyLocationConfiguration(MyLocationConfiguration.LocationMode.Normal,
						true, mBitmap));

				// The client must exist before StartLocationService, which sets its options and
				// starts it.
				mLocationClient = new LocationClient(Context);
                mLocationClient.RegisterLocationListener(this);

                StartLocationService();

            }
		}

		/// <summary>
		/// Re-renders a marker icon with its name and price shown or hidden. It does nothing for a
		/// null marker or when the stored "textVisible" already equals the request, so repeated
		/// zoom events do not rebuild icons needlessly.
		/// </summary>
		void SetGymMarkerTextVisible(bool visible, Marker maker)
		{
			try
			{
				if (maker != null)
				{
                    // A marker without the key has never been toggled, so it is always rendered
                    // once.
                    if (maker.ExtraInfo.ContainsKey("textVisible") && maker.ExtraInfo.GetBoolean("textVisible") == visible)
                        return;
					var view = View.Inflate(this.Context, Resource.Layout.map_maker, null);

					var img = view.FindViewById(Resource.Id.img) as ImageView;

                    // Keeps the checked highlight while the texts change.
                    if (maker.ExtraInfo.GetBoolean("checked"))
						img.SetImageResource(Resource.Drawable.location_gym_ch);
					else
						img.SetImageResource(Resource.Drawable.location_gym);

					var title = view.FindViewById(Resource.Id.text) as TextView;
					var price = view.FindViewById(Resource.Id.price) as TextView;

                    // Recorded before rendering, so the early return above sees the new state next
                    // time.
                    maker.ExtraInfo.PutBoolean("textVisible", visible);

                    title.Text = maker.ExtraInfo.GetString("name");
                    price.Text = maker.ExtraInfo.GetString("price");

					if (visible)
					{
						title.Visibility = ViewStates.Visible;
						price.Visibility = ViewStates.Visible;
					}
					else
					{
						title.Visibility = ViewStates.Invisible;
						price.Visibility = ViewStates.Invisible;
					}

                    // The old descriptor is disposed first. A new one is made from the inflated
                    // view.
                    maker.Icon.Dispose();
					var descriptor = BitmapDescriptorFactory.FromView(view);
                    maker.Icon = descriptor;
				}
			}catch(Exception e)
            {
                LogManager.UploadLog(this.Map.user, LogLevel.Log_Level.ERROR, e.ToString());
            }
		}

		#region BaiduMap.IOnMapStatusChangeListener
		/// <summary>
		/// Applies the zoom rule to all type-0 markers: texts are hidden below zoom 12 and shown at
		/// 12 or above. For example, zoom 11.5 hides the name and price, and zoom 12 shows them.
		/// DrawGymNearBy also calls this directly after adding markers.
		/// </summary>
		public void OnMapStatusChangeFinish(object sender, BaiduMap.MapStatusChangeFinishEventArgs e)
		{
			try
			{
				for (int i = MarkerList.Count - 1; i >= 0; i--)
				{
					if (MarkerList[i].ExtraInfo.GetInt("type") == 0)
					{
                        // The status's zoom level is compared with 12.
                        if (e.P0.Zoom < 12)
                        {
                            SetGymMarkerTextVisible(false, MarkerList[i] as Marker);
                        }
                        else
                        {
                            SetGymMarkerTextVisible(true, MarkerList[i] as Marker);
                        }
                        
					}
				}
			}catch(Exception er)
            {
                LogManager.UploadLog(this.Map.user, LogLevel.Log_Level.ERROR, er.ToString());
            }

		}
		#endregion

		/// <summary>
		/// Turns a driving route line into overlay options. Each step gets a rotated node marker at
		/// its entrance, the last step gets a node marker at its exit, the start gets a start icon,
		/// and one polyline runs through all waypoints. Every option is tagged ROUTE so
		/// ClearMarkers(ROUTE) can remove it. Returns null for a null line or on failure.
		/// </summary>
		public List<OverlayOptions> GtOverlayOptions(DrivingRouteLine mRouteLine)
        {
            try
            {
                // Callers pass null straight into AddOverlays.
                if (mRouteLine == null)
                {
                    return null;
                }
                // The shared bundle without an index goes on the exit, start and polyline options.
                // Each entrance marker gets its own bundle with its step index.
                Bundle bundle = new Bundle();
                bundle.PutInt("type", (int)MarkerType.ROUTE);

                List<OverlayOptions> mOverlayOptionList = new List<OverlayOptions>();

                // Entrance and exit node markers are added only when the line has steps.
                if (mRouteLine.AllStep != null && mRouteLine.AllStep.Count > 0)
                {
                    foreach (DrivingRouteLine.DrivingStep step in mRouteLine.AllStep)
                    {
                        var b = new Bundle();
                        b.PutInt("type", (int)MarkerType.ROUTE);
                        b.PutInt("index", mRouteLine.AllStep.IndexOf(step));

                        // Rotation is 360 minus the step direction. For example, a step direction
                        // of 90 draws the node at 270.
                        if (step.Entrance != null)
                        {
                            mOverlayOptionList.Add(

                                                        new MarkerOptions()
                                                                              .InvokePosition(step.Entrance.Location)
                                                                              .Anchor(0.5f, 0.5f)
                                                                              .InvokeZIndex(10)
                                                                              .InvokeRotate(360 - step.Direction)
                                                                              .InvokeExtraInfo(b)
                                                                              .InvokeIcon(BitmapDescriptorFactory.FromAssetWithDpi("Icon_line_node.png")));
                        }

                        // IndexOf finds the step's position. Only the final step adds an exit
                        // marker.
                        if (mRouteLine.AllStep.IndexOf(step) == mRouteLine.AllStep.Count - 1 && step.Exit != null)
                        {
                            mOverlayOptionList.Add(

                                                new MarkerOptions()
                                                                      .InvokePosition(step.Exit.Location)
                                                                       .Anchor(0.5f, 0.5f)
                                                                       .InvokeExtraInfo(bundle)
                                                                       .InvokeZIndex(10)
                                                                       .InvokeIcon(BitmapDescriptorFactory.FromAssetWithDpi("Icon_line_node.png")));
                        }
                    }
                }
                // The start marker is added whether or not the line has steps.
                if (mRouteLine.Starting != null)
                {
                    mOverlayOptionList.Add(new MarkerOptions()
                            .InvokePosition(mRouteLine.Starting.Location)
                            .InvokeExtraInfo(bundle)
                            .InvokeIcon(BitmapDescriptorFactory.FromAssetWithDpi("Icon_start.png"))
                            .InvokeZIndex(10));
                }

                if (mRouteLine.AllStep != null && mRouteLine.AllStep.Count > 0)
                {

                    // Copied into a List so that steps can be read by index in the loop below.
                    List<DrivingRouteLine.DrivingStep> stepList = new List<DrivingRouteLine.DrivingStep>();
                    foreach (var step in mRouteLine.AllStep)
                    {
                        stepList.Add(step);
                    }

                    int num = stepList.Count;
                    List<LatLng> pointList = new List<LatLng>();

                    List<Java.Lang.Integer> textureIndexList = new List<Java.Lang.Integer>();
                    int pointListCount = 0;

                    // Joins the waypoints of all steps into one path.
                    for (int j = 0; j < num; j++)
                    {
                        if (j == num - 1)
                        {
                            pointList.AddRange(stepList[j].WayPoints);
                        }
                        else
                        {
                            // Consecutive steps share their joining point, so the last point of
                            // every step except the final one is dropped. For example, steps
                            // [a,b,c] and [c,d] give [a,b,c,d].
                            pointList.AddRange(stepList[j].WayPoints);
                            pointList.RemoveAt(pointList.Count - 1);
                        }

                        // Adds each step's segment count, its waypoint count minus one. The two
                        // steps above give 2 + 1 = 3.
                        pointListCount = pointListCount + stepList[j].WayPoints.Count - 1;
                        // Each step's traffic values are appended in order and become the
                        // polyline's texture indexes. They select textures from
                        // GetCustomTextureList.
                        if (stepList[j].GetTrafficList() != null
                                && stepList[j].GetTrafficList().Length != 0)
                        {

                            for (int i = 0; i < stepList[j].GetTrafficList().Length; i++)
                            {
                                textureIndexList.Add((Java.Lang.Integer)(Java.Lang.Object)stepList[j].GetTrafficList()[i]);
                            }

                        }
                    }

                    // The line is drawn as a textured, dotted line only when at least one traffic
                    // value was collected. Otherwise it is drawn as a plain solid green line.
                    bool addDottedLine = false;

                    if (textureIndexList != null && textureIndexList.Count > 0)
                    {
                        addDottedLine = true;
                    }

                    // Width 10 and z-index 0 keep the line under the node markers, which use
                    // z-index 10.
                    var polylineOptions = new PolylineOptions()
                            .InvokePoints(pointList)
                            .TextureIndex(textureIndexList)
                            .InvokeWidth(10)
                            .DottedLine(addDottedLine)
                            .Focus(true)
                            .InvokeExtraInfo(bundle)
                            .InvokeColor((int)Color.Argb(255, 0, 180, 85))
                            .InvokeZIndex(0);

                    // The custom textures are added only when texture indexes exist to select from
                    // them.
                    if (addDottedLine)
                    {
                        polylineOptions.InvokeCustomTextureList(GetCustomTextureList());
                    }
                    mOverlayOptionList.Add(polylineOptions);

                }
                return mOverlayOptionList;
            }catch(Exception e)
            {
                LogManager.UploadLog(this.Map.user, LogLevel.Log_Level.ERROR, e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Builds the walking-route overlays with the same markers, tagging and point joining as
        /// GtOverlayOptions. Walking steps add no traffic values, so the path is always drawn as a
        /// plain solid line.
        /// </summary>
        public List<OverlayOptions> GtWalkingOverlayOptions(WalkingRouteLine mRouteLine)
        {
            try
            {
                if (mRouteLine == null)
                {
                    return null;
                }
                Bundle bundle = new Bundle();
                bundle.PutInt("type", (int)MarkerType.ROUTE);
                List<OverlayOptions> mOverlayOptionList = new List<OverlayOptions>();

                // Node markers follow the driving rules: a rotated entrance marker per step and an
                // exit marker for the last step only.
                if (mRouteLine.AllStep != null && mRouteLine.AllStep.Count > 0)
                {
                    foreach (WalkingRouteLine.WalkingStep step in mRouteLine.AllStep)
                    {
                        var b = new Bundle();
                        b.PutInt("type", (int)MarkerType.ROUTE);
                        b.PutInt("index", mRouteLine.AllStep.IndexOf(step));

                        
                        if (step.Entrance != null)
                        {
                            mOverlayOptionList.Add(

                                                        new MarkerOptions()
                                                                              .InvokePosition(step.Entrance.Location)
                                                                              .Anchor(0.5f, 0.5f)
                                                                              .InvokeZIndex(10)
                                                                              .InvokeRotate(360 - step.Direction)
                                                                              .InvokeExtraInfo(b)
                                                                              .InvokeIcon(BitmapDescriptorFactory.FromAssetWithDpi("Icon_line_node.png")));
                        }

                        if (mRouteLine.AllStep.IndexOf(step) == mRouteLine.AllStep.Count - 1 && step.Exit != null)
                        {
                            mOverlayOptionList.Add(new MarkerOptions()
                                                                      .InvokePosition(step.Exit.Location)
                                                                       .Anchor(0.5f, 0.5f)
                                                                       .InvokeExtraInfo(bundle)
                                                                       .InvokeZIndex(10)
                                                                       .InvokeIcon(BitmapDescriptorFactory.FromAssetWithDpi("Icon_line_node.png")));
                        }
                    }
                }
                if (mRouteLine.Starting != null)
                {
                    mOverlayOptionList.Add(new MarkerOptions()
                            .InvokePosition(mRouteLine.Starting.Location)
                            .InvokeExtraInfo(bundle)
                            .InvokeIcon(BitmapDescriptorFactory.FromAssetWithDpi("Icon_start.png"))
                            .InvokeZIndex(10));
                }

                if (mRouteLine.AllStep != null && mRouteLine.AllStep.Count > 0)
                {

                    List<WalkingRouteLine.WalkingStep> stepList = new List<WalkingRouteLine.WalkingStep>();
                    foreach (var step in mRouteLine.AllStep)
                    {
                        stepList.Add(step);
                    }

                    int num = stepList.Count;
                    List<LatLng> pointList = new List<LatLng>();

                    // Nothing is added to this list in the walking version, so it stays empty.
                    List<Java.Lang.Integer> textureIndexList = new List<Java.Lang.Integer>();
                    int pointListCount = 0;

                    for (int j = 0; j < num; j++)
                    {
                        if (j == num - 1)
                        {
                            pointList.AddRange(stepList[j].WayPoints);
                        }
                        else
                        {
                            pointList.AddRange(stepList[j].WayPoints);
                            pointList.RemoveAt(pointList.Count - 1);
                        }

                        pointListCount = pointListCount + stepList[j].WayPoints.Count - 1;
                    }

                    // With the empty index list this stays false, and no custom texture list is
                    // attached.
                    bool addDottedLine = false;

                    if (textureIndexList != null && textureIndexList.Count > 0)
                    {
                        addDottedLine = true;
                    }

                    var polylineOptions = new PolylineOptions()
                            .InvokePoints(pointList)
                            .TextureIndex(textureIndexList)
                            .InvokeWidth(10)
                            .DottedLine(addDottedLine)
                            .Focus(true)
                            .InvokeExtraInfo(bundle)
                            .InvokeColor((int)Color.Argb(255, 0, 180, 85))
                            .InvokeZIndex(0);

                    if (addDottedLine)
                    {
                        polylineOptions.InvokeCustomTextureList(GetCustomTextureList());
                    }
                    mOverlayOptionList.Add(polylineOptions);

                }
                return mOverlayOptionList;
            }catch(Exception e)
            {
                LogManager.UploadLog(this.Map.user, LogLevel.Log_Level.ERROR, e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Returns five route textures in a fixed order. The traffic values on a driving polyline
        /// are positions in this list, so reordering it changes which texture each value selects.
        /// </summary>
        public List<BitmapDescriptor> GetCustomTextureList()
        {
            List<BitmapDescriptor> customTextureList = new List<BitmapDescriptor>();
            customTextureList.Add(BitmapDescriptorFactory.FromAsset("Icon_road_blue_arrow.png"));
            customTextureList.Add(BitmapDescriptorFactory.FromAsset("Icon_road_green_arrow.png"));
            customTextureList.Add(BitmapDescriptorFactory.FromAsset("Icon_road_yellow_arrow.png"));
            customTextureList.Add(BitmapDescriptorFactory.FromAsset("Icon_road_red_arrow.png"));
            customTextureList.Add(BitmapDescriptorFactory.FromAsset("Icon_road_nofocus.png"));
            return customTextureList;
        }

        #region IOnGetRoutePlanResultListener
        /// <summary>
        /// Handles a walking-route answer, which comes from a marker click. The first line's
        /// distance and its duration divided by 60 are sent to the page, for example 900 becomes
        /// 15. The route is redrawn only while a gym is selected and on every tenth counted result.
        /// </summary>
        public void GetWalkingRouteResult(object sender, GetWalkingRouteResultEventArgs eventArg)
        {
            try
            {
                var result = eventArg.P0;

                IList<WalkingRouteLine> lines = result.RouteLines;

                // An empty answer neither updates the page nor advances the counter.
                if(lines.Count > 0)
                {
                    // Only walking results update these figures.
                    EventController.GetInstance().FireRouteUpdate(this, new RouteUpdateEventArgs(lines[0].Distance, lines[0].Duration / 60));
                    // The counter is shared with driving results, so walking and driving answers
                    // together decide which call redraws.
                    if (selGymMarker != null && routeCalcCount % 10 == 0)
                    {
                        ClearMarkers(MarkerType.ROUTE);

                        List<OverlayOptions> mOverlayOptionList = GtWalkingOverlayOptions(lines[0]);


                        var newOverlays = NativeMap.Map.AddOverlays(mOverlayOptionList);

                        MarkerList.AddRange(newOverlays);
                    }
                    // Advanced on every non-empty answer, drawn or not.
                    routeCalcCount++;
                }
                return;
            }catch(Exception e)
            {
                string err = e.Message;
                LogManager.UploadLog(this.Map.user, LogLevel.Log_Level.ERROR, e.ToString());
                return;
            }
        }

        /// <summary>
        /// Handles the driving-route answers requested from OnReceiveLocation. It replaces the
        /// drawn route by the same every-tenth rule as walking but sends no figures to the page.
        /// </summary>
        public void GetDrivingRouteResult(object sender, GetDrivingRouteResultEventArgs eventArg)
        {
            try
            {
                var result = eventArg.P0;

                IList<DrivingRouteLine> lines = result.RouteLines;

                if(lines.Count > 0)
                {
                    // Only the route is redrawn; the page's figures stay the walking ones.
                    if (selGymMarker != null && routeCalcCount % 10 == 0)
                    {
                        ClearMarkers(MarkerType.ROUTE);

                        List<OverlayOptions> mOverlayOptionList = GtOverlayOptions(lines[0]);


                        var newOverlays = NativeMap.Map.AddOverlays(mOverlayOptionList);

                        MarkerList.AddRange(newOverlays);
                    }
                    routeCalcCount++;
                }

            }catch(Exception e)
            {
                string err = e.Message;
                LogManager.UploadLog(this.Map.user, LogLevel.Log_Level.ERROR, e.ToString());
                return;
            }
        }
        #endregion


        /// <summary>
        /// Sets or clears a marker's checked state and re-renders its icon with the checked or
        /// normal image. It keeps the stored price and the current text visibility. A null marker
        /// is ignored, so callers can pass the previous selection even when there is none.
        /// </summary>
        void CheckGymMarker(bool check, Marker maker)
		{
			try
			{
				if (maker != null)
				{
					var view = View.Inflate(this.Context, Resource.Layout.map_maker, null);

					var img = view.FindViewById(Resource.Id.img) as ImageView;

					if (check)
						img.SetImageResource(Resource.Drawable.location_gym_ch);
					else
						img.SetImageResource(Resource.Drawable.location_gym);

                    // Stored so that price switches and zoom changes re-render the marker with the
                    // same highlight.
                    maker.ExtraInfo.PutBoolean("checked", check);
                    var title = view.FindViewById(Resource.Id.text) as TextView;
					var price = view.FindViewById(Resource.Id.price) as TextView;

                    title.Text = maker.ExtraInfo.GetString("name");
                    price.Text = maker.ExtraInfo.GetString("price");
                    // A marker never toggled by the zoom rule has no key and shows its texts.
                    if (maker.ExtraInfo.ContainsKey("textVisible") && !maker.ExtraInfo.GetBoolean("textVisible"))
                        title.Visibility = price.Visibility = ViewStates.Invisible;

                    // Releases the old icon before creating its replacement from the new view.
                    maker.Icon.Dispose();
                    var descriptor = BitmapDescriptorFactory.FromView(view);
                    maker.Icon = descriptor;
				}
			}catch(Exception e)
            {
                LogManager.UploadLog(this.Map.user, LogLevel.Log_Level.ERROR, e.ToString());
            }
		}

		/// <summary>
		/// Any tap on the map clears the selection: the old marker is unchecked, the route is
		/// removed, the page is told nothing is checked, and route searches stop because
		/// selGymMarker becomes null.
		/// </summary>
		void OnMapClick(object sender, BaiduMap.MapClickEventArgs e)
		{
			// Runs before selGymMarker is reset, so the old marker is still known here.
			CheckGymMarker(false, selGymMarker as Marker);

            ClearMarkers(MarkerType.ROUTE);

            // An empty key goes with false to signal that nothing is selected.
            EventController.GetInstance().FireMarkerCheck(this, new MarkerCheckEventArgs(false, string.Empty));

            selGymMarker = null;

            // Reset so that the first route after the next selection draws immediately.
            routeCalcCount = 0;
		}

		/// <summary>
		/// Selecting a marker with stored type 0 unchecks the previous one, checks this one and
		/// requests a walking route from the current location. It then tells the page the marker's
		/// ukey. Taps on other markers do nothing.
		/// </summary>
		void OnMarkerClick(object sender, BaiduMap.MarkerClickEventArgs e)
		{
			try
			{
				// POI and route markers carry other type values and are ignored here.
				if (e.P0.ExtraInfo.GetInt("type") == 0)
				{
					// A count of 0 makes the first route result for this selection draw.
					routeCalcCount = 0;
					CheckGymMarker(false, selGymMarker as Marker);
					CheckGymMarker(true, e.P0);

					selGymMarker = e.P0;

					// Starts from myLocation, which is the default point if no fix has arrived
					// yet.
					PlanNode stMn = PlanNode.WithLocation(myLocation);
					PlanNode enMn = PlanNode.WithLocation(e.P0.Position);

					// Asynchronous. The answer reaches GetWalkingRouteResult.
					routeSearcher.WalkingSearch((new WalkingRoutePlanOption())
													.From(stMn).To(enMn));

					// The page gets the gym's ukey, as stored by DrawGymNearBy.
					EventController.GetInstance().FireMarkerCheck(this, new MarkerCheckEventArgs(true,e.P0.ExtraInfo.GetString("ukey")));
				}
			}catch(Exception er)
            {
                string s = er.Message;
                LogManager.UploadLog(this.Map.user, LogLevel.Log_Level.ERROR, er.ToString());
            }
		}

		#region 定位
		/// <summary>
		/// Configures the client for high-accuracy fixes in bd09ll coordinates, with GPS on and
		/// address, description and POI details requested, and then starts it. Fixes arrive in
		/// OnReceiveLocation.
		/// </summary>
		private void StartLocationService()
        {
			LocationClientOption option = new LocationClientOption();
			option.SetLocationMode(LocationClientOption.LocationMode.HightAccuracy);
			// Fixes come in bd09ll, the coordinate type the map and route searches are fed
			// directly.
			option.CoorType = "bd09ll";
			// The scan span is in milliseconds, so fixes repeat about once a second.
			int span = 1000;
			option.ScanSpan = span;
			option.SetIsNeedAddress(true);
			option.OpenGps = true;
			option.LocationNotify = true;
			option.SetIsNeedLocationDescribe(true);
			option.SetIsNeedLocationPoiList(true);
			option.SetIgnoreKillProcess(false);
			option.SetIgnoreCacheException(false);
			
            option.EnableSimulateGps = false;
			mLocationClient.LocOption = option;

			// mLocationClient must already be set, which OnElementChanged does just before calling
			// here.
			mLocationClient.Start();
		}

        #region IOnGetPoiDetailSearchResultListener
        /// <summary>
        /// Detail and indoor results are only written to the console. No detail or indoor search is
        /// started here.
        /// </summary>
        public void OnGetPoiDetailResult(PoiDetailResult p0)
        {
            Console.WriteLine(p0.Address);
        }
		#endregion

		#region IOnGetPoiIndoorResult
        public void OnGetPoiIndoorResult(PoiIndoorResult p0)
        {
            Console.WriteLine(p0.PoiNum);
        }
		#endregion

		#region IOnGetPoiResult
        /// <summary>
        /// Converts the SDK's POI list into PoiItem objects, stores them for PoiShow and sends them
        /// to the page.
        /// </summary>
        public void OnGetPoiResult(PoiResult p0)
        {
            try {
                // A null list (nothing found) raises an empty result.
                var lst = p0.AllPoi;
                if(lst == null) {
                    lst = new List<PoiInfo>();
                }
                List<PoiItem> itemList = new List<PoiItem>();

                // Coordinates are narrowed from double to float when copied.
                foreach(var a in lst) {
                    var item = new PoiItem();

                    item.Address = a.Address;
                    item.City = a.City;
                    item.Latitude = (float)a.Location.Latitude;
                    item.Longtitude = (float)a.Location.Longitude;
                    item.Name = a.Name;
                    item.PhoneNum = a.PhoneNum;
                    item.PostCode = a.PostCode;
                    item.Uid = a.Uid;

                    itemList.Add(item);
                }

                // Stored before the event fires, so a pick made while handling the event can
                // already find its Uid.
                searchResult = itemList;

                EventController.GetInstance().FirePoiSearchResult(this, new PoiSearchResultEventArgs(itemList));
            }catch(Exception e)
            {
                LogManager.UploadLog(this.Map.user, LogLevel.Log_Level.ERROR, e.ToString());
            }
        }
		#endregion

		#region IBDLocationListener
        /// <summary>
        /// Part of the location listener interface. Hotspot messages are ignored.
        /// </summary>
        public void OnConnectHotSpotMessage(string p0, int p1)
        {
            
        }
		#endregion

		/// <summary>
		/// Replaces the gym markers with those from GetGymNearby when it returns a list. It keeps
		/// them as they are when it returns null, because the centre moved less than 1000 m or the
		/// fetch failed. New markers use the current price mode and then get the zoom rule applied.
		/// </summary>
		void DrawGymNearBy(LatLng centerPonit)
		{
			try
			{
				var list = GetGymNearby(centerPonit);
				// An empty list still clears the old gyms and leaves none drawn.
				if (list != null)
				{
                    ClearMarkers(MarkerType.GYM);

					foreach (var g in list)
					{
						// Gym coordinates arrive as strings and are parsed as float. A malformed
						// value throws and ends the loop, and the catch logs it.
						var pt = new LatLng(float.Parse(g.latitude), float.Parse(g.longtitude));

						var view = View.Inflate(this.Context, Resource.Layout.map_maker, null);

						var img = view.FindViewById(Resource.Id.img) as ImageView;
						img.SetImageResource(Resource.Drawable.location_gym);
						var title = view.FindViewById(Resource.Id.text) as TextView;
						var price = view.FindViewById(Resource.Id.price) as TextView;

                        title.Text = g.name;
                        // The price suffix depends on monthPrice. Both variants are stored below
                        // so a later switch can change the text without a new fetch.
                        price.Text = monthPrice ? g.month_price + "元/月" : g.per_price + "元/次";
						var descriptor = BitmapDescriptorFactory.FromView(view);

						// These entries are what later handlers read: "type" for clearing, "name"
						// and "price" for re-rendering, "ukey" for the page, and both price
						// variants for the switch.
						var extraInfo = new Bundle();
						extraInfo.PutInt("type", (int)MarkerType.GYM);
						extraInfo.PutString("name", g.name);
						extraInfo.PutString("ukey", g.ukey);
                        extraInfo.PutString("rank", g.rank);
                        extraInfo.PutString("month_price",g.month_price+ "元/月");
                        extraInfo.PutString("price", price.Text);
                        extraInfo.PutString("per_price", g.per_price + "元/次");

                        // Perspective scales the marker with map tilt. Grow animates it as it is
                        // added.
                        OverlayOptions option = new MarkerOptions()
                                .InvokePosition(pt)
                                .InvokeIcon(descriptor)
                                .Perspective(true)
                                .InvokeExtraInfo(extraInfo)
                                .InvokeAnimateType(MarkerOptions.MarkerAnimateType.Grow);
                        
                       
						var gymMarker = NativeMap.Map.AddOverlay(option);
						MarkerList.Add(gymMarker);
					}
					// The new markers follow the zoom rule (texts hidden below 12).
					OnMapStatusChangeFinish(this, new BaiduMap.MapStatusChangeFinishEventArgs(NativeMap.Map.MapStatus));
				}
			}catch(Exception e)
            {
                LogManager.UploadLog(this.Map.user, LogLevel.Log_Level.ERROR, e.ToString());
            }
		}

        /// <summary>
        /// Handles each fix, about once a second. For GPS, network and offline fixes it moves the
        /// location layer and myLocation, re-centres until gyms have loaded, reloads gyms unless a
        /// POI is shown, and asks for a driving route to the selected gym when the wall-clock
        /// second is a multiple of 6. Error fix types are ignored.
        /// </summary>
        public void OnReceiveLocation(BDLocation location)
        {
		try
		{

			// Only the three successful fix types below change anything.
			var errCode = location.LocType;
			switch (errCode)
			{
				case BDLocation.TypeGpsLocation:
				case BDLocation.TypeNetWorkLocation:
				case BDLocation.TypeOffLineLocation:
					var myLocationData = new MyLocationData.Builder()
							.Accuracy(location.Radius)
							// 此处设置开发者获取到的方向信息，顺时针0-360
							.Direction(location.Direction).Latitude(location.Latitude)
							.Longitude(location.Longitude).Build();

					// The reported radius is used to build the data and is then overridden with 0.
					myLocationData.Accuracy = 0f;
					NativeMap.Map.SetMyLocationData(myLocationData);
							
					// Updates the shared object in place. GetGymNearby stores its own copy for
					// this reason.
					myLocation.Longitude = location.Longitude;
					myLocation.Latitude = location.Latitude;
					// Until the first gym fetch succeeds, every fix re-centres the map on the
					// user.
					if (lastCenterPoint == null)
					{
						UpdateCenter(myLocation);
					}
					// In search mode the gyms around the shown POI stay, and fixes do not reload
					// around the user.
					if (!isSearchMode)
					{
						DrawGymNearBy(myLocation);
					}
					// No route search is made without a selected gym.
					if (selGymMarker != null)
					{
                        // With one fix per second this runs on fixes whose second is 0, 6, 12 and
                        // so on, about every 6 seconds. Skipped seconds make it rarer.
                        if(DateTime.Now.Second % 6 == 0)
                        {
                            PlanNode stMn = PlanNode.WithLocation(myLocation);
                            PlanNode enMn = PlanNode.WithLocation((selGymMarker as Marker).Position);

                            routeSearcher.DrivingSearch((new DrivingRoutePlanOption())
                                                            .From(stMn).To(enMn));
                        }

					}
					break;
				// These fix types are ignored, so the map keeps its last good location.
				case BDLocation.TypeServerError:
				case BDLocation.TypeNetWorkException:
				case BDLocation.TypeCriteriaException:
					break;
			}
		}catch(Exception e)
            {
                LogManager.UploadLog(this.Map.user, LogLevel.Log_Level.ERROR, e.ToString());
            }
        }
        #endregion

    }
}
