/*
 * Hosts the app's five navigation tabs and keeps each tab's icon and root page in step with the
 * selected tab. OnCurrentPageChanged lazily pushes a root page into an empty tab stack and swaps
 * the orange and grey icons through the Page1Image to Page5Image properties.
 * SetupNotificationListener listens for notification messages, loads the bill or pass named by the
 * notification on a background task, then on the main thread clears the target tab's stack down to
 * its root, switches to that tab and pushes the detail page. The subscription is registered once
 * in the constructor and removed in OnDisappearing, both keyed on MAIN_TABBED_PAGE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using EvmeZa.General;
using EvmeZa.Constant;
using EvmeZa.Object;
using EvmeZa.Model;
using EvmeZa.SystemService;

using pBill = EvmeZa.Object.pBill;
using NotificationObjv2 = EvmeZa.Object.NotificationObjv2;
using Constants = EvmeZa.Constant.Constants;
using Rg.Plugins.Popup.Services;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainTabbedPage : CustomTabbedPage
    {
        /// <summary>
        /// Each icon setter raises PropertyChanged, so anything bound to it refreshes when
        /// OnCurrentPageChanged swaps the icon.
        /// </summary>
        public ImageSource Page1Image
        {
            get => this._page1Image;
            set
            {
                this._page1Image = value;
                this.OnPropertyChanged(nameof(Page1Image));
            }
        }
        public ImageSource Page2Image
        {
            get => this._page2Image;
            set
            {
                this._page2Image = value;
                this.OnPropertyChanged(nameof(Page2Image));
            }
        }
        public ImageSource Page3Image
        {
            get => this._page3Image;
            set
            {
                this._page3Image = value;
                this.OnPropertyChanged(nameof(Page3Image));
            }
        }
        public ImageSource Page4Image
        {
            get => this._page4Image;
            set
            {
                this._page4Image = value;
                this.OnPropertyChanged(nameof(Page4Image));
            }
        }
        public ImageSource Page5Image
        {
            get => this._page5Image;
            set
            {
                this._page5Image = value;
                this.OnPropertyChanged(nameof(Page5Image));
            }
        }

        /// <summary>
        /// Every tab starts grey; OnCurrentPageChanged turns only the selected tab's icon orange.
        /// </summary>
        ImageSource _page1Image = ImageExt.Icon_Grey_Home;
        ImageSource _page2Image = ImageExt.Icon_Grey_SeasonPass;
        ImageSource _page3Image = ImageExt.Icon_Grey_Receipt;
        ImageSource _page4Image = ImageExt.Icon_Grey_History;
        ImageSource _page5Image = ImageExt.Icon_Grey_More;

        public MainTabbedPage()
        {
            InitializeComponent();

            // The season-pass tab is selected at start-up, before the notification subscription is
            // registered.
            this.CurrentPage = this.page2;
            this.SetupNotificationListener();
        }

        /// <summary>
        /// Reads the first two characters of SettingInfo.UserName, so a user name shorter than two
        /// characters throws IndexOutOfRangeException; for any prefix other than "60" the third
        /// tab's title is replaced by the "casual_parking" string.
        /// </summary>
        public void UpdateEInoviceModuleTitle()
        {
            string countryStr = string.Format("{0}{1}", SettingInfo.UserName[0], SettingInfo.UserName[1]);
            if (countryStr != "60")
            {
                this.page3.Title = EvmeZa.SystemService.ResourceLoader.Instance.GetString("casual_parking");
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The sender type, argument type, subscriber and message key must match the Subscribe
            // call exactly, or the handler stays registered.
            MessagingCenter.Unsubscribe<NotificationModel, NotificationObjv2>(MAIN_TABBED_PAGE, Constants.APP_NOTIFICATION_APPLICATIONDETAIL);
        }

        private void SetupNotificationListener()
        {
            // The handler runs its work in Task.Run so the bill and pass lookups happen off the UI
            // thread; every navigation change is sent back through Device.BeginInvokeOnMainThread.
            MessagingCenter.Subscribe<NotificationModel, NotificationObjv2>(MAIN_TABBED_PAGE, Constants.APP_NOTIFICATION_APPLICATIONDETAIL, (notificationModel, notificationItem) =>
            {
                Task.Run(async () =>
                {
                    try
                    {
                        // The loading overlay is shown before any lookup and is dismissed on every
                        // branch below, including the exception handler.
                        await TTLoadingView.ShowLoading();

                        //  This notification type is used for unpaid type bill only
                        if (notificationItem.notificationType == (int) NOTIFICATION_TYPE.ResidentBill ||
                            notificationItem.notificationType == (int) NOTIFICATION_TYPE.CompanyBillBulk)
                        {
                            //  Check whether it is company bill bulk by idenify seasonPassName empty
                            //  for Bulk bill mode only, seasonPassName dont have value
                            bool isCompanyGroupBill = string.IsNullOrEmpty(notificationItem.seasonPassName);
                            // The lookup receives the bulk flag, so the same entityTableId is read
                            // as a company group bill when seasonPassName is empty.
                            pBill? billObj = await ParkingBillModel.Instance.GetBillBySeasonPassId(notificationItem.entityTableId, isCompanyGroupBill);

                            if (billObj != null)
                            {
                                // Marks the unpaid view as current, so the bill pages opened below
                                // show the unpaid list.
                                ParkingBillModel.Instance.IsCurrentTabUnpaid = true; 

                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await TTLoadingView.Dismiss();
                                    // Popups are closed without animation so the pushed detail
                                    // page is not hidden behind a leftover popup.
                                    await PopupNavigation.Instance.PopAllAsync(false);

                                    // ToList captures the pages to remove before the loop, because
                                    // removing from NavigationStack while enumerating it lazily
                                    // would change the sequence under iteration.
                                    IEnumerable<Page> removeTargets = ((NavigationPage)this.page5)
                                        .Navigation
                                        .NavigationStack
                                        .Where(x => x.GetType() != typeof(MoreOptionPage))
                                        .ToList();

                                    foreach (Page page in removeTargets)
                                    {
                                        ((NavigationPage)this.page5).Navigation.RemovePage(page);
                                    }

                                    // Switching tabs only after the stack is trimmed means the
                                    // More tab shows its MoreOptionPage root and not a stale page.
                                    this.CurrentPage = this.page5;

                                    // After the push and insert, the stack reads MoreOptionPage,
                                    // ParkingBillPage, detail page, so pressing back from the
                                    // detail lands on the bill list before the More menu. For
                                    // example, a stack of MoreOptionPage, A, B is first cut to
                                    // MoreOptionPage, then grows to those three pages.
                                    Page billDetailPage;
                                    if(isCompanyGroupBill)
                                    {
                                        // Group bills open the group detail page; single bills
                                        // open ParkingBillDetail with false as its first argument.
                                        billDetailPage = new ParkingBillGroupDetailPage(billObj);
                                        await ((NavigationPage)this.page5).Navigation.PushAsync(billDetailPage, true);
                                        ((NavigationPage)this.page5).Navigation.InsertPageBefore(new ParkingBillPage(), billDetailPage);
                                    }
                                    else
                                    {
                                        billDetailPage = new ParkingBillDetail(false, billObj);
                                        await ((NavigationPage)this.page5).Navigation.PushAsync(billDetailPage, true);
                                        ((NavigationPage)this.page5).Navigation.InsertPageBefore(new ParkingBillPage(), billDetailPage);
                                    }
                                });
                            }
                            else
                            {
                                // No bill was found, so only the overlay is dismissed and the
                                // current tab stays as it is.
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await TTLoadingView.Dismiss();
                                });
                            }
                        }
                        else if (notificationItem.notificationType == (int) NOTIFICATION_TYPE.ApprovalRequest || 
                            notificationItem.notificationType == (int) NOTIFICATION_TYPE.ApprovalStatus ||
                            notificationItem.notificationType == (int) NOTIFICATION_TYPE.CompanyPassNotificationSetting ||
                            notificationItem.notificationType == (int) NOTIFICATION_TYPE.ApprovalStatusCompany)
                        {
                            // All four approval-related notification types resolve to a season
                            // pass through the same approval id lookup.
                            SeasonPassObj? passObj = await SeasonPassModel.Instance.GetPassDataWithApprovalId(notificationItem.entityTableId);
                            if (passObj != null)
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await TTLoadingView.Dismiss();
                                    await PopupNavigation.Instance.PopAllAsync(false);

                                    // Same trimming as for bills, but down to the
                                    // SeasonPassContainerPage root of the season-pass tab, so the
                                    // pushed detail page sits directly above that root.
                                    IEnumerable<Page> removeTargets = ((NavigationPage)this.page2)
                                        .Navigation
                                        .NavigationStack
                                        .Where(x => x.GetType() != typeof(SeasonPassContainerPage))
                                        .ToList();

                                    foreach (Page page in removeTargets)
                                    {
                                        ((NavigationPage)this.page2).Navigation.RemovePage(page);
                                    }

                                    this.CurrentPage = this.page2;
                                    await ((NavigationPage)this.page2).Navigation.PushAsync(new SeasonPassDetailPage(passObj, null), true);
                                });
                            }
                            else
                            {
                                // On this path the overlay is dismissed from the background task
                                // and not through BeginInvokeOnMainThread.
                                await TTLoadingView.Dismiss();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are only logged; the overlay is dismissed so the screen is not
                        // left blocked.
                        System.Console.WriteLine("MainTabbedPage , SetupNotificationListener caught exception " + ex.Message + ex.StackTrace);
                        await TTLoadingView.Dismiss();
                    }
                });
            });
        }

        /// <summary>
        /// Chooses whether to open on the third tab. Being inside a parking lot wins at once;
        /// otherwise the gate data is fetched, and a usable gate or offline mode selects the third
        /// tab.
        /// </summary>
        async void PrepareChild()
        {
            if (TransactionHelper.Instance.IsCurrentInParkingLot)
            {
                // already key in parking lot, no need check anything
                this.CurrentPage = this.page3;
            }
            else
            {
                SPassLotGateList gateData = await TTParkingLotHelper.Instance.GetSPGateParkingLotDataAsync(false);
                // The result is stored in isUsableGate for later reads, not only for the check
                // below.
                isUsableGate = await TTParkingLotHelper.Instance.IsAnyActiveGateData();
                if (gateData != null && gateData.Count > 0)
                {
                    // A binding on the resource loader's indexer with key "entry" re-reads the
                    // title whenever the source reports the indexer changed, unlike the one-time
                    // GetString in UpdateEInoviceModuleTitle. It is applied only when at least one
                    // gate exists.
                    this.page3.SetBinding(Page.TitleProperty, new Binding("[entry]", source: EvmeZa.SystemService.ResourceLoader.Instance));
                }

                // The inequality check avoids setting the same tab again; the offline check below
                // sets it regardless.
                if (isUsableGate && this.CurrentPage != this.page3)
                {
                    this.CurrentPage = this.page3;
                }

                if (App.IsOfflineMode)
                {
                    this.CurrentPage = this.page3;
                }
            }
        }

        /// <summary>
        /// Each branch does three things: it lazily pushes the tab's root page the first time its
        /// stack is empty, it sets the status bar style, and it sets exactly one icon orange and
        /// the other four grey. The pushes are not animated so the first view of a tab appears at
        /// once.
        /// </summary>
        protected override async void OnCurrentPageChanged()
        {
            if (this.CurrentPage == this.page1)
            {
                if (this.page1.Navigation.NavigationStack.Count == 0)
                {
                    await this.page1.PushAsync (new HomeMapPage(), false);
                }
                CommonService.ChangeStatusItemColor(true);
                this.Page1Image = ImageExt.Icon_Orange_Home;
                this.Page2Image = ImageExt.Icon_Grey_SeasonPass;
                this.Page3Image = ImageExt.Icon_Grey_Receipt;
                this.Page4Image = ImageExt.Icon_Grey_History;
                this.Page5Image = ImageExt.Icon_Grey_More;
            }


            else if (this.CurrentPage == this.page2)
            {
                if (this.page2.Navigation.NavigationStack.Count == 0)
                {
                    await this.page2.PushAsync(new SeasonPassContainerPage(), false);
                }
                // Only the season-pass tab passes the offline flag instead of true, so its status
                // bar style follows App.IsOfflineMode.
                CommonService.ChangeStatusItemColor(App.IsOfflineMode);

                this.Page1Image = ImageExt.Icon_Grey_Home;
                this.Page2Image = ImageExt.Icon_Orange_SeasonPass;
                this.Page3Image = ImageExt.Icon_Grey_Receipt;
                this.Page4Image = ImageExt.Icon_Grey_History;
                this.Page5Image = ImageExt.Icon_Grey_More;
            }


            else if (this.CurrentPage == this.page3)
            {
                if (this.page3.Navigation.NavigationStack.Count == 0)
                {
                    await this.page3.PushAsync(new TransactionReceiptPage(), false);
                }
                CommonService.ChangeStatusItemColor(true);

                this.Page1Image = ImageExt.Icon_Grey_Home;
                this.Page2Image = ImageExt.Icon_Grey_SeasonPass;
                this.Page3Image = ImageExt.Icon_Orange_Receipt;
                this.Page4Image = ImageExt.Icon_Grey_History;
                this.Page5Image = ImageExt.Icon_Grey_More;
            }


            else if (this.CurrentPage == this.page4)
            {
                if (this.page4.Navigation.NavigationStack.Count == 0)
                {
                    await this.page4.PushAsync(new ParkingHistoryPage(), false);
                }
                CommonService.ChangeStatusItemColor(true);

                this.Page1Image = ImageExt.Icon_Grey_Home;
                this.Page2Image = ImageExt.Icon_Grey_SeasonPass;
                this.Page3Image = ImageExt.Icon_Grey_Receipt;
                this.Page4Image = ImageExt.Icon_Orange_History;
                this.Page5Image = ImageExt.Icon_Grey_More;
            }


            else if (this.CurrentPage == this.page5)
            {
                if (this.page5.Navigation.NavigationStack.Count == 0)
                {
                    // MoreOptionPage becomes this tab's root; the notification handler keeps
                    // exactly this page when it trims the stack.
                    await this.page5.PushAsync(new MoreOptionPage(), false);
                }

                CommonService.ChangeStatusItemColor(true);

                this.Page1Image = ImageExt.Icon_Grey_Home;
                this.Page2Image = ImageExt.Icon_Grey_SeasonPass;
                this.Page3Image = ImageExt.Icon_Grey_Receipt;
                this.Page4Image = ImageExt.Icon_Grey_History;
                this.Page5Image = ImageExt.Icon_Orange_More;
            }
            base.OnCurrentPageChanged(); //  must be the last line, do not remove
        }
    }
}
