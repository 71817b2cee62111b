/*
 * Bodies that save a buyer's e-invoice details, request an e-invoice for a casual parking, and
 * check a tax identification number. Sent with these member names as written.
 */
namespace EvmeZa.Model
{
    public class EInvoiceRequestModel
    {
        public int id { get; set; }
        /// <summary>
        /// An EnumBuyerType value.
        /// </summary>
        public int buyerType { get; set; }
        public string name { get; set; }
        public string identityId { get; set; }
        public string email { get; set; }
        public string phoneNo { get; set; }
        public string address1 { get; set; }
        public string address2 { get; set; }
        public string address3 { get; set; }
        public string city { get; set; }
        public int postalCode { get; set; }
        public string state { get; set; }
        public string country { get; set; }
        public string sstId { get; set; }
        public string tinNumber { get; set; }
        /// <summary>
        /// A RegistrationType value.
        /// </summary>
        public int registrationType { get; set; }
    }

    public class CasualParkingEInvoiceRequestModel : EInvoiceRequestModel
    {
        public int parkingEntriesId { get; set; }
        public int parkingRateType { get; set; }
        /// <summary>
        /// Also save these details as the user's buyer profile.
        /// </summary>
        public bool isUpdateBuyerProfile { get; set; }
    }

    public class TINValidationRequestModel
    {
        public string tin { get; set; }
        /// <summary>
        /// A RegistrationType value saying what idValue is.
        /// </summary>
        public int idType { get; set; }
        public string idValue { get; set; }
    }
}
