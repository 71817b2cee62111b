/*
 * Holds the app's public web page addresses and the relative paths of every server API it calls,
 * grouped by feature, as static read-only strings with no logic. The site links are absolute
 * addresses, while every API path starts with a slash and carries no host, so it only becomes a
 * request address once joined to a server base. A path with a braced segment such as {invoiceId}
 * is a template, and that segment must be replaced with a real value before use; nothing here does
 * the replacement.
 */
using System.Net.Http;
using System.Net.Http.Headers;

namespace EvmeZa.Constant
{
    /// <summary>
    /// The fields are static readonly rather than const, so callers read each value at run time
    /// instead of copying it in when they are built. A changed path therefore reaches every caller
    /// without rebuilding them.
    /// </summary>
    public static class TTHttpURL
    {
        public static readonly string companyWebsite = "https://www.parking-portal.example/site/";
        public static readonly string companyTermUse = "https://www.parking-portal.example/site/termsofuse.php";
        public static readonly string companyPrivacyPolicy = "https://www.parking-portal.example/site/privacypolicy.php";
        public static readonly string companyFAQ = "";
        public static readonly string companyFAQ_MY = "";
        public static readonly string companyFAQ_CN = "";

        //Active Parking
        public static readonly string urlActiveParking              = "/api/active-entry";

        //Authentication
        public static readonly string urlLoginAuth                  = "/api/authentication/login";
        public static readonly string urlRefreshAuth                = "/api/authentication/refresh";
        public static readonly string urlGetLoginData               = "/api/authentication/generate-login-data";
        public static readonly string urlLogoutAuth                 = "/api/authentication/logout";

        //Bill
        public static readonly string urlPaidBill                   = "/api/bill/paid";
        /// <summary>
        /// Versions are mixed within one group: unpaid bills use /api/v2 while paid bills use /api.
        /// Each field must be moved separately when an endpoint changes version.
        /// </summary>
        public static readonly string urlUnpaidBill                 = "/api/v2/bill/unpaid";
        /// <summary>
        /// The two building paths differ only by the v2 prefix. urlGetBuildingWithOffset points at
        /// the unversioned one and urlGetBuilding at the v2 one, so swapping them changes which
        /// server route answers.
        /// </summary>
        public static readonly string urlGetBuildingWithOffset      = "/api/building";
        public static readonly string urlGetBuilding                = "/api/v2/building";
        public static readonly string urlGetBuildingInfo            = "/api/v2/building/parking-space";

        //Registration
        public static readonly string urlRegistration               = "/api/v2/registration";
        public static readonly string urlPhoneVerification          = "/api/registration/verification";
        public static readonly string urlResetPassword              = "/api/registration/forgot-password";

        //Parking Transaction
        public static readonly string urlSearchParkingLotByLocation = "/api/parking-lot/search";
        public static readonly string urlGetSeasonPassGate          = "/api/parking-lot/season-pass-gate";
        public static readonly string urlPayment                    = "/api/payment";
        public static readonly string urlSeasonPassPayment          = "/api/payment/seasonpass";

        public static readonly string urlSeasonPassNestedPayment    = "/api/payment/nested-parking";

        //Purchase
        public static readonly string urlPurchaseListing            = "/api/purchase/listing";
        /// <summary>
        /// Both check-user-group-id paths take different placeholders. This one expects
        /// {userGroupId}, while the next expects {userGroupDisplayId} followed by {parkingLotId},
        /// so the substituted values must match the field chosen.
        /// </summary>
        public static readonly string urlCheckUserGroup             = "/api/purchase/check-user-group-id/{userGroupId}";
        public static readonly string urlCheckUserGroupWithParkingLot = "/api/purchase/check-user-group-id/{userGroupDisplayId}/{parkingLotId}";
        public static readonly string urlCheckUserGroupStatus       = "/api/purchase/get-company-user-status/{userGroupDisplayId}";
        public static readonly string urlJoinCompany                = "/api/purchase/join-company";
        public static readonly string urlGetPurchaseInvoiceV2       = "/api/v2/purchase/get-purchase-invoice";
        public static readonly string urlPurchasePass               = "/api/purchase/purchase-season-pass";
        public static readonly string urlLostCardPanalty            = "/api/purchase/lost-card-penalty";
        public static readonly string urlLostCardPanaltyOffline     = "/api/purchase/lost-card-penalty-offline";
        /// <summary>
        /// The {invoiceId} placeholder name recurs in the update-payment, payment-status and
        /// e-invoice paths, so one invoice id value fills all of them.
        /// </summary>
        public static readonly string urlGetPaymentInvoice          = "/api/purchase/get-invoice-payment-data/{invoiceId}";
        public static readonly string urlRenewSeasonPass            = "/api/purchase/renew-season-pass";
        public static readonly string urlRenewSeasonPassGroup       = "/api/purchase/renew-season-pass-group";
        /// <summary>
        /// This path is v2 and carries the invoice id in the route, whereas the offline update
        /// below has no placeholder.
        /// </summary>
        public static readonly string urlUpdatePurchasePayment      = "/api/v2/purchase/update-purchase-payment/{invoiceId}";
        public static readonly string urlUpdatePassRenewalOffline   = "/api/purchase/update-purchase-payment-offline";
        public static readonly string urlGetPassOperatorCompanyListing = "/api/purchase/get-sp-operator-company-listing";
        public static readonly string urlCheckPaymentStatus         = "/api/purchase/check-payment-status/{invoiceId}";
        public static readonly string urlCheckDuplicateVehicle      = "/api/purchase/check-duplicate-vehicle";
        /// <summary>
        /// The proforma exports sit under /api/Receipt with a capital R, the same casing as the
        /// receipt listing and export paths further down.
        /// </summary>
        public static readonly string urlExportProformaInvoice      = "/api/Receipt/export-proforma-invoice";
        public static readonly string urlExportProformaGroupInvoice = "/api/Receipt/export-proforma-group-invoice";

        //Season Pass
        public static readonly string urlGetSeasonPass              = "/api/seasonpass";
        public static readonly string urlGetSeasonPassDetail        = "/api/seasonpass/get-manage-season-pass-info/{approvalId}";
        /// <summary>
        /// urlGetManagePass and urlUpdateManagePassByApprovalId hold the identical path. Nothing in
        /// the path separates reading a pass from updating it, so the difference has to come from
        /// how the request is sent.
        /// </summary>
        public static readonly string urlGetManagePass              = "/api/seasonpass/manage-pass/{approvalId}";
        public static readonly string urlUpdateManagePassByApprovalId = "/api/seasonpass/manage-pass/{approvalId}";
        public static readonly string urlTerminatePass              = "/api/v2/seasonpass/request-terminate-pass";
        public static readonly string urlGetSeasonPassLocation      = "/api/seasonpass/get-location-listing";
        public static readonly string urlCancelPassPurchase         = "/api/seasonpass/cancel-panding-payment-pass/{approvalId}";
        /// <summary>
        /// The season-pass-manage prefix is separate from /api/seasonpass above. Listing and update
        /// take no path value, while get-user-vehicles needs {id}.
        /// </summary>
        public static readonly string urlGetManagePassListing       = "/api/season-pass-manage/listing";
        public static readonly string urlUpdateManagePass           = "/api/season-pass-manage/update";
        public static readonly string urlGetUserVehicle             = "/api/season-pass-manage/get-user-vehicles/{id}";
        public static readonly string urlCheckDuplicateCardNumber   = "/api/season-pass-manage/check-duplicate-card-number";
        public static readonly string urlMyPassReportLostCard       = "/api/season-pass-manage/lost-card-penalty";

        //Transaction
        public static readonly string urlEntryTransaction           = "/api/transaction/entry";
        /// <summary>
        /// Entry, payment data, details and exit share the /api/transaction prefix, and none of
        /// them carries a placeholder.
        /// </summary>
        public static readonly string urlGetPaymentData             = "/api/transaction/get-payment-data";
        public static readonly string urlVerifyTransaction          = "/api/transaction/details";
        public static readonly string urlExitTransaction            = "/api/transaction/exit";

        //User Penalty
        public static readonly string urlUnpaidPenalty              = "/api/user-penalty/unpaid";
        public static readonly string urlPaidPenalty                = "/api/user-penalty/paid";
        public static readonly string urlCreatePenaltyInvoice       = "/api/user-penalty/create-penalty-invoice";
        /// <summary>
        /// Penalty payment paths use {penaltyInvoiceId}, a different placeholder name from the
        /// {invoiceId} used for season pass invoices.
        /// </summary>
        public static readonly string urlGetPenaltyPaymentData      = "/api/user-penalty/get-payment-data/{penaltyInvoiceId}";
        public static readonly string urlUpdatePenaltyPayment       = "/api/user-penalty/update-payment-online/{penaltyInvoiceId}";

        //User Setting
        public static readonly string urlUpdateUserSetting          = "/api/user/setting";

        //Common
        public static readonly string urlGetServerUTCTime           = "/api/common/utc-time-now";

        //Parking Records
        public static readonly string urlGetParkingRecordsListing   = "/api/history/GetParkingRecords";
        /// <summary>
        /// This is the listing path above with an {id} segment added for a single record.
        /// </summary>
        public static readonly string urlGetParkingRecordsDetail    = "/api/history/GetParkingRecords/{id}";
        public static readonly string urlGetAvailableBuildingList   = "/api/history/GetAvailableBuildingList";
        /// <summary>
        /// The exports for parking records, season pass invoices and penalty invoices live under
        /// /api/Receipt, not under /api/history like the other paths in this group.
        /// </summary>
        public static readonly string urlExportParkingRecordReceiptList = "/api/Receipt/parking-record";
        public static readonly string urlExportSeasonPassInvoiceList = "/api/Receipt/season-pass";
        public static readonly string urlExportPenaltyInvoiceList   = "/api/Receipt/user-penalty";

        //Receipts
        public static readonly string urlGetReceiptListing          = "/api/Receipt";
        public static readonly string urlSearchReceiptRecord        = "/api/Receipt/search";

        //Notification
        public static readonly string urlGetNotification            = "/api/v2/notification/{viewLimitOffset}";
        /// <summary>
        /// The notification listing is v2 and takes {viewLimitOffset}, but update-view and delete
        /// are unversioned and have no placeholder.
        /// </summary>
        public static readonly string urlNotifcationUpdateViewed    = "/api/notification/update-view";
        public static readonly string urlNotificationDelete         = "/api/notification";

        //Profile
        public static readonly string urlGetProfile                 = "/api/user/profile";
        /// <summary>
        /// This is exactly the same path as urlGetProfile, so reading and updating a profile are
        /// told apart only by how the request is made.
        /// </summary>
        public static readonly string urlUpdateProfile              = "/api/user/profile";

        //Date Picker V2
        public static readonly string urlGetApplicationForm         = "/api/application-form/{id}/configuration";
        public static readonly string urlGetTermCondition           = "/api/term-condition/{id}";

        //E-Invoice
        public static readonly string urlCreateEInvoiceInfo         = "/api/e-invoice/user";
        /// <summary>
        /// Create, get and update of e-invoice info share /api/e-invoice/user; a v2 read path is
        /// kept separately as urlGetEInvoiceInfoV2.
        /// </summary>
        public static readonly string urlGetEInvoiceInfo            = "/api/e-invoice/user";
        public static readonly string urlUpdateEInvoiceInfo         = "/api/e-invoice/user";
        /// <summary>
        /// Request and view use the same {invoiceId} route, and the request path adds /request at
        /// the end.
        /// </summary>
        public static readonly string urlRequestEInvoice            = "/api/e-invoice/season-pass/{invoiceId}/request";
        public static readonly string urlViewEInvoice               = "/api/e-invoice/season-pass/{invoiceId}";
        public static readonly string urlGetSPEInvoiceRequestSetting = "/api/e-invoice/get-request-setting/{invoiceId}";
        public static readonly string urlGetUserEInvoiceRequestSetting = "/api/e-invoice/get-user-request-setting";
        public static readonly string urlUpdateConsentDate          = "/api/e-invoice/update-consent-date";
        public static readonly string urlGetEInvoiceInfoV2          = "/api/v2/e-invoice/user";
        public static readonly string urlDownloadEInvoiceReceipt    = "/api/e-invoice/{documentId}";
        public static readonly string urlRequestCasualParkingEInvoice = "/api/e-invoice/parking/request";

        //Support Office
        public static readonly string urlGetSupportOfficeListing    = "/api/support";
        /// <summary>
        /// This is the only path under the /api/myinvois prefix.
        /// </summary>
        public static readonly string urlValidateTaxpayerTIN        = "/api/myinvois/validate-taxpayer-tin";

    }
}
