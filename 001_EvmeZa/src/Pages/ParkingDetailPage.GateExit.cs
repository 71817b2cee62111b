/*
 * Handles leaving the car park from the parking detail page. A scanned QR is decoded and matched
 * to a gate device, a Bluetooth unlock is requested, and once the gate unlocks the matching entry
 * or exit transaction is sent to the server. The fields userScanAction and sEntranceExit carry the
 * chosen action and gate from the scan handler to the unlock callback and the Send methods, so
 * both are set before UnlockBleDevice is called. For payment, PreparePayment fetches the amount
 * due, onPaymentComplete verifies the payment and starts the exit countdown, and StopTimer undoes
 * what StartTimer subscribed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;

namespace EvmeZa.Pages
{
    public partial class ParkingDetailPage : ContentPage
    {
        /// <summary>
        /// Callback triggle after payment complete
        /// </summary>
        /// <param name="isSuccess"></param>
        private async void onPaymentComplete(bool isSuccess)
        {
			// Cleared before any branch, so the app stops treating a payment as pending whatever
			// the result is.
			App.Instance.IsWaitingParkingPayment = false;

			// Closes the top popup only when one is open, so the pop is never tried on an empty
			// stack.
			if (PopupNavigation.Instance.PopupStack.Count > 0)
                await PopupNavigation.Instance.PopAsync(true);

			if (isSuccess)
			{
				GridMain.IsLoading = true;
				// A success flag from the payment page is not enough on its own; the server's
				// verify call must also report success before the exit countdown starts.
				if (await VerifyPaymentSuccess())
				{
					// Refreshes the parking status; a null result keeps the detail already held.
					parkingDetail = await TransactionHelper.Instance.GetParkingStatus() ?? parkingDetail;
					// The exit deadline counts from the payment time when status is 1 and a
					// payment date exists, and from now otherwise; the grace period defaults to 15
					// minutes. Example: paid at 10:00 with no grace value gives a deadline of
					// 10:15.
					if (parkingDetail.parkingEntryStatus == 1 && parkingDetail.paymentDate != null)
						paymentDetail.estimateExitTime = Convert.ToDateTime(parkingDetail.paymentDate).AddMinutes(parkingDetail.exitGracePeriod ?? 15);
					else
						paymentDetail.estimateExitTime = DateTime.Now.AddMinutes(parkingDetail.exitGracePeriod ?? 15);

					StoreLocalPaymentDetail(paymentDetail);

					// Seconds left before the deadline. Example: a 10:15 deadline read at 10:05
					// gives 600, which becomes the countdown length.
					int sec = Convert.ToInt32((paymentDetail.estimateExitTime.Value - DateTime.Now).TotalSeconds);
					Device.BeginInvokeOnMainThread(() => {
						PrepareEntryBasicExit(sec);
					});

				}
				else
				{
					Device.BeginInvokeOnMainThread(() => {
						TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("payment"), ResourceLoader.Instance.GetString("payment_fail_msg"), TTAlertType.Alert);
					});
				}
				// Runs after either verify branch, so the loader is cleared whether or not
				// verification passed.
				GridMain.IsLoading = false;
			}
			else
			{
				Device.BeginInvokeOnMainThread(() => {
					TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("payment"), ResourceLoader.Instance.GetString("payment_fail_msg"), TTAlertType.Alert);
				});
			}
        }

        //--------------------------------------------------
        //               List of scan action
        //--------------------------------------------------

        /// <summary>
        /// message from camera that qr has been scanned
        /// </summary>
        private void OnQRExitScanned(string resultText)
        {
            // Pops back to the root page on the main thread without waiting, so the QR is decoded
            // while navigation is still in progress.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopToRootAsync();
            });

            bool isValidQR = false;
            // A payment QR is recognised only by its URL prefix and skips decryption entirely.
            bool isPaymentQR = resultText.StartsWith(TTHttp.PARKINGWEB_URL + "Payment/");
            string qrData = string.Empty;
            if (isPaymentQR == false)
            {
                try
                {
                    // Any other QR is decrypted and stripped of null characters. It counts as a
                    // gate QR only if it splits on '_' into exactly 6 parts and the first part
                    // contains "PRK". Any exception during decryption or parsing marks it invalid.
                    qrData = TTEncryption.Instance.WelbeRixDecrypt(resultText);
                    qrData = qrData.Replace ("\0", string.Empty);
                    string[] arrayQR = qrData.Split('_');
                    isValidQR = arrayQR.Length == 6 && arrayQR[0].Contains("PRK");
                }
                catch { isValidQR = false; }
            }

            if (isValidQR)
            {
                // The selected gate is cleared first, so a denied scan does not leave a gate from
                // an earlier scan in place.
                sEntranceExit = null;
                QRObj = new ParkingQRObj(qrData);

                // Looks for the scanned device serial among the main lot's gates; a null result
                // means the device is not a main-lot gate.
                EntranceExitObj levelOneEntranceExitObj = parkingDetail.channel.entranceExit.Where(x => x.device.serialNo.Equals(QRObj.DeviceSerialNo)).FirstOrDefault();

                // Flattens the gates of every nested channel into one list. Each gate is tagged
                // with its channel id, which the nested-lot lookup and the level 2 transactions
                // use later.
                List<EntranceExitObj> lstNestedEntranceExit = new List<EntranceExitObj>();
                if (parkingDetail.nestedParkingDetails != null)
                {
                    foreach (var channel in parkingDetail.nestedParkingDetails.channel)
                    {
                        foreach (var entranceExit in channel.entranceExit)
                        {
                            entranceExit.sChannelId = channel.channelId.GetValueOrDefault();
                            lstNestedEntranceExit.Add(entranceExit);
                        }
                    }
                }

                EntranceExitObj entranceExitLevel2 = lstNestedEntranceExit.Where(x => x.device.serialNo.Equals(QRObj.DeviceSerialNo)).FirstOrDefault();

                bool useCasualEntrance = TransactionHelper.Instance.IsUseCasualEntrance();
                bool useNestedEntrance = TransactionHelper.Instance.IsUseNestedEntrance();

                // A main-lot match is checked first and is used only when casual entrance applies.
                // A main-lot device with casual entrance off falls through to the nested lookup.
                if (levelOneEntranceExitObj != null && useCasualEntrance)
                {
                    bool isInNestedParking = TransactionHelper.Instance.InNestedParking();
                    // A user who is recorded inside the nested area is denied at a main-lot gate.
                    if (isInNestedParking)
                    {
                        ShowDeniedDialog();
                        return;
                    }

                    // Only a type 2 gate is treated as an exit here; any other type shows the
                    // wrong-exit dialog.
                    if (levelOneEntranceExitObj.type == 2) //Wrong Exit QR
                    {
                        sEntranceExit = levelOneEntranceExitObj;
                        // The action is stored before unlocking because OnExitAction reads it to
                        // choose which transaction to send.
                        userScanAction = ScanActionType.ExitLevel1;

                        GridMain.IsLoading = true;
                        // The unlock result arrives asynchronously in OnExitAction, which clears
                        // the loader on failure.
                        TTBleHelper.Instance.UnlockBleDevice(TTDeviceType.ble2, QRObj.MacAddress, OnExitAction, false);
                    }
                    else
                        ShowWrongExitDialog();
                }
                else if (entranceExitLevel2 != null)
                {
                    // Nested-lot gates are usable only with a season pass and nested entrance
                    // enabled; every other case is denied.
                    if (useNestedEntrance && isSeasonPass)
                    {
                        {
                            bool isInNestedParking = TransactionHelper.Instance.InNestedParking();

                            // Finds the nested lot whose channel matches the channel id tagged on
                            // the scanned gate.
                            NsParkingObj sTargetNestedParking = parkingDetail.nestedParkingDetails.nestedParking.Where(x => x.channelId == entranceExitLevel2.sChannelId).FirstOrDefault();
                            // A sequence 1 nested lot behaves like a level 1 exit: it is allowed
                            // only when the user is outside the nested area and the gate is type
                            // 2.
                            if (sTargetNestedParking.sequence == 1) // Level 1
                            {
                                if (!isInNestedParking &&
                                    entranceExitLevel2.type == 2)
                                {
                                    sEntranceExit = entranceExitLevel2;
                                    userScanAction = ScanActionType.ExitLevel1;

                                    GridMain.IsLoading = true;
                                    TTBleHelper.Instance.UnlockBleDevice(TTDeviceType.ble2, QRObj.MacAddress, OnExitAction, false);
                                }
                                else
                                    ShowWrongExitDialog();
                            }
                            else
                            {
                                // For other sequences, an exit gate used from inside gives
                                // ExitLevel2. An entry gate (type 1) used from outside with no
                                // nested record gives EntryLevel2. An existing nested record is
                                // denied, and anything else is a wrong exit.
                                bool doesNestedRecordExist = TransactionHelper.Instance.HasNestedRecord();

                                if (isInNestedParking &&
                                    entranceExitLevel2.type == 2)
                                {
                                    sEntranceExit = entranceExitLevel2;
                                    userScanAction = ScanActionType.ExitLevel2;

                                    GridMain.IsLoading = true;
                                    TTBleHelper.Instance.UnlockBleDevice(TTDeviceType.ble2, QRObj.MacAddress, OnExitAction, false);
                                }
                                else if (!isInNestedParking &&
                                   entranceExitLevel2.type == 1 && !doesNestedRecordExist)
                                {
                                    sEntranceExit = entranceExitLevel2;
                                    userScanAction = ScanActionType.EntryLevel2;

                                    GridMain.IsLoading = true;
                                    TTBleHelper.Instance.UnlockBleDevice(TTDeviceType.ble2, QRObj.MacAddress, OnExitAction, false);
                                }
                                else if (doesNestedRecordExist)
                                {
                                    ShowDeniedDialog();
                                }
                                else
                                {
                                    ShowWrongExitDialog();
                                }
                            }
                        }
                    }
                    else
                        ShowDeniedDialog();
                }
                else
                {
                    // A decoded QR whose device serial matches no known gate is denied.
                    ShowDeniedDialog();
                }
            }
            else if (isPaymentQR)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The payment QR's full URL is opened in a web view popup titled with the
                    // payment string.
                    PopupNavigation.Instance.PushAsync(new WebViewPopupPage(ResourceLoader.Instance.GetString("payment"), resultText));
                });
            }
            else
            {
                // Reached when decryption failed or the decoded text did not match the 6-part
                // "PRK" format.
                ShowInvalidQRDialog();
            }
        }

        /// <summary>
        /// Each dialog helper builds its dialog on the calling thread and shows it on the main
        /// thread, so it can be called from background continuations.
        /// </summary>
        private void ShowWrongExitDialog()
        {
            TTAlertBox_Dialog dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("msg_wrong_exit_qr"), true, true, TTAlertType.Alert);
            Device.BeginInvokeOnMainThread(() =>
            {
                dialog.Show();
            });
        }

        private void ShowDeniedDialog()
        {
            TTAlertBox_Dialog dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("msg_parkinglot_access_denied"), true, true, TTAlertType.Alert);
            Device.BeginInvokeOnMainThread(() =>
            {
                dialog.Show();
            });
        }

        private void ShowInvalidQRDialog()
        {
            TTAlertBox_Dialog dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("invalid_qr_code"), ResourceLoader.Instance.GetString("msg_invalid_qr_code"), true, true, TTAlertType.Alert);
            Device.BeginInvokeOnMainThread(() =>
            {
                dialog.Show();
            });
        }

        /// <summary>
        /// Runs the same dispatch as OnExitAction but without a Bluetooth unlock; it sets the
        /// shared action and gate fields itself before sending.
        /// </summary>
        private void OnSPGateExitAction(ScanActionType scanActionType, EntranceExitObj sGate)
        {
            userScanAction = scanActionType;
            sEntranceExit = sGate;

            GridMain.IsLoading = true;
            switch (userScanAction)
            {
                case ScanActionType.ExitLevel1:
                    // A level 1 exit sends the season-pass exit, which reports time spent, or the
                    // casual exit, which reports zero, depending on the pass type.
                    if (isSeasonPass)
                    {
                        SendSPExitLevel1();
                        Console.WriteLine("Exited lv 1");
                    }
                    else
                        SendCasualExit();
                    break;
                case ScanActionType.EntryLevel2:
                    SendSPEntryLevel2();
                    break;
                case ScanActionType.ExitLevel2:
                    SendSPExitLevel2();
                    break;
            }
        }

        /// <summary>
        /// Callback passed to UnlockBleDevice. On unlock it dispatches on the action stored at scan
        /// time; on failure it clears the loader and shows an unlock-failed alert.
        /// </summary>
        private void OnExitAction(bool isUnlocked, ConnectStatus status)
        {
            if (isUnlocked)
            {
                switch (userScanAction)
                {
                    case ScanActionType.ExitLevel1:
                        if (isSeasonPass)
                        {
                            SendSPExitLevel1();
                            Console.WriteLine("Exited lv 1");
                        }
                        else
                            SendCasualExit();
                        break;
                    case ScanActionType.EntryLevel2:
                        SendSPEntryLevel2();
                        break;
                    case ScanActionType.ExitLevel2:
                        SendSPExitLevel2();
                        break;
                }
            }
            else
            {
                GridMain.IsLoading = false;
                Device.BeginInvokeOnMainThread(() => {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("msg_unlock_failed"), TTAlertType.Alert);
                });
            }
        }

        /// <summary>
        /// For casual parking exit
        /// </summary>
        private async void SendCasualExit()
        {
            GridMain.IsLoading = true;
            // Casual exit reports a level 1 duration of 0. ConfigureAwait(false) means the rest
            // may run off the UI thread, which is why later UI work is dispatched to the main
            // thread.
            bool isSuccess = await TransactionHelper.Instance.SendTxExitLvl1(sEntranceExit.entranceExitId, isSeasonPass, 0).ConfigureAwait(false);
            GridMain.IsLoading = false;
            if (isSuccess)
            {
                // The exit-grace countdown is stopped first. Local payment data and the helper's
                // transaction state are then cleared before the receipt view is shown.
                StopTimer();

                ClearLocalPaymentData();
                TransactionHelper.Instance.Reset();
                SetExitParkingMode();
                CommonService.systemInfo.UpdateUnlockWidget();
            }
            else
            {
                TTAlertBox_Dialog internetDialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("request_timeout"), ResourceLoader.Instance.GetString("request_timeout_msg"), true, true, TTAlertType.Alert);
                // Try again re-runs the whole method; each further failure shows a new dialog with
                // the same retry.
                internetDialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("tryagain"), TTAlertButtonType.Default, () => {
                    internetDialog.Dismiss();
                    SendCasualExit();
                }));
                Device.BeginInvokeOnMainThread(() => {
                    internetDialog.Show();
                });
            }
        }

        private async void SendSPEntryLevel2()
        {
            GridMain.IsLoading = true;
            // Sends the level 2 entry with the channel id tagged on the gate during the scan.
            bool isSuccess = await TransactionHelper.Instance.SendTxEntryLevel2(parkingDetail, sEntranceExit.entranceExitId, sEntranceExit.sChannelId).ConfigureAwait(false);
            GridMain.IsLoading = false;
            if (isSuccess)
            {
                Console.WriteLine("entered Lv2 parking");
                // On success the nested view and the unlock widget are refreshed on the main
                // thread.
                Device.BeginInvokeOnMainThread(() => {
                    SetNestedView();
                    CommonService.systemInfo.UpdateUnlockWidget();
                });
            }  
            else
            {
                TTAlertBox_Dialog internetDialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("request_timeout"), ResourceLoader.Instance.GetString("request_timeout_msg"), true, true, TTAlertType.Alert);
                internetDialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("tryagain"), TTAlertButtonType.Default, () => {
                    internetDialog.Dismiss();
                    SendSPEntryLevel2();
                }));
                Device.BeginInvokeOnMainThread(() => {
                    internetDialog.Show();
                });
            }
        }

        private async void SendSPExitLevel2()
        {
            GridMain.IsLoading = true;
            // Level 2 exit uses the same channel tagging and retry pattern as level 2 entry.
            bool isSuccess = await TransactionHelper.Instance.SendTxExitLevel2(parkingDetail, sEntranceExit.entranceExitId, sEntranceExit.sChannelId).ConfigureAwait(false);
            GridMain.IsLoading = false;
            if (isSuccess) 
            {
                Console.WriteLine("exited Lv2 parking");
                Device.BeginInvokeOnMainThread(() => {
                    SetNestedView();
                    CommonService.systemInfo.UpdateUnlockWidget();
                });
            }
            else
            {
                TTAlertBox_Dialog internetDialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("request_timeout"), ResourceLoader.Instance.GetString("request_timeout_msg"), true, true, TTAlertType.Alert);
                internetDialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("tryagain"), TTAlertButtonType.Default, () => {
                    internetDialog.Dismiss();
                    SendSPExitLevel2();
                }));
                Device.BeginInvokeOnMainThread(() => {
                    internetDialog.Show();
                });
            }
        }

        private async void SendSPExitLevel1()
        {
            // This local variable shadows the page field and reads the helper's current record
            // instead.
            UserParkingDataObj parkingDetail = TransactionHelper.Instance.CurrentParkingDetail;

            // Seconds spent since time-in, or 30 when time-in is empty. Example: time-in 09:00
            // with an exit at 09:45 gives 2700.
            double totalLevel1TimeInSecond = string.IsNullOrEmpty(parkingDetail.timeIn) ? 30 : (DateTime.Now - Convert.ToDateTime(parkingDetail.timeIn)).TotalSeconds;

            GridMain.IsLoading = true;
            bool isSuccess = await TransactionHelper.Instance.SendTxExitLvl1(sEntranceExit.entranceExitId, isSeasonPass, Convert.ToInt32(totalLevel1TimeInSecond)).ConfigureAwait(false);
            GridMain.IsLoading = false;
            if (isSuccess)
            {
                // Unlike the casual exit, no countdown is stopped here before local payment data
                // is cleared.
                ClearLocalPaymentData();
                TransactionHelper.Instance.Reset();
                SetExitParkingMode();
                CommonService.systemInfo.UpdateUnlockWidget();
            }
            else
            {
                TTAlertBox_Dialog internetDialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("request_timeout"), ResourceLoader.Instance.GetString("request_timeout_msg"), true, true, TTAlertType.Alert);
                internetDialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("tryagain"), TTAlertButtonType.Default, () => {
                    internetDialog.Dismiss();
                    SendSPExitLevel1();
                }));
                Device.BeginInvokeOnMainThread(() => {
                    internetDialog.Show();
                });
            }
        }

        private void SetExitParkingMode()
        {
            // Records the exit time, then on the main thread restores the back button and builds
            // the receipt for the gate just used.
            exitedOn = DateTime.Now;

            Device.BeginInvokeOnMainThread(() =>
            {
                HeaderBar.LeftButtonType = HeaderButtonEnum.BackIcon;
                
                PrepareReceipt(sEntranceExit);
            });
        }

        /// <summary>
        /// Retrieve payment detail of the current parking entry
        /// </summary>
        public async Task<int> GetPaymentDetail()
        {
            // Requests the amount due for the current entry, priced from time-in up to now, with
            // the holiday list defaulting to 0 when absent.
            HttpResponseObj httpResponse = await TransactionHelper.Instance.APIService.GetPaymentDetail(
                                                                        parkingDetail.parkingEntriesId,
                                                                        parkingDetail.parkingRateId,
                                                                        parkingDetail.timeIn,
                                                                        TTDateTime.ConvertToAPIStr(DateTime.Now) ?? "",
                                                                        parkingDetail.holidayListId.GetValueOrDefault());
            if (httpResponse != null)
            {
                // Returns the server code only when it is 0 or 5 and the data deserializes; every
                // other outcome returns -1. PreparePayment treats 5 as a manual-checkout case.
                if (httpResponse.Code == 0 || httpResponse.Code == 5)
                {
                    if (httpResponse.JsonData != null)
                    {
                        paymentDetail = JsonConvert.DeserializeObject<PaymentReturnObj>(httpResponse.JsonData.ToString());
                        if (paymentDetail != null)
                        {
                            // A net pay of zero marks the free access period.
                            isFreeAccessPeriod = paymentDetail.netPay == 0;
                            return httpResponse.Code;
                        }
                        return -1;
                    }
                    return -1;
                }
                else
                {
                    return -1;
                }
            }
            return -1;
        }

        public async Task<bool> GetSeasonPassPaymentDetail()
        {
            // Season-pass variant: it returns true and replaces paymentDetail only when the
            // service returns a non-null result.
            PaymentReturnObj PaymentReturn = await TransactionHelper.Instance.APIService.GetSeasonPassPaymentDetail(
                parkingDetail.parkingEntriesId,
                parkingDetail.parkingRateId,
                parkingDetail.timeIn,
                TTDateTime.ConvertToAPIStr(DateTime.Now) ?? "",
                parkingDetail.holidayListId.GetValueOrDefault());

            if (PaymentReturn == null)
            {
                return false;
            }
            else
            {
                paymentDetail = PaymentReturn;
                isFreeAccessPeriod = paymentDetail.netPay == 0;
                return true;
            }
        }

        /// <summary>
        /// Update payment detail
        /// </summary>
        /// <returns></returns>
        public async Task<bool> VerifyPaymentSuccess()
        {
            // Builds the verify form from parkingDetail and paymentDetail, so both must be set.
            // Duration is sent in seconds, for example 45 minutes becomes 2700. Season pass sends
            // group type 1 and status 4, while casual sends 0 and 2.
            Dictionary<string, string> postBody = new Dictionary<string, string>
            {
                {"id", string.Format("{0}", parkingDetail.parkingEntriesId) },
                {"discount", string.Format("{0}", paymentDetail.promoDeduction) },
                {"duration", string.Format("{0}", paymentDetail.parkingDurationMinutes * 60) },
                {"promoCode", "" },
                {"taxAmount", string.Format("{0}", paymentDetail.taxAmount) },
                {"taxType", string.Format("{0}", paymentDetail.taxType) },
                {"amount", string.Format("{0}", paymentDetail.totalPay) },
                {"total", paymentDetail.netPay.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                {"timezone", CommonService.GetDeviceTimeZone() ?? "" },

                {"companyId", string.Format("{0}", parkingDetail.company.companyId) },
                {"parkingGroupType", isSeasonPass ? "1" : "0" },
                {"parkingLotId", string.Format("{0}", parkingDetail.parkingLotId) },
                {"userGroupBuildingId", string.Format("{0}", parkingDetail.userGroupBuildingId.GetValueOrDefault()) },
                {"parkingRateId", string.Format("{0}", parkingDetail.parkingRateId) },

                {"parkingEntryStatus", isSeasonPass ? "4" : "2" },
                {"userId", string.Format("{0}",SettingInfo.User_ID)},

                {"isNestedParking", "0" },

                {"isManualCheckout", "0" },
                {"paymentReference", "" }
            };

            // The request is sent as a form-encoded POST.
            HttpResponseObj httpResponse = await TTHttp.Instance.POST(TTHttpURL.urlVerifyTransaction, postBody, isFormEncoded: true).ConfigureAwait(false);

            // Success requires both response code 0 and a returned value of "0"; any other code is
            // logged and counts as failure.
            if (httpResponse.Code == 0)
                return httpResponse.JsonData.ToString() == "0"; //0-Success
            else
            {
                Console.WriteLine($"Failed to verify payment, error Code : { httpResponse.Code }");
                return false;
            }
        }

        /// <summary>
        /// Called when the exit deadline has passed. On success it reloads the parking record,
        /// drops the payment detail and rebuilds the entry view; on failure it offers a retry that
        /// re-runs this method.
        /// </summary>
        private async void UpdateExpiredTransaction()
        {
            GridMain.IsLoading = true;
            bool isSuccess = await TransactionHelper.Instance.UpdateExpiredTransaction(isSeasonPass);
            GridMain.IsLoading = false;
            if (isSuccess)
            {
                parkingDetail = TransactionHelper.Instance.CurrentParkingDetail;
                paymentDetail = null;
                ClearLocalPaymentData();
                Device.BeginInvokeOnMainThread(() => {
                    SetupInData();
                });
            }
            else
            {
                TTAlertBox_Dialog internetDialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("request_timeout"), ResourceLoader.Instance.GetString("request_timeout_msg"), true, true, TTAlertType.Alert);
                internetDialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("tryagain"), TTAlertButtonType.Default, () => {
                    internetDialog.Dismiss();
                    UpdateExpiredTransaction();
                }));
                Device.BeginInvokeOnMainThread(() => {
                    internetDialog.Show();
                });
            }
        }

        private async void PreparePayment()
        {
            // Stops with a network alert before any request is made.
            if (!CommonService.IsOnline)
            {
                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("network_error"), ResourceLoader.Instance.GetString("msg_network_error"), TTAlertType.Alert);
                return;
            }

            GridMain.IsLoading = true;
            int paymentStatus = await GetPaymentDetail();
            GridMain.IsLoading = false;

            if (paymentStatus == 0)
            {
                // A negative entry id marks an offline record, which is synced first so the page
                // then holds the server's version.
                if (parkingDetail.parkingEntriesId < 0) //Offline Record
                {
                    await TransactionHelper.Instance.SyncOfflineSeasonPassTransactionAsync();
                    parkingDetail = TransactionHelper.Instance.CurrentParkingDetail;
                }

                // Stamps when the payment data was last fetched, then refreshes the duration view
                // on the main thread.
                lastUpdatePayment = DateTime.Now;
                Device.BeginInvokeOnMainThread(() => {
                    SetupDurationData();
                    SetDurationView();
                });
            }
            else if (paymentStatus == 5)
            {
                HandleManualCheckout();
            }
            else if (CommonService.IsOnline)
            {
                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("no_results_found"), TTAlertType.Alert);
            }
        }

        private async void HandleManualCheckout(UserParkingDataObj parkingdetail = null)
        {
            // Does nothing in offline mode. It uses the passed record when one is given, and
            // otherwise fetches the current status.
            if (App.IsOfflineMode) { return; }
            GridMain.IsLoading = true;
            UserParkingDataObj parkingDetail = parkingdetail ?? await TransactionHelper.Instance.GetParkingStatus();
            if (parkingDetail != null)
            {
                // Only an unpaid casual entry (status 1) is handled here; other statuses just
                // clear the loader.
                if (parkingDetail.parkingEntryStatus == 1 && !isSeasonPass) //Pending Payment in UnClose Transaction
                {
                    // Uses the stored exit deadline if one is known; otherwise it is the payment
                    // date plus the grace period, defaulting to 15 minutes.
                    DateTime estimateExit = paymentDetail?.estimateExitTime ?? Convert.ToDateTime(parkingDetail.paymentDate).AddMinutes(parkingDetail.exitGracePeriod ?? 15);
                    if (estimateExit >= DateTime.Now)
                    {
                        // If the deadline has not passed but no payment detail is held, it is
                        // fetched once. If it is still missing, the method clears the loader and
                        // stops.
                        if (paymentDetail == null) { await GetPaymentDetail(); }
                        if (paymentDetail == null) { GridMain.IsLoading = false; return; }
                        paymentDetail.estimateExitTime = estimateExit;
                        StoreLocalPaymentDetail(paymentDetail);

                        int seconds = Convert.ToInt32((estimateExit - DateTime.Now).TotalSeconds);
                        lastUpdatePayment = DateTime.Now;
                        Device.BeginInvokeOnMainThread(() => {
                            PrepareEntryBasicExit(seconds);
                        });
                    }
                    else
                    {
                        // A deadline already in the past expires the transaction instead of
                        // starting a countdown.
                        UpdateExpiredTransaction();
                    }
                }
            }
            else
            {
                // No parking record returned sends the user back to the main tabbed page.
                Device.BeginInvokeOnMainThread(() => {
                    App.Instance.SetMainTabbedPage(true);
                });
            }
            GridMain.IsLoading = false;
        }

        /// <summary>
        /// Switches to the exit view, removes the header's left button and starts the countdown for
        /// the given number of seconds.
        /// </summary>
        private void PrepareEntryBasicExit(int seconds)
        {
            SetupOutData();
            SetExitView();
            HeaderBar.LeftButtonType = HeaderButtonEnum.None;
            StartTimer(seconds);
        }

        private void PrepareReceipt(EntranceExitObj exitObj)
        {
            // Season-pass exits fill the out data here because they never go through
            // PrepareEntryBasicExit.
            if (isSeasonPass)
                SetupOutData();
            SetupReceiptData(exitObj);
            SetReceiptView();
        }


        //--------------------------------------------------
        //                   Timer controls
        //--------------------------------------------------

        private void StartTimer(int sec)
        {
            // Guard so a second call neither restarts the countdown nor adds the timeout handler
            // twice; StopTimer must run before a new countdown can start.
            if (!isTimerRunning)
            {
                isTimerRunning = true;

                lblTimer.StartCountDown(sec);
                lblTimer.OnTimerOut += LblTimer_OnTimerOut;

                // On iOS, sleep stops the countdown and unhooks the handler. Resume recomputes the
                // remaining seconds from the stored deadline. Example: a 10:15 deadline resumed at
                // 10:12 restarts at 180.
                if (CommonService.IsIOS)    //iOS has issue with timer after enter sleep mode
                {
                    MessagingCenter.Subscribe<App>(pClass, Constants.APP_SLEEP_MSG, (page) =>
                    {
                        lblTimer.StopCountDown();
                        lblTimer.OnTimerOut -= LblTimer_OnTimerOut;
                    });
                    MessagingCenter.Subscribe<App>(pClass, Constants.APP_RESUME_MSG, (page) =>
                    {
                        // A missing deadline gives 0 seconds, which fires the timeout at once.
                        DateTime estimateExit = paymentDetail.estimateExitTime ?? DateTime.Now;
                        int newSec = Convert.ToInt32((estimateExit - DateTime.Now).TotalSeconds);
                        // One second or less left runs the timeout handler directly instead of
                        // starting a countdown.
                        if(newSec > 1)
                        {
                            lblTimer.StartCountDown(newSec);
                            lblTimer.OnTimerOut += LblTimer_OnTimerOut;
                        }
                        else
                        {
                            LblTimer_OnTimerOut(null, EventArgs.Empty);
                        }
                    });
                }
            }
        }

        private void StopTimer()
        {
            // Removing a handler that was never added is a no-op for C# events, so the countdown
            // part can run when no timer is active.
            lblTimer.StopCountDown();
            lblTimer.OnTimerOut -= LblTimer_OnTimerOut;
            isTimerRunning = false;

            if (CommonService.IsIOS)
            {
                MessagingCenter.Unsubscribe<App>(pClass, Constants.APP_SLEEP_MSG);
                MessagingCenter.Unsubscribe<App>(pClass, Constants.APP_RESUME_MSG);
            }
        }

        private void ResetSubcription()
        {
            // Drops the login-done subscription registered under the page name, then stops the
            // countdown and its iOS sleep and resume subscriptions.
            MessagingCenter.Unsubscribe<App, bool>("ParkingDetailPage", Constants.APP_DONELOGIN_MSG);
            StopTimer();
        }
    }
}
