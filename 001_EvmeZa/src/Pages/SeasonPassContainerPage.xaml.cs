/*
 * Hosts the season pass screens through the XAML-declared view model `vm`, which it links to this
 * page and asks to build and refresh the selected view. The page counts as ready once a login
 * token exists or, failing that, once the app's login-done message arrives. A notification message
 * listener runs lookups on a background task and then, on the main thread, opens a bill or pass
 * detail page. Each appearance switches between an offline overlay and a refresh of the selected
 * view, and the first online appearance starts an update check that waits for
 * `CommonService.appVC`.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvmeZa.Constant;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.Pages.MyPass;
using EvmeZa.SystemService;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SeasonPassContainerPage : ContentPage
    {
        /// <summary>
        /// Set to true here only when a token exists at construction, or later when the login-done
        /// message arrives.
        /// </summary>
        public bool isPageReady = false;
        /// <summary>
        /// Makes the header insets reattach only on the first allocation with a nonzero width and
        /// height.
        /// </summary>
        private bool IsInsetSetuped = false;
        private bool IsNotiMCSubscribed;

        public SeasonPassContainerPage()
        {
            InitializeComponent();
            GridMain.InitLoader();
            // Gives the view model its page reference before it builds its season pass view.
            vm.containerPage = this;
            vm.InitSeasonPassView();

            if (General.SettingInfo.token != null)
                isPageReady = true;
            else
            {
                // This runs only when no token exists yet. The handler unsubscribes itself before
                // anything else, so a repeated login message marks the page ready and refreshes
                // the view only once.
                MessagingCenter.Subscribe<App, bool>(this, Constants.APP_DONELOGIN_MSG, (page, message) =>
                {
                    MessagingCenter.Unsubscribe<App, bool>(this, Constants.APP_DONELOGIN_MSG);
                    isPageReady = true;
                    vm.UpdateSelectedView();
                });
            }

            if (!IsNotiMCSubscribed)
            {
                IsNotiMCSubscribed = true;
                SetupNotificationListener();
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Ensure it only setup once when device launch.
            if (width > 0 && height > 0 && !IsInsetSetuped)
            {
                IsInsetSetuped = true;
                HeaderBar.ReAttachInsets();
            }
            base.OnSizeAllocated(width, height);
        }

        private void SetupNotificationListener()
        {
            // The subscriber key is a fixed string rather than this page, and the handler works
            // with this page's `Navigation`.
            MessagingCenter.Subscribe<NotificationModel, NotificationObjv2>("FENLALOR_MAIN_PAGE", Constants.APP_NOTIFICATION_APPLICATIONDETAIL, (model, notificationItem) =>
            {
                // Lookups run off the UI thread, so every navigation and loading dismissal below
                // is sent back through `Device.BeginInvokeOnMainThread`.
                Task.Run(async () =>
                {
                    try
                    {
                        await TTLoadingView.ShowLoading();
                        //Need season pass name to tell if it is company bill
                        if (notificationItem.notificationType == 2 || notificationItem.notificationType == 1)
                        {
                            // A null or empty pass name marks a company group bill. For example,
                            // "" opens `ParkingBillGroupDetailPage`, and any non-empty name opens
                            // `ParkingBillDetail`.
                            var isCompanyGroupBill = string.IsNullOrEmpty(notificationItem.seasonPassName);
                            pBill billObj = await ParkingBillModel.Instance.GetBillBySeasonPassId(notificationItem.entityTableId, isCompanyGroupBill);

                            if (billObj != null)
                            {
                                ParkingBillModel.Instance.IsCurrentTabUnpaid = true;
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await TTLoadingView.Dismiss();
                                    // Closes every open popup without animation, so the pushed
                                    // detail page is not left behind one.
                                    await PopupNavigation.Instance.PopAllAsync(false);
                                    Page billDetailPage;
                                    if (isCompanyGroupBill)
                                    {
                                        billDetailPage = new ParkingBillGroupDetailPage(billObj);
                                        await Navigation.PushAsync(billDetailPage, true);
                                        // Inserting after the push puts the bill list under the
                                        // detail page, so the stack goes from [container, detail]
                                        // to [container, ParkingBillPage, detail] and Back lands
                                        // on the list.
                                        Navigation.InsertPageBefore(new ParkingBillPage(), billDetailPage);
                                    }
                                    else
                                    {
                                        billDetailPage = new ParkingBillDetail(false, billObj);
                                        await Navigation.PushAsync(billDetailPage, true);
                                        Navigation.InsertPageBefore(new ParkingBillPage(), billDetailPage);
                                    }
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await TTLoadingView.Dismiss();
                                });
                            }
                        }
                        else if (notificationItem.notificationType == 4 || notificationItem.notificationType == 5 || notificationItem.notificationType == 3 || notificationItem.notificationType == 6)
                        {
                            // Notification types 3 to 6 look up the pass by the approval id
                            // carried in `entityTableId`.
                            var passObj = await SeasonPassModel.Instance.GetPassDataWithApprovalId(notificationItem.entityTableId);
                            if (passObj != null)
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await TTLoadingView.Dismiss();
                                    await PopupNavigation.Instance.PopAllAsync(false);
                                    // Takes a snapshot with `ToList` before removing pages, so the
                                    // stack is not changed while it is being enumerated. Only
                                    // instances of this container page stay, which puts the pass
                                    // detail page directly above the container.
                                    var pages = Navigation.NavigationStack.Where(x => x.GetType() != typeof(SeasonPassContainerPage)).ToList();
                                    foreach (var item in pages)
                                    {
                                        Navigation.RemovePage(item);
                                    }
                                    await Navigation.PushAsync(new SeasonPassDetailPage(passObj, null), true);
                                });
                            }

                            else
                                await TTLoadingView.Dismiss();
                        
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed lookup or navigation is logged, and the loading view is still
                        // dismissed.
                        System.Console.WriteLine("GOPMainPage , SetupNotificationListener caught exception " + e.Message + e.StackTrace);
                        await TTLoadingView.Dismiss();
                    }
                });
            });
        }

        private void CheckForUpdate()
        {
            Task.Run(async () => {
                // While `appVC` is null, the method waits two seconds and calls itself, which
                // starts a new background task each time. This repeats without a limit until
                // `appVC` is set.
                if (CommonService.appVC == null)
                {
                    await Task.Delay(2000).ConfigureAwait(false);
                    CheckForUpdate();
                }
                else
                {
                    CommonService.CheckForUpdate();
                }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Offline mode shows the overlay and skips the view refresh. `WifiBtn_Clicked` is what
            // clears the overlay later.
            if (App.IsOfflineMode)
            {
                GridOfflineMode.IsVisible = true;
            }
            else
            {
                GridOfflineMode.IsVisible = false;
                vm.UpdateSelectedView();
            }

            // Display in-app notification if first launch needed update
            if (App.IsFirstLaunch && !App.IsOfflineMode)
            {
                // Runs only on the first online appearance. If the first launch is offline,
                // `IsFirstLaunch` stays true, so the check runs on the next online appearance.
                CheckForUpdate();
                App.IsFirstLaunch = false;
            }
        }

        #region Season Pass Header

        void HeaderBar_OnTitleTapped(System.Object sender, System.EventArgs e)
        {
            // Season Pass page title tapped, toggle the explanation text.
            stackDesc.IsExpand = !stackDesc.IsExpand;
        }

        void HeaderBar_OnRightBtnTapped(System.Object sender, System.EventArgs e)
        {
            // Passes the header button tap to whichever view is selected. Any other view type
            // ignores it.
            if (vm.SelectedView is SeasonPassPage seasonPassView)
            {
                seasonPassView.OnRightHeaderBtnTapped();
            }
            else if (vm.SelectedView is MyPassPage myPassView)
            {
                myPassView.OnRightHeaderBtnTapped();
            }
        }

        #endregion

        #region Season Pass Layout

        #region  (N) No network content

        private void WifiBtn_Clicked(System.Object sender, System.EventArgs e)
        {
            // The overlay is hidden and the view refreshed only when connectivity is back. If the
            // device is still offline, the overlay stays.
            var isOnline = CommonService.CheckConnectivity();
            if (isOnline)
            {
                GridOfflineMode.IsVisible = false;
                vm.UpdateSelectedView();
            }
        }

        #endregion

        #region Bill Tab

        void ApplicationTabCommand(System.Object sender, System.EventArgs e)
        {
            // Selects the application tab. `MyPassTapCommand` sets the same flag back to false.
            vm.IsCurrentTabApplication = true;
        }

        void MyPassTapCommand(System.Object sender, System.EventArgs e)
        {
            vm.IsCurrentTabApplication = false;
        }

        #endregion

        #endregion
    }
}
