/*
 * Drives the parking-session detail screen. It shows entry data from the ParkingInfo it is given
 * and listens for ParkingEventData messages while visible. It turns taps and incoming gate events
 * into calls on MVMManager.Share. The pay, exit and cancel handlers usually re-fetch the record
 * through GetParkingSystemDetails and then CheckParkingDetailSystem, pick a layout with SwitchTab,
 * and start the matching request. The outcome arrives later in ConsumeParkingData, which shows
 * retry dialogs, moves a success on to fee calculation, or leaves the page. A static instance
 * field lets dialog callbacks insert a ParkingHistoryPage beneath the detail page.
 */
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.EventHandler;
using EvmeZa.Helper;
using EvmeZa.Managers;
using EvmeZa.Messages;
using EvmeZa.Model;
using EvmeZa.PopupPages;
using EvmeZa.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParkingDetailPage : ContentPage
    {
        /// <summary>
        /// Holds the most recently constructed detail page; the failure callbacks for
        /// ParkingEvents.None use it as the anchor for InsertPageBefore.
        /// </summary>
        static ParkingDetailPage instance = null;

        ParkingLocation _parkingLocation;
        /// <summary>
        /// Replaced by CheckParkingDetailSystem after each successful GetParkingSystemDetails call,
        /// so the status checks in the button handlers see the latest record rather than the one
        /// passed to the constructor.
        /// </summary>
        ParkingInfo _parkingInfo;
        string _gateInName = "";
        string _majorMinor = "";
        /// <summary>
        /// Sent with SendUserBackParkingRequest when the user leaves the page.
        /// </summary>
        string _deviceUDID = "";

        /// <summary>
        /// Bottom inset reported by the platform ISafeAreaHelper, read again on every appearance.
        /// </summary>
        int SafeAreaBottomHeight;

        public ParkingDetailPage(ParkingLocation parkingLocation, ParkingInfo parkingInfo, string majorMinor, string gateInName,
                                string deviceUDID)
        {
            InitializeComponent();

            _parkingLocation = parkingLocation;
            _parkingInfo = parkingInfo;
            _gateInName = gateInName;
            _majorMinor = majorMinor;
            _deviceUDID = deviceUDID;

            // Overwrites any earlier page's reference, so only the latest detail page is reachable
            // through instance.
            instance = this;
        }

        /// <summary>
        /// Runs on every appearance, so the padding and labels are recomputed each time. The
        /// subscription is added again after OnDisappearing removed it.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            GetSafeAreaBottomValue();

            ShowBackground();

            // set default date val
            lblParkingFloorVal.Text = _parkingInfo.parking_floor;
            // Entry labels are rebuilt from _parkingInfo on each appearance, so a record replaced
            // by a button handler shows when the page reappears.
            SetEntryData();


            // Keyed by the type name. OnDisappearing removes it, so gate events published while
            // another page covers this one are not handled here.
            MessagingCenter.Subscribe<ParkingEventData>(this, nameof(ParkingEventData), ConsumeParkingData);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Without this the page would keep receiving gate events after being covered or
            // popped.
            MessagingCenter.Unsubscribe<ParkingEventData>(this, nameof(ParkingEventData));
        }

        #region UI Related

        void ShowBackground()
        {
            // The resident rate grid is visible only when the current record allows resident
            // parking rates.
            GridParkingRate.IsVisible = _parkingInfo.able_parking_rate_resident;
        }

        void SetEntryData()

        {
            lblGateInVal.Text = _parkingInfo.gate_in;
            // entry_timestamp is passed as a UTC epoch value and split into separate local date
            // and time strings.
            lblDateInVal.Text = StringFormatHelper.UTCToLocalTime_WithDate(_parkingInfo.entry_timestamp);
            lblTimeInVal.Text = StringFormatHelper.UTCToLocalTime_WithTime(_parkingInfo.entry_timestamp);
        }

        /// <summary>
        /// Fills the exit labels from a gate name and an epoch, formatted the same way as the entry
        /// time.
        /// </summary>
        void SetExitData(string gateOut, long epoch)
        {
            lblGateOutVal.Text = gateOut;
            lblDateOutVal.Text = StringFormatHelper.UTCToLocalTime_WithDate(epoch);
            lblTimeOutVal.Text = StringFormatHelper.UTCToLocalTime_WithTime(epoch);
        }

        /// <summary>
        /// Duration and fee appear twice, once in the out-detail grid and once in the fee grid, so
        /// both copies are set together; tax and total exist only in the fee grid.
        /// </summary>
        void SetParkingFee(FeeItem feeInfo)
        {
            lblDurationOutVal.Text = feeInfo.duration;
            lblFeeOutVal.Text = feeInfo.feeFormatted;

            lblDurationVal.Text = feeInfo.duration;
            lblFeeVal.Text = feeInfo.feeFormatted;
            lblTaxVal.Text = feeInfo.taxFormatted;
            lblTotalVal.Text = feeInfo.totalFormatted;
        }

        /// <summary>
        /// Maps a layout code to control visibility. Going by the callers, 0 is the idle welcome
        /// state and 1 follows a calculate request. 2 is payment, 3 is a fee calculation running
        /// after a resend, and 4 is exiting. Every assignment derives from value, so a new call
        /// fully replaces the previous layout.
        /// </summary>
        void SwitchTab(double value)
        {
            lblTimer.IsVisible = (value == 0) ? false : true;
            BtnExit.IsVisible = (value == 0) ? false : true;

            StackWelcome.IsVisible = (value == 0) ? true : false;
            lblSafeJourney.IsVisible = (value == 0) ? true : false;

            GridInDetail.IsVisible = (value == 0) ? false : true;
            DividerInOut.IsVisible = (value == 0) ? false : true;
            GridOutDetail.IsVisible = (value == 0) ? false : true;
            GridFeeDetail.IsVisible = (value == 0) ? false : true;
            DividerDuration.IsVisible = (value == 0) ? false : true;
            GridDuration.IsVisible = (value == 0) ? false : true;
            DividerTotal.IsVisible = (value == 0) ? false : true;


            StackExitNow.IsVisible = (value == 0) ? false : true;

            // For 2 the pay button is hidden, and the value 3 check below hides it too. Among the
            // codes used, it is shown only for 0, 1 and 4.
            BtnPayNow.IsVisible = (value == 2) ? false : true;
            BtnPayNow.Text = ResourceLoader.Instance.GetString("calculate");

            BtnExit.Text = ResourceLoader.Instance.GetString("exit");
            BtnExit2.Text = ResourceLoader.Instance.GetString("exit");

            // This assignment decides BtnExit's final visibility, replacing the one above. For
            // value 4 the first two tests fail and the third yields true, so it is shown for 2 and
            // 4 and hidden for 0, 1, 3 and any other code.
            BtnExit.IsVisible = (value == 1) ? false : (value == 2) ? true : (value == 4) ? true : false;
            BtnExit2.IsVisible = (value == 3) ? true : false;

            StackCancelCalculate.IsVisible = (value == 3) ? true : false;

            // exiting
            if (value == 3)
            {
                BtnPayNow.IsVisible = false;
            }

            // calulate
            if (value == 2)
            {
                // In the payment layout the exit button carries the calculate label, overriding
                // the exit text set above.
                BtnExit.Text = ResourceLoader.Instance.GetString("calculate");
            }
        }

        /// <summary>
        /// Pushes the three detail grids down by the same top margin; their left, right and bottom
        /// margins become zero.
        /// </summary>
        void IncreaseHeightDetail(double height)
        {
            GridInDetail.Margin = new Thickness(0, height, 0, 0);
            GridOutDetail.Margin = new Thickness(0, height, 0, 0);
            GridFeeDetail.Margin = new Thickness(0, height, 0, 0);
        }

        void ShowEntryNestedCount(bool value)
        {
            lblNestedEntryCount.IsVisible = (value == false) ? false : true;
        }

        /// <summary>
        /// LoadingView.Instance is the same overlay that other handlers on this page show and
        /// dismiss, so the calculating indicator ends whenever any of them dismisses it.
        /// </summary>
        void Calculating(bool value)
        {
            if (value)
                LoadingView.Instance.Show();
            else
                LoadingView.Instance.Dismiss();
        }

        private void GetSafeAreaBottomValue()
        {
            int subtract = 40; // btnexit h - 20, padding - 20

            SafeAreaBottomHeight = DependencyService.Get<ISafeAreaHelper>().GetSafeAreaBottom();

            // Only insets above 40 change the padding, so the bottom padding is never negative. An
            // inset of 74 gives 34, while 34 leaves the padding untouched. A smaller inset on a
            // later appearance does not reset padding set earlier.
            if (SafeAreaBottomHeight > 40)
            {
                GridContent.Padding = new Thickness(0, 0, 0, SafeAreaBottomHeight - subtract);
            }
        }

        #endregion

        #region Menu

        private void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            // The header back button goes through the same server notification as other exits.
            // isActionBack is false, so the pop is not animated.
            OnBackBtnPressed();
        }

        private void HeaderBar_OnRightBtnTapped(object sender, EventArgs e)
        {
            // Nothing
        }

        #endregion

        #region Parking

        /// <summary>
        /// Tells the server the user is leaving and pops the page only if that call succeeds. The
        /// whole method does nothing while DialogHelper reports an alert on screen.
        /// </summary>
        async void OnBackBtnPressed(bool isActionBack = false)
        {
            if (!DialogHelper.isAlertShown)
            {
                LoadingView.Instance.Show();

                var sendUserReturnNage = await MVMManager.Share.SendUserBackParkingRequest(_deviceUDID);

                LoadingView.Instance.Dismiss();


                if (sendUserReturnNage.isSuccess)
                {
                    if (isActionBack)
                    {
                        // With isActionBack the page subscribes to RefreshParkingHistory just
                        // before popping; RefreshParkingHistory removes that subscription on the
                        // first message.
                        MessagingCenter.Subscribe<bool>(this, "RefreshParkingHistory", RefreshParkingHistory);
                    }

                    await Navigation.PopAsync(isActionBack);
                }
                else
                {
                    // The accept button (back_label) makes DisplayAlert return true and just
                    // closes the alert, keeping the user here. The cancel button (try_again_caps)
                    // returns false and calls this method again with the same flag. This can
                    // repeat until the request succeeds or the user stops retrying.
                    var confirmBackAction = await DisplayAlert(ResourceLoader.Instance.GetString("error"),
                                                               sendUserReturnNage.message,
                                                               ResourceLoader.Instance.GetString("back_label"),
                                                               ResourceLoader.Instance.GetString("try_again_caps"));
                    if (!confirmBackAction)
                        OnBackBtnPressed(isActionBack);
                }
            }
        }

        #endregion

        #region BLE

        /// <summary>
        /// Handles gate and payment results published as ParkingEventData. With no alert showing it
        /// branches three ways. Failed shows an error or retry dialog for each event kind.
        /// BleDisconnect reports the event to BarrierSimulation.ActionSuccess. Any other status
        /// runs the success flow. When an alert is already up, only failed PayNow and barrier
        /// events are handled.
        /// </summary>
        async void ConsumeParkingData(ParkingEventData eventData)
        {
            if (!DialogHelper.isAlertShown)
            {

                if (eventData.actionStatus == ActionStatus.Failed)
                {
                    // A null or empty message falls back to the barrier_unresponsive text; the
                    // barrier cases below may still replace it.
                    string errorMsg = String.IsNullOrEmpty(eventData.message) ? ResourceLoader.Instance.GetString("barrier_unresponsive") : eventData.message;

                    switch (eventData.parkingEvents)
                    {
                        case ParkingEvents.None:
                            // The first callback inserts a history page, asks the server to skip
                            // the out-gate resend, and refreshes the record. On success it
                            // switches to layout 3 and starts the calculation resend. The second
                            // callback does the same without the skip request and the refresh.
                            DialogHelper.ShowGateActionFailed(ResourceLoader.Instance.GetString("resend"),
                                                            ResourceLoader.Instance.GetString("continue_label"), errorMsg,
                                                            () =>
                                                            {
                                                                Device.BeginInvokeOnMainThread(async () =>
                                                                {
                                                                    UnsubscribePushMessage();

                                                                    // Placing ParkingHistoryPage beneath the page held
                                                                    // in instance means a later pop from that page lands
                                                                    // on the history list.
                                                                    this.Navigation.InsertPageBefore(instance, new ParkingHistoryPage(false));

                                                                    await MVMManager.Share.RequestSkipParkingOutGateResend();

                                                                    var checkParkingSystemResult = await MVMManager.Share.GetParkingSystemDetails();
                                                                    if (checkParkingSystemResult.isSuccess)
                                                                    {
                                                                        _parkingInfo = MVMManager.Share.CheckParkingDetailSystem();

                                                                        SwitchTab(3);
                                                                        Calculating(true);
                                                                        MVMManager.Share.RequestCloudCalculateParkingFee_ResendAction();
                                                                    }
                                                                    else
                                                                    {
                                                                        // If the refresh fails, the retry callback goes
                                                                        // straight to the calculation resend, skipping the
                                                                        // layout change and the loading indicator.
                                                                        await DialogHelper.ShowRetryMessage(checkParkingSystemResult.message, () =>
                                                                        {
                                                                            MVMManager.Share.RequestCloudCalculateParkingFee_ResendAction();
                                                                        });
                                                                    }

                                                                });
                                                            },
                                                            () =>
                                                            {
                                                                Device.BeginInvokeOnMainThread(() =>
                                                                {
                                                                    UnsubscribePushMessage();

                                                                    this.Navigation.InsertPageBefore(instance, new ParkingHistoryPage(false));

                                                                    SwitchTab(3);
                                                                    Calculating(true);
                                                                    MVMManager.Share.RequestCloudCalculateParkingFee_ResendAction();
                                                                });
                                                            });


                            break;

                        case ParkingEvents.Calculate:
                            break;


                        case ParkingEvents.PayNow:
                            // BtnExit is re-enabled before the retry dialog appears; the retry
                            // callback shows the overlay and repeats the payment action.
                            BtnExit.IsEnabled = true;
                            DialogHelper.ShowRetryMessage(errorMsg, () =>
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    LoadingView.Instance.Show();

                                    MVMManager.Share.PayNow_ResourceAction();
                                });
                            });

                            break;

                        case ParkingEvents.BarrierClose:
                        // No used, seamless close
                        case ParkingEvents.BarrierOpen:

                            ShowBackButton(true);

                            // Messages containing "504" or "506" are replaced with the
                            // gate_timeout or same_gate_out_error texts. "504" is tested first, so
                            // a message containing both gets the timeout text.
                            if (!String.IsNullOrEmpty(eventData.message) && eventData.message.Contains("504"))
                            {
                                errorMsg = ResourceLoader.Instance.GetString("gate_timeout");
                            }
                            else if (!String.IsNullOrEmpty(eventData.message) && eventData.message.Contains("506"))
                            {
                                errorMsg = ResourceLoader.Instance.GetString("same_gate_out_error");
                            }

                            // Retry resends the same barrier event. The second callback stops the
                            // resend timer and clears _hasOutGate, returning the page to the state
                            // where no out gate has opened.
                            DialogHelper.ShowRetryMessage(errorMsg, () =>
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    LoadingView.Instance.Show();

                                    MVMManager.Share.ParkingIn_ResendAction(eventData.parkingEvents);
                                });
                            }, () =>
                            {
                                // back
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // trigger a reset action
                                    MVMManager.Share.StopTimerResourceAsync();

                                    _hasOutGate = false;
                                });
                            });

                            break;
                    }

                }
                else if (eventData.actionStatus == ActionStatus.BleDisconnect)
                {
                    // A BleDisconnect status only reports the event to
                    // BarrierSimulation.ActionSuccess, with no dialog and no further request.
                    BarrierSimulation.ActionSuccess(eventData.parkingEvents);
                }
                else
                {
                    switch (eventData.parkingEvents)
                    {
                        case ParkingEvents.None:
                            break;

                        case ParkingEvents.Calculate:
                            BarrierSimulation.ActionSuccess(ParkingEvents.Calculate);

                            break;


                        case ParkingEvents.PayNow:
                            // After a successful payment the exit dialog for _gateOutName gets
                            // three callbacks. The first repeats the payment, the second refreshes
                            // the record and starts the fee recalculation in layout 3, and the
                            // third hides the overlay and pops the page.
                            BarrierSimulation.ActionSuccess(ParkingEvents.PayNow);

                            DialogHelper.ParkingExitCloudHttp(() =>
                            {
                                LoadingView.Instance.Show();

                                MVMManager.Share.PayNow_ResourceAction();
                            },
                                                 _gateOutName,
                                                 // success and dismiss page
                                                 async () =>
                                                 {
                                                     if (DialogHelper.isAlertShown)
                                                     {
                                                         UnsubscribePushMessage();

                                                         // When the success dialog is still up, the push
                                                         // subscription is dropped and 1750 ms pass before
                                                         // the refresh.
                                                         await Task.Delay(1750);
                                                     }

                                                     var result = await MVMManager.Share.GetParkingSystemDetails();
                                                     if (result.isSuccess)
                                                     {
                                                         _parkingInfo = MVMManager.Share.CheckParkingDetailSystem();

                                                         SwitchTab(3);
                                                         Calculating(true);
                                                         MVMManager.Share.RequestCloudCalculateParkingFee_ResendAction();

                                                     }
                                                     else
                                                     {
                                                         await DialogHelper.ShowRetryMessage(result.message, () =>
                                                         {
                                                             // A failed refresh here retries the payment action,
                                                             // not the calculation.
                                                             MVMManager.Share.PayNow_ResourceAction();
                                                         });
                                                     }
                                                 }
                                                 ,
                                                 // cancel and dismiss page
                                                 () =>
                                                 {
                                                     LoadingView.Instance.Hide();
                                                     Device.BeginInvokeOnMainThread(async () =>
                                                     {
                                                         if (DialogHelper.isAlertShown)
                                                         {
                                                             UnsubscribePushMessage();

                                                             await DialogHelper.DismissSuccessDialog();
                                                         }

                                                         // Pops directly without SendUserBackParkingRequest,
                                                         // unlike OnBackBtnPressed.
                                                         await Navigation.PopAsync();
                                                     });
                                                 });

                            break;

                        case ParkingEvents.BarrierOpen:
                            // Stops resending, records that the out gate opened, and shows the
                            // success dialog. Its cancel callback closes the dialog and leaves
                            // through OnBackBtnPressed, which notifies the server before popping.
                            BarrierSimulation.ActionSuccess(ParkingEvents.BarrierOpen);
                            MVMManager.Share.ResetResending();

                            // The back callback of a failed barrier event clears this flag again.
                            _hasOutGate = true;

                            ShowBackButton(true);

                            DialogHelper.PromptSuccessParkingGateDialog(_gateOutName,
                                                 () => { },
                                                 // cancel page and dismiss page
                                                 async () =>
                                                 {
                                                     LoadingView.Instance.Hide();

                                                     if (DialogHelper.isAlertShown)
                                                     {
                                                         UnsubscribePushMessage();

                                                         await DialogHelper.DismissSuccessDialog();
                                                     }

                                                     OnBackBtnPressed();
                                                 });

                            break;

                        case ParkingEvents.BarrierClose:
                            // Closing needs no dialog; it only updates the simulation and stops
                            // resending.
                            BarrierSimulation.ActionSuccess(ParkingEvents.BarrierClose);
                            MVMManager.Share.ResetResending();

                            break;

                    }

                }

            }
            else
            {
                // While an alert is open, a failed PayNow or barrier event only closes the success
                // dialog. Failed None and Calculate events and every non-failed status are
                // dropped.
                if (eventData.actionStatus == ActionStatus.Failed)
                {
                    switch (eventData.parkingEvents)
                    {
                        case ParkingEvents.PayNow:
                        case ParkingEvents.BarrierClose:
                        case ParkingEvents.BarrierOpen:

                            if (DialogHelper.isAlertShown)
                            {
                                UnsubscribePushMessage();

                                await DialogHelper.DismissSuccessDialog();
                            }
                            break;
                    }
                }
            }
        }

        #endregion

        #region User Events

        /// <summary>
        /// The button is disabled first, and the status from a fresh fetch picks the step. Statuses
        /// 1 and 3 start a calculation in layout 1, and 2 goes to payment in layout 2; the button
        /// stays disabled in those cases until BtnCancelCalculate_Clicked re-enables it. Any other
        /// status re-enables it at once.
        /// </summary>
        private async void BtnPayNow_Clicked(object sender, EventArgs e)
        {
            BtnPayNow.IsEnabled = false;

            var checkParkingSystemResult = await MVMManager.Share.GetParkingSystemDetails();

            if (checkParkingSystemResult.isSuccess)
            {
                _parkingInfo = MVMManager.Share.CheckParkingDetailSystem();

                switch (_parkingInfo.status)
                {
                    // 1 not processed by cloud, 3 calculation ready (cloud updated)
                    case 1:
                    case 3:
                        // open barrier start animation
                        SwitchTab(1);

                        Calculating(true);

                        // resource process is in AppDelegate
                        MVMManager.Share.RequestCloudCalculateParkingFee();

                        break;

                    // 2 calculated
                    case 2:
                        SwitchTab(2);

                        MVMManager.Share.RequestPaymentResource();

                        break;

                    default:
                        BtnPayNow.IsEnabled = true;

                        break;
                }
            }
            else
            {
                // The dialog task is discarded, so the handler returns without waiting; the retry
                // callback re-enables the pay button.
                _ = DialogHelper.ShowRetryMessage(checkParkingSystemResult.message, () => { BtnPayNow.IsEnabled = true; });
            }
        }

        private async void BtnExit_Clicked(object sender, EventArgs e)
        {
            // Uses the cached status without refetching: 0 or 2 request exit in layout 4. Status
            // 3, for example, falls to the else branch, which refetches and moves to payment in
            // layout 2.
            if (_parkingInfo.status == 0 || _parkingInfo.status == 2)
            {
                SwitchTab(4);

                MVMManager.Share.RequestExitResource();
            }
            else
            {
                var result = await MVMManager.Share.GetParkingSystemDetails();
                if (result.isSuccess)
                {
                    _parkingInfo = MVMManager.Share.CheckParkingDetailSystem();

                    SwitchTab(2);

                    MVMManager.Share.RequestPaymentResource();
                }
                else
                {
                    // On a failed fetch the button is re-enabled, and the retry callback leaves
                    // the page through OnBackBtnPressed.
                    BtnExit.IsEnabled = true;
                    await DialogHelper.ShowRetryMessage(result.message, () =>
                    {
                        OnBackBtnPressed();
                    });
                }
            }
        }

        private void BtnExit2_Clicked(object sender, EventArgs e)
        {
            // Nothing

        }

        /// <summary>
        /// After a successful refresh it returns to layout 0, ends the indicator, re-enables the
        /// pay button and stops resending. A failed refresh only shows a dialog and leaves the
        /// calculating layout in place.
        /// </summary>
        private async void BtnCancelCalculate_Clicked(object sender, EventArgs e)
        {
            LoadingView.Instance.Show();

            var result = await MVMManager.Share.GetParkingSystemDetails();

            LoadingView.Instance.Dismiss();

            if (result.isSuccess)
            {
                _parkingInfo = MVMManager.Share.CheckParkingDetailSystem();

                SwitchTab(0);
                Calculating(false);
                BtnPayNow.IsEnabled = true;
                MVMManager.Share.ResetResending();
            }
            else
            {
                await DialogHelper.ShowRetryMessage(result.message, () => { });
            }
        }

        private void SubmitBtn_Action(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Fetches rate details behind the overlay; this handler acts only on failure, with a
        /// dialog whose retry callback does nothing.
        /// </summary>
        async void ParkingRate_Tapped(object sender, EventArgs e)
        {
            LoadingView.Instance.Show();

            var result = await MVMManager.Share.GetParkingFeeDetails();

            LoadingView.Instance.Dismiss();

            if (result.isSuccess)
            {
                // pop in MVM Manager
            }
            else
            {
                await DialogHelper.ShowRetryMessage(result.message, () => { });
            }
        }

        #endregion

        #region Barrier Sim

        // Because of BLE will be disconnected after perform any actions
        // Preparing simulation for smooth parking function

        void RefreshParkingHistory(bool dummy)
        {
            // Any message on this channel marks the out gate as opened and removes the
            // subscription, so it runs at most once per subscribe in OnBackBtnPressed; the bool
            // payload is ignored.
            _hasOutGate = true;
            MessagingCenter.Unsubscribe<bool>(this, "RefreshParkingHistory");
        }
        #endregion
    }

}
