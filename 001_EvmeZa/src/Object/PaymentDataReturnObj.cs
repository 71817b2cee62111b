/*
 * What the server gives the app to open the payment gateway: the gateway address, the encrypted
 * form content to post there, and the invoice being paid.
 */
namespace EvmeZa.Object
{
    public class PaymentDataReturnObj
    {
        public string url { get; set; }
        /// <summary>
        /// Encrypted; posted to url as "encryptedData=" + content.
        /// </summary>
        public string content { get; set; }
        public int? invoiceId { get; set; }
    }

    /// <summary>
    /// The decrypted payment content; the app reads nothing of it.
    /// </summary>
    public class PaymentDataContentObj
    {
    }
}
