/*
 * The user's season pass applications and the server calls of buying a pass. GetApprovalList fills
 * SeasonPassList (the Application tab's list) for one PassApprovalStatus, or all of them, and gives
 * each row its status text and colour. The static members price a selection, make the purchase and
 * name approval types and contract cycles for the bill and pass pages. A pass whose fee is zero is
 * completed by UploadPaymentReceiptPopupForZeroFee without any payment.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.SystemService;

namespace EvmeZa.Model
{
    public partial class SeasonPassModel : ObservableObject
    {
        static SeasonPassModel _Instance;
        public static SeasonPassModel Instance => _Instance ?? (_Instance = new SeasonPassModel());

        ObservableCollection<SeasonPassObj> _SeasonPassList = new ObservableCollection<SeasonPassObj>();
        public ObservableCollection<SeasonPassObj> SeasonPassList
        {
            get => _SeasonPassList;
            set => SetProperty(ref _SeasonPassList, value);
        }

        /// <summary>
        /// Forgets the loaded applications (on logout, and when the Application tab is built).
        /// </summary>
        public void Reset()
        {
            SeasonPassList = new ObservableCollection<SeasonPassObj>();
        }

        /// <summary>
        /// Loads the applications whose approval status is status; PassApprovalStatus.All loads every one.
        /// </summary>
        public async Task GetApprovalList(int status)
        {
            var list = await GetPassList(status).ConfigureAwait(false);
            foreach (var pass in list)
                SetDisplayData(pass);
            await Device.InvokeOnMainThreadAsync(() => SeasonPassList = new ObservableCollection<SeasonPassObj>(list));
        }

        async Task<List<SeasonPassObj>> GetPassList(int status)
        {
            string url = TTHttpURL.urlGetSeasonPass + "?status=" + status;
            var result = await TTHttp.Instance.GET(url, true).ConfigureAwait(false);
            if (result.Code != 0 || result.JsonData == null)
                throw new Exception(result.Message ?? ResourceLoader.Instance.GetString("msg_failed_obtaindata"));
            return JsonConvert.DeserializeObject<List<SeasonPassObj>>(result.JsonData.ToString()) ?? new List<SeasonPassObj>();
        }

        static void SetDisplayData(SeasonPassObj pass)
        {
            switch ((PassApprovalStatus)pass.approvalStatus)
            {
                case PassApprovalStatus.Active:
                    pass.statusText = ResourceLoader.Instance.GetString("active");
                    pass.statusColor = ColorExt.AppApprovedColor;
                    break;
                case PassApprovalStatus.PendingApprove:
                    pass.statusText = ResourceLoader.Instance.GetString("pending_approve");
                    pass.statusColor = ColorExt.AlertButton_Orange;
                    break;
                case PassApprovalStatus.Rejected:
                    pass.statusText = ResourceLoader.Instance.GetString("rejected");
                    pass.statusColor = ColorExt.AppRejectedColor;
                    break;
                case PassApprovalStatus.PendingChangeCard:
                    pass.statusText = ResourceLoader.Instance.GetString("pending_change_card");
                    pass.statusColor = ColorExt.AlertButton_Orange;
                    break;
                case PassApprovalStatus.PendingTerminate:
                    pass.statusText = ResourceLoader.Instance.GetString("pending_terminate");
                    pass.statusColor = ColorExt.AlertButton_Orange;
                    break;
                case PassApprovalStatus.PartialTerminated:
                    pass.statusText = ResourceLoader.Instance.GetString("partial_terminate");
                    pass.statusColor = ColorExt.AlertButton_Orange;
                    break;
                case PassApprovalStatus.PendingPayment:
                    pass.statusText = ResourceLoader.Instance.GetString("pending_payment");
                    pass.statusColor = ColorExt.AlertButton_Orange;
                    break;
                case PassApprovalStatus.Expired:
                    pass.statusText = ResourceLoader.Instance.GetString("expired");
                    pass.statusColor = ColorExt.AppRejectedColor;
                    break;
                case PassApprovalStatus.PartialExpired:
                    pass.statusText = ResourceLoader.Instance.GetString("partial_expired");
                    pass.statusColor = ColorExt.AppRejectedColor;
                    break;
                case PassApprovalStatus.userCancelled:
                    pass.statusText = ResourceLoader.Instance.GetString("cancelled");
                    pass.statusColor = ColorExt.AlertButton_Gray;
                    break;
                default:
                    pass.statusText = ResourceLoader.Instance.GetString("inactive");
                    pass.statusColor = ColorExt.AlertButton_Gray;
                    break;
            }
            pass.titleLabel = pass.buildingName;
            string type = GetApprovalTypeString(pass.approvalType);
            pass.detailLabel = string.IsNullOrEmpty(pass.companyName) ? type : type + " - " + pass.companyName;
        }

        /// <summary>
        /// The statuses the Application tab can filter by, keyed by PassApprovalStatus.
        /// </summary>
        public List<Item> GetFilterType()
        {
            return new List<Item>
            {
                new Item((int)PassApprovalStatus.All, ResourceLoader.Instance.GetString("all")),
                new Item((int)PassApprovalStatus.Active, ResourceLoader.Instance.GetString("active")),
                new Item((int)PassApprovalStatus.Inactive, ResourceLoader.Instance.GetString("inactive")),
                new Item((int)PassApprovalStatus.PendingApprove, ResourceLoader.Instance.GetString("pending_approve")),
                new Item((int)PassApprovalStatus.PendingPayment, ResourceLoader.Instance.GetString("pending_payment")),
                new Item((int)PassApprovalStatus.Rejected, ResourceLoader.Instance.GetString("rejected")),
                new Item((int)PassApprovalStatus.PendingChangeCard, ResourceLoader.Instance.GetString("pending_change_card")),
                new Item((int)PassApprovalStatus.PendingTerminate, ResourceLoader.Instance.GetString("pending_terminate")),
                new Item((int)PassApprovalStatus.PartialTerminated, ResourceLoader.Instance.GetString("partial_terminate")),
                new Item((int)PassApprovalStatus.Expired, ResourceLoader.Instance.GetString("expired")),
                new Item((int)PassApprovalStatus.PartialExpired, ResourceLoader.Instance.GetString("partial_expired")),
            };
        }

        /// <summary>
        /// The application with this approval id, or null when the user has none.
        /// </summary>
        public async Task<SeasonPassObj> GetPassDataWithApprovalId(int approvalId)
        {
            var list = await GetPassList((int)PassApprovalStatus.All).ConfigureAwait(false);
            var pass = list.FirstOrDefault(x => x.id == approvalId);
            if (pass != null)
                SetDisplayData(pass);
            return pass;
        }

        /// <summary>
        /// The application this invoice bills, or null when the user has none.
        /// </summary>
        public async Task<SeasonPassObj> GetPassDataWithInvoiceId(int invoiceId)
        {
            var list = await GetPassList((int)PassApprovalStatus.All).ConfigureAwait(false);
            var pass = list.FirstOrDefault(x => x.invoiceId == invoiceId);
            if (pass != null)
                SetDisplayData(pass);
            return pass;
        }

        /// <summary>
        /// Every building on sale with its passes; an empty list when the server can't be reached.
        /// </summary>
        public async Task<List<SPassLocationObj>> GetSPassLocations()
        {
            var result = await TTHttp.Instance.GET(TTHttpURL.urlGetSeasonPassLocation, true).ConfigureAwait(false);
            if (result.Code != 0 || result.JsonData == null)
                return new List<SPassLocationObj>();
            return JsonConvert.DeserializeObject<List<SPassLocationObj>>(result.JsonData.ToString()) ?? new List<SPassLocationObj>();
        }

        /// <summary>
        /// Whether the invoice has been paid.
        /// </summary>
        public async Task<bool> CheckPaymentStatusWithInvoiceID(int invoiceId)
        {
            string url = TTHttpURL.urlCheckPaymentStatus.Replace("{invoiceId}", invoiceId.ToString());
            var result = await TTHttp.Instance.GET(url, true).ConfigureAwait(false);
            return result.Code == 0 && result.JsonData != null && Convert.ToBoolean(result.JsonData);
        }

        public async Task<SPUserEInvoiceReqSetting> GetSPEInvoiceRequestSetting(int invoiceId)
        {
            string url = TTHttpURL.urlGetSPEInvoiceRequestSetting.Replace("{invoiceId}", invoiceId.ToString());
            var result = await TTHttp.Instance.GET(url, true).ConfigureAwait(false);
            if (result.Code != 0 || result.JsonData == null)
                return null;
            return JsonConvert.DeserializeObject<SPUserEInvoiceReqSetting>(result.JsonData.ToString());
        }

        /// <summary>
        /// Prices a selection. responseCode is 0 when priced, otherwise the server's code saying why not.
        /// </summary>
        public static async Task<PassPurchaseSummaryObj> GetPurchaseSummaryData(PurchaseInvoicePOSTObj post)
        {
            var result = await TTHttp.Instance.POST(TTHttpURL.urlGetPurchaseInvoiceV2, true, JsonConvert.SerializeObject(post)).ConfigureAwait(false);
            if (result.Code != 0 || result.JsonData == null)
                return new PassPurchaseSummaryObj { responseCode = result.Code == 0 ? (int)HttpResultCode.Exception : result.Code };
            var summary = JsonConvert.DeserializeObject<PassPurchaseSummaryObj>(result.JsonData.ToString());
            summary.responseCode = 0;
            return summary;
        }

        /// <summary>
        /// Makes the purchase; a successful answer's data is a PaymentDataReturnObj naming the invoice.
        /// </summary>
        public static Task<HttpResponseObj> PurchaseSeasonPass(PurchasePassRequestObj request)
        {
            return TTHttp.Instance.POST(TTHttpURL.urlPurchasePass, true, JsonConvert.SerializeObject(request));
        }

        /// <summary>
        /// The kind of pass an approval type stands for (PassApprovalType).
        /// </summary>
        public static string GetApprovalTypeString(int? approvalType)
        {
            switch ((PassApprovalType?)approvalType)
            {
                case PassApprovalType.PurchaseSeasonPass:
                    return ResourceLoader.Instance.GetString("public_pass");
                case PassApprovalType.PurchaseIndividualSeasonPass:
                    return ResourceLoader.Instance.GetString("individual_pass");
                default:
                    return ResourceLoader.Instance.GetString("group_pass");
            }
        }

        /// <summary>
        /// What renewing a pass of this approval type is called.
        /// </summary>
        public static string GetRenewalTypeString(int? approvalType)
        {
            switch ((PassApprovalType?)approvalType)
            {
                case PassApprovalType.PurchaseSeasonPass:
                case PassApprovalType.PurchaseIndividualSeasonPass:
                    return ResourceLoader.Instance.GetString("season_pass_renewal");
                default:
                    return ResourceLoader.Instance.GetString("group_pass_renewal");
            }
        }

        /// <summary>
        /// A contract cycle (EnumContractCycle) by name.
        /// </summary>
        public static string GetContractCycleString(int contractCycle)
        {
            switch ((EnumContractCycle)contractCycle)
            {
                case EnumContractCycle.Weekly:
                    return "Weekly";
                case EnumContractCycle.Biweekly:
                    return "Biweekly";
                case EnumContractCycle.SemiMonthly:
                    return "Semi-monthly";
                case EnumContractCycle.Monthly:
                    return "Monthly";
                default:
                    return "-";
            }
        }

        /// <summary>
        /// The pass's name by its contract cycle, e.g. "Monthly Season Pass".
        /// </summary>
        public static string GetSeasonPassString(int? contractCycle)
        {
            return GetContractCycleString(contractCycle.GetValueOrDefault()) + " " + ResourceLoader.Instance.GetString("seasonpass");
        }
    }
}
