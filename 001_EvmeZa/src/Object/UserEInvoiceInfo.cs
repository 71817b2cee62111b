/*
 * A buyer's e-invoice details (personal or company) as the server keeps them, and the user's
 * e-invoice consent.
 */
namespace EvmeZa.Object
{
    public class UserEInvoiceInfo
    {
        public int id { get; set; }
        /// <summary>
        /// An EnumBuyerType value: 1 personal, 2 company.
        /// </summary>
        public int buyerType { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Identity card number, or business registration number of a company.
        /// </summary>
        public string identityId { get; set; }
        public string email { get; set; }
        public string phoneNo { get; set; }
        public string address1 { get; set; }
        public string address2 { get; set; }
        public string address3 { get; set; }
        public string city { get; set; }
        public int postalCode { get; set; }
        /// <summary>
        /// State and country codes.
        /// </summary>
        public string state { get; set; }
        public string country { get; set; }
        public string sstId { get; set; }
        public string tinNumber { get; set; }
        /// <summary>
        /// UTC date the e-invoice was requested, for a bill's e-invoice.
        /// </summary>
        public string eInvoiceRequestDate { get; set; }
    }

    public class UserEInvoiceReqSetting
    {
        /// <summary>
        /// Null until the user agrees to e-invoicing.
        /// </summary>
        public string eInvoiceConsentDate { get; set; }
    }
}
