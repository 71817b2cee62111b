/*
 * A season pass purchase: the priced summary the server returned for the selection, plus what the
 * buyer adds before confirming (name, address, the terms and application form to show, and the
 * filled-in form). It is sent as it is to make the purchase.
 */
namespace EvmeZa.Object
{
    /// <summary>
    /// The pricing reply for a PurchaseInvoicePOSTObj; responseCode 0 means priced, otherwise it
    /// is an HttpResultCode saying why not.
    /// </summary>
    public class PassPurchaseSummaryObj : SeasonPassInfo
    {
        public int responseCode { get; set; }
    }

    public class PurchasePassRequestObj : SeasonPassInfo
    {
        public string name { get; set; }
        public string address { get; set; }
        public int? termConditionId { get; set; }
        public int? applicationFormId { get; set; }
        public PassAppFormObj form { get; set; }

        public PurchasePassRequestObj() { }

        public PurchasePassRequestObj(SeasonPassInfo summary)
        {
            approvalDetails = summary.approvalDetails;
            currencySymbol = summary.currencySymbol;
            seasonPassDetails = summary.seasonPassDetails;
            parkingDetails = summary.parkingDetails;
            paymentDetails = summary.paymentDetails;
            userGroupSetting = summary.userGroupSetting;
            isAllowExportInvoiceReceipt = summary.isAllowExportInvoiceReceipt;
        }
    }
}
