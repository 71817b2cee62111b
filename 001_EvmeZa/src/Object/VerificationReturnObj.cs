/*
 * A one-time pin sent by SMS, as the server reports it: the pin, the short code shown beside the
 * entry so the user can match the message, the token that proves the check, and when it expires.
 */
namespace EvmeZa.Object
{
    public class VerificationReturnObj
    {
        public string SecurePin { get; set; }
        public string SecureCode { get; set; }
        public int tokenId { get; set; }
        /// <summary>
        /// Minutes the pin stays valid.
        /// </summary>
        public double expiredDuration { get; set; }
        /// <summary>
        /// UTC expiry, formatted "M/d/yyyy h:mm:ss tt" (invariant culture).
        /// </summary>
        public string expiredDate { get; set; }
    }
}
