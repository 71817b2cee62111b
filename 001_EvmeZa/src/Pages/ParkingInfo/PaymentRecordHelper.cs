/*
 * Keeps one payment record as a JSON string under a single Preferences key; storing overwrites it,
 * loading deserializes it, and clearing removes it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using EvmeZa.Object;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvmeZa.Pages.ParkingInfo
{
    public static class PaymentRecordHelper
    {
        const string pKey = "PAYMENT_DATA";
        public static PaymentReturnObj GetLocalPaymentData()
        {
            // Callers get null when nothing has been stored and must check for it before use.
            if (Preferences.ContainsKey(pKey))
            {
                var localStore = Preferences.Get(pKey, null);
                var paymentDetail = JsonConvert.DeserializeObject<PaymentReturnObj>(localStore);
                return paymentDetail;
            }

            return null;
        }

        public static void ClearLocalPaymentData()
        {
            Preferences.Remove(pKey);
        }

        public static void StoreLocalPaymentDetail(PaymentReturnObj paymentDetail)
        {
            var js = JsonConvert.SerializeObject(paymentDetail);
            Preferences.Set(pKey, js);
        }
    }
}
