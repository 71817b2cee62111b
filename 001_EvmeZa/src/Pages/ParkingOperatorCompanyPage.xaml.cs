/*
 * Loads the parking operator companies from an HTTP endpoint, sorts them by name and shows them
 * either as a list or as a block layout, switched from the header bar. GetOperatorCompanyList
 * fetches on a background task and keeps the sorted result in FullOperatorCompanies. It then fills
 * two bound collections on the main thread: a flat one and one of consecutive pairs. Search text
 * filters FullOperatorCompanies locally without refetching. Tapping a company uses the season pass
 * locations, loaded in the background on each appearance or on demand, to choose between
 * PurchaseSeasonPassPage and PurchaseCompanyPassPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvmeZa.Constant;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using EvmeZa.General;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParkingOperatorCompanyPage : ContentPage
    {
        /// <summary>
        /// False means the block control is the one made visible after a load, a filter or a
        /// toggle; HeaderBar_OnRightBtnTapped flips it.
        /// </summary>
        private bool IsListView = false;
        /// <summary>
        /// Sorted, unfiltered result of the last successful fetch. It stays null until then, which
        /// OnAppearing uses to fetch only once, and FilterCompany always filters from it.
        /// </summary>
        private List<ParkingOperatorCompany> FullOperatorCompanies;
        /// <summary>
        /// Season pass locations for all companies; null until a load completes, and possibly still
        /// null after it.
        /// </summary>
        private List<SPassLocationObj> LocationList;
        private RangeObservableCollection<ParkingOperatorCompany> _OperatorCompanies = new RangeObservableCollection<ParkingOperatorCompany>();
        public RangeObservableCollection<ParkingOperatorCompany> OperatorCompanies
        {
            set
            {
                _OperatorCompanies = value;
                OnPropertyChanged("OperatorCompanies");
            }
            get
            {
                return _OperatorCompanies;
            }

        }

        /// <summary>
        /// Created through the setter on the first ProcessToPairData call so bindings are notified
        /// of the new instance; later calls refill it in place.
        /// </summary>
        private RangeObservableCollection<ParkingOperatorCompanyPair> _OperatorCompaniesPair;
        public RangeObservableCollection<ParkingOperatorCompanyPair> OperatorCompaniesPair
        {
            set
            {
                _OperatorCompaniesPair = value;
                OnPropertyChanged("OperatorCompaniesPair");
            }
            get
            {
                return _OperatorCompaniesPair;
            }
        }

        public ParkingOperatorCompanyPage()
        {
            InitializeComponent();
            GridMain.InitLoader();
            SetupControl();
        }

        private void SetupControl()
        {
            // Each pull-to-refresh handler stops its own spinner at once, since GridMain's loader
            // shows progress instead, then refetches. A refetch refills both collections
            // unfiltered even if search text is still entered.
            EmptyView.Refreshing += (object s, EventArgs e) =>
            {
                EmptyView.IsRefreshing = false;
                GetOperatorCompanyList();
            };

            lvOperatorCompanyBlock.Refreshing += (object s, EventArgs e) =>
            {
                lvOperatorCompanyBlock.IsRefreshing = false;
                GetOperatorCompanyList();
            };

            lvOperatorCompany.Refreshing += (object s, EventArgs e) =>
            {
                lvOperatorCompany.IsRefreshing = false;
                GetOperatorCompanyList();
            };

            HeaderBar.EntrySearch.TextChanged += (object s, TextChangedEventArgs e) =>
            {
                FilterCompany(e.NewTextValue);
            };

            // Turns back on the pull-to-refresh that HeaderBar_OnRightBtn1Tapped turns off.
            HeaderBar.OnSearchBarDismiss += (object s, EventArgs e) =>
            {
                lvOperatorCompany.IsPullToRefreshEnabled = true;
                lvOperatorCompanyBlock.IsPullToRefreshEnabled = true;
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Returning to the page does not refetch once a list is held; only pull-to-refresh
            // does.
            if (FullOperatorCompanies == null)
            {
                GetOperatorCompanyList();
            }

            // Fire-and-forget refresh of locations on every appearance. If a tap comes before it
            // finishes, OnCompanyTapped loads them itself.
            Task.Run(async () =>
            {
                LocationList = await SeasonPassModel.Instance.GetSPassLocations();
            });

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        void GetOperatorCompanyList()
        {
            Task.Run(async () =>
            {
                try
                {
                    GridMain.IsLoading = true;

                    // ConfigureAwait(false) resumes off the UI thread, so the UI work below is
                    // marshalled with BeginInvokeOnMainThread.
                    var resp = await TTHttp.Instance.GET(Constant.TTHttpURL.urlGetPassOperatorCompanyListing, true).ConfigureAwait(false);
                    GridMain.IsLoading = false;
                    // Code 0 is success; code 1 shows the empty view without an alert; any other
                    // code also shows the empty view and raises the failure alert.
                    if (resp.Code == 0)
                    {
                        var searchResult = JsonConvert.DeserializeObject<RangeObservableCollection<ParkingOperatorCompany>>(resp.JsonData.ToString());

                        // Each company gets a Command that passes the company itself to
                        // OnCompanyTapped, so taps in either view go through one handler.
                        FullOperatorCompanies = searchResult.Select(company =>
                        {
                            company.TappedCommand = new Command(OnCompanyTapped);

                            return company;
                        }).OrderBy(x => x.companyName).ToList();


                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ProcessToPairData(FullOperatorCompanies);

                            if (FullOperatorCompanies != null)
                                OperatorCompanies.ClearAndAddRange(FullOperatorCompanies);

                            EmptyView.IsVisible = false;

                            // Only the control matching the current mode is shown; the other keeps
                            // whatever visibility it had.
                            if (IsListView == true)
                            {
                                lvOperatorCompany.IsVisible = true;
                            }
                            else
                            {
                                lvOperatorCompanyBlock.IsVisible = true;

                            }
                        });
                    }
                    else if (resp.Code == 1)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            EmptyView.IsVisible = true;
                            lvOperatorCompanyBlock.IsVisible = false;
                            lvOperatorCompany.IsVisible = false;

                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            EmptyView.IsVisible = true;
                            lvOperatorCompanyBlock.IsVisible = false;
                            lvOperatorCompany.IsVisible = false;
                            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("msg_failed_obtaindata"), TTAlertType.Alert);

                        });
                    }
                }
                catch (Exception msg)
                {
                    // Any failure, including JSON deserialization, ends the same way as an error
                    // code, and the loader is also reset here because the earlier reset may have
                    // been skipped.
                    Console.WriteLine(msg.Message);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        GridMain.IsLoading = false;
                        EmptyView.IsVisible = true;
                        lvOperatorCompanyBlock.IsVisible = false;
                        lvOperatorCompany.IsVisible = false;
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("msg_failed_obtaindata"), TTAlertType.Alert);
                    });
                }
            });
        }

        /// <summary>
        /// Groups the list into consecutive pairs for the two-column layout, keeping order. For
        /// example, five companies A to E give (A,B), (C,D) and (E, no Right). A null list shows
        /// the empty view and leaves the pair collection unchanged.
        /// </summary>
        private void ProcessToPairData(List<ParkingOperatorCompany> fullOperatorCompanies)
        {
            if (fullOperatorCompanies == null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.EmptyView.IsVisible = true;
                    lvOperatorCompanyBlock.IsVisible = false;
                    lvOperatorCompany.IsVisible = false;
                });
            }
            else
            {
                List<ParkingOperatorCompanyPair> paired = new List<ParkingOperatorCompanyPair>();

                for (int i = 0; i < fullOperatorCompanies.Count; i += 2)
                {
                    ParkingOperatorCompanyPair temp = null;
                    // The odd last item has no partner, so Right is left unset.
                    if ((i + 1) >= fullOperatorCompanies.Count)
                    {
                        temp = new ParkingOperatorCompanyPair
                        {
                            Left = fullOperatorCompanies[i]
                        };
                    }
                    else
                    {
                        temp = new ParkingOperatorCompanyPair
                        {
                            Left = fullOperatorCompanies[i],
                            Right = fullOperatorCompanies[i + 1]
                        };

                    }

                    paired.Add(temp);
                }

                if (OperatorCompaniesPair == null)
                {
                    OperatorCompaniesPair = new RangeObservableCollection<ParkingOperatorCompanyPair>(paired);
                }
                else
                {
                    OperatorCompaniesPair.ClearAndAddRange(paired);
                }
            }
        }

        /// <summary>
        /// Receives the tapped ParkingOperatorCompany from its Command. If any location belongs to
        /// that company, it opens PurchaseSeasonPassPage; otherwise, or when locations cannot be
        /// loaded, it opens PurchaseCompanyPassPage for the company.
        /// </summary>
        private async void OnCompanyTapped(object param)
        {
            var FilterOperatorCompany = ((ParkingOperatorCompany)param);

            // Locations are still missing, so they are loaded here with the loader shown.
            if (LocationList == null)
            {
                GridMain.IsLoading = true;
                LocationList = await SeasonPassModel.Instance.GetSPassLocations();
                GridMain.IsLoading = false;
            }

            // A second null means the load produced nothing.
            if (LocationList == null)
            {
                ShowPurchaseCompanyPassPage(FilterOperatorCompany.companyId);
            }
            else
            {
                List<SPassLocationObj> list = new List<SPassLocationObj>();

                if (FilterOperatorCompany != null)
                {
                    // Only decides which page to open; PurchaseSeasonPassPage still receives the
                    // whole LocationList together with the company.
                    list = LocationList.Where(x => x.companyId == FilterOperatorCompany.companyId).
                           ToList();
                }

                if (list.Count > 0)
                {
                    // Checking the navigation stack keeps repeated taps from pushing the page
                    // twice.
                    if (Navigation.NavigationStack.Any(x => x.GetType() == typeof(PurchaseSeasonPassPage)) == false)
                    {

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.PushAsync(new PurchaseSeasonPassPage(LocationList, FilterOperatorCompany));
                            // The search bar is dismissed only after the push completes, which
                            // also re-enables pull-to-refresh through OnSearchBarDismiss.
                            HeaderBar.DismissSearchBar();
                        });
                    }
                }
                else
                {
                    ShowPurchaseCompanyPassPage(FilterOperatorCompany.companyId);
                }
            }
        }

        private void ShowPurchaseCompanyPassPage(int companyId)
        {
            // Same duplicate-push guard as for PurchaseSeasonPassPage.
            if (Navigation.NavigationStack.Any(x => x.GetType() == typeof(PurchaseCompanyPassPage)) == false)
            {

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PushAsync(new PurchaseCompanyPassPage(-1, -1, companyid: companyId));
                    HeaderBar.DismissSearchBar();
                });
            }
        }

        /// <summary>
        /// Called on every change of the search text. An empty text restores the full list.
        /// Otherwise it keeps companies whose companyName contains the text, case-insensitively by
        /// invariant lowercasing, so "park" matches "City Parking".
        /// </summary>
        private void FilterCompany(string filterKey)
        {


            if (string.IsNullOrEmpty(filterKey))
            {
                ProcessToPairData(FullOperatorCompanies);
                if (FullOperatorCompanies != null)
                    OperatorCompanies.ClearAndAddRange(FullOperatorCompanies);
            }
            else
            {
                // Before the first successful fetch there is nothing to filter, and both
                // collections are left as they are.
                if (FullOperatorCompanies != null)
                {
                    var FilteredCompany = FullOperatorCompanies.Where(x => x.companyName.ToLowerInvariant().
                                                                      Contains(filterKey.ToLowerInvariant())).
                                                                      ToList();

                    ProcessToPairData(FilteredCompany);
                    OperatorCompanies.ClearAndAddRange(FilteredCompany);
                }
            }



            // Visibility follows the flat collection's count after filtering, so a search with no
            // match shows the empty view.
            if (OperatorCompanies.Count == 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    EmptyView.IsVisible = true;
                    lvOperatorCompanyBlock.IsVisible = false;
                    lvOperatorCompany.IsVisible = false;

                });
            }
            else
            {
                // Unlike the empty branch, this one runs directly; the text-changed event already
                // arrives on the UI thread.
                EmptyView.IsVisible = false;

                if (IsListView == true)
                {
                    lvOperatorCompany.IsVisible = true;
                }
                else
                {
                    lvOperatorCompanyBlock.IsVisible = true;
                }
            }
        }


        private void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            // Pops only while this page type is on the navigation stack.
            if (Navigation.NavigationStack.Any(x => x.GetType() == typeof(ParkingOperatorCompanyPage)) == true)
            {
                Navigation.PopAsync();
            }
        }

        private void HeaderBar_OnRightBtnTapped(object sender, EventArgs e)
        {
            // The header's right icon is set to the mode the next tap will switch to: the block
            // icon while the list is shown, and the reverse.
            IsListView = !IsListView;
            if (IsListView)
            {
                HeaderBar.RightButtonType = HeaderButtonEnum.BlockIcon;
                lvOperatorCompanyBlock.IsVisible = false;
                lvOperatorCompany.IsVisible = true;
            }
            else
            {
                HeaderBar.RightButtonType = HeaderButtonEnum.ListIcon;
                lvOperatorCompanyBlock.IsVisible = true;
                lvOperatorCompany.IsVisible = false;
            }
        }

        private void HeaderBar_OnRightBtn1Tapped(object sender, EventArgs e)
        {
            // Pull-to-refresh stays off on both controls until the search bar is dismissed.
            lvOperatorCompany.IsPullToRefreshEnabled = false;
            lvOperatorCompanyBlock.IsPullToRefreshEnabled = false;
        }
    }
}
