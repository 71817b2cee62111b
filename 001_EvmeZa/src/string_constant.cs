/*
 * Shared enums for date and time display formats, rich-text kinds, server result codes,
 * notification button styles and alert styling.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;

namespace EvmeZa
{
    public enum DateFormats
    {
        DMY, // dd-MM-yyyy
        MDY, // MM-dd-yyyy
        YMD  // yyyy-MM-dd
    }

    public enum TimeFormats
    {
        Hr12,
        Hr24
    }

    public enum HtmlType
    {
        None,
        Hyperlink,
        Bold
    }

    /// <summary>
    /// Result codes mix small app-defined values with HTTP status numbers. The list has gaps (14,
    /// 15, 17 to 19), so casting a number from a gap gives an unnamed value rather than an error.
    /// </summary>
    public enum HttpResultCode
    {
        Exception = -1,
        Success = 0,
        Ok = Success,
        NoRecordFound = 1,
        TokenExpired = 2,
        InvalidToken = 3,
        InvalidRequest = 4,
        RecordExist = 5,
        InvalidModelState = 6,

        // validation
        InsufficientException = 7,
        CompanySettingExpired = 8,
        PaymentExisted = 9,          // a payment is already recorded for the parking entry
        OutOfAvailability = 10,
        OutOfRange = 11,
        FeatureUnavailable = 12,
        PaymentCompleted = 13,
        WithoutPaymentGateway = 16,
        ErrorUpdateQuery = 20,
        UserSettingPendingApproval = 21,
        UserSettingExpired = 22,
        UserSettingPendingPayment = 23,
        UserSettingPendingPaymentVerification = 24,
        NestedParkingViolationPendingPayment = 25,
        PenaltyInvoiceLocked = 26,
        PenaltyNoBuilding = 27,      // the selected penalties belong to no building
        PenaltyMultipleBuilding = 28, // the selected penalties belong to more than one building
        RegisteredPhoneNumberAndEmailExist = 29,
        RegisteredPhoneNumberExist = 30,
        RegisteredEmailExist = 31,

        // success with error message
        PaymentAfterApproval = (int)HttpStatusCode.Continue,     // 100

        /// <summary>
        /// These take their values from HttpStatusCode, so they equal 400 and 500.
        /// PaymentAfterApproval likewise equals 100 even though it is grouped with successes.
        /// </summary>
        BadRequest = (int)HttpStatusCode.BadRequest,
        InternalServerError = (int)HttpStatusCode.InternalServerError

    }

    public enum NotificationButtonEnum
    {
        None = -1,
        Normal = 0,
        Invert = 1
    }


    public enum TTAlertButtonType
    {
        Default = 0,
        normal = Default,
        Orange = 1,
        Gray = 2,
        Custom = 3
    }

    public enum TTAlertType
    {
        Alert = 0,
        Success = 1,
        Question = 2,
        SuccessV2 = 3
    }
}
