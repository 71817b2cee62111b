/*
 * Shows a Google map with a pin for the user's position, one pin per parking building loaded from
 * the server, and an info panel for the building whose pin is tapped. Location updates and GPS
 * toggles from the shared location service go through UpdateView and SetLocations. These choose
 * between the map, the no-location view and the offline view, and move the camera while
 * auto-follow is on. Buildings load on a background task once a login token exists; without one,
 * the page waits for the login-done message and retries. Tapping a building pin posts a request
 * for its parking lots and fills the panel on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeMapPage : ContentPage
    {        
        /// <summary>
        /// Holds TTLocationService.Instance, the same instance that other methods here read
        /// directly.
        /// </summary>
        private readonly TTLocationService locationService = TTLocationService.Instance;
        /// <summary>
        /// When true, SetLocations recenters the camera on each location update. Map gestures and
        /// building-pin taps clear it; UpdateView, TurnOnGPS and the location button set it again.
        /// </summary>
        private bool shouldAutoFocus = true;
        
        /// <summary>
        /// True while this page's tab is current. Map_OnLocationUpdate ignores updates when it is
        /// false, and it decides whether camera moves are animated or instant.
        /// </summary>
        private bool isUserViewing;

        /// <summary>
        /// Lets only one building fetch run at a time. It is set before the background task starts
        /// and cleared after its try/catch, so a failed fetch does not block later ones.
        /// </summary>
        private bool IsGettingBuildingInfo;
        /// <summary>
        /// Set by the first CameraIdled event. Until then UpdateView does not place the location,
        /// and MapDisplay_CameraIdled does it instead.
        /// </summary>
        private bool isMapReady;

        /// <summary>
        /// The last building list from the server. Each successful fetch replaces it whole. It is
        /// searched by id and by exact latitude and longitude strings.
        /// </summary>
        private List<BuildingReturnObj> parkingBuildingData;
        /// <summary>
        /// Parking lots from the last building-info response. They are also attached to that
        /// building object.
        /// </summary>
        private List<BuildingParkingLotObj> parkingListInfo;
        private BuildingReturnObj parkingBuildingDataID;
        private BuildingParkingLotObj parkingInfo;
        private int buildingId;

        /// <summary>
        /// Created on the first non-null location. Its position and address are bound to
        /// CurrentPosition and CurrentAddress, so later updates move it without creating it again.
        /// SetupMapPins leaves this pin in place when it replaces the building pins.
        /// </summary>
        private Pin LatestPositionPin;
        /// <summary>
        /// The building pin that currently shows the red icon. It is set back to gray when another
        /// pin is tapped, when the user's own pin is tapped, or when the page disappears.
        /// </summary>
        private Pin previousClickedPin;

        private Position _CurrentPosition;
        /// <summary>
        /// Raises a change notification so the bound position of LatestPositionPin follows each
        /// assignment.
        /// </summary>
        public Position CurrentPosition
        {
            get => _CurrentPosition;
            set { _CurrentPosition = value; OnPropertyChanged("CurrentPosition"); }
        }
        private string _CurrentAddress;
        /// <summary>
        /// Text of the form "lat , long" that is bound to the user's pin address.
        /// MapDisplay_PinClicked compares pin addresses against this value to recognise the user's
        /// pin.
        /// </summary>
        public string CurrentAddress 
        {
            get => _CurrentAddress;
            set { _CurrentAddress = value; OnPropertyChanged("CurrentAddress"); }
        }

        private BuildingReturnObj _sBuilding;
        /// <summary>
        /// The building shown in the info panel, with change notification. A pin tap sets it, and a
        /// data reload refreshes it while the panel is visible.
        /// </summary>
        public BuildingReturnObj sBuilding
        {
            get => _sBuilding;
            set { _sBuilding = value; OnPropertyChanged("sBuilding"); }
        }
        public HomeMapPage()
        {
            InitializeComponent();
            GridMain.InitLoader();
            SetupPage();
            
            // The handler unsubscribes itself, so only the first idle event marks the map ready.
            MapDisplay.CameraIdled += MapDisplay_CameraIdled;
            if (Device.RuntimePlatform == "iOS")
            {
                // On iOS the building fetch is also triggered by the login-done message, once a
                // token has been obtained.
                MessagingCenter.Subscribe<App, bool>("HomeMapPage", Constant.Constants.APP_DONELOGIN_MSG, OnLogInTokenObtained);
            }

        }

        /// <summary>
        /// UpdateView attaches this handler when another tab is current. Once the tab holding this
        /// page becomes current, it marks the page as viewed and detaches itself.
        /// </summary>
        void MainTabbedPage_CurrentPageChanged(object sender, EventArgs e)
        {
            
            if (App.Instance.mainTabbedPage.CurrentPage == Parent)
            {
                isUserViewing = true;
                App.Instance.mainTabbedPage.CurrentPageChanged -= MainTabbedPage_CurrentPageChanged;
                CommonService.ChangeStatusItemColor(false);
            }
        }

        /// <summary>
        /// The first camera idle is taken as the map being usable. The known location is placed at
        /// that point; SetLocations ignores a null location.
        /// </summary>
        void MapDisplay_CameraIdled(object sender, CameraIdledEventArgs e)
        {
            MapDisplay.CameraIdled -= MapDisplay_CameraIdled;
            isMapReady = true;
            SetLocations(TTLocationService.Instance.CurrentLocation);
        }
        /// <summary>
        /// In offline mode only the offline grid is shown. Otherwise buildings are fetched and
        /// UpdateView decides whether the map grid or the no-location grid becomes visible.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (App.IsOfflineMode)
            {
                GridOfflineView.IsVisible = true;
                GridMapView.IsVisible = false;
            }
            else
            {
                GridOfflineView.IsVisible = false;
                GetParkingBuildingData();
                UpdateView();
            }
        }
        /// <summary>
        /// Resets the selection state: hides the panel, clears the selected pin and turns the red
        /// pin gray. Clearing isUserViewing stops location updates from moving the camera while the
        /// page is hidden.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            StackLocationInfo.IsVisible = false;
            MapDisplay.SelectedPin = null;
            if (previousClickedPin != null) 
            {
                previousClickedPin.Icon = BitmapDescriptorFactory.FromBundle("gray_pin");
                previousClickedPin = null;
            }
            isUserViewing = false;
        }
        /// <summary>
        /// One-shot handler. It unsubscribes before fetching, so each login message triggers at
        /// most one fetch per subscription.
        /// </summary>
        private void OnLogInTokenObtained(App page, bool message)
        {
            MessagingCenter.Unsubscribe<App, bool>("HomeMapPage", Constant.Constants.APP_DONELOGIN_MSG);
            GetParkingBuildingData();
        }
        /// <summary>
        /// Called once from the constructor. It binds the permission and GPS labels to resource
        /// keys, enables zoom gestures, hooks camera and location-service events and starts
        /// location updates.
        /// </summary>
        private void SetupPage()
        {
            
            lblLocationRequired.SetBinding(Label.TextProperty, new Binding("[aicb_loc_desc_accessrequired]", source: ResourceLoader.Instance));
            lblTurnOnGPS.SetBinding(Label.TextProperty, new Binding("[aicb_loc_desc_turnongps]", source: ResourceLoader.Instance));
            MapDisplay.UiSettings.ZoomGesturesEnabled = true;
            MapDisplay.CameraMoveStarted += MapDisplay_CameraMoveStarted;
            TTLocationService.Instance.OnGPSToggled += GPS_OnToggled;
            TTLocationService.Instance.OnLocationUpdate += Map_OnLocationUpdate;
            TTLocationService.Instance.StartLocationUpdate();
        }
        /// <summary>
        /// Shows the map only when location permission is Allowed and GPS is on; otherwise it shows
        /// the no-location view. The status item colour is passed false for the map and true for
        /// the no-location view. Exceptions are only written to the console.
        /// </summary>
        public void UpdateView()
        {
            try
            {
                var appLocatonPermission = CommonService.GetAppPermission(AppPermission.Location);
                if (appLocatonPermission == sPermissionStatus.Allowed && locationService.IsGPSEnable)
                {
                    GridMapView.IsVisible = true;
                    GridNoLocationView.IsVisible = false;
                    shouldAutoFocus = true;

                    if (App.Instance.mainTabbedPage.CurrentPage == Parent)
                    {
                        isUserViewing = true;
                        CommonService.ChangeStatusItemColor(false);
                    }
                    else
                    {
                        // Marking the page as viewed is deferred until the tab switches here,
                        // through MainTabbedPage_CurrentPageChanged.
                        App.Instance.mainTabbedPage.CurrentPageChanged += MainTabbedPage_CurrentPageChanged;
                    }
                    TTLocationService.Instance.StartLocationUpdate();
                    // Before the map is ready, MapDisplay_CameraIdled places the location instead.
                    if (isMapReady && TTLocationService.Instance.CurrentLocation != null)
                    {
                        SetLocations(TTLocationService.Instance.CurrentLocation);
                    }
                }
                else
                {
                    if (App.Instance.mainTabbedPage.CurrentPage == Parent)
                    {
                        CommonService.ChangeStatusItemColor(true);
                    }
                    GridNoLocationView.IsVisible = true;
                    GridMapView.IsVisible = false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }
        }
        /// <summary>
        /// The toggle event is not assumed to arrive on the main thread, so the view update is
        /// marshalled to it.
        /// </summary>
        void GPS_OnToggled(object sender, bool e)
        {
            Device.BeginInvokeOnMainThread(() => {
                UpdateView();
            });
        }
        /// <summary>
        /// Updates are dropped while the page is not being viewed. AutoFocus, WifiBtn_Clicked and
        /// the first camera idle place the location later.
        /// </summary>
        void Map_OnLocationUpdate(object sender, Location e)
        {
            if (isUserViewing)
            {
                SetLocations(e);
            }
        }
        /// <summary>
        /// Runs as async void, so callers do not wait for it. A null location is ignored. The first
        /// call creates the user's pin and zooms to level 13. Later calls only change the bound
        /// properties, and they move the camera only while shouldAutoFocus is true.
        /// </summary>
        public async void SetLocations(Location locations)
        {
            if (locations != null)
            {
                CurrentPosition = new Position(locations.Latitude, locations.Longitude);
                // The coordinates are formatted with the current culture; for example, 13.75 and
                // 100.5 give "13.75 , 100.5" under an invariant-style culture.
                CurrentAddress = locations.Latitude.ToString() + " , " + locations.Longitude.ToString();
                if(LatestPositionPin == null)
                {
                    //set pin in first time
                    LatestPositionPin = new Pin
                    {
                        Type = PinType.SavedPin
                    };
                    LatestPositionPin.SetBinding(Pin.LabelProperty, new Binding("[current_location]", source: ResourceLoader.Instance));
                    // These bindings mean later assignments to CurrentPosition and CurrentAddress
                    // update the existing pin without re-adding it.
                    LatestPositionPin.SetBinding(Pin.PositionProperty, new Binding("CurrentPosition", source: this));
                    LatestPositionPin.SetBinding(Pin.AddressProperty, new Binding("CurrentAddress", source: this));
                    
                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        MapDisplay.Pins.Add(LatestPositionPin);
                        MapDisplay.MoveCamera(CameraUpdateFactory.NewPositionZoom(CurrentPosition, 13));
                    });
                }
                else
                {
                    //follow the user location when it changes
                    if (shouldAutoFocus)
                    {
                        // Animates when the page is visible and jumps otherwise. It also selects
                        // the user's pin each time the camera follows.
                        await Device.InvokeOnMainThreadAsync(() =>
                        {
                            if (isUserViewing)
                            {
                                MapDisplay.AnimateCamera(CameraUpdateFactory.NewPosition(CurrentPosition));
                            }
                            else
                            {
                                MapDisplay.MoveCamera(CameraUpdateFactory.NewPosition(CurrentPosition));
                            }
                            MapDisplay.SelectedPin = LatestPositionPin;
                        });
                    }
                }
            }
        }
        /// <summary>
        /// Only user gestures stop auto-follow and hide the panel. Camera moves made by
        /// SetLocations do not.
        /// </summary>
        void MapDisplay_CameraMoveStarted(object sender, CameraMoveStartedEventArgs e)
        {
            if (e.IsGesture)
            {
                StackLocationInfo.IsVisible = false;
                shouldAutoFocus = false;
            }
        }

        /// <summary>
        /// When offline or without a token, it unsubscribes and then subscribes again, so only one
        /// login-message subscription exists. OnLogInTokenObtained then calls back here.
        /// </summary>
        private void GetParkingBuildingData()
        {
            if (App.IsOfflineMode || SettingInfo.token == null)
            {
                MessagingCenter.Unsubscribe<App, bool>("HomeMapPage", Constant.Constants.APP_DONELOGIN_MSG);
                MessagingCenter.Subscribe<App, bool>("HomeMapPage", Constant.Constants.APP_DONELOGIN_MSG, OnLogInTokenObtained);
                return;
            }
            if (IsGettingBuildingInfo)
            {
                return;
            }


            IsGettingBuildingInfo = true;
            // The fetch runs on the thread pool. Changes to the map and list view are marshalled
            // to the main thread.
            _ = Task.Run(async () => {
                try
                {
                    HttpResponseObj resultResponseObj = await TTHttp.Instance.GET(TTHttpURL.urlGetBuilding, true);
                    // Only code 0 is treated as success; any other code leaves the building list
                    // unchanged.
                    if (resultResponseObj.Code == 0)
                    {
                        var strHTML = resultResponseObj.JsonData.ToString();
                        var oldParkingBuildingData = parkingBuildingData;
                        // NullValueHandling.Ignore leaves properties at their defaults wherever
                        // the JSON holds null.
                        parkingBuildingData = JsonConvert.DeserializeObject<List<BuildingReturnObj>>(strHTML, new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore
                        });
                        // Pins are rebuilt only when the set of ids changes. For example, old ids
                        // {1,2} and new ids {2,3} set hasNew because 3 is new; {1,2} against {2,1}
                        // does not, so other field changes on the same ids keep the old pins. The
                        // first load, when the old list is null, always builds them.
                        if (oldParkingBuildingData != null && parkingBuildingData != null)
                        {
                            var hasNew = parkingBuildingData.Any(n => !oldParkingBuildingData.Any(x => x.id == n.id));
                            foreach (var building in oldParkingBuildingData)
                            {
                                if (!parkingBuildingData.Any(x => x.id == building.id))
                                {
                                    hasNew = true;
                                    break;
                                }
                            }
                            if (hasNew)
                            {
                                await SetupMapPins();
                            }
                        }
                        else
                        {
                            await SetupMapPins();
                        }
                        // If the panel is open, the selected building is swapped for the freshly
                        // loaded object with the same id.
                        if (sBuilding != null && StackLocationInfo.IsVisible) 
                        {
                            BuildingReturnObj sBuildingReturnObj = parkingBuildingData.FirstOrDefault(x => x.id == sBuilding.id);
                            if(sBuildingReturnObj != null)
                            {
                                sBuilding = sBuildingReturnObj;
                                await Device.InvokeOnMainThreadAsync(() => 
                                {
                                    // More than five lots get a fixed height of 110 with a
                                    // scrollbar. Otherwise the height is 20 per lot, so three lots
                                    // give 60.
                                    if (sBuildingReturnObj.parkingLots != null && sBuildingReturnObj.parkingLots.Count > 0) 
                                    {
                                        //set listview height for parkinglot
                                        if (sBuildingReturnObj.parkingLots.Count > 5) 
                                        {
                                            lvParkingLotSpace.HeightRequest = 110;
                                            lvParkingLotSpace.VerticalScrollBarVisibility = true;
                                        }
                                        else 
                                        {
                                            lvParkingLotSpace.HeightRequest = (sBuildingReturnObj.parkingLots.Count) * 20;
                                            lvParkingLotSpace.VerticalScrollBarVisibility = false;
                                        }
                                    }
                                    StackLocationInfo.IsVisible = true;
                                });
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("HomeMapPage GetParkingBuildingData caught exception");
                }
            
                // Sits after the try/catch so the guard is cleared on success and on failure
                // alike.
                IsGettingBuildingInfo = false;
            });
        }
        
        /// <summary>
        /// Builds one pin per building, parsing coordinates with the invariant culture and allowing
        /// only a leading sign and a decimal point. "-6.2" parses, but "1e3" or text with spaces
        /// throws, and the empty catch skips that building. The raw "lat,long" strings become the
        /// pin address, which MapDisplay_PinClicked splits to find the building again.
        /// </summary>
        private async Task SetupMapPins()
        {
            List<Pin> pinList = new List<Pin>();
            for (int i = 0; i < parkingBuildingData.Count; i++)
            {
                try
                {
                    double lat = double.Parse(parkingBuildingData[i].latitude, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
                    double lon = double.Parse(parkingBuildingData[i].longitude, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);

                    var pinPosition = new Position(lat, lon);
                    var parkingPin = new Pin()
                    {
                        Type = PinType.Place,
                        Position = pinPosition,
                        Label = parkingBuildingData[i].name,
                        Address = parkingBuildingData[i].latitude + "," + parkingBuildingData[i].longitude,
                        Icon = BitmapDescriptorFactory.FromBundle("gray_pin")
                    };
                    pinList.Add(parkingPin);
                }
                catch { }
            }

            await Device.InvokeOnMainThreadAsync(() => {
                // Takes a snapshot of the pins to remove, so removals do not change the sequence
                // being enumerated, and the user's position pin is kept.
                var pinMarkers = MapDisplay.Pins.Where(x => x != LatestPositionPin).ToList();
                foreach (var p in pinMarkers)
                {
                    MapDisplay.Pins.Remove(p);
                }
                foreach (var k in pinList)
                {
                    MapDisplay.Pins.Add(k);
                }
            });
        }
        /// <summary>
        /// Opens the platform maps app with the selected building's coordinates as the query.
        /// Platforms other than iOS and Android do nothing, and the launch is not awaited.
        /// </summary>
        void GetDirectionBtn_Clicked(object sender, EventArgs e)
        {
            if (sBuilding != null) 
            {
                string geocodeString = sBuilding.latitude + "," +sBuilding.longitude;
                if (Device.RuntimePlatform == "iOS")
                {
                    _ = Launcher.OpenAsync( "http://maps.apple.com/?q="+ geocodeString);
                }
                else if (Device.RuntimePlatform == "Android")
                {
                    _ = Launcher.OpenAsync("geo:0,0?q=" + geocodeString);
                }
            }
        }
        /// <summary>
        /// Fetches the rate file once to check whether the response text contains "AccessDenied".
        /// If it does, a no-results alert is shown; otherwise the same URL is loaded into the image
        /// view.
        /// </summary>
        async void ParkingRateBtn_Clicked(object sender, EventArgs e)
        {
            if (sBuilding != null) 
            {
                var resend = await TTHttp.Instance.GETRAW(sBuilding.parkingRateFileURL,false);
                if (!resend.Contains("AccessDenied"))
                {
                    await ParkingRateView.ShowImageFromURL(sBuilding.parkingRateFileURL);
                }
                else 
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("no_results_found"), TTAlertType.Alert);
                }
            }
        }
        void TurnOnBtn_Clicked(object sender, EventArgs e)
        {
            TurnOnGPS();
        }
        /// <summary>
        /// On Android, permission is handled first and the method calls itself again after a grant
        /// so it can check GPS next. Elsewhere GPS is checked first and then permission. When GPS
        /// is off it asks the system to turn it on, and GPS_OnToggled later refreshes the view.
        /// </summary>
        private void TurnOnGPS()
        {
            shouldAutoFocus = true;
            if (CommonService.IsAndroid)
            {
                if (CommonService.GetAppPermission(AppPermission.Location) != sPermissionStatus.Allowed)
                {
                    CommonService.RequestAppPermission(AppPermission.Location, (isAllow) =>
                    {
                        if (isAllow)
                        {
                            TurnOnGPS();
                        }
                    });
                }
                else if (CommonService.systemInfo.IsGPSEnable())
                {
                    Device.BeginInvokeOnMainThread(() => {
                        UpdateView();
                    });
                }
                else
                {
                    CommonService.systemInfo.TurnOnGPS();
                }
            }
            else
            {
                if (CommonService.systemInfo.IsGPSEnable())
                {
                    if (CommonService.GetAppPermission(AppPermission.Location) != sPermissionStatus.Allowed)
                    {
                        CommonService.RequestAppPermission(AppPermission.Location, (isAllow) =>
                        {
                            if (isAllow)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    UpdateView();
                                });
                            }
                        });
                    }
                    else
                    {
                        UpdateView();
                    }
                }
                else
                {
                    CommonService.systemInfo.TurnOnGPS();
                }
            }
        }
        /// <summary>
        /// Hides the panel and turns auto-follow back on before recentering on the user.
        /// </summary>
        void Location_Clicked(object sender, EventArgs e)
        {
            StackLocationInfo.IsVisible = false;
            MapDisplay.Unfocus();
            shouldAutoFocus = true;
            AutoFocus();
        }
        /// <summary>
        /// With a known location it recenters through SetLocations. Otherwise UpdateView shows the
        /// no-location view or restarts location updates.
        /// </summary>
        public void AutoFocus()
        {
            if (locationService.CurrentLocation != null)
            {
                SetLocations(locationService.CurrentLocation);
            }
            else 
            {
                UpdateView();
            }
        }
        
        /// <summary>
        /// Retry action for the offline view. Nothing happens unless connectivity is available.
        /// </summary>
        void WifiBtn_Clicked(object sender, EventArgs e)
        {
            var IsNetworkAvaiable = CommonService.CheckConnectivity();
            if (IsNetworkAvaiable)
            {
                GridOfflineView.IsVisible = false;
                if (App.Instance.mainTabbedPage.CurrentPage == Parent)
                {
                    CommonService.ChangeStatusItemColor(false);
                }
                UpdateView();
                isUserViewing = true;
                if (TTLocationService.Instance.CurrentLocation != null)
                {
                    SetLocations(TTLocationService.Instance.CurrentLocation);
                }
            }
        }
        /// <summary>
        /// A tap on the user's own pin recentres the camera and clears the highlight. A tap on any
        /// other pin turns it red and finds its building by splitting the pin address, so
        /// "13.7,100.5" becomes "13.7" and "100.5", and matching both strings exactly. If no
        /// building matches, the method returns and the pin stays red.
        /// </summary>
        async void MapDisplay_PinClicked(object sender, Xamarin.Forms.GoogleMaps.PinClickedEventArgs args)
        {

            // The user's pin is recognised by its address string, which is bound to
            // CurrentAddress.
            if (LatestPositionPin != null && args.Pin.Address.Equals(LatestPositionPin.Address))
            {
                
                StackLocationInfo.IsVisible = false;
                await MapDisplay.AnimateCamera(CameraUpdateFactory.NewPosition(_CurrentPosition));
                if (previousClickedPin != null) 
                {
                    previousClickedPin.Icon = BitmapDescriptorFactory.FromBundle("gray_pin");
                    previousClickedPin = null;
                }
            }
            else
            {
                // Stops location updates from pulling the camera away from the building that was
                // tapped.
                shouldAutoFocus = false;
                if (previousClickedPin == null) 
                {
                   previousClickedPin = args.Pin; 
                }
                else
                {
                    previousClickedPin.Icon = BitmapDescriptorFactory.FromBundle("gray_pin");
                    previousClickedPin = args.Pin;
                }
                
                var clickedPin = args.Pin;
                clickedPin.Icon = BitmapDescriptorFactory.FromBundle("red_pin");

                string[] locationLatLng = clickedPin.Address.Split(',');
                BuildingReturnObj sBuildingReturnObj = parkingBuildingData.FirstOrDefault(x => x.latitude == locationLatLng[0] && x.longitude == locationLatLng[1]);
                if (sBuildingReturnObj == null)
                {
                    return;
                }
                BuildingParkingSpaceInfoRequestModel obj = new BuildingParkingSpaceInfoRequestModel()
                {
                    buildingId = sBuildingReturnObj.id,
                    companyId = sBuildingReturnObj.company.id
                };
                var json = JsonConvert.SerializeObject(obj);
                // ConfigureAwait(false) lets the continuation run off the main thread, so the UI
                // work below is posted back with BeginInvokeOnMainThread.
                HttpResponseObj resultResponseObj = await TTHttp.Instance.POST(TTHttpURL.urlGetBuildingInfo, true, json).ConfigureAwait(false);

                Device.BeginInvokeOnMainThread(() => 
                {
                    if (resultResponseObj.Code == 0)
                    {
                        try
                        {
                            var strHTML = resultResponseObj.JsonData.ToString();

                            parkingListInfo = JsonConvert.DeserializeObject<List<BuildingParkingLotObj>>(strHTML, new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            });
                            // Attaching the lots to the building object from parkingBuildingData
                            // means sBuilding carries them.
                            sBuildingReturnObj.parkingLots = parkingListInfo;

                            if(sBuildingReturnObj != null)
                            {
                                sBuilding = sBuildingReturnObj;
                                if (sBuildingReturnObj.parkingLots != null && sBuildingReturnObj.parkingLots.Count > 0) 
                                {
                                    //set listview height for parkinglot
                                    if (sBuildingReturnObj.parkingLots.Count > 5) 
                                    {
                                        lvParkingLotSpace.HeightRequest = 110;
                                        lvParkingLotSpace.VerticalScrollBarVisibility = true;
                                    }
                                    else 
                                    {
                                        lvParkingLotSpace.HeightRequest = (sBuildingReturnObj.parkingLots.Count) * 20;
                                        lvParkingLotSpace.VerticalScrollBarVisibility = false;
                                    }
                                }
                                else if (sBuildingReturnObj.parkingLots.Count == 0) 
                                {
                                    lvParkingLotSpace.HeightRequest = (sBuildingReturnObj.parkingLots.Count) * 20;
                                    lvParkingLotSpace.VerticalScrollBarVisibility = false;
                                }
                                // Centres on the tapped building, animating only while the page is
                                // being viewed.
                                if (isUserViewing)
                                {
                                    MapDisplay.AnimateCamera(CameraUpdateFactory.NewPosition(clickedPin.Position));
                                }
                                else
                                {
                                    MapDisplay.MoveCamera(CameraUpdateFactory.NewPosition(clickedPin.Position));
                                }
                                StackLocationInfo.IsVisible = true;
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }
                });
            }
        }
    }
}
