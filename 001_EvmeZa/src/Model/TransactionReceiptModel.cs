/*
 * Holds the shared state for the receipt screens. It fetches either the user's parking receipts or
 * a search result from the server, turns each record into display fields (a label with currency
 * and amount, formatted times, e-invoice flags and an icon) and publishes them as a newly sorted
 * collection. GetParkingReceiptList and GetSearchResult both pass the decoded list to
 * ProcessParkingReceiptList. Its flag decides which of the two collections is replaced and which
 * callback a receipt's request-invoice command calls. The page must set OnRequestInvoiceClicked
 * and OnReqSearchResultEInvoiceClicked before a receipt's command runs. Reset swaps the shared
 * instance for a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using EvmeZa.Object;
using EvmeZa.General;
using Xamarin.Forms;


namespace EvmeZa.Model
{
    public class TransactionReceiptModel : Xamarin.CommunityToolkit.ObjectModel.ObservableObject
    {
        private static TransactionReceiptModel _Instance;
        /// <summary>
        /// Created on first read and kept until Reset replaces it.
        /// </summary>
        public static TransactionReceiptModel Instance { get { if(_Instance==null){_Instance = new TransactionReceiptModel();} return _Instance; } }

        public RangeObservableCollection<ParkingReceiptObj> _pReceiptData = new RangeObservableCollection<ParkingReceiptObj>();
        /// <summary>
        /// ProcessParkingReceiptList always assigns a new collection, so SetProperty sees a new
        /// reference and bound lists refresh as a whole.
        /// </summary>
        public RangeObservableCollection<ParkingReceiptObj> pReceiptData 
        { 
            get { return _pReceiptData; } 
            set { SetProperty(ref _pReceiptData, value);} 
        }

        private string _consentMsg;
        public string ConsentMsg
        {
            get => _consentMsg;
            set => SetProperty(ref _consentMsg, value);
        }

        public Action<ParkingReceiptObj> OnRequestInvoiceClicked {get; set;}

        public RangeObservableCollection<ParkingReceiptObj> _pReceiptSearchResult = new RangeObservableCollection<ParkingReceiptObj>();
        public RangeObservableCollection<ParkingReceiptObj> pReceiptSearchResult 
        {
            get => _pReceiptSearchResult;
            set { SetProperty(ref _pReceiptSearchResult, value); }
        }

        public Action<ParkingReceiptObj> OnReqSearchResultEInvoiceClicked {get;set;}

        /// <summary>
        /// Returns true only when the request succeeds with code 0 and the body decodes and
        /// processes. Code 1 is treated as no receipts and clears the list. Any other failure
        /// leaves the current list as it was. Because of ConfigureAwait(false), the collection swap
        /// may run on a thread-pool thread.
        /// </summary>
        public async Task<bool> GetParkingReceiptList()
        {
            HttpResponseObj httpObj = await TTHttp.Instance.GET(Constant.TTHttpURL.urlGetReceiptListing, true).ConfigureAwait(false);
            if (httpObj.IsSuccess && httpObj.Code == 0)
            {
                try
                {
                    // If the body is not a JSON array of receipts, or processing hits a badly
                    // formatted time, control lands in the catch and the method returns false.
                    List<ParkingReceiptObj> pReceipts = JsonConvert.DeserializeObject<List<ParkingReceiptObj>>(httpObj.JsonData.ToString());
                    ProcessParkingReceiptList(pReceipts);
                }
                catch (Exception Ex)
                {
                    Console.WriteLine(Ex.Message);
                    return false;
                }
                return true;
            }
            else
            {
                if(httpObj.Code == 1)
                {
                    pReceiptData = new RangeObservableCollection<ParkingReceiptObj>();
                    return false;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Changes the passed receipt objects in place and then swaps in a new collection. One bad
        /// record throws out of the whole call, so no partial list is published.
        /// </summary>
        public void ProcessParkingReceiptList(List<ParkingReceiptObj> pReceipts, bool isProcessSearchResultData = false)
        {
            var p = new List<ParkingReceiptObj>();

            //Modify the display to parking - currencySymbol amount
            for (int i = 0; i < pReceipts.Count; i++)
            {
                ParkingReceiptObj data = pReceipts[i];
                // receiptType 3 gets the valet label and every other value gets the casual label.
                // Example: a casual receipt with currencySymbol "$" and total 5 becomes "<casual
                // label> - $ 5.00".
                string rType = (data.receiptType == 3)?SystemService.ResourceLoader.Instance.GetString("valet_parking"):SystemService.ResourceLoader.Instance.GetString("casual_parking");
                
                data.parkingDesc = rType + " - " + data.currencySymbol + " " + string.Format("{0:0.00}", data.total);

                // Times must be exactly "yyyy-MM-ddTHH:mm:ss", or ParseExact throws; null shows as
                // "-". timeOut is overwritten with its display text, so each object should go
                // through this method only once.
                data.entryTime = data.timeIn == null ? "-" : TTDateTime.getDisplayDate(DateTime.ParseExact(data.timeIn, "yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture).ToString(),false);
                data.timeOut = data.timeOut == null ? "-" : TTDateTime.getDisplayDate(DateTime.ParseExact(data.timeOut, "yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture).ToString(),false);
                data.paidDate = data.paymentDate == null ? "-" : TTDateTime.getDisplayDate(DateTime.ParseExact(data.paymentDate, "yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture).ToString(),false);

                data.isEInvoiceEnabled = data.isEInvoiceEnable != 0;
                // eInvoiceStatus 2 means submitted, 3 validated, 4 invalid and 5 cancelled.
                data.isEInvoiceRequested = (data.eInvoiceStatus == 2);
                data.isValidatedEInvoiceRequest = (data.eInvoiceStatus == 3);
                data.isEInvoiceRequestInvalid = (data.eInvoiceStatus == 4);
                data.isEInvoiceRequestCancelled = (data.eInvoiceStatus == 5);
                // The button shows for statuses 2, 3, 4, 5, 7 and 8, or whenever
                // isAllowRequestEInvoice is set. For status 1 it shows only through that flag.
                data.isNeedShowEInvoiceBtn = data.isEInvoiceRequested || data.isAllowRequestEInvoice || data.isValidatedEInvoiceRequest || 
                                                data.isEInvoiceRequestInvalid || data.isEInvoiceRequestCancelled || data.eInvoiceStatus == 7 || data.eInvoiceStatus == 8;
                
                // A null status, or a value outside the listed cases such as 6, leaves invoiceImg
                // as it was.
                if(data.eInvoiceStatus!=null)
                {
                    switch(data.eInvoiceStatus)
                    {
                        case 1: {data.invoiceImg = Constant.ImageExt.Icon_RequestInv; break;}
                        case 2: {data.invoiceImg = Constant.ImageExt.Icon_SubmittedInv; break;}
                        case 3: {data.invoiceImg = Constant.ImageExt.Icon_DownloadInv; break;}
                        case 4: {data.invoiceImg = Constant.ImageExt.Icon_InvalidInv; break;}
                        case 5: {data.invoiceImg = Constant.ImageExt.Icon_CancelledInv; break;}
                        case 7: {data.invoiceImg = Constant.ImageExt.Icon_SubmittedInv; break;}
                        case 8: {data.invoiceImg = Constant.ImageExt.Icon_InvalidInv; break;}
                    }
                }

                // The lambda captures isProcessSearchResultData from this call, so commands on
                // search results always go to the search callback. A parameter that is not a
                // ParkingReceiptObj reaches the callback as null.
                data.RequestInvoiceCommand = new Command((param)=>
                {
                    ParkingReceiptObj obj = param as ParkingReceiptObj;
                    if (isProcessSearchResultData)
                        OnReqSearchResultEInvoiceClicked(obj);
                    else
                        OnRequestInvoiceClicked(obj);
                });

                p.Add(data);
            }

            if(isProcessSearchResultData)
            {
                // timeIn keeps its raw ISO form, so descending string order puts the newest entry
                // first. Receipts with a null timeIn sort last.
                p = p.OrderByDescending(x => x.timeIn).ToList();
                pReceiptSearchResult = new RangeObservableCollection<ParkingReceiptObj>(p);
            }
            else
            {
                p = p.OrderByDescending(x => x.timeIn).ToList();
                pReceiptData = new RangeObservableCollection<ParkingReceiptObj>(p);
            }
        }

        /// <summary>
        /// Follows the same flow as GetParkingReceiptList, but it POSTs the caller's serialized
        /// search body and fills pReceiptSearchResult. Code 1 empties only the search results and
        /// leaves pReceiptData untouched.
        /// </summary>
        public async Task<bool> GetSearchResult(string parseSearchObject)
        {
            var httpresult = await TTHttp.Instance.POST(Constant.TTHttpURL.urlSearchReceiptRecord, true, parseSearchObject).ConfigureAwait(false);

            if (httpresult.IsSuccess && httpresult.Code == 0)
            {
                try
                {
                    List<ParkingReceiptObj> pSearchReceipts = JsonConvert.DeserializeObject<List<ParkingReceiptObj>>(httpresult.JsonData.ToString());
                    ProcessParkingReceiptList(pSearchReceipts, true);
                }
                catch (Exception Ex)
                {
                    Console.WriteLine(Ex.Message);
                    return false;
                }
                return true;
            }
            else
            {
                if(httpresult.Code == 1)
                {
                    pReceiptSearchResult = new RangeObservableCollection<ParkingReceiptObj>();
                    return false;
                }
                else
                {
                    return false;
                }
            }
        }

        public void Reset()
        {
            // Only the static reference changes. Views still bound to the old instance keep their
            // data.
            _Instance = new TransactionReceiptModel();
        }
    }

    public class ReceiptSearchRequestModel
    {
        public string vehicleNo{get;set;}
        public string cardNumber{get;set;}
        public string invoiceNo{get;set;}
        public bool isSaveForFuture{get;set;}
    }
}
