/*
 * Looks up a company (user group) by the typed ID and pass count, then narrows the company's data
 * down to one location, building, lot, rate and floor before opening a payment summary page or
 * joining the company. The first confirm press runs SearchCompanyWithID, which stores the result
 * in passCompany and userGroupID. A later press checks quota and starts setupData, which fills the
 * first null field of the sLocation → sBuilding → sLot → sRate → sFloor chain. It picks an item
 * itself when there is one choice and lists the options in lvLocation when there are several, and
 * lvLocation_ItemSelected writes the tapped item back and re-enters setupData. Constructor IDs
 * above zero pin the building, rate or company, so a mismatch ends in an alert instead of a list.
 * The reset helpers and the back handler clear the chain from a given level down.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.SystemService;
using EvmeZa.UI.Popup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchaseCompanyPassPage : ContentPage {
        /// <summary>
        /// Holds the last parsed pass count; TryParse leaves it 0 on failure, so read it only
        /// together with IsValidPassCount.
        /// </summary>
        int sPassCount = 0;
        /// <summary>
        /// Above zero, the rate is chosen by this ID and never listed, and several errors switch to
        /// the season-pass message.
        /// </summary>
        int sPassID = -1;
        /// <summary>
        /// Above zero, only the building with this ID is accepted, and the locations and buildings
        /// lists are not shown for picking.
        /// </summary>
        int sBuildingID = -1;
        /// <summary>
        /// Above zero, a search result whose companyId differs is rejected; the constructors pass
        /// -1 when no company is given.
        /// </summary>
        int sCompanyID = 0;
        /// <summary>
        /// True only when the pass-count text parses to an integer greater than zero.
        /// </summary>
        bool IsValidPassCount = false;
        /// <summary>
        /// Set only after a successful search; together with a non-null passCompany it marks the
        /// search as done and switches the button to "confirm".
        /// </summary>
        string userGroupID;
        SPassCompany passCompany;
        /// <summary>
        /// Selection chain filled by setupData in the order location, building, lot, rate, floor;
        /// the first null field is the next step to resolve.
        /// </summary>
        CompanyLocation sLocation;
        CompanyBuilding sBuilding;
        ParkingFloor sFloor;
        CompanyLot sLot;
        CompanyRate sRate;

        public PurchaseCompanyPassPage(int buildingid = -1, int seasonpassid = -1, int companyid = -1) {
            sBuildingID = buildingid;
            sPassID = seasonpassid;
            sCompanyID = companyid;
            // InitializeComponent must run before GridMain and SetupControl touch the XAML
            // controls.
            InitializeComponent();
            GridMain.InitLoader();
            SetupControl();
        }

        /// <summary>
        /// Prefills the ID and count, and when both make the button enabled, starts the search at
        /// once as if confirm were tapped.
        /// </summary>
        public PurchaseCompanyPassPage(string userGroupId, string passCount, int buildingid = -1, int seasonpassid = -1, int companyid = -1) {
            sBuildingID = buildingid;
            sPassID = seasonpassid;
            sCompanyID = companyid;
            InitializeComponent();
            GridMain.InitLoader();
            SetupControl();
            EntCompanyID.Text = userGroupId;
            EntTotalPass.Text = passCount;
            // Example: "3" gives sPassCount 3 and valid; "0" parses but fails the
            // greater-than-zero check; "abc" is invalid.
            IsValidPassCount = int.TryParse(passCount, out sPassCount);
            if (IsValidPassCount) {
                IsValidPassCount = sPassCount > 0;
            }
            UpdateButtonState();
            if (!BtnConfirm.IsSetDisabled) {
                BtnConfirm_Clicked(null, EventArgs.Empty);
            }
        }

        protected async override void OnAppearing() {
            lblSearchResult.Text = ResourceLoader.AllCapsInstance.GetString("company_name");
            base.OnAppearing();
            // In offline mode the page does not stay open and returns to the root page.
            if (App.IsOfflineMode) {
                await Navigation.PopToRootAsync();
            }
        }

        protected override bool OnBackButtonPressed() {
            // Sends the hardware back key through the same step-back logic as the header button;
            // returning true stops the default pop, so that handler alone decides when to leave.
            HeaderBar_OnLeftBtnTapped(null, null);
            return true;
        }
        #region override method
        private void SetupControl() {
            //Search View
            EntCompanyID.EntryText.Behaviors.Add(new EntryLengthValidatorBehavior {
                MaxLength = 11
            });
            // Any edit of the company ID drops the previous search result through
            // EntCompanyID_TextChanged.
            EntCompanyID.EntryText.TextChanged += EntCompanyID_TextChanged;
            EntCompanyID.EntryText.Completed += EntCompanyID_Completed;
            EntCompanyID.EntryText.Keyboard = Keyboard.Plain;
            EntTotalPass.EntryText.Keyboard = Keyboard.Numeric;
            // Editing the count re-validates it but keeps passCompany, so a finished search stays
            // usable with the new count.
            EntTotalPass.EntryText.TextChanged += (s, e) => {
                IsValidPassCount = int.TryParse(e.NewTextValue, out sPassCount);
                if (IsValidPassCount) {
                    IsValidPassCount = sPassCount > 0;
                }
                UpdateButtonState();
            };//entTotalPass entry

            //Empty View
            StackEmpty.Command = new Command(() => {
                // Pull-to-refresh turns off the spinner and re-enters setupData with the current
                // passCompany and selections.
                StackEmpty.IsRefreshing = false;
                setupData();
            });

            UpdateButtonState();
        }

        private void UpdateButtonState() {
            // The button is enabled only when the ID text is non-empty and the count is valid. Its
            // label stays "next" until a search has stored both passCompany and userGroupID, and
            // then becomes "confirm". The labels are bound to ResourceLoader indexer keys.
            if (!string.IsNullOrEmpty(EntCompanyID.Text) && IsValidPassCount) {
                BtnConfirm.IsSetDisabled = false;
                if (passCompany == null || userGroupID == null) {
                    BtnConfirm.SetBinding(Button.TextProperty, new Binding {
                        Path = "[next]",
                        Source = ResourceLoader.Instance
                    });
                } else {
                    BtnConfirm.SetBinding(Button.TextProperty, new Binding {
                        Path = "[confirm]",
                        Source = ResourceLoader.Instance
                    });
                }
            } else {
                BtnConfirm.SetBinding(Button.TextProperty, new Binding {
                    Path = "[next]",
                    Source = ResourceLoader.Instance
                });
                BtnConfirm.IsSetDisabled = true;
            }
        }

        private async void SearchCompanyWithID() {
            // The trimmed ID is placed into the URL template and posted with no body; the loader
            // covers the request.
            string urlCheckUserGroup = TTHttpURL.urlCheckUserGroup.Replace("{userGroupId}", EntCompanyID.Text.Trim());
            GridMain.IsLoading = true;
            var response = await TTHttp.Instance.POST(urlCheckUserGroup);
            // Only code 0 counts as success; the loader is hidden before branching, so it is off
            // on every path below.
            bool wasSuccessful = response.Code == 0;
            GridMain.IsLoading = false;
            if (wasSuccessful) {
                try {
                    var tempData = JsonConvert.DeserializeObject<SPassCompany>(response.JsonData.ToString());
                    // Rejects a result for another company without storing it; passCompany and
                    // userGroupID are unchanged, so the button keeps "next" and the next press
                    // searches again.
                    if (sCompanyID > 0 && tempData.companyId != sCompanyID) {
                        await Device.InvokeOnMainThreadAsync(() => {
                            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_company_invalid_id") + "\n\n" + ResourceLoader.Instance.GetString("msg_contact_parking_office"), TTAlertType.Alert);
                        });
                        return;
                    }
                    // Stores the entry text as typed, while the URL used the trimmed text.
                    userGroupID = EntCompanyID.Text;
                    passCompany = tempData;
                    await Device.InvokeOnMainThreadAsync(() => {
                        lblCompanyName.Text = passCompany.workingCompanyName;
                        StackSearchResult.IsVisible = true;
                        UpdateButtonState();
                    });
                } catch {
                    // A response that cannot be read as SPassCompany is treated like an unknown
                    // ID: state is cleared and the generic alert is shown.
                    Console.WriteLine("Failed to deserilize SPassCompany object");
                    resetCompanyData();
                    await Device.InvokeOnMainThreadAsync(() => {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_company_invalid_id") + "\n\n" + ResourceLoader.Instance.GetString("msg_contact_parking_office"), TTAlertType.Alert);
                        StackSearchResult.IsVisible = false;
                        UpdateButtonState();
                    });
                }
            } else {
                // Clears company and selection state first, so a stale result cannot be confirmed
                // after a failed search.
                resetCompanyData();
                // Codes 11 and 21 to 24 each map to their own message; any other non-zero code
                // shows the season-pass message when sPassID > 0, else the generic invalid-ID
                // message.
                if (response.Code == 11) {
                    await Device.InvokeOnMainThreadAsync(() => {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_company_parkingzone_unassigned") + "\n\n" + ResourceLoader.Instance.GetString("msg_contact_parking_office"), TTAlertType.Alert);
                    });
                } else if (response.Code == 21) {
                    await Device.InvokeOnMainThreadAsync(() => {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_purchase_user_setting_pending_approval"), TTAlertType.Alert);
                    });
                } else if (response.Code == 22) {
                    await Device.InvokeOnMainThreadAsync(() => {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_purchase_user_setting_expired"), TTAlertType.Alert);
                    });
                } else if (response.Code == 23) {
                    await Device.InvokeOnMainThreadAsync(() => {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_purchase_user_setting_pending_payment"), TTAlertType.Alert);
                    });
                } else if (response.Code == 24) {
                    await Device.InvokeOnMainThreadAsync(() => {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_purchase_user_setting_pending_payment_approval"), TTAlertType.Alert);
                    });
                } else if (sPassID > 0) {
                    await Device.InvokeOnMainThreadAsync(() => {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_spass_invalid_companyid"), TTAlertType.Alert);
                    });
                } else {
                    await Device.InvokeOnMainThreadAsync(() => {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_company_invalid_id") + "\n\n" + ResourceLoader.Instance.GetString("msg_contact_parking_office"), TTAlertType.Alert);
                    });
                }
                // After any failure, hides the result panel and reverts the button to "next".
                await Device.InvokeOnMainThreadAsync(() => {
                    StackSearchResult.IsVisible = false;
                    UpdateButtonState();
                });
            }
        }

        /// <summary>
        /// Resolves the first unset level of the chain. With one option it picks it and calls
        /// itself, and with several it shows them in lvLocation and waits for a tap. Each call
        /// fills at most one field, and it ends in ProceedToPurchase once a floor is set. It reads
        /// passCompany directly, so it runs only after a successful search.
        /// </summary>
        private void setupData() {
            // Null locations mean the company has no location data yet, so nothing can be chosen.
            if (passCompany.locations == null) {
                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_company_setting_pending"), TTAlertType.Alert);
                return;
            }
            try {
                if (sLocation == null) {
                    if (passCompany.locations.Count > 1) {
                        if (sBuildingID > 0) {
                            // Example: two locations and sBuildingID 7 choose the first location
                            // whose buildings include ID 7; the building step then picks building
                            // 7 inside it.
                            var temp = passCompany.locations.Where(x => x.buildings.Any(y => y.id == sBuildingID)).FirstOrDefault();
                            if (temp != null) {
                                sLocation = temp;
                                setupData();
                            } else {
                                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_company_invalid_id") + "\n\n" + ResourceLoader.Instance.GetString("msg_contact_parking_office"), TTAlertType.Alert);
                            }
                        } else {
                            lvLocation.ItemsSource = passCompany.locations;
                            GridSearchView.IsVisible = false;
                            GridLocationView.IsVisible = true;
                        }
                    } else {
                        // A single location is taken without asking; an empty list makes the index
                        // throw, and the catch at the end shows the alert.
                        sLocation = passCompany.locations[0];
                        setupData();
                    }
                } else if (sBuilding == null) {
                    if (sLocation.buildings == null) {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_company_invalid_id") + "\n\n" + ResourceLoader.Instance.GetString("msg_contact_parking_office"), TTAlertType.Alert);
                        return;
                    }
                    // With several buildings, a pinned sBuildingID picks its match or alerts, and
                    // otherwise the buildings are listed.
                    if (sLocation.buildings.Count > 1) {
                        if (sBuildingID > 0) {
                            sBuilding = sLocation.buildings.Where(x => x.id == sBuildingID).FirstOrDefault();
                            if (sBuilding != null) {
                                setupData();
                            } else {
                                sBuilding = null;
                                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_company_invalid_id") + "\n\n" + ResourceLoader.Instance.GetString("msg_contact_parking_office"), TTAlertType.Alert);
                            }
                        } else {
                            lvLocation.ItemsSource = sLocation.buildings;
                            GridSearchView.IsVisible = false;
                            GridLocationView.IsVisible = true;
                        }
                    } else {
                        sBuilding = sLocation.buildings[0];
                        // Even a sole building must match a pinned sBuildingID; on mismatch the
                        // choice is undone and the chain stops here.
                        if (sBuildingID > 0) {
                            if (sBuilding.id == sBuildingID) {
                                setupData();
                            } else {
                                sBuilding = null;
                                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_company_invalid_id") + "\n\n" + ResourceLoader.Instance.GetString("msg_contact_parking_office"), TTAlertType.Alert);
                            }
                        } else {
                            setupData();
                        }
                    }
                } else if (sLot == null) {
                    // A null or empty lots list throws and lands in the catch below.
                    if (sBuilding.lots.Count > 1) {
                        lvLocation.ItemsSource = sBuilding.lots;
                        GridSearchView.IsVisible = false;
                        GridLocationView.IsVisible = true;
                    } else {
                        sLot = sBuilding.lots[0];
                        setupData();
                    }
                } else if (sRate == null) {
                    // Rates are checked in order: missing rates give an alert, a pinned sPassID
                    // selects by ID, several rates are listed, and a sole rate is taken.
                    if (sLot.rates == null) {
                        if (sPassID > 0) {
                            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_spass_invalid_companyid"), TTAlertType.Alert);
                        } else {
                            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_company_invalid_id") + "\n\n" + ResourceLoader.Instance.GetString("msg_contact_parking_office"), TTAlertType.Alert);
                        }
                    } else if (sPassID > 0) {
                        sRate = sLot.rates.Where(x => x.id == sPassID).FirstOrDefault();
                        if (sRate != null) {
                            setupData();
                        } else {
                            sRate = null;
                            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_spass_invalid_companyid"), TTAlertType.Alert);
                        }
                    } else if (sLot.rates.Count > 1) {
                        lvLocation.ItemsSource = sLot.rates;
                        GridSearchView.IsVisible = false;
                        GridLocationView.IsVisible = true;
                    } else {
                        sRate = sLot.rates[0];
                        setupData();
                    }
                } else if (sFloor == null) {
                    // Choosing the sole floor goes straight to ProceedToPurchase, as does the
                    // branch below when sFloor is already set.
                    if (sRate.floors.Count > 1) {
                        lvLocation.ItemsSource = sRate.floors;
                        GridSearchView.IsVisible = false;
                        GridLocationView.IsVisible = true;
                    } else {
                        sFloor = sRate.floors[0];
                        ProceedToPurchase();
                    }
                } else {
                    ProceedToPurchase();
                }
            } catch (Exception) {
                if(sPassID > 0) {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_spass_invalid_companyid"), TTAlertType.Alert);
                } else {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_company_invalid_id") + "\n\n" + ResourceLoader.Instance.GetString("msg_contact_parking_office"), TTAlertType.Alert);
                }
                Console.WriteLine("missing company location data");
            }
        }

        /// <summary>
        /// lvLocation holds whichever level setupData last listed, so the runtime type of the
        /// tapped item tells which field to fill before the chain continues.
        /// </summary>
        private void lvLocation_ItemSelected(object sender, ItemTappedEventArgs e) {
            try {
                if (e.Item is CompanyLocation) {
                    CompanyLocation temp = (CompanyLocation)e.Item;
                    sLocation = temp;
                    setupData();
                } else if (e.Item is CompanyBuilding) {
                    CompanyBuilding temp = (CompanyBuilding)e.Item;
                    sBuilding = temp;
                    setupData();
                } else if (e.Item is CompanyLot) {
                    CompanyLot temp = (CompanyLot)e.Item;
                    sLot = temp;
                    setupData();
                } else if (e.Item is CompanyRate) {
                    CompanyRate temp = (CompanyRate)e.Item;
                    sRate = temp;
                    setupData();
                } else if (e.Item is ParkingFloor) {
                    // Picking a floor completes the chain and skips setupData.
                    ParkingFloor temp = (ParkingFloor)e.Item;
                    sFloor = temp;
                    ProceedToPurchase();
                } else {
                    ProceedToPurchase();
                }
            } catch (Exception ex) {
                Console.WriteLine("lvLocation_ItemSelected caught exception " + ex.Message + ex.StackTrace);
            }
        }

        private async void ProceedToPurchase() {
            // Checks run in this order: a non-admin buying more than one, a non-admin with an
            // earlier individual pass, a full company quota, then the tier cap. Only when all of
            // them pass is the summary page opened.
            if (!passCompany.isAdmin && sPassCount > 1) {  //if the user is not admin and trying to register more than 1 pass
                // The popup callback closes the popup first. Continue forces the count to 1 and
                // re-runs this method, which now skips this branch; the other choice joins the
                // company instead.
                SPassAdminPopup popup = new SPassAdminPopup(passCompany.workingCompanyName, (isContinue) => {
                    PopupNavigation.Instance.PopAsync(false);
                    if (isContinue) {
                        sPassCount = 1;
                        EntTotalPass.Text = "1";
                        ProceedToPurchase();
                    } else {
                        JoinCompany();
                    }
                });
                // If the popup closes without a choice, the selection at the listed level is
                // cleared so the user can pick again.
                popup.Disappearing += (s, e) => {
                    if (!popup.IsActionSelected) {
                        resetListViewSelection();
                    }
                };
                await PopupNavigation.Instance.PushAsync(popup);
            } else if (!passCompany.isAdmin && passCompany.isDonePurchasedIndividual) {                       // if the user is not admin and has made an individual purchase before
                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_individualpass_existed"), TTAlertType.Alert);
                // Clears the chain and returns to the search view, but keeps the search result.
                resetSelection();
            } else if (passCompany.availablePass == 0) {                                            // if company quota is full
                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_grouppass_exceeded"), TTAlertType.Alert);
                resetSelection();
            } else if (sRate.chargeTiers != null && sRate.chargeTiers.Count > 0 && sPassCount > sRate.chargeTiers[sRate.chargeTiers.Count - 1].quantityEnd) { // if user purchase pass amount excesses tier setting
                ChargeTier tier = sRate.chargeTiers[sRate.chargeTiers.Count - 1];
                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), string.Format(ResourceLoader.Instance.GetString("msg_spass_exceeded_tier_setting"), tier.quantityEnd), TTAlertType.Alert);
            } else {
                // Does not push a second summary page when one is already on the navigation stack.
                if (!Navigation.NavigationStack.Any(x => x is PassPaymentSummaryPage)) {
                    // isIndividual is true only for a non-admin buying exactly one pass;
                    // userGroupId comes from workingCompanyId, not from the typed text.
                    PurchaseInvoicePOSTObj purchaseLists = new PurchaseInvoicePOSTObj {
                        isIndividual = !passCompany.isAdmin && sPassCount == 1,
                        userGroupId = passCompany.workingCompanyId,
                        locationId = sLocation.id,
                        buildingId = sBuilding.id,
                        floorId = sFloor.id,
                        lotId = sLot.id,
                        parkingRateId = sRate.id,
                        Quantity = sPassCount,
                        AdvancedPaymentCycle = passCompany.advancedPaymentCycle
                    };
                    await Navigation.PushAsync(new PassPaymentSummaryPage(passCompany.isAdmin,
                        purchaseLists,
                        sRate.tAndCId,
                        sRate.applicationFormId,
                        passCompany.availablePass,
                        passCompany.maxAdvancedPaymentCycle,
                        sRate.chargeTiers));

                    // After pushing, the page returns to its search state, so coming back shows a
                    // fresh search with the button on "next".
                    StackSearchResult.IsVisible = false;
                    resetCompanyData();
                    GridLocationView.IsVisible = false;
                    GridSearchView.IsVisible = true;
                    UpdateButtonState();
                }
            }
        }

        /// <summary>
        /// Posts the working company ID as both companyId and userGroupId, along with the chosen
        /// location, building, floor and lot (no rate). A null selection throws and is handled by
        /// the catch like a failed request.
        /// </summary>
        private async void JoinCompany() {
            try {
                Dictionary<string, string> param = new Dictionary<string, string>() {
                    { "companyId", string.Format("{0}",passCompany.workingCompanyId) },
                    { "userGroupId", string.Format("{0}",passCompany.workingCompanyId) },
                    { "locationId", string.Format("{0}",sLocation.id) },
                    { "buildingId", string.Format("{0}",sBuilding.id) },
                    { "floorId", string.Format("{0}",sFloor.id) },
                    { "lotId", string.Format("{0}",sLot.id) },
                };
                GridMain.IsLoading = true;
                var response = await TTHttp.Instance.POST(TTHttpURL.urlJoinCompany, param);
                GridMain.IsLoading = false;
                // Code 0 returns to the root and shows the success dialog, code 5 reports the
                // company as already joined, and any other code or exception shows a generic
                // error. Each failure clears the selection at the listed level.
                if (response.Code == 0) {
                    await Device.InvokeOnMainThreadAsync(async () => {
                        await Navigation.PopToRootAsync();
                        // Runs after the pop and still reads this page's fields, which remain set.
                        ShowRegCompleteAlert(sLocation.name, passCompany.workingCompanyName);
                    });
                } else if (response.Code == 5) {
                    resetListViewSelection();
                    await Device.InvokeOnMainThreadAsync(() => {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_company_joined"), TTAlertType.Alert);
                    });
                } else {
                    resetListViewSelection();
                    await Device.InvokeOnMainThreadAsync(() => {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                    });
                }
            } catch (Exception ex) {
                Console.WriteLine(ex.Message ?? "");
                resetListViewSelection();
                await Device.InvokeOnMainThreadAsync(() => {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                });
            }
        }

        private void ShowRegCompleteAlert(string locationName, string companyName) {
            // Each name is wrapped in "+" markers before formatting, and the text is then split on
            // "+". Example: template "{0} at {1}" with company "North" and location "Main" gives
            // "+North+ at +Main+", which splits into "", "North", " at ", "Main", "". The pieces
            // equal to a name get the darker color.
            string message = string.Format(ResourceLoader.Instance.GetString("msg_success_join_company"), "+" + companyName + "+", "+" + locationName + "+");
            string[] tempArray = message.Split(new string[] { "+" }, StringSplitOptions.None);
            StackLayout ply = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
            var ft = new FormattedString();
            for (int i = 0; i < tempArray.Length; i++) {
                bool isTap = tempArray[i].Equals(locationName) || tempArray[i].Equals(companyName);
                ft.Spans.Add(new Span { Text = tempArray[i], TextColor = isTap ? ColorExt.ButtonText_Black : ColorExt.normalTextColor });
            }
            ply.Children.Add(new CustomLabel {
                HorizontalTextAlignment = TextAlignment.Center,
                FormattedText = ft
            });

            // The text area is left empty because the formatted label added below carries the
            // message; the dialog is shown on the main thread.
            TTAlertBox_Dialog dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("new_application"), "", false, true, TTAlertType.Alert);
            dialog.AddCustomView(ply);
            Device.BeginInvokeOnMainThread(() => {
                dialog.Show(false);
            });
        }

        /// <summary>
        /// Clears the search result and every selection, which sends UpdateButtonState back to
        /// "next" and makes the next press search again.
        /// </summary>
        private void resetCompanyData() {
            passCompany = null;
            sLocation = null;
            sBuilding = null;
            sFloor = null;
            sRate = null;
            sLot = null;
            userGroupID = null;
        }

        /// <summary>
        /// Keeps the search result but clears the chain and the list, so the next confirm restarts
        /// setupData from locations.
        /// </summary>
        private void resetSelection() {
            sLocation = null;
            sBuilding = null;
            sFloor = null;
            sRate = null;
            sLot = null;
            GridLocationView.IsVisible = false;
            GridSearchView.IsVisible = true;
            lvLocation.ItemsSource = null;
        }

        /// <summary>
        /// Clears the field for the level currently listed and every deeper one, so the same list
        /// can be tapped again. Example: while lots are shown, lot, rate and floor are cleared, and
        /// location and building stay. Types are compared exactly, so only List&lt;T&gt; sources
        /// match.
        /// </summary>
        private void resetListViewSelection() {
            if (GridLocationView.IsVisible && lvLocation.ItemsSource != null) {
                if (lvLocation.ItemsSource.GetType() == typeof(List<ParkingFloor>)) {
                    sFloor = null;
                } else if (lvLocation.ItemsSource.GetType() == typeof(List<CompanyRate>)) {
                    sRate = null;
                    sFloor = null;
                } else if (lvLocation.ItemsSource.GetType() == typeof(List<CompanyLot>)) {
                    sRate = null;
                    sFloor = null;
                    sLot = null;
                } else if (lvLocation.ItemsSource.GetType() == typeof(List<CompanyBuilding>)) {
                    sBuilding = null;
                    sLot = null;
                    sRate = null;
                    sFloor = null;
                } else if (lvLocation.ItemsSource.GetType() == typeof(List<CompanyLocation>)) {
                    sLocation = null;
                    sBuilding = null;
                    sLot = null;
                    sRate = null;
                    sFloor = null;
                }
            }
        }
        #endregion

        #region event
        private void BtnConfirm_Clicked(object sender, EventArgs e) {
            // The first press searches; once a result is stored, the count is checked against
            // availablePass before the chain starts. Example: availablePass 2 with a count of 3
            // shows the quota alert.
            if (passCompany == null || userGroupID == null) {
                SearchCompanyWithID();
            } else {
                if(passCompany.availablePass < sPassCount) {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("cannot_proceed"), ResourceLoader.Instance.GetString("msg_grouppass_exceeded"), TTAlertType.Alert);
                    return;
                }
                setupData();
            }
        }

        private async void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e) {
            // In the list view it steps back one level. Deeper choices are cleared, and setupData
            // re-lists the level above only when that level had several options, was not pinned by
            // a constructor ID and is not the list already shown. Otherwise it keeps climbing,
            // ending at the search view.
            if (GridLocationView.IsVisible) {
                // Leaving a rate or floor list drops both choices before the lot level is
                // considered.
                if (sRate != null) {
                    sFloor = null;
                    sRate = null;
                }
                if (sLot != null) {
                    if (sLot.rates != null && sLot.rates.Count > 1 && sPassID < 0 && lvLocation.ItemsSource.GetType() != typeof(List<CompanyRate>)) {
                        setupData();
                        return;
                    }
                    sLot = null;
                    sRate = null;
                    sFloor = null;
                }
                if (sBuilding != null) {
                    if (sBuilding.lots != null && sBuilding.lots.Count > 1 && lvLocation.ItemsSource.GetType() != typeof(List<CompanyLot>)) {
                        setupData();
                        return;
                    }
                    sBuilding = null;
                    sLot = null;
                    sRate = null;
                    sFloor = null;
                }
                if (sLocation != null) {
                    if (sLocation.buildings != null && sLocation.buildings.Count > 1 && sBuildingID < 0 && lvLocation.ItemsSource.GetType() != typeof(List<CompanyBuilding>)) {
                        setupData();
                        return;
                    }
                    sLocation = null;
                    sBuilding = null;
                    sLot = null;
                    sRate = null;
                    sFloor = null;
                }
                // Locations are re-listed only when there are several, no building is pinned and
                // they are not already shown.
                if (passCompany.locations.Count > 1 && sBuildingID < 0 && lvLocation.ItemsSource != passCompany.locations) {
                    setupData();
                } else {
                    GridSearchView.IsVisible = true;
                    GridLocationView.IsVisible = false;
                }
            } else {
                // Outside the list view the page is popped, but only when it is not the only page
                // on the stack.
                if (Navigation.NavigationStack.Count > 1)
                    await Navigation.PopAsync();
            }
        }

        private void EntCompanyID_TextChanged(object sender, TextChangedEventArgs e) {
            // Any edit makes the earlier result void, so the button returns to "next" until a new
            // search succeeds.
            resetCompanyData();
            StackSearchResult.IsVisible = false;
            UpdateButtonState();
        }

        private void EntCompanyID_Completed(object sender, EventArgs e) {
            if(!string.IsNullOrEmpty(EntCompanyID.Text)) {
                // The keyboard's done key acts as the confirm button; only the ID text is checked
                // here, so a search can start even while the pass count is invalid.
                BtnConfirm_Clicked(null, EventArgs.Empty);
            }
        }
        #endregion
    }
}
