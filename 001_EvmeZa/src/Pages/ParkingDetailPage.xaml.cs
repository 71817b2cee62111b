/*
 * Shows the current parking session and switches the screen between visual states (default,
 * duration with fee, exit, receipt and nested parking) by toggling the visibility of its grids,
 * stacks and labels. The constructor makes this page the only live instance and copies the current
 * parking record from TransactionHelper. It then sets the flags, builds the UI and lets
 * UpdatePageState pick a state from the locally stored payment data. The Set*View methods only
 * change visibility and button text, while the Setup*Data methods fill labels from parkingDetail
 * and paymentDetail. A one-time login message re-syncs season pass transactions and hands off to
 * manual checkout, or returns to the main tabbed page when no session remains.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.Extensions;
using EvmeZa.Object;
using EvmeZa.General;
using EvmeZa.SystemService;
using EvmeZa.Constant;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Extensions;

namespace EvmeZa.Pages
{
    public partial class ParkingDetailPage : ContentPage
    {
        /// <summary>
        /// Holds the live pages; each new page empties it and adds itself, so it holds one page
        /// after construction.
        /// </summary>
        public static List<ParkingDetailPage> InstanceList = new List<ParkingDetailPage>();

        private const string pKey = "PAYMENT_DATA", pClass = "PAYMENT_DETAIL";

        /// <summary>
        /// Copied from TransactionHelper when the page is built and copied again after the login
        /// message; most setup methods dereference it without a null check.
        /// </summary>
        private UserParkingDataObj parkingDetail;
        /// <summary>
        /// Set by UpdatePageState; null means no payment is in effect, and SetupDurationData and
        /// SetupReceiptData read it without a null check.
        /// </summary>
        private PaymentReturnObj paymentDetail;
        private ParkingQRObj QRObj;
        private DateTime lastUpdatePayment;

        /// <summary>
        /// isSeasonPass and isNestedParking are computed once by PrepareFlag, before any view
        /// method reads them.
        /// </summary>
        private bool isFreeAccessPeriod, isSeasonPass, isNestedParking;
        private bool isTimerRunning = false;
        private ScanActionType userScanAction;

        private EntranceExitObj sEntranceExit;
        /// <summary>
        /// Captured when the page is built; OnAppearing uses it to refill the exit date and time
        /// labels.
        /// </summary>
        private DateTime exitedOn = DateTime.Now;

        public ParkingDetailPage()
        {
            // Earlier pages drop their subscriptions before the list is cleared, so only this
            // instance stays registered.
            foreach (var tmp in InstanceList)
            {
                tmp.ResetSubcription();
            }

            InstanceList.Clear();
            InstanceList.Add(this);

            // Read before PrepareFlag and InitPage; InitPage reads parkingDetail.exitGracePeriod
            // directly, so a null current record fails here.
            parkingDetail = TransactionHelper.Instance.CurrentParkingDetail;

            PrepareFlag();
            InitializeComponent();
            // Runs after InitializeComponent, because GridMain only exists once the XAML is
            // loaded.
            GridMain.InitLoader();
            InitPage();

            // The handler unsubscribes itself first, so it runs at most once for each
            // registration.
            MessagingCenter.Subscribe<App, bool>("ParkingDetailPage", Constants.APP_DONELOGIN_MSG, async (page, message) =>
            {
                MessagingCenter.Unsubscribe<App, bool>("ParkingDetailPage", Constants.APP_DONELOGIN_MSG);

                if (TransactionHelper.Instance.CurrentParkingDetail != null)
                {
                    // The sync is awaited before CurrentParkingDetail is read again, so checkout
                    // sees the updated record.
                    await TransactionHelper.Instance.SyncOfflineSeasonPassTransactionAsync();
                    parkingDetail = TransactionHelper.Instance.CurrentParkingDetail;
                    HandleManualCheckout(parkingDetail);
                }
                else
                {
                    // Sent to the main thread because the handler continues after an await and
                    // switches the root page.
                    Device.BeginInvokeOnMainThread(() => { App.Instance.SetMainTabbedPage(true); });
                }
            });
        }

        private void PrepareFlag()
        {
            // Both sides use null-conditional access, so a missing current record gives false
            // (null == 2 is false) rather than throwing.
            isSeasonPass = TransactionHelper.Instance.CurrentParkingDetail?.parkingRateType == 2 && TransactionHelper.Instance.CurrentParkingDetail?.userSeasonPass != null;
            isNestedParking = TransactionHelper.Instance.IsCurrentNestedParking();
        }

        private void InitPage()
        {
            var isBLEOn = TTBleHelper.Instance.BLE.IsOn;
            // A null grace period falls back to 15, which replaces the {0} placeholder in the
            // localized message.
            lblPleaseLeave.Text = ResourceLoader.Instance.GetString("payment_success_msg").Replace("{0}", string.Format("{0}", parkingDetail.exitGracePeriod ?? 15));

            SetupHeaderData();
            SetupInData();

            // Debug builds get an extra right header button.
            if (EvmeZa.General.SettingInfo.IsDebug)
            {
                HeaderBar.RightButtonType = HeaderButtonEnum.PostIcon;
            }

            UpdatePageState();
        }

        public void UpdatePageState()
        {
            // Three outcomes: an unexpired payment starts the exit countdown, an expired payment
            // is discarded, and no payment shows the default view only when parkingEntryStatus is
            // 0.
            paymentDetail = GetLocalPaymentData();

            if (paymentDetail != null)
            {
                // estimateExitTime is nullable; comparing null with DateTime.Now yields false, so
                // a missing time takes the discard branch.
                if (paymentDetail.estimateExitTime > DateTime.Now)
                {
                    var estimateExitTime = paymentDetail.estimateExitTime ?? DateTime.Now;
                    // Example: an estimated exit 90 seconds from now gives 90 here, which is
                    // passed on as the countdown length.
                    int duration2Seconds = Convert.ToInt32((estimateExitTime - DateTime.Now).TotalSeconds);

                    PrepareEntryBasicExit(duration2Seconds);
                }
                else
                {
                    // Cleared so later setup methods treat the session as unpaid.
                    paymentDetail = null;
                    SetDefaultView();
                }
            }
            else
            {
                if (parkingDetail.parkingEntryStatus == 0)
                {
                    SetDefaultView();
                }
            }
        }

        protected override void OnAppearing()
        {
            HeaderBar.IsUpdateWindowInset = true;

            CommonService.ChangeStatusItemColor(true);
            base.OnAppearing();

            // The entry time is refilled each time the page appears, and the exit time only while
            // its labels are visible.
            if (GridInDetail.IsVisible == true && parkingDetail != null)
            {
                lblDateInVal.Text = TTDateTime.getFullDate(parkingDetail.timeIn, false);
                lblTimeInVal.Text = TTDateTime.getFullTime(parkingDetail.timeIn, false);
            }

            if (lblDateOutVal.IsVisible == true && lblTimeOutVal.IsVisible == true)
            {
                // exitedOn is converted to a string because the TTDateTime helpers take strings.
                lblDateOutVal.Text = TTDateTime.getFullDate(exitedOn.ToString(), false);
                lblTimeOutVal.Text = TTDateTime.getFullTime(exitedOn.ToString(), false);
            }
        }

        private void SetDefaultView()
        {
            GridInDetail.IsVisible = true;

            GridFeeDetail.IsVisible = false;
            GridOutDetail.IsVisible = false;
            GridDuration.IsVisible = false;

            DividerDuration.IsVisible = false;
            DividerTotal.IsVisible = false;
            DividerInOut.IsVisible = false;

            // Season pass holders get no pay controls, countdown or grace message.
            StackPayNow.IsVisible = !isSeasonPass;
            lblPleaseLeave.IsVisible = !isSeasonPass;
            lblTimer.IsVisible = !isSeasonPass;

            // Comparing with true turns a null channel into false.
            var hasBLE2EntranceExit = parkingDetail?.channel?.HasBLE2EntranceExit() == true;

            if (isSeasonPass)
            {
                if (hasBLE2EntranceExit)
                {
                    StackExitNow.IsVisible = true;
                }

                lblPleaseLeave.IsVisible = false;
                StackPayNow.IsVisible = false;
            }
            else
            {
                if (hasBLE2EntranceExit)
                {
                    BtnPayNow.SetBinding(Button.TextProperty, new Binding("[calculate]", source: ResourceLoader.Instance));
                }
                else
                {
                    BtnPayNow.SetBinding(Button.TextProperty, new Binding("[scan]", source: ResourceLoader.Instance));
                }

                StackExitNow.IsVisible = false;
            }

            BtnPayNow.SetBinding(Button.TextProperty, new Binding("[calculate]", source: ResourceLoader.Instance));
            StackCancelCalculate.IsVisible = false;
            GridParkingRate.IsVisible = true;

            // Nested parking shows the entry and exit counters and the second exit button, then
            // moves to the nested layout when nested records exist.
            if (isNestedParking)
            {
                bool notEmptyRecordNested = TransactionHelper.Instance.HasNestedRecord();

                lblNestedEntryCount.IsVisible = true;
                lblNestedExitCount.IsVisible = true;

                BtnPayNow.SetBinding(Button.TextProperty, new Binding("[scan]", source: ResourceLoader.Instance));
                BtnExit2.IsVisible = true;

                if (notEmptyRecordNested)
                {
                    SetNestedView();
                }
            }
        }

        /// <summary>
        /// Shows the calculated duration with Pay Now; season pass and free access show Exit Now
        /// instead of the pay controls.
        /// </summary>
        private void SetDurationView()
        {
            GridInDetail.IsVisible = true;

            GridOutDetail.IsVisible = false;
            GridFeeDetail.IsVisible = false;
            GridDuration.IsVisible = true;

            DividerDuration.IsVisible = true;
            DividerTotal.IsVisible = false;
            DividerInOut.IsVisible = false;

            if (isSeasonPass)
            {
                StackPayNow.IsVisible = false;
                StackExitNow.IsVisible = true;
            }
            else if (isFreeAccessPeriod)
            {
                StackPayNow.IsVisible = false;
                lblPleaseLeave.IsVisible = false;
                lblTimer.IsVisible = false;
                StackExitNow.IsVisible = true;
            }
            else
            {
                StackPayNow.IsVisible = true;
                lblPleaseLeave.IsVisible = true;
                lblTimer.IsVisible = true;
                StackExitNow.IsVisible = false;
            }

            BtnPayNow.SetBinding(Button.TextProperty, new Binding("[pay_now]", source: ResourceLoader.Instance));
            StackCancelCalculate.IsVisible = true;
        }

        /// <summary>
        /// Marks both entries as done (2/2); when the user is not inside the nested area, only the
        /// first exit (1/2) is shown, with the out grid visible but its gate, date and time hidden.
        /// </summary>
        private void SetNestedView()
        {
            lblNestedEntryCount.Text = "2/2";
            BtnPayNow.SetBinding(Button.TextProperty, new Binding("[exit]", source: ResourceLoader.Instance));
            BtnExit2.IsVisible = false;

            if (TransactionHelper.Instance.InNestedParking() == false)
            {
                lblNestedExitCount.Text = "1/2";
                
                lblGateOutVal.IsVisible = false;
                lblDateOut.IsVisible = false;
                lblTimeOut.IsVisible = false;
                lblDateOutVal.IsVisible = false;
                lblTimeOutVal.IsVisible = false;
                
                GridOutDetail.IsVisible = true;
                GridDuration.IsVisible = false;
                DividerInOut.IsVisible = true;
            }
        }

        /// <summary>
        /// Shows the fee with Exit Now as the only action and hides the parking rate.
        /// </summary>
        private void SetExitView()
        {
            GridInDetail.IsVisible = true;

            GridOutDetail.IsVisible = false;
            GridFeeDetail.IsVisible = true;
            GridDuration.IsVisible = false;

            DividerDuration.IsVisible = false;
            DividerInOut.IsVisible = false;
            DividerTotal.IsVisible = false;

            StackPayNow.IsVisible = false;
            StackCancelCalculate.IsVisible = false;
            StackExitNow.IsVisible = true;

            GridParkingRate.IsVisible = false;
        }

        /// <summary>
        /// Final state: every detail grid is shown and the button stack is replaced by the welcome
        /// stack.
        /// </summary>
        private void SetReceiptView()
        {
            GridInDetail.IsVisible = true;
            GridOutDetail.IsVisible = true;
            GridFeeDetail.IsVisible = true;
            GridDuration.IsVisible = false;

            DividerDuration.IsVisible = false;
            DividerTotal.IsVisible = false;
            DividerInOut.IsVisible = true;

            StackPayNow.IsVisible = false;
            StackCancelCalculate.IsVisible = false;
            StackExitNow.IsVisible = false;

            StackWelcome.IsVisible = true;
            StackButton.IsVisible = false;

            GridParkingRate.IsVisible = false;

            if (isNestedParking && lblNestedExitCount.IsVisible)
            {
                // The exit counter follows the entry counter: "2/2" stays "2/2", and anything else
                // becomes "1/2".
                lblNestedExitCount.Text = lblNestedEntryCount.Text.Equals("2/2", StringComparison.InvariantCulture) ?
                    "2/2"
                    : "1/2";

                // Shows the exit gate, date and time that SetNestedView hid.
                lblGateOutVal.IsVisible = true;
                lblDateOut.IsVisible = true;
                lblTimeOut.IsVisible = true;
                lblDateOutVal.IsVisible = true;
                lblTimeOutVal.IsVisible = true;

                GridOutDetail.IsVisible = true;
            }
        }

        private void SetupHeaderData()
        {
            if (parkingDetail != null)
            {
                lblBuildingName.Text = parkingDetail.buildingName;
                // company is dereferenced directly; only its address is checked for null.
                lblParkingManagement.Text = parkingDetail.company.name;

                if (parkingDetail.company.address != null)
                {
                    lblParkingAddress.Text = parkingDetail.company.address;
                }
                else
                {
                    lblParkingAddress.IsVisible = false;
                }

                // A channel without BLE2 entrance and exit, or no channel at all, gets a close
                // icon on the left.
                if (parkingDetail?.channel?.HasBLE2EntranceExit() != true)
                {
                    HeaderBar.LeftButtonType = HeaderButtonEnum.CloseIcon;
                }
            }
        }

        private void SetupInData()
        {
            if (parkingDetail != null)
            {
                lblParkingFloorVal.Text = parkingDetail.parkingLotName ?? "";
                // Builds the gate text as "lot > entrance gate".
                lblGateInVal.Text = parkingDetail.parkingLotName + " > " + getEntranceGateName();
                lblDateInVal.Text = TTDateTime.getFullDate(parkingDetail.timeIn, false);
                lblTimeInVal.Text = TTDateTime.getFullTime(parkingDetail.timeIn, false);
            }
        }

        private void SetupDurationData()
        {
            // Duration is stored in minutes and converted to seconds, for example 75 minutes
            // becomes 4500.
            lblDurationVal.Text = TTDateTime.GetDurationString(paymentDetail.parkingDurationMinutes*60);
            // Amounts are shown with two decimals after the currency code, for example 12.5
            // becomes "code 12.50".
            lblFeeVal.Text = (parkingDetail.company.country.currencyCode + " " + String.Format("{0:0.00}", paymentDetail.totalPay));
            lblTaxVal.Text = (parkingDetail.company.country.currencyCode + " " + String.Format("{0:0.00}", paymentDetail.taxAmount));
            lblTotalVal.Text = (parkingDetail.company.country.currencyCode + " " + String.Format("{0:0.00}", paymentDetail.netPay));
        }

        private void SetupOutData()
        {
            // The duration comes from the payment's minutes when a payment exists. Otherwise it is
            // the payment date minus the entry time, or now minus the entry time when there is no
            // payment date.
            int durationSecond = 0;

            if (paymentDetail == null)
            {
                // use realtime showcase
                if (parkingDetail.paymentDate != null)
                {
                    durationSecond = Convert.ToInt32((Convert.ToDateTime(parkingDetail.paymentDate) - Convert.ToDateTime(parkingDetail.timeIn)).TotalSeconds);
                }
                else
                {
                    durationSecond = Convert.ToInt32((DateTime.Now - Convert.ToDateTime(parkingDetail.timeIn)).TotalSeconds);
                }
            }
            else
            {
                durationSecond = (paymentDetail.parkingDurationMinutes*60);
            }

            lblDurationOutVal.Text = TTDateTime.GetDurationString(durationSecond);

            // The fee is hidden for season passes and whenever there is no payment.
            if (isSeasonPass)
            {
                lblFeeOut.IsVisible = false;
                lblFeeOutVal.IsVisible = false;
            }
            else
            {
                if (paymentDetail != null)
                {
                    lblFeeOutVal.Text = (parkingDetail.company.country.currencyCode + " " + String.Format("{0:0.00}", paymentDetail.netPay));
                }
                else
                {
                    lblFeeOut.IsVisible = false;
                    lblFeeOutVal.IsVisible = false;
                }
            }
        }

        private void SetupReceiptData(EntranceExitObj exitObj)
        {
            // Free access shows a zero fee, but the duration still comes from paymentDetail.
            if (isFreeAccessPeriod)
            {
                lblFeeOutVal.Text = (parkingDetail.company.country.currencyCode + " " + String.Format("{0:0.00}", 0));
                lblDurationOutVal.Text = TTDateTime.GetDurationString(paymentDetail.parkingDurationMinutes*60);
            }

            // The exit gate name comes from the device in the exit record passed in.
            lblGateOutVal.Text = parkingDetail.parkingLotName + " > " + exitObj.device.name;

            // The exit date and time are taken at the moment the receipt is built, not from
            // exitedOn.
            lblDateOutVal.Text = TTDateTime.getFullDate(DateTime.Now.ToString(), false);
            lblTimeOutVal.Text = TTDateTime.getFullTime(DateTime.Now.ToString(), false);
        }
    }
}
