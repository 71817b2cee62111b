/*
 * Shows the user's unpaid penalties, lets them choose which ones to pay, and runs the payment for
 * that choice. The list is loaded on a worker task and swapped in on the main thread. Selection
 * mode is agreed with the hosting view over MessagingCenter: SETPAYMENTMODE_KEY switches the
 * view's mode, and a one-shot "OnActionButtonClicked" subscription receives its confirm or cancel
 * button. Payment runs as a chain: create an invoice for sPenalties, fetch and decrypt its payment
 * data, open a PaymentWebView popup, then report the status when the popup completes or is
 * cancelled. The fields sPenalties, penaltyInvoiceData and paymentData carry state between these
 * async steps, so each step relies on the one before having filled them.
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
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace EvmeZa.Pages.Penalty
{
    public class PenaltyUnpaidListingVM : ObservableObject
    {
        /// <summary>
        /// Message name sent with MESSENGER_KEY as sender; payload true puts the view into
        /// selection mode, false takes it out.
        /// </summary>
        public const string SETPAYMENTMODE_KEY = "SETPAYMENTMODE_KEY";
        public const string MESSENGER_KEY = "PenaltyUnpaidListingView";
        /// <summary>
        /// True while a payment started by HandleSinglePayment is in flight;
        /// HandleDisplayPaidPenalty reads it to pop the detail page instead of switching tabs.
        /// OnActionButtonClicked resets it to false.
        /// </summary>
        private bool IsPayFromDetail = false;
        #region Properties

        #region Locals

        private bool _IsPaymentMode = false;
        private bool _IsUnpaidEmpty = false;
        private bool _IsUnpaidRefreshing;
        private bool _IsPayNowVisible;
        /// <summary>
        /// Backing field of UnpaidPenalties; ProcessUnpaidData swaps in a whole new collection, so
        /// change notification comes from the property setter.
        /// </summary>
        public ObservableRangeCollection<PenaltyUnpaidObj> _UnpaidPenalties = new ObservableRangeCollection<PenaltyUnpaidObj>();
        /// <summary>
        /// Supplied by the view; called with true before and false after the network work in
        /// RefreshUnpaidPenalty and OnPaymentCancelled.
        /// </summary>
        public Action<bool> SetLoading;
        public Action PopDetailPage;
        /// <summary>
        /// Owning page model; HandleDisplayPaidPenalty dereferences it after a list payment
        /// succeeds, so it must be assigned by then.
        /// </summary>
        internal PenaltyPageVM PenaltyPageVM;
        #endregion

        public bool IsPaymentMode { get => _IsPaymentMode; set => SetProperty(ref _IsPaymentMode, value); }
        public bool IsUnpaidEmpty { get => _IsUnpaidEmpty; set => SetProperty(ref _IsUnpaidEmpty, value); }
        public bool IsUnpaidRefreshing { get => _IsUnpaidRefreshing; set => SetProperty(ref _IsUnpaidRefreshing, value); }
        public bool IsPayNowVisible { get => _IsPayNowVisible; set => SetProperty(ref _IsPayNowVisible, value); }
        public ObservableRangeCollection<PenaltyUnpaidObj> UnpaidPenalties
        {
            get { return _UnpaidPenalties; }
            set { SetProperty(ref _UnpaidPenalties, value); }
        }

        public Command RefreshUnpaidCommand
        {
            get
            {
                return new Command(RefreshUnpaidPenalty);
            }
        }

        public Command PayNowBtnCommand
        {
            get
            {
                return new Command(PayNowClicked); ;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Enters selection mode: hides Pay Now, tells the view to switch, listens for its action
        /// button, marks every row editable, and with no lot chosen enables every payable row.
        /// </summary>
        private void PayNowClicked()
        {
            IsPayNowVisible = false;
            MessagingCenter.Send(MESSENGER_KEY, SETPAYMENTMODE_KEY, true);
            SetupActionButtonListener();
            SetPaymentMode(true);
            UpdateSelectablePenalty();
        }

        private void SetupActionButtonListener()
        {
            // OnActionButtonClicked unsubscribes as soon as it runs, so each entry into selection
            // mode handles just the first button click.
            MessagingCenter.Subscribe<string, bool>(MESSENGER_KEY, "OnActionButtonClicked", OnActionButtonClicked);
        }

        /// <summary>
        /// The right button means pay the selection; any other button cancels. Either way the view
        /// leaves selection mode and every row's selection is cleared.
        /// </summary>
        private void OnActionButtonClicked(string sender, bool IsRightButton)

        {
            MessagingCenter.Unsubscribe<string, bool>(MESSENGER_KEY, "OnActionButtonClicked");
            MessagingCenter.Send(MESSENGER_KEY, SETPAYMENTMODE_KEY, false);
            IsPayFromDetail = false;
            if (IsRightButton)
            {
                // Must be captured before SetPaymentMode(false) below, which resets IsSelected on
                // every row.
                sPenalties = UnpaidPenalties.Where(x => x.IsAllowPayment && x.IsSelected).ToList();
                // With nothing selected no invoice request is sent.
                if (sPenalties.Count > 0)
                {
                    CreatePenaltyRecord();
                }
            }
            SetPaymentMode(false);
        }
        /// <summary>
        /// Leaving the mode clears IsSelected on every row but does not touch IsEnable; Pay Now
        /// returns only if some row is payable.
        /// </summary>
        private void SetPaymentMode(bool isEditMode)
        {
            IsPaymentMode = isEditMode;
            if(isEditMode)
            {
                foreach(var penalty in UnpaidPenalties)
                  {
                    penalty.IsEditMode = true;
                }
            }
            else
            {
                foreach(var penalty in UnpaidPenalties)
                  {
                    penalty.IsEditMode = false;
                    penalty.IsSelected = false;
                }
                IsPayNowVisible = UnpaidPenalties.Any(x => x.IsAllowPayment);
            }
        }
        /// <summary>
        /// Penalties of the pending payment, filled by OnActionButtonClicked or HandleSinglePayment
        /// and read by CreatePenaltyRecord.
        /// </summary>
        List<PenaltyUnpaidObj> sPenalties;
        /// <summary>
        /// Pays one penalty straight away, skipping selection mode and the lot filtering in
        /// UpdateSelectablePenalty.
        /// </summary>
        public void HandleSinglePayment(PenaltyUnpaidObj penaltyUnpaid)
        {
            IsPayFromDetail = true;
            sPenalties = new List<PenaltyUnpaidObj>(){penaltyUnpaid};
            CreatePenaltyRecord();
        }

        public void RefreshUnpaidPenalty()
        {
            // Stops the refresh indicator at once; progress is shown through SetLoading instead.
            IsUnpaidRefreshing = false;
            Task.Run(async () =>
            {
                SetLoading?.Invoke(true);

                HttpResponseObj response = await TTHttp.Instance.POST(TTHttpURL.urlUnpaidPenalty);
                // Only a successful response with code 0 replaces the list; codes other than 0 and
                // 1 leave the current list as it is and show nothing.
                if (response.IsSuccess && response.Code == 0)
                {
                    try
                    {
                        IEnumerable<PenaltyUnpaidObj> data = JsonConvert.DeserializeObject<IEnumerable<PenaltyUnpaidObj>>(response.JsonData.ToString());
                        // The bound collection is replaced on the main thread because the request
                        // runs on a worker task.
                        await Device.InvokeOnMainThreadAsync(() => ProcessUnpaidData(data));
                        IsUnpaidEmpty = false;
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine(ex.Message);
                        // A deserialization failure keeps the old list and shows an error dialog.
                        ShowFailRetriveDataMsg();
                    }
                }
                else if (response.Code == 1)
                {
                    // Code 1 marks the list empty but does not clear items already shown.
                    IsUnpaidEmpty = true;
                }

                SetLoading?.Invoke(false);

            });
        }

        /// <summary>
        /// Rows that are not payable or are disabled ignore taps. For example, selecting a row in
        /// lot 5 leaves enabled only payable lot-5 rows with the same owner rule; deselecting
        /// re-filters by the first row still selected.
        /// </summary>
        public void OnUnpaidPenaltyTapped(PenaltyUnpaidObj item)
        {
            if(!item.IsAllowPayment || !item.IsEnable)
            {
                return;
            }

            if (!item.IsSelected)
            {
                item.IsSelected = true;
                UpdateSelectablePenalty(item.parkingLotId,item.isAdmin);
            }
            else
            {
                item.IsSelected = false;
                var firstSelectedItem = UnpaidPenalties.FirstOrDefault(x => x.IsSelected);
                // When no row stays selected, -1 takes the branch below that enables every payable
                // row.
                UpdateSelectablePenalty(firstSelectedItem?.parkingLotId ?? -1,firstSelectedItem?.isAdmin ?? false);
            }
        }
        /// <summary>
        /// 1. Penalty can only paid by building. the App only can select 1 building at a time and pay on behalf of that building.
        /// 2. the penlaty part 1 will check it is only has 1 building before pay (server side)
        /// </summary>
        /// <param name="selectedPenaltyParkingLotId"></param>
        private void UpdateSelectablePenalty(int selectedPenaltyParkingLotId = -1,bool IsAdmin = false)
        {
            // A lot id of 0 or less, including the default -1, re-enables all payable rows.
            // Otherwise admin selections allow admin rows of that lot, and user selections allow
            // rows of that lot whose usedBy is the current user.
            if (selectedPenaltyParkingLotId > 0)
            {
                // Unselected rows are all disabled first, then the matching ones are re-enabled,
                // so rows from other lots end up disabled.
                foreach (var penalty in UnpaidPenalties.Where(x => !x.IsSelected))
                {
                    penalty.IsEnable = false;
                }
                var enableItems = IsAdmin?UnpaidPenalties.Where(x => x.IsAllowPayment && x.parkingLotId == selectedPenaltyParkingLotId && x.isAdmin == true):
                                          UnpaidPenalties.Where(x => x.IsAllowPayment && x.parkingLotId == selectedPenaltyParkingLotId && x.usedBy == SettingInfo.User_ID);
                foreach (var enableItem in enableItems)
                {
                    enableItem.IsEnable = true;
                }
            }
            else
            {
                var enableItems = UnpaidPenalties.Where(x => x.IsAllowPayment);
                foreach (var enableItem in enableItems)
                {
                    enableItem.IsEnable = true;
                }
            }
        }

        private void ShowFailRetriveDataMsg()
        {
            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_failed_obtaindata"), TTAlertType.Alert);
        }

        private void ProcessUnpaidData(IEnumerable<PenaltyUnpaidObj> data)
        {
            UnpaidPenalties = new ObservableRangeCollection<PenaltyUnpaidObj>(data);
            IsPayNowVisible = UnpaidPenalties.Any(x => x.IsAllowPayment);

        }
        CreatePenaltyInvoiceRespondObj penaltyInvoiceData;
        PaymentDataReturnObj paymentData;
        PaymentDataContentObj paymentDataContent;

        /// <summary>
        /// The currency is fixed, and tax id, tax percentage and record channel come from the first
        /// penalty only. The request runs on a worker task with no result awaited by the caller.
        /// </summary>
        public void CreatePenaltyRecord()
        {
            _ = Task.Run(async () =>
            {
                // Requires at least one penalty: OnActionButtonClicked checks the count and
                // HandleSinglePayment always passes one.
                var firstSelectedPenalty = sPenalties[0];
                CreatePenaltyInvoiceRequestObj createPenaltyInvoiceRequest = new CreatePenaltyInvoiceRequestObj()
                {
                    penaltyIds = sPenalties.Select(x => x.id).ToList(),
                    currencySymbol = "MYR",
                    taxId = firstSelectedPenalty.taxId,
                    taxPercentage = firstSelectedPenalty.taxPercentage,
                    penaltyInvoiceType = 1,
                    recordChannel = firstSelectedPenalty.isAdmin?(int)PenaltyInvoiceRecordChannel.ParkingAppByGroupAdmin:(int)PenaltyInvoiceRecordChannel.ParkingAppByUser
                };

                string jsonRequest = CommonService.SerializeDict(createPenaltyInvoiceRequest);
                HttpResponseObj response = await TTHttp.Instance.POST(TTHttpURL.urlCreatePenaltyInvoice, true, jsonRequest);

                if (response.Code == (int)HttpResultCode.Success)
                {
                    try
                    {
                        penaltyInvoiceData = JsonConvert.DeserializeObject<CreatePenaltyInvoiceRespondObj>(response.JsonData.ToString());
                        
                        // This catch also covers exceptions thrown by the whole payment chain in
                        // ProceedPayment, which then show the generic update error.
                        await ProceedPayment();
                    }
                    catch
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                    }
                }
                else if (response.Code == (int)HttpResultCode.PenaltyInvoiceLocked)
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("err_penalty_status_locked"), TTAlertType.Alert);
                }
                else if (response.Code == (int)HttpResultCode.PaymentCompleted)
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("err_penalty_payment_completed"), TTAlertType.Alert);
                }
                // for part1 only build can pay. IsNoBuilding will throw this.
                else if (response.Code == (int)HttpResultCode.PenaltyNoBuilding)
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_penalty_no_building"), TTAlertType.Alert);
                }
                // for part1 only build can pay. IsMultipleBuilding will throw this.
                else if (response.Code == (int)HttpResultCode.PenaltyMultipleBuilding)
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_penalty_multiple_building"), TTAlertType.Alert);
                }
                else
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                }
            });
        }

        /// <summary>
        /// Opens the payment page only when GetPaymentData has filled paymentData.
        /// </summary>
        private async Task ProceedPayment()
        {
            // Get payment data from the server
            bool isGetPaymentDataSuccess = await GetPaymentData();
            if (isGetPaymentDataSuccess)
            {
                PayPenaltyOnline();
            }
            else
            {
                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
            }
        }

        private async void PayPenaltyOnline()
        {
            // Prevents stacking a second payment popup if one is already open.
            if (!PopupNavigation.Instance.PopupStack.Any(x => x.GetType() == typeof(PaymentWebView)))
            {
                // Posts paymentData.content as received, still encrypted; the decrypted copy lives
                // only in paymentDataContent.
                PaymentWebView paymentWV = new PaymentWebView(paymentData.url, "encryptedData=" + paymentData.content, paymentData.invoiceId, onPaymentComplete, OnPaymentCancelled);
                await PopupNavigation.Instance.PushAsync(paymentWV);
            }
        }

        /// <summary>
        /// The popup is closed first, then the status is reported whatever the outcome. A payment
        /// counts as done only when isSuccess from the web view and the server's isComplete are
        /// both true.
        /// </summary>
        private async void onPaymentComplete(bool isSuccess)
        {
            await PopupNavigation.Instance.PopAsync();
            bool isComplete = await UpdatePaymentStatus();
            // Order success and payment success
            if (isSuccess)
            {
                HandlePaymentSuccess(isComplete);
            }
            // Order success but payment failed
            else
            {
                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("payment"), ResourceLoader.Instance.GetString("payment_fail_msg"), TTAlertType.Alert);
            }
        }

        private void HandlePaymentSuccess(bool isComplete)
        {
            if (!isComplete)
            {
                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
            }
            else
            {
               HandleDisplayPaidPenalty();
            }
        }

        /// <summary>
        /// A detail-page payment pops that page; a list payment moves PenaltyPageVM off the unpaid
        /// tab.
        /// </summary>
        private void HandleDisplayPaidPenalty()
        {
            if(IsPayFromDetail)
            {
                PopDetailPage?.Invoke();
            }
            else
            {
                this.PenaltyPageVM.IsCurrentTabUnpaid = false;    
            }
            
        }


        /// <summary>
        /// Reports the status even after a cancel; the server's answer is ignored.
        /// </summary>
        private async void OnPaymentCancelled()
        {
            SetLoading?.Invoke(true);
            _ = await UpdatePaymentStatus();
            SetLoading?.Invoke(false);
        }

        /// <summary>
        /// Fills the {penaltyInvoiceId} placeholder with the current invoice id. Returns true only
        /// for a success code whose JsonData is non-null and casts to true; a failed cast is logged
        /// and gives false.
        /// </summary>
        private async Task<bool> UpdatePaymentStatus()
        {
            string urlUpdatePenaltyPayment = TTHttpURL.urlUpdatePenaltyPayment.Replace("{penaltyInvoiceId}", $"{penaltyInvoiceData.id}");
            HttpResponseObj response = await TTHttp.Instance.POST(urlUpdatePenaltyPayment, true, "");

            if (response.Code == (int)HttpResultCode.Success)
            {
                try
                {
                    return response.JsonData != null && (bool)response.JsonData;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Failed updating Payment status " + ex);
                    return false;
                }
            }
            return false;
        }
        /// <summary>
        /// Clears earlier payment data first, so a failure leaves both fields null.
        /// </summary>
        private async Task<bool> GetPaymentData()
        {
            paymentData = null;
            paymentDataContent = null;

            string urlGetPenaltyPaymentData = TTHttpURL.urlGetPenaltyPaymentData.Replace("{penaltyInvoiceId}", $"{penaltyInvoiceData.id}");
            HttpResponseObj response = await TTHttp.Instance.POST(urlGetPenaltyPaymentData, true, "");

            if (response.Code == (int)HttpResultCode.Success)
            {
                try
                {
                    paymentData = JsonConvert.DeserializeObject<PaymentDataReturnObj>(response.JsonData.ToString());

                    string contentDecrypted = TTEncryption.Instance.WelbeRixDecrypt(paymentData.content);
                    // Drops anything before the first '{' so the rest parses as JSON; if there is
                    // no '{', Substring(-1) throws and the method returns false.
                    contentDecrypted = contentDecrypted.Substring(contentDecrypted.IndexOf('{'));
                    paymentDataContent = JsonConvert.DeserializeObject<PaymentDataContentObj>(contentDecrypted);

                    return true;
                }
                catch(Exception ex)
                {
                    Console.WriteLine("Failed retrieving Payment Data "+ex);
                    return false;
                }
            }
            return false;
        }
        #endregion
        
    }
}
