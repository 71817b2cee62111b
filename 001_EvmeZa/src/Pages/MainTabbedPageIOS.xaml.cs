/*
 * Builds the iOS main tab bar, opening on the page2 tab, and turns app notification messages into
 * tab switches and detail pages. While the page is visible, it holds one subscription to the
 * application-detail notification message. Each message is handled on a background task: the
 * matching bill or season pass is loaded behind a loading view. The page then returns to the main
 * thread to clear popups, select the right tab and rebuild that tab's navigation stack. Tab
 * changes set the status item colour, and PrepareChild picks page3 from parking lot, gate and
 * offline state.
 */
using System;
using System.Text;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Mail;
using System.IO;
using EvmeZa.General;
using EvmeZa.Model;
using Xamarin.Essentials;
using EvmeZa.Constant;
using Rg.Plugins.Popup.Services;
using System.Diagnostics;
using EvmeZa.Object;
using EvmeZa.SystemService;
using EvmeZa.Pages;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainTabbedPageIOS : CustomTabbedPage
    {
        public MainTabbedPageIOS()
        {

            InitializeComponent();
            // Overrides the default first-child selection so the app opens on the page2 tab.
            CurrentPage = page2;

        }

        public void UpdateEInoviceModuleTitle()
        {
            // Joins the first two characters of the user name, so a name shorter than two
            // characters throws here. A name starting with "60" keeps its current page3 title; any
            // other name gets the casual_parking string.
            string titleAccMs = string.Format("{0}{1}", SettingInfo.UserName[0], SettingInfo.UserName[1]);
            if (titleAccMs != "60")
            {
                page3.Title = ResourceLoader.Instance.GetString("casual_parking");
            }
        }


        protected override void OnAppearing()
        {
            // Removing any earlier subscription before subscribing means repeated appearances
            // leave a single handler instead of stacking duplicates.
            MessagingCenter.Unsubscribe<NotificationModel, NotificationObjv2>(this.MAIN_TABBED_PAGE, Constants.APP_NOTIFICATION_APPLICATIONDETAIL);
            SetupNotificationListener();

            base.OnAppearing();
        }


        protected override void OnDisappearing()
        {

            base.OnDisappearing();
            // Dropping the subscription here means notifications arriving while the page is hidden
            // cause no navigation.
            MessagingCenter.Unsubscribe<NotificationModel, NotificationObjv2>(this.MAIN_TABBED_PAGE, Constants.APP_NOTIFICATION_APPLICATIONDETAIL);
        }


        private void SetupNotificationListener()
        {

            // A null source accepts this message from any NotificationModel sender.
            MessagingCenter.Subscribe<NotificationModel, NotificationObjv2>(this.MAIN_TABBED_PAGE, Constants.APP_NOTIFICATION_APPLICATIONDETAIL, (notificationModel, notificationItem) =>
            {

                // Lookups run off the UI thread; every navigation change is marshalled back
                // through Device.BeginInvokeOnMainThread.
                Task.Run(async () =>
                {
                    try
                    {
                        await TTLoadingView.ShowLoading();

                        if (notificationItem.notificationType == (int)Enums.NotificationType.BillPaidStatus || notificationItem.notificationType == (int)Enums.NotificationType.ParkingEnded)
                        {
                            // An empty or null season pass name marks a company group bill, which
                            // selects both the group lookup and the group detail page.
                            bool isCompanyGroupBill = string.IsNullOrEmpty(notificationItem.seasonPassName);
                            pBill billObj = await ParkingBillModel.Instance.GetBillBySeasonPassId(notificationItem.entityTableId, isCompanyGroupBill);
                            if (billObj != null)
                            {
                                // Sets the unpaid-tab flag on the shared bill model before the
                                // bill pages are shown.
                                ParkingBillModel.Instance.IsCurrentTabUnpaid = true;
                                Device.BeginInvokeOnMainThread(async () =>
                                {

                                    await TTLoadingView.Dismiss();
                                    // Popups are cleared without animation so the tab switch is
                                    // not hidden behind them.
                                    await PopupNavigation.Instance.PopAllAsync(false);

                                    CurrentPage = page5;
                                    // The stack is reset to root first, so the result is root,
                                    // then ParkingBillPage, then the detail, whatever was open
                                    // before.
                                    await page5.Navigation.PopToRootAsync(false);
                                    Page billDetailPage;
                                    if (isCompanyGroupBill)
                                    {
                                        billDetailPage = new ParkingBillGroupDetailPage(billObj);
                                        await page5.Navigation.PushAsync(billDetailPage, true);
                                        // Inserting the list page under the already pushed detail
                                        // makes Back lead to the bill list instead of the tab
                                        // root.
                                        page5.Navigation.InsertPageBefore(new ParkingBillPage(), billDetailPage);
                                        return;
                                    }

                                    billDetailPage = new ParkingBillDetail(false, billObj);
                                    await page5.Navigation.PushAsync(billDetailPage, true);
                                    page5.Navigation.InsertPageBefore(new ParkingBillPage(), billDetailPage);
                                });
                            }
                            else
                            {
                                // With no bill found, the loader is hidden and no navigation
                                // happens.
                                await TTLoadingView.Dismiss();
                            }
                        }
                        else if (notificationItem.notificationType == (int)Enums.NotificationType.NewApplicationApprovedByOfficer || notificationItem.notificationType == (int)Enums.NotificationType.NewApplicationRejectedByOfficer || notificationItem.notificationType == (int)Enums.NotificationType.NewSeasonPassSuccess || notificationItem.notificationType == (int)Enums.NotificationType.NewSeasonPassFailue)
                        {
                            // For approval and season pass results, entityTableId is used as an
                            // approval id to fetch the pass.
                            SeasonPassObj passObj = await SeasonPassModel.Instance.GetPassDataWithApprovalId(notificationItem.entityTableId);
                            if (passObj != null)
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {

                                    await TTLoadingView.Dismiss();

                                    await PopupNavigation.Instance.PopAllAsync(false);

                                    CurrentPage = page2;
                                    await page2.Navigation.PopToRootAsync(false);
                                    // Opens the pass detail on page2 after resetting its stack to
                                    // root, so Back returns to the tab root.
                                    await page2.Navigation.PushAsync(new SeasonPassDetailPage(passObj, null), true);
                                });
                            }
                            else
                            {
                                await TTLoadingView.Dismiss();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure in lookup or navigation is logged and the loader is hidden
                        // so the UI is not left blocked.
                        Console.WriteLine("MainTabbedPageIOS , SetupNotificationListener caught exception " + e.Message + e.StackTrace);
                        await TTLoadingView.Dismiss();
                    }
                });

            },
            null);
        }


        private async void PrepareChild()
        {

            // Inside a parking lot, page3 is selected at once and the gate lookups are skipped.
            if (TransactionHelper.Instance.IsCurrentInParkingLot)
            {
                this.CurrentPage = page3;
                return;
            }

            SPassLotGateList gateData = await TTParkingLotHelper.Instance.GetSPGateParkingLotDataAsync(false);
            isUsableGate = await TTParkingLotHelper.Instance.IsAnyActiveGateData();

            if (gateData != null)
            {
                if (gateData.Count > 0)
                {
                    // Only a non-empty gate list retitles page3 via a binding to the
                    // ResourceLoader indexer key "entry".
                    page3.SetBinding(Page.TitleProperty, new Binding { Source = ResourceLoader.Instance, Path = "[entry]" });
                }
            }

            // An active gate moves the user to page3 unless it is already current.
            if (isUsableGate && CurrentPage != page3)
            {
                this.CurrentPage = page3;
            }

            // Offline mode selects page3 regardless of gate results.
            if (App.IsOfflineMode)
            {
                this.CurrentPage = page3;
            }

        }


        protected async override void OnCurrentPageChanged()
        {
            // Every tab except page2 passes true for the status item colour; page2 passes the
            // offline flag, so its colour changes when offline.
            if (CurrentPage == page1)
            {
                CommonService.ChangeStatusItemColor(true);

            }
            else if (CurrentPage == page2)
            {
                CommonService.ChangeStatusItemColor(App.IsOfflineMode);

            }
            else if (CurrentPage == page3)
            {
                CommonService.ChangeStatusItemColor(true);

            }
            else if (CurrentPage == page4)
            {
                CommonService.ChangeStatusItemColor(true);

            }
            else if (CurrentPage == page5)
            {
                CommonService.ChangeStatusItemColor(true);

            }

            // The base call runs after the colour update.
            base.OnCurrentPageChanged();
        }

    }
}
