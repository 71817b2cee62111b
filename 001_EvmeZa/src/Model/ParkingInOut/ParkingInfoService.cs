/*
 * Wraps the parking server calls for one parking session: recording entry and exit, looking up
 * regular, season-pass and nested-parking fees, reading the active parking record, creating
 * payment data and confirming a payment. Each method builds a string-keyed parameter dictionary or
 * takes a ready body, sends it through the shared TTHttp.Instance to an endpoint from TTHttpURL,
 * and treats response Code 0 as success before deserializing JsonData with Newtonsoft.Json. Most
 * failures are logged to the console and returned as null or false, not thrown. GetParkingStatus
 * yields the UserParkingDataObj and a fee lookup yields the PaymentReturnObj, and
 * VerifyPaymentSuccess takes both. Customer details come from SettingInfo and the time zone comes
 * from the device through CommonService.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;

namespace EvmeZa.Model.ParkingInOut
{
    /// <summary>
    /// Holds no state, so one instance can serve all calls.
    /// </summary>
    public class ParkingInfoService
    {
        /// <summary>
        /// Returns the server's entry record, or null when the server returns a nonzero Code or the
        /// reply cannot be parsed.
        /// </summary>
        public async Task<TXEntryReturnObj> SyncEntryTransaction(TXEntryObj entryData, int prevEntryID = -1)
        {
            Dictionary<string, string> requestParams = new Dictionary<string, string>();

            // Null strings are sent as empty values so that every key is always present in the
            // request.
            requestParams.Add("timeIn", entryData.timeIn ?? "");
            requestParams.Add("timeIn_Timezone", entryData.timeIn_Timezone ?? "");
            requestParams.Add("companyId", $"{entryData.companyId}");
            requestParams.Add("entranceExitId", $"{entryData.entranceExitId}");
            requestParams.Add("parkingLotId", $"{entryData.parkingLotId}");
            // A missing building id is sent as "0".
            requestParams.Add("userGroupBuildingId", $"{(entryData.userGroupBuildingId ?? 0)}");
            requestParams.Add("parkingRateId", $"{entryData.parkingRateId}");
            requestParams.Add("parkingGroupType", $"{entryData.parkingGroupType}");
            // Interpolating the bool false writes "False", so dst is always sent with that value.
            requestParams.Add("dst", $"{false}");
            requestParams.Add("vehicleNo", entryData.vehicleNo ?? "");
            requestParams.Add("parkingEntryStatus", $"{entryData.parkingEntryStatus}");
            requestParams.Add("recordType", $"{entryData.recordType}");
            requestParams.Add("isNestedParking", $"{entryData.isNestedParking}");
            requestParams.Add("seasonPassId", $"{entryData.seasonPassId}");

            // A positive prevEntryID links this entry to an earlier one, and the default of -1 or
            // any value up to 0 leaves the link out.
            if (prevEntryID > 0)
            {
                requestParams.Add("prevParkingEntriesId", $"{prevEntryID}");
                // The indexer is used because the key was already added above, and a second Add of
                // the same key would throw ArgumentException.
                requestParams["parkingEntryStatus"] = "3";
            }
            
            // The id is sent only when it is positive, so a new entry with id 0 goes out without
            // one.
            if (entryData.id > 0)
            {
                requestParams.Add("id", $"{entryData.id}");
            }

            var responseObj = await TTHttp.Instance.POST(TTHttpURL.urlEntryTransaction, requestParams).ConfigureAwait(false);

            if (responseObj.Code == 0)
            {
                try
                {                   
                    // JsonData is deserialized from its string form, and a bad payload is logged
                    // and returned as null.
                    TXEntryReturnObj result = JsonConvert.DeserializeObject<TXEntryReturnObj>(responseObj.JsonData.ToString());            

                    return result;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception thrown :" + e.StackTrace);

                    return null;
                }
            }
            else
            {
                Console.WriteLine($"Failed to sync Entry Transaction, error Code : {responseObj.Code}");
                return null;
            }
        }

        /// <summary>
        /// Returns true only when the server answers with Code 0. Any other outcome returns false
        /// with no further detail.
        /// </summary>
        public async Task<bool> SyncExitTransaction(TXExitObj exitRequestObj)
        {
            // The whole exit object is turned into the PUT body, so every field it carries is
            // sent.
            var bodyRequestParam = CommonService.SerializeDict(exitRequestObj);

            var responseObj = await TTHttp.Instance.PUT(TTHttpURL.urlExitTransaction, true, bodyRequestParam).ConfigureAwait(false);

            return responseObj.Code == 0;
        }

        /// <summary>
        /// Returns the raw response, not a parsed fee. Both Code 0 and PaymentExisted come back
        /// this way, so callers must check Code to tell them apart. Every other code gives null.
        /// </summary>
        public async Task<HttpResponseObj> GetPaymentDetail(int entranceId, int parkingRateId, string timeIn,string timeOut,int holidayListId=0,int promotionId=0)
        {
            // holidayListId and promotionId default to 0 and are then sent as "0", and
            // recordChannel is always "0".
            Dictionary<string, string> requestParams = new Dictionary<string, string>()
            {
                {"parkingEntriesId", $"{entranceId}"},
                {"parkingRateID", $"{parkingRateId}"},
                {"entryTime", timeIn},
                {"exitTime", timeOut},
                {"timeZone", CommonService.GetDeviceTimeZone() ?? "" },
                {"promotionID", $"{promotionId}" },
                {"holidayListID", $"{holidayListId}" },
                {"recordChannel", $"{0}"}
            };
            var response = await TTHttp.Instance.POST(TTHttpURL.urlPayment, requestParams).ConfigureAwait(false);

            if (response.Code == 0)
            {
                return response;
            }
            else
            {
                // An existing payment is still passed back so the caller can switch to
                // GetExistedPaymentDetail.
                if (response.Code == (int)HttpResultCode.PaymentExisted)
                {
                    return response;
                }
                
                Console.WriteLine($"Failed to get payment detail, error Code : {response.Code}");
                return null;
            }
        }

        /// <summary>
        /// Sends the same parameters as GetPaymentDetail to the season-pass endpoint and parses the
        /// reply itself. Unlike GetPaymentDetail, PaymentExisted is treated as a failure here and
        /// gives null.
        /// </summary>
        public async Task<PaymentReturnObj> GetSeasonPassPaymentDetail(int entranceId, int parkingRateId,
            string timeIn, string timeOut, int holidayListId=0, int promotionId=0)
        {
            Dictionary<string, string> requestParams = new Dictionary<string, string>()
            {
                {"parkingEntriesId", $"{entranceId}"},
                {"parkingRateID", $"{parkingRateId}"},
                {"entryTime", timeIn},
                {"exitTime", timeOut},
                {"timeZone", CommonService.GetDeviceTimeZone() ?? "" },
                {"promotionID", $"{promotionId}" },
                {"holidayListID", $"{holidayListId}" },
                {"recordChannel", $"{0}"}
            };

            var response = await TTHttp.Instance.POST(TTHttpURL.urlSeasonPassPayment, requestParams).ConfigureAwait(false);

            if (response.Code == 0)
            {
                try
                {
                    PaymentReturnObj result = JsonConvert.DeserializeObject<PaymentReturnObj>(response.JsonData.ToString());
                    
                    return result;
                }
                catch
                {
                    return null;
                }
            }
            else
            {
                Console.WriteLine($"Failed to get payment detail, error Code : {response.Code}");
                return null;
            }
        }

        /// <summary>
        /// rDataStr is sent unchanged as the request body, so the caller must serialize it into the
        /// form the server expects.
        /// </summary>
        public async Task<rTxNestedPayment> GetNestedPayment(string rDataStr)
        {
            var responseObj = await TTHttp.Instance.POST(TTHttpURL.urlSeasonPassNestedPayment, true, rDataStr).ConfigureAwait(false);

            if (responseObj.Code == 0)
            {
                try
                {
                    var result = JsonConvert.DeserializeObject<rTxNestedPayment>(responseObj.JsonData.ToString());

                    return result;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception thrown :" + e.StackTrace);

                    return null;
                }
            }
            else
            {
                // A nonzero Code returns null without logging, so callers cannot tell a server
                // error from a parse error.
                return null;
            }
        }

        /// <summary>
        /// Returns the active parking record with HttpResultCode.Success, or null with a code that
        /// explains the failure.
        /// </summary>
        public async Task<(UserParkingDataObj, HttpResultCode)> GetParkingStatus()
        {
            HttpResponseObj responseObj = await TTHttp.Instance.GET(TTHttpURL.urlActiveParking, true).ConfigureAwait(false);

            // Success needs all three checks together. A transport success with a null payload
            // falls through to the else branch.
            if (responseObj.IsSuccess && responseObj.Code == 0 && responseObj.JsonData != null)
            {
                try
                {
                    var result = JsonConvert.DeserializeObject<UserParkingDataObj>(responseObj.JsonData.ToString());
                    return (result, HttpResultCode.Success);
                }
                catch (Exception e)
                {
                    // A payload that cannot be parsed is reported as HttpResultCode.Exception
                    // instead of the server's code.
                    Console.WriteLine(e.ToString());
                    return (null, HttpResultCode.Exception);
                }
            }
            else
            {
                // The raw integer Code is cast to the enum, and a value with no named member is
                // still returned as that number.
                return (null, ((HttpResultCode)responseObj.Code));
            }
        }

        /// <summary>
        /// Creates payment data for a parking entry and returns it with the server Code, or null
        /// with that Code when the Code is nonzero.
        /// </summary>
        public async Task<(PaymentDataReturnObj, int)> GetPaymentRequestBody(int parkingEntriesId, double netPay)
        {
            // netPay is formatted with the invariant culture, so 12.5 is always sent as "12.5"
            // whatever the device culture.
            Dictionary<string, string> requestParams = new Dictionary<string, string>()
            {
                {"id", $"{parkingEntriesId}"},
                {"total", netPay.ToString(CultureInfo.InvariantCulture)},
                {"custEmail", SettingInfo.Email ?? ""},
                {"custName", SettingInfo.UserFullName ?? ""},
                {"custPhone", SettingInfo.UserName ?? ""},
                {"redirectUrl", null},
            };

            var responseObj = await TTHttp.Instance.POST(TTHttpURL.urlGetPaymentData, requestParams).ConfigureAwait(false);
            if (responseObj.Code == 0)
            {
                // This parse is not inside a try block, so malformed JSON throws to the caller.
                PaymentDataReturnObj result = JsonConvert.DeserializeObject<PaymentDataReturnObj>(responseObj.JsonData.ToString());
                return (result, responseObj.Code);
            }

            return (null, responseObj.Code);
        }

        /// <summary>
        /// Sends a zero total to the payment-data endpoint and builds a fee object only when the
        /// server reports PaymentExisted. A Code of 0 or any other code returns null.
        /// </summary>
        public async Task<PaymentReturnObj> GetExistedPaymentDetail(int parkingEntriesId, string currencySymbol)
        {
            Dictionary<string, string> requestParams = new Dictionary<string, string>()
            {
                {"id", $"{parkingEntriesId}"},
                {"total", $"{0}"},
                {"custEmail", SettingInfo.Email ?? ""},
                {"custName", SettingInfo.UserFullName ?? ""},
                {"custPhone", SettingInfo.UserName ?? ""},
                {"redirectUrl", null},
            };

            var responseObj = await TTHttp.Instance.POST(TTHttpURL.urlGetPaymentData, requestParams).ConfigureAwait(false);

            try
            {
                if (responseObj.Code == (int)HttpResultCode.PaymentExisted && responseObj.JsonData != null)
                {
                    PaymentExistReturnObj existPayment =
                        JsonConvert.DeserializeObject<PaymentExistReturnObj>(responseObj.JsonData.ToString());

                    // totalPay and netPay are both set from the existing payment's netPay, so the
                    // rebuilt fee shows no separate gross amount.
                    PaymentReturnObj payment = new PaymentReturnObj()
                    {
                        totalPay = existPayment.netPay,
                        netPay = existPayment.netPay,
                        parkingDurationMinutes = existPayment.parkingDurationMinutes,
                        taxType = existPayment.taxType,
                        taxAmount = existPayment.taxAmount,
                    };
                    // The currency symbol is applied before the object is returned, so the result
                    // is ready to display.
                    payment.SetupFeeData(currencySymbol);

                    return payment;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ParkingInfoService : GetExistedPaymentDetail threw " + e.Message);
            
                return null;
            }
        }

        /// <summary>
        /// parkingDetail.company is dereferenced while the parameters are built, so it must not be
        /// null.
        /// </summary>
        public async Task<bool> VerifyPaymentSuccess(UserParkingDataObj parkingDetail, PaymentReturnObj paymentDetail, bool isSeasonPass = false)
        {
            // Duration is sent in seconds, for example 15 minutes becomes 900. A season pass sends
            // parkingGroupType "1" and status "4", and a regular payment sends "0" and "2". Nested
            // parking and manual checkout are always "0".
            Dictionary<string, string> requestParams = new Dictionary<string, string>()
            {
                {"id", $"{parkingDetail.parkingEntriesId}"},
                {"discount", $"{paymentDetail.promoDeduction}"},
                {"duration", $"{paymentDetail.parkingDurationMinutes * 60}"},
                {"promoCode", ""},
                {"taxAmount", $"{paymentDetail.taxAmount}"},
                {"taxType", $"{paymentDetail.taxType}"},
                {"amount", $"{paymentDetail.totalPay}"},
                {"total", paymentDetail.netPay.ToString(CultureInfo.InvariantCulture)},
                {"timezone", CommonService.GetDeviceTimeZone() ?? ""},
                {"companyId", $"{parkingDetail.company.companyId}"},
                {"parkingGroupType", isSeasonPass?"1":"0" },
                {"parkingLotId", $"{parkingDetail.parkingLotId}"},
                {"userGroupBuildingId", $"{parkingDetail.userGroupBuildingId??0}"},
                {"parkingRateId", $"{parkingDetail.parkingRateId}"},
                {"parkingEntryStatus", isSeasonPass?"4":"2"},
                {"userId", $"{SettingInfo.User_ID}" },
                { "isNestedParking", "0"},
                { "isManualCheckout" ,"0"},
                {"paymentReference",""}
            };

            var responseObj = await TTHttp.Instance.POST(TTHttpURL.urlVerifyTransaction, requestParams).ConfigureAwait(false);

            if (responseObj.Code == 0)
            {
                // Code 0 alone is not enough: the payload text must also equal "0" for the payment
                // to count as verified.
                return (responseObj.JsonData.ToString()=="0");
            }

            Console.WriteLine($"Failed to verify payment, error Code : {responseObj.Code}");
            return false;
        }
    }
}
