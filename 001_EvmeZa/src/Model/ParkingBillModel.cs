/*
 * Holds one user's paid and unpaid parking bills as bindable collections and prepares each bill
 * for display. getPaidBill and getUnpaidBill post to the server and hand the parsed JSON to
 * ProcessPaidBills or ProcessUnpaidBills, which fill in text, colours, icons and flags and then
 * append to or replace the collections. Export mode and renew mode change the isEditMode, isEnable
 * and isChecked flags on those same bill objects. UpdateRenewablePass then narrows which unpaid
 * bills may be picked together. The two status methods report a renewal payment for one invoice,
 * and only the offline one can attach a receipt file.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using Xamarin.CommunityToolkit.ObjectModel;
using EvmeZa.Constant;
using System.Threading.Tasks;
using Newtonsoft.Json;
using EvmeZa.General;
using EvmeZa.Object;
using Xamarin.Forms;
using System.IO;
using EvmeZa.SystemService;

namespace EvmeZa.Model
{
    public class ParkingBillModel : ObservableObject
    {
        /// <summary>
        /// Created on first access to Instance and shared after that; the constructor is public, so
        /// separately built instances can still exist.
        /// </summary>
        static ParkingBillModel _Instance;

        bool _IsCurrentTabUnpaid;        
        /// <summary>
        /// Public backing fields: assigning them directly skips SetProperty, so bound views are not
        /// told that the collection changed; assign through the properties instead.
        /// </summary>
        public RangeObservableCollection<pBill> _billPaidObjects, _billUnpaidObjects;
        /// <summary>
        /// Read by the Process methods so that bills loaded while a mode is active get the matching
        /// isEditMode.
        /// </summary>
        public bool IsExportMode, IsRenewMode;


        public static ParkingBillModel Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new ParkingBillModel();
                }
                return _Instance;
            }
        }

        public bool IsCurrentTabUnpaid
        {
            get { return _IsCurrentTabUnpaid; }
            set
            {
                SetProperty(ref _IsCurrentTabUnpaid, value);
            }
        }

        public RangeObservableCollection<pBill> billPaidObjects
        {
            get { return _billPaidObjects; }
            set { SetProperty(ref _billPaidObjects, value); }
        }

        public RangeObservableCollection<pBill> billUnpaidObjects
        {
            get { return _billUnpaidObjects; }
            set { SetProperty(ref _billUnpaidObjects, value); }
        }

        public BillRenewalModel BillRenewal { get; private set; }
        public Action<pBill> OnRequestInvoiceClicked { get; set; }

        public ParkingBillModel()
        {
            billPaidObjects = new RangeObservableCollection<pBill>();
            billUnpaidObjects = new RangeObservableCollection<pBill>();
            BillRenewal = new BillRenewalModel();
        }

        /// <summary>
        /// Clears the current collections in place rather than replacing them, so views already
        /// bound to them see the items removed.
        /// </summary>
        public void ClearData()
        {
            if (billPaidObjects != null)
                billPaidObjects.Clear();
            if (billUnpaidObjects != null)
                billUnpaidObjects.Clear();
        }

        /// <summary>
        /// Fetches one page of paid bills for the date range; when IsLoadSubsequenceData is true
        /// the page is appended, otherwise it replaces the list. Returns true only when the server
        /// reports success with code 0 and the data parses.
        /// </summary>
        public async Task<bool> getPaidBill(string startDate, string endDate, bool IsLoadSubsequenceData)
        {
            // The offset is the number of bills already held, so the server returns the next page;
            // for example, with 20 bills loaded the request asks from offset 20.
            int viewLimitOffset = IsLoadSubsequenceData == false ? 0 : billPaidObjects.Count;

            Dictionary<string, string> dictJson = new Dictionary<string, string>()
            {
                { "startDate", startDate }, {"endDate", endDate},
                { "viewLimitOffset", string.Format("{0}", viewLimitOffset) }
            };

            var json = JsonConvert.SerializeObject(dictJson);
            // The rest of the method, including ProcessPaidBills and its collection updates,
            // resumes on the caller's context.
            HttpResponseObj obj = await TTHttp.Instance.POST(TTHttpURL.urlPaidBill, true, json);
            if (obj.IsSuccess && obj.Code == 0)
            {
                try
                {
                    var tempBillPaidObjects = JsonConvert.DeserializeObject<List<pBill>>(obj.JsonData.ToString());
                    ProcessPaidBills(tempBillPaidObjects, IsLoadSubsequenceData);
                }
                catch (Exception e)
                {
                    // A parse or processing failure is only written to the console, and the method
                    // reports false while keeping whatever was loaded before.
                    System.Console.WriteLine(e.Message);
                    return false;
                }
                return true;
            }
            else if (obj.Code == 1)
            {
                // Code 1 on a first load empties the list; on a later page it leaves the pages
                // already loaded untouched. Both cases return false.
                if (IsLoadSubsequenceData == false)
                {
                    billPaidObjects = new RangeObservableCollection<pBill>();
                    return false;
                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// Fetches all unpaid bills in one request with no paging, and ProcessUnpaidBills always
        /// replaces the whole unpaid list.
        /// </summary>
        public async Task<bool> getUnpaidBill()
        {
            HttpResponseObj obj = await TTHttp.Instance.POST(TTHttpURL.urlUnpaidBill, true);
            if (obj.IsSuccess && obj.Code == 0)
            {
                try
                {
                    var tempPBill = JsonConvert.DeserializeObject<prBillv2>(obj.JsonData.ToString());
                    ProcessUnpaidBills(tempPBill);
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e.Message);
                    return false;
                }
                return true;
            }
            else if (obj.Code == 1)
            {
                // Code 1 empties the unpaid list so that stale bills are not shown.
                billUnpaidObjects = new RangeObservableCollection<pBill>();
                return false;
            }
            return false;
        }

        /// <summary>
        /// Loads the unpaid bills first if none are held; if that load fails the search runs on an
        /// empty list and returns null. Company group passes are matched on
        /// companyGroupInfo.userGroupId, and all other bills on the bill id.
        /// </summary>
        public async Task<pBill> GetBillBySeasonPassId(int entityTableId, bool isCompanyGroupPass)
        {
            if (billUnpaidObjects.Count == 0)
                await getUnpaidBill();
            if (isCompanyGroupPass)
            {
                var filterBill = billUnpaidObjects.FirstOrDefault(x => x.companyGroupInfo != null && x.companyGroupInfo.userGroupId == entityTableId);
                return filterBill;
            }
            var bill = billUnpaidObjects.FirstOrDefault(x => x.id == entityTableId);
            return bill;
        }

        /// <summary>
        /// Entering export mode lets only bills with isAllowExportInvoiceReceipt be selected.
        /// Leaving it clears every selection and re-enables every bill.
        /// </summary>
        public void ToggleExportMode(bool isExport)
        {
            IsExportMode = isExport;
            if (isExport)
            {
                int i = 0;
                for (i = 0; i < billPaidObjects.Count; i++)
                {
                    billPaidObjects[i].isEditMode = true;
                    billPaidObjects[i].isEnable = billPaidObjects[i].isAllowExportInvoiceReceipt;
                }
            }
            else
            {
                int i = 0;
                for (i = 0; i < billPaidObjects.Count; i++)
                {
                    billPaidObjects[i].isEditMode = false;
                    billPaidObjects[i].isChecked = false;
                    billPaidObjects[i].isEnable = true;
                }
            }
        }

        /// <summary>
        /// Entering renew mode enables non-pending individual renewals and non-pending company
        /// group bills; other bills keep their current isEnable. Leaving renew mode unchecks and
        /// disables every unpaid bill.
        /// </summary>
        public void ToggleRenewMode(bool isRenew)
        {
            IsRenewMode = isRenew;
            if (isRenew)
            {
                for (var i = 0; i < billUnpaidObjects.Count; i++)
                {
                    billUnpaidObjects[i].isEditMode = true;
                    if (billUnpaidObjects[i].seasonPassRenew != null && !billUnpaidObjects[i].IsPendingOfflinePaymentVerification)
                    {
                        billUnpaidObjects[i].isEnable = true;
                    }
                    else if (billUnpaidObjects[i].companyGroupInfo != null && !billUnpaidObjects[i].companyGroupInfo.IsPendingOfflinePaymentVerification)
                    {
                        billUnpaidObjects[i].isEnable = true;
                    }
                }
            }
            else
            {
                for (var i = 0; i < billUnpaidObjects.Count; i++)
                {
                    billUnpaidObjects[i].isChecked = false;
                    billUnpaidObjects[i].isEnable = false;
                    billUnpaidObjects[i].isEditMode = false;
                }
            }
        }

        /// <summary>
        /// Called after a selection change to keep the picked renewals compatible. A null bill
        /// means nothing specific was picked: if any bill is still checked nothing changes,
        /// otherwise every renewable bill is enabled again. A bill that matches none of the
        /// branches below changes nothing.
        /// </summary>
        public void UpdateRenewablePass(pBill bill)
        {
            if (bill == null)
            {
                var hassSelected = billUnpaidObjects.Any(x => x.isChecked);
                if (hassSelected)
                {
                    return;
                }
                else
                {
                    // && binds tighter than ||, so this reads as (individual renewal not pending)
                    // or (company group not pending), the same test that ToggleRenewMode uses.
                    var renewablePassList = billUnpaidObjects.Where(x => x.seasonPassRenew != null && !x.IsPendingOfflinePaymentVerification || x.companyGroupInfo != null && !x.companyGroupInfo.IsPendingOfflinePaymentVerification);
                    if (renewablePassList.Count() > 0)
                    {
                        foreach(var renewPass in renewablePassList)
                        {
                            renewPass.isEnable = true;
                        }
                    }
                    return;
                }
            }
            else
            {
                // A company group bill must be paid alone, so every other unpaid bill is disabled
                // and unchecked.
                if (bill.companyGroupInfo != null)
                {
                    var selectionChanger = billUnpaidObjects.Where(x => x != bill);
                    if (selectionChanger.Count() > 0)
                    {
                        foreach(var renewPass in selectionChanger)
                        {
                            renewPass.isEnable = false;
                            renewPass.isChecked = false;
                        }
                    }
                    return;
                }
                // Public individual renewals can only be combined with bills of the same parking
                // rate, company and user group; the rest are disabled and unchecked.
                if (bill.IsPublicIndividualRenewalBill)
                {
                    var differentBills = billUnpaidObjects.Where(x => x.parkingRateId != bill.parkingRateId
                                                                    || x.companyId != bill.companyId
                                                                    || x.userGroup != bill.userGroup);
                    foreach (var differentPass in differentBills)
                    {
                        differentPass.isEnable = false;
                        differentPass.isChecked = false;
                    }
                    return;
                }
                if (bill.userGroup != null)
                {
                    // Keeps a bill selectable only if it has the same rate, company and contract
                    // cycle, has no group or the same group id, and has no renewal, the same
                    // isAdmin value or a pending offline payment. Every bill that fails the test
                    // is disabled and unchecked.
                    var renewablePassList = billUnpaidObjects.Where(x => !(x.parkingRateId == bill.parkingRateId
                                                                    && (x.userGroup == null || x.userGroup.id == bill.userGroup.id)
                                                                    && x.companyId == bill.companyId
                                                                    && (x.seasonPassRenew == null || x.seasonPassRenew.isAdmin == bill.seasonPassRenew.isAdmin || x.IsPendingOfflinePaymentVerification)
                                                                    && x.contractCycle == bill.contractCycle));
                    if (renewablePassList.Count() > 0)
                    {
                        foreach(var renewPass in renewablePassList)
                        {
                            renewPass.isEnable = false;
                            renewPass.isChecked = false;
                        }
                    }
                    return;
                }
            } 
        }

        /// <summary>
        /// Builds the display fields for each paid bill, then appends the page or replaces the list
        /// depending on isLoadSubsequenceData.
        /// </summary>
        public void ProcessPaidBills(List<pBill> pBills, bool isLoadSubsequenceData)
        {
            List<pBill> paidBills = new List<pBill>();
            for (var i = 0; i < pBills.Count; i++)
            {
                pBill obj = pBills[i];
                string receivedDate = obj.paymentDate == null ? "-" : TTDateTime.getDisplayDate(obj.paymentDate);
                string invoiceType = GetInvoiceTypeStr(obj);
                // Gives, for example, symbol "$" with total 12.5 and a contract-cycle type string:
                // "$ 12.50 - " followed by that string.
                string desc = obj.currencySymbol + " " + String.Format("{0:0.00}", obj.total) + " - " + invoiceType;
                string date = ResourceLoader.Instance.GetString("received") + " " + receivedDate;
                // When appending, the index is the count currently in the collection plus the
                // position in this page; after 20 bills, the third item of the page gets 22.
                // When replacing, it is the position in this page.
                obj.indx = (isLoadSubsequenceData ? _billPaidObjects.Count : 0) + i;
                obj.strHeader = obj.IsCompanyRenewalBill ? obj.companyName : obj.buildingName;
                obj.strShortDesc = invoiceType;
                obj.strDesc = desc;
                obj.strDate = date;
                
                obj.isEditMode = IsExportMode;
                // Each flag is true for exactly one eInvoiceStatus value, with the meanings given
                // in the icon switch below.
                obj.isEInvoiceRequested = obj.eInvoiceSetting.eInvoiceStatus == 2? true: false;
                obj.isValidatedEInvoiceRequest = obj.eInvoiceSetting.eInvoiceStatus == 3 ? true : false;
                obj.isEInvoiceRequestInvalid = obj.eInvoiceSetting.eInvoiceStatus == 4 ? true : false;
                obj.isEInvoiceRequestCancelled = obj.eInvoiceSetting.eInvoiceStatus == 5 ? true : false;

                DateTime max_request_day =Convert.ToDateTime(obj.eInvoiceSetting.eInvoiceRequestDueDate);
                obj.isEInvoiceEnabled = obj.eInvoiceSetting.isEInvoiceEnable != 0? true:false;
                bool isFreeTransaction = obj.total == 0? true:false;

                // A request can still be made only up to the due date, only when e-invoicing is
                // enabled and only for a non-zero total; a free transaction never qualifies.
                obj.isWithinMaxDayRequestEInvoice = DateTime.Now <= max_request_day && obj.isEInvoiceEnabled == true&& isFreeTransaction == false;
                // The button shows whenever a request is possible or a request already exists in
                // any state that has an icon except status 1, which is covered by the due-date
                // test above.
                obj.isNeedShowEInvoiceBtn = obj.isEInvoiceRequested == true 
                                            || obj.isWithinMaxDayRequestEInvoice == true 
                                            || obj.isValidatedEInvoiceRequest == true
                                            || obj.isEInvoiceRequestInvalid == true
                                            || obj.isEInvoiceRequestCancelled == true
                                            || obj.eInvoiceSetting.eInvoiceStatus == 7
                                            ||obj.eInvoiceSetting.eInvoiceStatus == 8;

                // Any other status leaves invoiceImg as the bill already had it.
                switch (obj.eInvoiceSetting.eInvoiceStatus)
                {
                    case 1: //ready for request
                        obj.invoiceImg = ImageExt.Icon_RequestInv;
                        break;
                    case 2: //sumbitted
                        obj.invoiceImg = ImageExt.Icon_SubmittedInv;
                        break;
                    case 3: //validated
                        obj.invoiceImg = ImageExt.Icon_DownloadInv;
                        break;
                    case 4: //invalid
                        obj.invoiceImg = ImageExt.Icon_InvalidInv;
                        break;
                    case 5: //cancelled
                        obj.invoiceImg = ImageExt.Icon_CancelledInv;
                        break;
                    case 7:
                        obj.invoiceImg = ImageExt.Icon_SubmittedInv; //pending
                        break;
                    case 8:
                        obj.invoiceImg = ImageExt.Icon_InvalidInv; // reject
                        break;
                    default:
                        break;
                }

                // The handler reads OnRequestInvoiceClicked when the command runs, not when it is
                // built, so it must be set before a user taps; a parameter that is not a pBill
                // arrives as null.
                obj.RequestInvoiceCommand = new Command((param) =>
                {
                    pBill pBill = null;
                    pBill = param as pBill;
                    OnRequestInvoiceClicked(pBill);
                });

                paidBills.Add(obj);
            }

            // Appending with AddRange keeps the same collection instance. Replacing goes through
            // the property setter, so bindings receive a property change instead.
            if (isLoadSubsequenceData == true)
                billPaidObjects.AddRange(paidBills);
            else
                billPaidObjects = new RangeObservableCollection<pBill>(paidBills);
        }

        /// <summary>
        /// Merges user bills and company group bills into one new unpaid list, with user bills
        /// first, and always replaces the previous list.
        /// </summary>
        public void ProcessUnpaidBills(prBillv2 pBills)
        {
            List<pBill> unpaidBills = new List<pBill>();

            if (pBills.userBills != null && pBills.userBills.Count > 0)
            {
                for (var i = 0; i < pBills.userBills.Count; i++)
                {
                    pBill obj = pBills.userBills[i];
                    // For example, "$ 30.00 - " followed by the parking fee text, or followed by
                    // the renewal type text when the bill is a season pass renewal.
                    string desc = obj.currencySymbol + " " + string.Format("{0:0.00}", obj.total);
                    if (obj.seasonPassRenew == null)
                    {
                        desc = desc + " - " + ResourceLoader.Instance.GetString("parking_fee");
                    }
                    else
                    {
                        desc = desc + " - " + SeasonPassModel.GetRenewalTypeString(obj.approvalType);
                        string paybefore = obj.expiryDate == null ? "-" : TTDateTime.getFullDate(obj.expiryDate, false);

                        // A bill awaiting offline payment verification shows that status in place
                        // of its pay-before date.
                        if (obj.IsPendingOfflinePaymentVerification)
                        {
                            obj.strDate = ResourceLoader.Instance.GetString("pending_payment_verification");
                        }
                        else
                        {
                            obj.strDate = ResourceLoader.Instance.GetString("pay_before") + " " + paybefore;
                        }
                        obj.strPassDesc = ResourceLoader.Instance.GetString("season_pass_id") + " "+ obj.id;
                        // Empty card and vehicle values become "-" so the layout never shows
                        // blanks.
                        obj.accessCardNumber = String.IsNullOrEmpty(obj.accessCardNumber) ? "-" : obj.accessCardNumber;

                        obj.vehicleNos = String.IsNullOrEmpty(obj.vehicleNos) ? "-" : obj.vehicleNos;
                    }

                    // The index counts the bills built so far in this call, so indexes run on
                    // from user bills into company bills.
                    obj.indx = unpaidBills.Count();
                    obj.strHeader = obj.buildingName == null ? "" : obj.buildingName;
                    obj.strDesc = desc;

                    obj.isEditMode = IsRenewMode;

                    // The user line is set only for approvalType 2 admin renewals with a named
                    // user, and it reads "you" when that user is the signed-in one.
                    if (obj.approvalType == 2 && obj.seasonPassRenew != null && obj.seasonPassRenew.usedBy != null && !String.IsNullOrEmpty(obj.seasonPassRenew.usedBy.name) && obj.seasonPassRenew.isAdmin == 1)
                    {
                        if (obj.seasonPassRenew.usedBy.id == SettingInfo.User_ID)
                        {
                            obj.strUserDesc = ResourceLoader.Instance.GetString("you");
                        }
                        else
                        {
                            obj.strUserDesc = obj.seasonPassRenew.usedBy.name;
                        }
                    }

                    // Overdue bills get red text, but not while an offline payment awaits
                    // verification.
                    if (!String.IsNullOrEmpty(obj.expiryDate) && !obj.IsPendingOfflinePaymentVerification)
                    {
                        DateTime expiryDate = Convert.ToDateTime(obj.expiryDate);
                        if (DateTime.Now > expiryDate)
                        {
                            obj.descColor = ColorExt.AlertRed;
                        }
                    }

                    unpaidBills.Add(obj);
                }
            }

            if (pBills.companyBills != null && pBills.companyBills.Count > 0)
            {
                for (var i = 0; i < pBills.companyBills.Count; i++)
                {
                    rBillCompanyGroup obj = pBills.companyBills[i];
                    // Each company group becomes a synthetic pBill that carries only
                    // companyGroupInfo; UpdateRenewablePass and GetBillBySeasonPassId recognise it
                    // by that field.
                    pBill bill = new pBill() { companyGroupInfo = obj};
                    string paybefore = obj.userGroupSetting.expiryDate.HasValue ? TTDateTime.getFullDate(obj.userGroupSetting.expiryDate.ToString(), false) : "-";
                    int totalRenewablePass = 0;
                    // Drops rates with no passes to renew, so both the total and the display list
                    // skip them; for example, rates with 3, 0 and 2 passes give a total of "5".
                    obj.userGroupRates = obj.userGroupRates.Where(x => x.renewSeasonPasses != null && x.renewSeasonPasses.Count > 0).ToList();
                    foreach (var userGroupRate in obj.userGroupRates)
                    {
                        totalRenewablePass += userGroupRate.renewSeasonPasses != null ? userGroupRate.renewSeasonPasses.Count : 0;
                        // Fills the cycle text that the rate rows display.
                        userGroupRate.rate.contractCycleStr = SeasonPassModel.GetContractCycleString(userGroupRate.rate.contractCycle);
                    }

                    bill.strDate = obj.IsPendingOfflinePaymentVerification ? ResourceLoader.Instance.GetString("pending_payment_verification") : ResourceLoader.Instance.GetString("pay_before") + " " + paybefore;
                    bill.strTotalPass = string.Format("{0}", totalRenewablePass);

                    bill.indx = unpaidBills.Count();
                    bill.strHeader = obj.userGroupName;
                    bill.strDesc = obj.parkingOperatorCompany.currencySymbol + " " + string.Format("{0:0.00}", obj.total) + " - " + ResourceLoader.Instance.GetString("group_pass_renewal");

                    bill.isEditMode = IsRenewMode;

                    if (obj.userGroupSetting.expiryDate != null)
                    {
                        if (DateTime.Now > obj.userGroupSetting.expiryDate && !obj.IsPendingOfflinePaymentVerification)
                        {
                            bill.descColor = ColorExt.AlertRed;
                        }
                    }

                    unpaidBills.Add(bill);
                }
            }

            billUnpaidObjects = new RangeObservableCollection<pBill>(unpaidBills);
        }

        /// <summary>
        /// Maps invoiceType to its label: 0 uses the contract cycle, and a missing cycle falls back
        /// to its default value; 1 uses the renewal type; 2 and 3 use fixed resource strings;
        /// anything else is a parking fee.
        /// </summary>
        public static string GetInvoiceTypeStr(pBill bill)
        {
            if (bill.invoiceType == 0)
            {
                return SeasonPassModel.GetContractCycleString(bill.contractCycle.GetValueOrDefault());
            }
            else if (bill.invoiceType == 1)
            {
                return SeasonPassModel.GetRenewalTypeString(bill.approvalType);
            }
            else if (bill.invoiceType == 3)
            {
                //group pass renewal
                return ResourceLoader.Instance.GetString("company_pass_renewal");
            }
            else if (bill.invoiceType == 2)
            {
                return ResourceLoader.Instance.GetString("lost_card_penalty");
            }
            else
            {
                return ResourceLoader.Instance.GetString("parking_fee");
            }
        }

        /// <summary>
        /// Select-all in export mode touches only exportable bills, so disabled rows never become
        /// checked.
        /// </summary>
        public void CheckAllField(bool isCheck)
        {
            for (int i = 0; i < billPaidObjects.Count; i++)
            {
                if (billPaidObjects[i].isAllowExportInvoiceReceipt)
                {
                    billPaidObjects[i].isChecked = isCheck;
                }
            }
        }

        /// <summary>
        /// Fills the invoice id into the URL template, so for example 42 replaces "{invoiceId}".
        /// The result depends only on Code being 0.
        /// </summary>
        public async Task<bool> UpdateRenewPassStatus(int invoiceId)
        {
            string url = TTHttpURL.urlUpdatePurchasePayment.Replace("{invoiceId}", string.Format("{0}", invoiceId));
            HttpResponseObj obj = await TTHttp.Instance.PUT(url, null, true);
            if(obj.Code == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reports an offline renewal payment for one invoice, with the request fields fixed apart
        /// from the ids. A receipt is attached only when the path is given and the file exists;
        /// otherwise the request is sent without one.
        /// </summary>
        public async Task<bool> UpdateOfflineRenewPassStatus(int invoiceId, int userId, int companyId, string attchmentPath)
        {
            OfflinePaymentRequestObj param = new OfflinePaymentRequestObj()
            {
                invoiceId = invoiceId,
                invoiceType = 1,
                offlinePaymentMode = 6,
                paymentMethod = 1
            };

            if (!String.IsNullOrEmpty(attchmentPath) && File.Exists(attchmentPath))
            {
                var fileName = Path.GetFileName(attchmentPath);
                // The whole file is read into memory and sent as Base64, which makes the payload
                // about a third larger than the file.
                var bytes = File.ReadAllBytes(attchmentPath);
                OfflinePaymentRequestAttachmentObj attachment = new OfflinePaymentRequestAttachmentObj()
                {
                    userId = userId,
                    companyId = companyId,
                    fileName = fileName,
                    data = Convert.ToBase64String(bytes)
                };
                param.itemAttachment = attachment;
            }
            string json = CommonService.SerializeDict(param);

            HttpResponseObj obj = await TTHttp.Instance.PUT(TTHttpURL.urlUpdatePassRenewalOffline, true, json);
            if (obj.Code == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the model to its empty, non-editing state; BillRenewal and
        /// OnRequestInvoiceClicked are left as they are.
        /// </summary>
        public void Reset()
        {
            ClearData();
            IsExportMode = false;
            IsRenewMode = false;
        }
    }
}
