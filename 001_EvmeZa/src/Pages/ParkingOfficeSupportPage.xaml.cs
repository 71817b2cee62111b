/*
 * Shows the parking offices handed in by the caller as a searchable list, either one per row or
 * two per row in a block grid, and starts an email to whichever office is tapped. The constructor
 * stores the issue text, the report type and the office list, and OnAppearing builds the page data
 * from them on first display. Pull-to-refresh rebuilds from that same stored list. Every rebuild
 * or search refills both CompanySites for the single-column list and CompanySitesPair for the
 * grid, so the two layouts always hold the same offices. IsListView decides which layout is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeZa.Constant;
using EvmeZa.Object;
using EvmeZa.SystemService;
using EvmeZa.Utils;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParkingOfficeSupportPage : ContentPage
    {
        /// <summary>
        /// Starts false, so the block grid is the default layout; HeaderBar_OnRightBtnTapped flips
        /// it.
        /// </summary>
        bool IsListView = false;
        /// <summary>
        /// Unfiltered offices with tap commands attached. It stays null until the first load, which
        /// is how OnAppearing tells a first display from a return to the page. Searches always
        /// filter from this list.
        /// </summary>
        List<ParkingOfficeSupport> FullCompanySites;

        string reportIssues;
        string typeOfReport;

        private RangeObservableCollection<ParkingOfficeSupport> supportParkingOfficeList;

        /// <summary>
        /// Created here so GetCompanySitesSupportList can refill it without a null check, unlike
        /// _CompanySitesPair, which ProcessToPairData creates on its first call.
        /// </summary>
        private RangeObservableCollection<ParkingOfficeSupport> _CompanySites = new RangeObservableCollection<ParkingOfficeSupport>();
        public RangeObservableCollection<ParkingOfficeSupport> CompanySites
        {
            get
            {
                return _CompanySites;
            }
            set
            {
                _CompanySites = value;
                OnPropertyChanged(nameof(CompanySites));
            }
        }

        private RangeObservableCollection<ParkingOfficeSupportPair> _CompanySitesPair;
        public RangeObservableCollection<ParkingOfficeSupportPair> CompanySitesPair
        {
            get
            {
                return _CompanySitesPair;
            }
            set
            {
                // Raising the change lets bindings pick up a replaced collection; refills through
                // ClearAndAddRange keep the same instance instead.
                _CompanySitesPair = value;
                OnPropertyChanged(nameof(CompanySitesPair));
            }
        }

        public ParkingOfficeSupportPage(string reportIssue, RangeObservableCollection<ParkingOfficeSupport> supportCompaniesList, string reportType = "")
        {
            InitializeComponent();
            // The handlers wired here read the fields set below only when an event fires, so the
            // order of these calls does not matter.
            SetupControl();

            reportIssues = reportIssue;
            typeOfReport = reportType;
            supportParkingOfficeList = supportCompaniesList;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loads only once, so coming back to this page keeps the current lists and search
            // results instead of rebuilding them.
            if (FullCompanySites == null)
            {
                GetCompanySitesSupportList();
            }
        }

        private void SetupControl()
        {
            EmptyView.Refreshing += (s, e) =>
            {
                // The reload only reshapes in-memory data, so the spinner is cleared at once
                // rather than after an async load.
                EmptyView.IsRefreshing = false;
                GetCompanySitesSupportList();
            };

            lvCompanySitesBlock.Refreshing += (s, e) =>
            {
                lvCompanySitesBlock.IsRefreshing = false;
                GetCompanySitesSupportList();
            };

            lvCompanySites.Refreshing += (s, e) =>
            {
                lvCompanySites.IsRefreshing = false;
                GetCompanySitesSupportList();
            };

            HeaderBar.EntrySearch.TextChanged += (s, e) =>
            {
                FilterCompany(e.NewTextValue);
            };

            // Turns back on the pull-to-refresh that HeaderBar_OnRightBtn1Tapped switched off.
            HeaderBar.OnSearchBarDismiss += (s, e) =>
            {
                lvCompanySites.IsPullToRefreshEnabled = true;
                lvCompanySitesBlock.IsPullToRefreshEnabled = true;
            };
        }

        private void GetCompanySitesSupportList()
        {
            // Attaches the tap command to each office while copying them into FullCompanySites.
            FullCompanySites = supportParkingOfficeList.Select(company =>
            {
                company.TappedCommand = new Command(OnCompanyTapped);
                return company;
            }).ToList();

            ProcessToPairData(FullCompanySites);
            CompanySites.ClearAndAddRange(FullCompanySites);

            // Shows the empty view when there are no offices; otherwise only the layout for the
            // current mode is made visible.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (FullCompanySites.Count == 0)
                {
                    EmptyView.IsVisible = true;
                    lvCompanySites.IsVisible = false;
                    lvCompanySitesBlock.IsVisible = false;
                }
                else
                {
                    EmptyView.IsVisible = false;

                    if (IsListView)
                    {
                        lvCompanySites.IsVisible = true;
                    }
                    else
                    {
                        lvCompanySitesBlock.IsVisible = true;
                    }
                }
            });

            GridMain.IsLoading = false;
        }

        private void FilterCompany(string filterKey)
        {
            // A null or empty key restores the full list in both layouts.
            if (string.IsNullOrEmpty(filterKey))
            {
                ProcessToPairData(FullCompanySites);
                CompanySites.ClearAndAddRange(FullCompanySites);
            }
            else
            {
                // Case-insensitive substring match on the site name, so "cent" matches "Central
                // Park".
                var searchCompany = FullCompanySites.Where((x) =>
                {
                    return x.companySiteName.ToLowerInvariant().Contains(filterKey.ToLowerInvariant());
                }).ToList();
                ProcessToPairData(searchCompany);
                CompanySites.ClearAndAddRange(searchCompany);
            }

            // Decides visibility from the refilled list, so a search with no matches shows the
            // empty view.
            if (CompanySites.Count == 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    EmptyView.IsVisible = true;
                    lvCompanySitesBlock.IsVisible = false;
                    lvCompanySites.IsVisible = false;
                });
            }
            else
            {
                EmptyView.IsVisible = false;
                if (IsListView)
                {
                    lvCompanySites.IsVisible = true;
                }
                else
                {
                    lvCompanySitesBlock.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Groups offices two per row for the grid. With five offices, i takes 0, 2 and 4, giving
        /// pairs (0,1), (2,3) and (4, no Right). An empty list gives no pairs.
        /// </summary>
        private void ProcessToPairData(List<ParkingOfficeSupport> fullSupportCompanies)
        {
            List<ParkingOfficeSupportPair> sitesData = new List<ParkingOfficeSupportPair>();
            for (int i = 0; i < fullSupportCompanies.Count; i += 2)
            {
                ParkingOfficeSupportPair sitePair = null;
                if (i + 1 >= fullSupportCompanies.Count)
                {
                    sitePair = new ParkingOfficeSupportPair()
                    {
                        Left = fullSupportCompanies[i]
                    };
                }
                else
                {
                    sitePair = new ParkingOfficeSupportPair()
                    {
                        Left = fullSupportCompanies[i],
                        Right = fullSupportCompanies[i + 1]
                    };
                }

                sitesData.Add(sitePair);

            }

            // The first call creates the collection through the setter so bindings see it; later
            // calls refill it in place.
            if (CompanySitesPair == null)
            {
                CompanySitesPair = new RangeObservableCollection<ParkingOfficeSupportPair>(sitesData);
            }
            else
            {
                CompanySitesPair.ClearAndAddRange(sitesData);
            }
        }

        private async void OnCompanyTapped(object param)
        {
            // The Command passes the tapped office as its parameter.
            var company = (ParkingOfficeSupport)param;

            // bug #384: change the email title to Company name and add '[Issue Type]' to the title.
            var mailUtils = typeOfReport != ""
                ? new MailUtils(company.companySiteEmail, $"Contact Us [{typeOfReport}]: {company.companySiteName}", reportIssues)
                : new MailUtils(company.companySiteEmail, $"Contact Us: {company.companySiteName}", reportIssues);
            await mailUtils.OnSendEmail();

            // Once the email step finishes, every ContactParkingOfficePage and
            // ParkingOfficeSupportPage, including this page, is taken off the stack. This returns
            // the user to whatever page lay beneath them.
            var contactPages = Navigation.NavigationStack.Where(x =>
            {
                return x.GetType() == typeof(ContactParkingOfficePage) || x.GetType() == typeof(ParkingOfficeSupportPage);
            }).ToList();
            if (contactPages != null && contactPages.Count() > 0)
            {
                foreach (var page in contactPages)
                {
                    Navigation.RemovePage(page);
                }
            }
        }

        private async void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            // don't allow back when on root or on first page
            if (Navigation.NavigationStack.Count >= 2)
            {
                await Navigation.PopAsync();
            }
        }

        private void HeaderBar_OnRightBtnTapped(object sender, EventArgs e)
        {
            // The header icon then shows the other layout, the one the next tap will switch to.
            IsListView = !IsListView;

            if (IsListView)
            {
                HeaderBar.RightButtonType = HeaderButtonEnum.BlockIcon;

                // Unlike the search path, both layouts are set explicitly here, so the one just
                // left is hidden.
                if (CompanySites.Count == 0)
                {
                    EmptyView.IsVisible = true;
                    lvCompanySitesBlock.IsVisible = false;
                    lvCompanySites.IsVisible = false;
                }
                else
                {
                    EmptyView.IsVisible = false;
                    lvCompanySitesBlock.IsVisible = false;
                    lvCompanySites.IsVisible = true;
                }
            }
            else
            {
                HeaderBar.RightButtonType = HeaderButtonEnum.ListIcon;

                if (CompanySites.Count == 0)
                {
                    EmptyView.IsVisible = true;
                    lvCompanySitesBlock.IsVisible = false;
                    lvCompanySites.IsVisible = false;
                }
                else
                {
                    EmptyView.IsVisible = false;
                    lvCompanySitesBlock.IsVisible = true;
                    lvCompanySites.IsVisible = false;
                }
            }
        }

        private void HeaderBar_OnRightBtn1Tapped(object sender, EventArgs e)
        {
            // disable pull to refresh
            lvCompanySites.IsPullToRefreshEnabled = false;
            lvCompanySitesBlock.IsPullToRefreshEnabled = false;
        }
    }
}
