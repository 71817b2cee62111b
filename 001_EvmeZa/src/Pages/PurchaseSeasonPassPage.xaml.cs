/*
 * Shows season-pass parking locations either as an expandable list or as map pins, optionally
 * narrowed to one operator company, and opens the purchase page for a chosen pass. The full
 * location set is held in LocationList, loaded on first appearance if the caller passed none. Each
 * view is built from it only once per load, guarded by IsListDataUpdated and IsMapPinUpdated;
 * reloading or removing the filter clears those flags so the next display rebuilds. On the map, a
 * clicked pin is matched back to its location through the coordinates stored in the pin's Address.
 * That location fills the site and pass panels, whose three expanders open one at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
namespace EvmeZa.Pages
{
    public partial class PurchaseSeasonPassPage : ContentPage
    {
        /// <summary>
        /// Backs lvPassLocations: it holds header rows for each location plus the per-pass rows
        /// inserted under a header while it is expanded.
        /// </summary>
        RangeObservableCollection<SPassLocationObj> LocationDataSet = new RangeObservableCollection<SPassLocationObj>();
        /// <summary>
        /// Full, unfiltered location data; null until the caller supplies it or
        /// GetSPassLocationData finishes. Pin clicks search this list, not the filtered one.
        /// </summary>
        List<SPassLocationObj> LocationList;
        /// <summary>
        /// Set once pins have been built for the current data and filter, so switching back to the
        /// map does not rebuild them.
        /// </summary>
        bool IsMapPinUpdated;
        /// <summary>
        /// Set once the list has been filled for the current data and filter; OnAppearing and
        /// SetupListData skip the rebuild while it is true.
        /// </summary>
        bool IsListDataUpdated;
        /// <summary>
        /// True from a pin click until the camera idles, so the camera move caused by the click
        /// does not hide the panels it just opened.
        /// </summary>
        bool IsAutoCamera;
        /// <summary>
        /// Records that a pin's panels are showing, so SetMapView can restore them when returning
        /// from the list view.
        /// </summary>
        bool IsMapPinFocused;
        /// <summary>
        /// Expander state for the site-profile, public-pass and company-pass panels; the toggle
        /// handlers keep at most one expanded.
        /// </summary>
        public ExpandableHeaderModel parkingSiteModel { get; set; }
        public ExpandableHeaderModel publicPassModel { get; set; }
        public ExpandableHeaderModel companyPassModel { get; set; }

        public ParkingSiteProfile _siteProfile;
        /// <summary>
        /// Raises PropertyChanged so bindings to the site's details refresh when a different pin is
        /// clicked.
        /// </summary>
        public ParkingSiteProfile SiteProfile
        {
            get
            {
                return _siteProfile;
            }
            set
            {
                _siteProfile = value;
                OnPropertyChanged(nameof(SiteProfile));
            }
        }

        /// <summary>
        /// The expander models are created before InitializeComponent and ApplyExpanderBindings so
        /// they already exist when bound. The colour fields they use are set by field initialisers,
        /// which run before this body. A null locationList makes OnAppearing fetch the data.
        /// </summary>
        public PurchaseSeasonPassPage(List<SPassLocationObj> locationList, ParkingOperatorCompany operatorCompany = null)
        {
            LocationList = locationList;
            FilterOperatorCompany = operatorCompany;

            //Initialize Expander Views
            parkingSiteModel = new ExpandableHeaderModel(isExpand: false, contentColor: collapseBgColor, command: new Command(parkingSiteViewToggled));
            publicPassModel = new ExpandableHeaderModel(isExpand: false, contentColor: expandedBgColor, command: new Command(publicPassViewToggled));
            companyPassModel = new ExpandableHeaderModel(isExpand: false, contentColor: companyPassBgColor, command: new Command(companPassViewToggled));

            InitializeComponent();
            ApplyExpanderBindings();
            lvSeasonPass.ItemTemplate = CreateLocationPassTemplate();
            GridMain.InitLoader();
            SetupControl();
        }

        #region Properties
        /// <summary>
        /// Location of the last pin matched on the map; it starts as an empty object rather than
        /// null.
        /// </summary>
        SPassLocationObj sPassLocation { get; set; } = new SPassLocationObj();

        #endregion

        #region Override Method
        /// <summary>
        /// With no data it starts a fetch and returns; the fetch shows the list itself when done.
        /// Otherwise the list is shown only if it has not been built yet, so returning from a
        /// purchase page keeps the current view and expansion.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (LocationList == null)
            {
                GetSPassLocationData();
                return;
            }

            if (!IsListDataUpdated)
            {
                SetListView();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The site and pass panels belong to the map, so they are hidden whenever the list is
        /// shown.
        /// </summary>
        void SetListView()
        {
            GridListView.IsVisible = true;
            GridMapView.IsVisible = false;

            parkingSiteModel.IsVisible = false;
            publicPassModel.IsVisible = false;

            HeaderBar.RightButtonType = HeaderButtonEnum.MapIcon;
            SetupListData();
        }

        /// <summary>
        /// With a filter set only locations of that company are kept; for example a filter with
        /// companyId 5 drops every location of other companies. An empty result shows the empty
        /// view instead of the list.
        /// </summary>
        void SetupListData()
        {
            if (LocationList == null) return;

            if (!IsListDataUpdated)
            {
                IsListDataUpdated = true;
                var SourceData = LocationList;
                if (FilterOperatorCompany != null)
                {
                    SourceData = LocationList.Where(x => x.companyId == FilterOperatorCompany.companyId).ToList();
                }
                if (SourceData.Count > 0)
                {
                    StackEmptyView.IsVisible = false;
                    lvPassLocations.IsVisible = true;
                    // Replaces the whole collection, so headers and pass rows left over from an
                    // earlier fill are dropped.
                    LocationDataSet.ClearAndAddRange(SourceData);
                }
                else
                {
                    lvPassLocations.IsVisible = false;
                    StackEmptyView.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Panels come back only if a pin was still focused; a user camera move clears that state.
        /// </summary>
        void SetMapView()
        {
            GridMapView.IsVisible = true;
            GridListView.IsVisible = false;

            if (IsMapPinFocused)
            {
                parkingSiteModel.IsVisible = true;
                publicPassModel.IsVisible = true;
            }

            HeaderBar.RightButtonType = HeaderButtonEnum.ListIcon;
            SetupMapPins();
        }

        /// <summary>
        /// Builds pins from the same filtered source as the list. A location whose latitude or
        /// longitude is 0 gets no pin. Any entry whose reading throws, such as one with null
        /// gpsInfo, is skipped by the empty catch.
        /// </summary>
        void SetupMapPins()
        {
            if (LocationList == null) return;

            if (!IsMapPinUpdated)
            {
                IsMapPinUpdated = true;
                var SourceData = LocationList;
                if (FilterOperatorCompany != null)
                {
                    SourceData = LocationList.Where(x => x.companyId == FilterOperatorCompany.companyId).ToList();
                }

                var PinList = new List<Pin>();
                for (int i = 0; i < SourceData.Count; i++)
                {
                    try
                    {
                        var lat = SourceData[i].gpsInfo.latitude;
                        var lng = SourceData[i].gpsInfo.longitude;
                        if (lat != 0 && lng != 0)
                        {

                            Position mMapPosition = new Position(lat, lng);
                            Pin pin = new Pin
                            {
                                Type = PinType.Place,
                                Position = mMapPosition,
                                Label = SourceData[i].buildingName,
                                Address = lat.ToString(CultureInfo.InvariantCulture) + "," + lng.ToString(CultureInfo.InvariantCulture),
                                Icon = BitmapDescriptorFactory.FromBundle("gray_pin")                                
                            };
                            PinList.Add(pin);

                        }
                    }
                    catch
                    {
                    }
                }

                //Run in another thread for Map to take effect and animate
                System.Threading.Tasks.Task.Run(async () =>
                {
                    //Delay for map is ready
                    await System.Threading.Tasks.Task.Delay(100);
                    //Default Begin Position of Map
                    var MPosition = new Position(3.07, 101.69);

                    //Get Current Location
                    try
                    {
                        // Centres the map on the last known device position when one exists;
                        // otherwise the fixed starting position above is kept.
                        var location = await Xamarin.Essentials.Geolocation.GetLastKnownLocationAsync();
                        if (location != null)
                        {
                            MPosition = new Position(location.Latitude, location.Longitude);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed location lookup only logs, leaving the default centre in place.
                        System.Console.WriteLine("Unable to get current location");
                    }
                    //Prepare MapSpan
                    MapSpan mMapSpan = new MapSpan(MPosition, 1, 1);
                    //Run In Main Threading
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Map changes must run on the main thread, hence BeginInvokeOnMainThread
                        // after the background delay.
                        MapDisplay.MoveToRegion(mMapSpan, false);
                        // Clearing first means a rebuild after reload or filter removal replaces
                        // the pins instead of adding duplicates.
                        MapDisplay.Pins.Clear();

                        foreach (var p in PinList)
                        {
                            MapDisplay.Pins.Add(p);
                        }
                    });

                });
            }
        }
        #endregion

        #region Setup Controls
        /// <summary>
        /// Kept so its icon can be turned back to gray when another pin is clicked.
        /// </summary>
        Pin previousClickedPin;
        /// <summary>
        /// Null means every company's locations are shown.
        /// </summary>
        ParkingOperatorCompany FilterOperatorCompany = null;
        Color collapseBgColor = ColorExt.whiteF2;
        Color expandedBgColor = ColorExt.DefaultBackgroundColor;
        Color companyPassBgColor = ColorExt.blue_4089FA;

        /// <summary>
        /// Wires entry validation, pull-to-refresh on the empty view, list binding and the map's
        /// camera and pin events. Called once from the constructor after InitializeComponent, since
        /// it uses the named controls.
        /// </summary>
        void SetupControl()
        {
            // Caps the user-group ID at 11 characters.
            EntUserGroupID.Behaviors.Add(new EntryLengthValidatorBehavior() { MaxLength = 11 });
            EntUserGroupID.Keyboard = Keyboard.Plain;
            // Both entries share one handler so BtnNext stays disabled until both hold non-blank
            // text.
            EntUserGroupID.TextChanged += CompanyPassField_TextChanged;

            EntTotalPass.Keyboard = Keyboard.Numeric;
            EntTotalPass.Behaviors.Add(new NumericEntryBehavior());
            EntTotalPass.TextChanged += CompanyPassField_TextChanged;

            
            // Stops the refresh indicator at once, then reloads; GetSPassLocationData shows its
            // own loader.
            StackEmptyView.Command = new Command(() =>
            {
                StackEmptyView.IsRefreshing = false;
                GetSPassLocationData();
            });

            //ListView DataSource Event
            lvPassLocations.ItemsSource = LocationDataSet;
            lvPassLocations.ItemTemplate = new PurchasePassDataTemplateSelector();

            //Map Event
            MapDisplay.CameraMoveStarted += (s, e) =>
            {
                // Only a camera move the user started hides the panels and clears the focus; a
                // click-driven move has IsAutoCamera set.
                if (!IsAutoCamera)
                {
                    IsMapPinFocused = false;
                    parkingSiteModel.IsVisible = false;
                    publicPassModel.IsVisible = false;
                }
            };

            // Clears the click flag once movement ends, so the next drag counts as a user move.
            MapDisplay.CameraIdled += (s, e) =>
            {
                IsAutoCamera = false;
            };

            MapDisplay.PinClicked += (object sender, PinClickedEventArgs args) =>
            {
                IsAutoCamera = true;

                // The first click only records the pin; later clicks turn the previous pin gray
                // before recording the new one.
                if (previousClickedPin == null)
                {
                    previousClickedPin = args.Pin;
                }
                else
                {
                    previousClickedPin.Icon = BitmapDescriptorFactory.FromBundle("gray_pin");
                    previousClickedPin = args.Pin;
                }
                var Pin = args.Pin;
                Pin.Icon = BitmapDescriptorFactory.FromBundle("red_pin");//change to red pin

                //Query here
                var locationLatLng = Pin.Address.Split(',');
                // The pin's Address holds "lat,lng" written with the invariant culture, so the
                // same formatting here gives an exact string match. For example a location at
                // 3.15, 101.71 has Address "3.15,101.71", which splits into "3.15" and "101.71".
                // Two locations at identical coordinates resolve to the first.
                var getLocationData = LocationList.FirstOrDefault(x => (x.gpsInfo.latitude.ToString(CultureInfo.InvariantCulture) == locationLatLng[0]) && (x.gpsInfo.longitude.ToString(CultureInfo.InvariantCulture) == locationLatLng[1]));
                if(getLocationData != null)
                {
                    sPassLocation = getLocationData;

                    // Each pass row is 35 units high: 1 pass gives 35, 2 give 70, 3 give 105. Four
                    // or more are capped at 125 and scroll.
                    if(sPassLocation.seasonPass.Count == 1)
                    {
                        lvSeasonPass.HeightRequest = 35;
                        lvSeasonPass.VerticalScrollBarVisibility = false;
                    }
                    else if (sPassLocation.seasonPass.Count == 2)
                    {
                        lvSeasonPass.HeightRequest = 70;
                        lvSeasonPass.VerticalScrollBarVisibility = false;
                    }
                    else if (sPassLocation.seasonPass.Count == 3)
                    {
                        lvSeasonPass.HeightRequest = 105;
                        lvSeasonPass.VerticalScrollBarVisibility = false;
                    }
                    else
                    {
                        lvSeasonPass.HeightRequest = 125;
                        lvSeasonPass.VerticalScrollBarVisibility = true;
                    }

                    // The pass list, site profile and panel visibility are all taken from the
                    // matched location.
                    lvSeasonPass.ItemsSource = sPassLocation.seasonPass;
                    SiteProfile = sPassLocation.parkingSiteProfile;
                    IsMapPinFocused = true;
                    parkingSiteModel.IsVisible = true;
                    publicPassModel.IsVisible = true;

                }
            };            
        }

        /// <summary>
        /// Fetches on a background thread, then on the main thread clears both built flags so list
        /// and map rebuild from the new data, and always switches to the list view.
        /// </summary>
        void GetSPassLocationData()
        {
            GridMain.IsLoading = true;
            System.Threading.Tasks.Task.Run(async () =>
            {
                LocationList = await Model.SeasonPassModel.Instance.GetSPassLocations();
                Device.BeginInvokeOnMainThread(() =>
                {
                    GridMain.IsLoading = false;
                    IsListDataUpdated = false;
                    IsMapPinUpdated = false;
                    SetListView();
                });
            });
        }


        #endregion

        #region Events Handler

        /// <summary>
        /// Tapping a header toggles its pass rows. Expanding inserts one row per pass directly
        /// after the header; a header at index 4 with 3 passes gets rows at 5, 6 and 7. Collapsing
        /// removes every non-header row with the same locationId and buildingId. Each inserted row
        /// carries a single pass and a buy command opening that pass.
        /// </summary>
        private void lvPassLocations_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var data = (SPassLocationObj)e.Item;
            if (data.IsHeader)
            {
                var currentIndex = LocationDataSet.IndexOf(data) + 1;
                if (data.IsExpand)//Collpased
                {
                    var removeList = LocationDataSet.Where(x => x.locationId == data.locationId && x.buildingId == data.buildingId && !x.IsHeader).ToList();
                    LocationDataSet.RemoveRange(removeList);
                }
                else //expand
                {
                    List<SPassLocationObj> locationPassList = new List<SPassLocationObj>();
                    foreach (var pass in data.seasonPass)
                    {
                        locationPassList.Add(new SPassLocationObj() {
                            buildingName = data.buildingName,
                            companyId = data.companyId,
                            companyName = data.companyName,
                            locationId = data.locationId,
                            buildingId = data.buildingId,
                            seasonPass = new List<SPassLocationPassObj>() { pass },
                            TitleText = pass.name,
                            BtnBuyCommand = new Command<SPassLocationObj>((SPassLocationObj locationObj)=> 
                            {
                                OpenPurchasePage(locationObj, locationObj.seasonPass[0]);
                            })
                        });
                    }

                    LocationDataSet.InsertRange(currentIndex, locationPassList);
                }

                // Flipped after the change, so IsExpand means the rows are currently shown.
                data.IsExpand = !data.IsExpand;
            }
            else
            {
                // Tapping a pass row only logs; purchase goes through the row's buy command.
                System.Console.WriteLine("Open page for season pass :" + data.seasonPass[0].name);
            }

        }

        /// <summary>
        /// Pops only when this page is on the navigation stack.
        /// </summary>
        private async void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            if (Navigation.NavigationStack.Any(x => x.GetType() == typeof(PurchaseSeasonPassPage)))
            {
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// The right button swaps to whichever view is hidden; its icon is set by SetListView and
        /// SetMapView.
        /// </summary>
        private void HeaderBar_OnRightBtnTapped(object sender, EventArgs e)
        {
            if (!GridMapView.IsVisible)
            {
                SetMapView();
            }
            else if (!GridListView.IsVisible)
            {
                SetListView();
            }
        }

        /// <summary>
        /// Skipped if a company-pass page is already on the stack. Sends the filter's company id,
        /// or -1 when no filter is set.
        /// </summary>
        private async void RegisterByCompany_Tapped(object sender, EventArgs e)
        {
            if (!Navigation.NavigationStack.Any(x => x.GetType() == typeof(PurchaseCompanyPassPage)))
            {
                await Navigation.PushAsync(new PurchaseCompanyPassPage(-1,-1, FilterOperatorCompany == null ? -1:FilterOperatorCompany.companyId));
            }
        }

        /// <summary>
        /// Shows the alert on the main thread so it can be called from any thread.
        /// </summary>
        void ShowErrorPopup(string msg)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                TTAlertBox_Dialog.ShowMsgDialog(SystemService.ResourceLoader.Instance.GetString("alert"), msg, TTAlertType.Alert);
            });
        }

        #endregion

        #region Toggler View Expander
        /// <summary>
        /// Expanding one panel collapses the other two; collapsing leaves the others as they are.
        /// The same rule holds in the two handlers below.
        /// </summary>
        void parkingSiteViewToggled(object param)
        {
            if (parkingSiteModel.IsExpand)
            {
                publicPassModel.IsExpand = false;
                companyPassModel.IsExpand = false;
            }

            updateToggleViewBgColor();
        }

        void publicPassViewToggled(object param)
        {
            if (publicPassModel.IsExpand)
            {
                parkingSiteModel.IsExpand = false;
                companyPassModel.IsExpand = false;
            }

            updateToggleViewBgColor();
        }

        void companPassViewToggled(object param)
        {
            if (companyPassModel.IsExpand)
            {
                publicPassModel.IsExpand = false;
                parkingSiteModel.IsExpand = false;
            }

            updateToggleViewBgColor();
        }

        /// <summary>
        /// Only the site and public-pass colours change here. When both are collapsed, or the
        /// company panel is open, the else branch gives the site panel the expanded colour.
        /// </summary>
        void updateToggleViewBgColor()
        {
            if(parkingSiteModel.IsExpand && !publicPassModel.IsExpand)
            {
                parkingSiteModel.ContentColor = expandedBgColor;
                publicPassModel.ContentColor = collapseBgColor;
            }
            else if (publicPassModel.IsExpand && !parkingSiteModel.IsExpand)
            {
                publicPassModel.ContentColor = expandedBgColor;
                parkingSiteModel.ContentColor = collapseBgColor;
            }
            else
            {
                parkingSiteModel.ContentColor = expandedBgColor;
                publicPassModel.ContentColor = collapseBgColor;
            }
        }
        #endregion

        #region Big Company Pass - Setup events
        /// <summary>
        /// The pass comes from the button's CommandParameter; the location is the one from the last
        /// pin click.
        /// </summary>
        private void BtnBuy_Clicked(object sender, EventArgs e)
        {
            var pass = (SPassLocationPassObj)((Button)sender).CommandParameter;
            OpenPurchasePage(sPassLocation, pass);
        }

        /// <summary>
        /// Disables Next while either the group ID or the pass count is blank.
        /// </summary>
        void CompanyPassField_TextChanged(object sender, TextChangedEventArgs e)
        {
            BtnNext.IsSetDisabled = string.IsNullOrWhiteSpace(EntUserGroupID.Text) || string.IsNullOrWhiteSpace(EntTotalPass.Text);
        }

        /// <summary>
        /// Does nothing without a phone number; dialer failures show as an alert.
        /// </summary>
        private void ContactNo_Tapped(object sender, EventArgs e)
        {

            if (!string.IsNullOrEmpty(SiteProfile?.phone))
            {
                try
                {
                    Xamarin.Essentials.PhoneDialer.Open(SiteProfile.phone);
                }
                catch (Exception ex)
                {
                    ShowErrorPopup(ex.Message);
                }
            }
        }

        /// <summary>
        /// Opens the email composer addressed to the site; a failure shows as an alert.
        /// </summary>
        private async void Email_Tapped(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(SiteProfile?.email))
            {
                try
                {
                    var message = new Xamarin.Essentials.EmailMessage
                    {
                        To = new List<string>() { SiteProfile?.email }
                    };
                    await Xamarin.Essentials.Email.ComposeAsync(message);
                }
                catch (Exception ex)
                {
                    ShowErrorPopup(ex.Message);
                }
            }
        }

        /// <summary>
        /// Passes the trimmed group ID and pass count with the current location's company, using -1
        /// for the two other ids. Skipped if a company-pass page is already open.
        /// </summary>
        private async void BtnNext_Clicked(object sender, EventArgs e)
        {
            if (sPassLocation != null)
            {
                if (!Navigation.NavigationStack.Any(x => x.GetType() == typeof(PurchaseCompanyPassPage)))
                {
                    await Navigation.PushAsync(new PurchaseCompanyPassPage(EntUserGroupID.Text?.Trim(), EntTotalPass.Text?.Trim(), -1, -1, sPassLocation.companyId));
                }
            }
        }

        /// <summary>
        /// Resets IsExpand on the shared location objects, which are the same ones placed in the
        /// list, so the rebuilt list shows every header collapsed. Clearing both flags then
        /// rebuilds whichever view is visible with all companies.
        /// </summary>
        private void BtnRemoveFilter_Clicked(object sender, EventArgs e)
        {
            foreach (var item in LocationList ?? new List<SPassLocationObj>())
            {
                item.IsExpand = false;
            }
            FilterOperatorCompany = null;
            IsMapPinUpdated = false;
            IsListDataUpdated = false;
            if (GridMapView.IsVisible)
            {
                SetMapView();
            }
            else if (GridListView.IsVisible)
            {
                SetListView();
            }
        }
        #endregion

        #region Navigation
        /// <summary>
        /// A pass with any public setting opens the public purchase page, otherwise the company
        /// page; neither is pushed if a page of that type is already on the stack.
        /// </summary>
        async void OpenPurchasePage(SPassLocationObj location, SPassLocationPassObj spass)
        {
            if (spass.settings.Any(x => x.isPublic))
            {
                if (!Navigation.NavigationStack.Any(x => x.GetType() == typeof(PurchasePublicPassPage)))
                {
                    await Navigation.PushAsync(new PurchasePublicPassPage(location, spass));
                }
            }
            else
            {
                if (!Navigation.NavigationStack.Any(x => x.GetType() == typeof(PurchaseCompanyPassPage)))
                {
                    await Navigation.PushAsync(new PurchaseCompanyPassPage(location.buildingId, spass.id, location.companyId));
                }
            }
        }
        #endregion
    }
}
