/*
 * A paid penalty as the server lists it, with its amount and payment time ready to show.
 */
using EvmeZa.General;

namespace EvmeZa.Object
{
    public class PenaltyPaidObj
    {
        public int penaltyInvoiceId { get; set; }
        public string operatorCompanyName { get; set; }
        public string operatorCompanyAddress { get; set; }
        public string locationName { get; set; }
        public string buildingName { get; set; }
        public string billTo { get; set; }
        /// <summary>
        /// Who paid; null when unknown.
        /// </summary>
        public string payBy { get; set; }
        public string description { get; set; }
        public string currencySymbol { get; set; }
        public double amount { get; set; }
        public string paymentDate { get; set; }
        public bool isShowReceipt { get; set; }

        public string DisplayPenalty => currencySymbol + " " + string.Format("{0:0.00}", amount);
        public string DisplayDescription => string.IsNullOrEmpty(description) ? "-" : description;
        public string DisplayPaymentDate => string.IsNullOrEmpty(paymentDate) ? "-" : TTDateTime.getFullDate(paymentDate, false);
        public string DisplayPaymentTime => string.IsNullOrEmpty(paymentDate) ? "-" : TTDateTime.getFullTime(paymentDate, false);
        /// <summary>
        /// Date and time together, for the list row.
        /// </summary>
        public string DisplayPaymentDateDesc => string.IsNullOrEmpty(paymentDate) ? "-" : DisplayPaymentDate + " " + DisplayPaymentTime;
    }
}
