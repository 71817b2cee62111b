/*
 * Models the bill data the app loads and shows. prBillv2 holds individual bills (pBill) and
 * company group bills (rBillCompanyGroup) side by side. A pBill carries amounts, string dates and
 * optional nested-parking or season-pass details, plus display state filled in after loading:
 * description strings, colour, e-invoice flags and a command. A company group bill nests operator
 * data and per-rate lines, each with renewal passes whose total is computed from four fee parts.
 * Only the selection, edit, enable and expand flags raise change notifications.
 */
using System;
using System.Collections.Generic;
using EvmeZa.Constant;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace EvmeZa.Object
{
    /// <summary>
    /// Top-level holder for one bill list response; both lists stay null until assigned, so check
    /// each before iterating.
    /// </summary>
    public class prBillv2
    {
        public List<pBill> userBills { get; set; }
        public List<rBillCompanyGroup> companyBills { get; set; }
    }
    /// <summary>
    /// One bill row. Server values sit beside display-only members (the str fields, descColor,
    /// invoiceImg, RequestInvoiceCommand) that are set later. Only isEditMode, isEnable and
    /// isChecked notify bindings when they change.
    /// </summary>
    public class pBill : ObservableObject
    {
        public int indx { get; set; }
        public int id { get; set; }
        /// <summary>
        /// invoiceType, approvalType and paymentMethod are nullable, so the derived flags below
        /// treat a missing value as false rather than throwing.
        /// </summary>
        public int? invoiceType { get; set; }
        public int? approvalType { get; set; }
        public int? contractCycle { get; set; }
        public string issueDate { get; set; }
        public string expiryDate { get; set; }
        public string paymentDate { get; set; }
        public string paymentTimezone { get; set; }
        public int? paymentMethod { get; set; }
        public int companyId { get; set; }
        public string companyName { get; set; }
        public string companyAddress { get; set; }
        public string locationName { get; set; }
        public string buildingName { get; set; }
        public string billTo { get; set; }
        public string currencySymbol { get; set; }
        public double subTotal { get; set; }
        public double taxRate { get; set; }
        public double taxAmount { get; set; }
        public double total { get; set; }
        public double contractFee { get; set; }
        public double contractFeeTax { get; set; }
        public double totalContractFee { get; set; }
        public double miscellaneousFee { get; set; }
        public double miscellaneousTaxFee { get; set; }
        public double totalMiscellaneousFee { get; set; }
        public bool isNestedParking { get; set; }
        public int parkingRateId { get; set; }
        public string parkingRateName { get; set; }
        public int parkingLotId { get; set; }
        public string accessCardNumber { get; set; }
        public string vehicleNos { get; set; }
        public pBillUserGroup userGroup { get; set; }
        public pBillNestedObj nestedParking { get; set; }
        public pBillSeasonPassObj seasonPassRenew { get; set; }
        public int? offlinePaymentStatus { get; set; }
        public string OfflinePaymentRejectReason { get; set; }
        /// <summary>
        /// A lifted nullable comparison, so a null invoiceType yields false and only the value 3
        /// counts.
        /// </summary>
        public bool IsCompanyRenewalBill => invoiceType == 3;
        public bool IsPendingOfflinePaymentVerification => offlinePaymentStatus == 1;
        /// <summary>
        /// True when either extra block is present; for example, a season-pass bill with
        /// seasonPassRenew set and nestedParking null still counts.
        /// </summary>
        public bool IsHasAddtionalInfo => nestedParking != null || seasonPassRenew != null;
        /// <summary>
        /// Status 1 or 2 both count as a record, while pending verification above is 1 alone; null
        /// or any other value gives false for both.
        /// </summary>
        public bool HasOfflinePaymentRecord => offlinePaymentStatus == 1 || offlinePaymentStatus == 2; //1 = pending approval
        /// <summary>
        /// Both conditions must hold, so a bill with a user group is never a public individual
        /// renewal, whatever approvalType holds.
        /// </summary>
        public bool IsPublicIndividualRenewalBill => userGroup == null && approvalType == 2;

        public rBillCompanyGroup companyGroupInfo { get; set; }
        public string strUserDesc { get; set; }
        public string strPassDesc { get; set; }
        public string strTotalPass { get; set; }
        public string strDesc { get; set; }
        public string strShortDesc { get; set; }
        public string strHeader { get; set; }
        public string strDate { get; set; }
        public Color descColor { get; set; } = ColorExt.AlertButton_Orange;

        /// <summary>
        /// Public backing field: writing it directly skips SetProperty and raises no change
        /// notification, so bound views only update when the change goes through isEditMode.
        /// </summary>
        public bool _isEditMode = false;
        public bool isEditMode
        {
            get => _isEditMode;
            set => SetProperty(ref _isEditMode, value);
        }
        public bool isAllowOnlinePayment { get; set; } = true;

        public bool _isEnable;
        public bool isEnable
        {
            get => _isEnable;
            set => SetProperty(ref _isEnable, value);
        }
        public bool _isChecked;
        public bool isChecked
        {
            get => _isChecked;
            set => SetProperty(ref _isChecked, value);
        }

        /// <summary>
        /// Raw e-invoice settings; the bool flags below are separate members that nothing here
        /// derives from it, so whoever builds the bill must set them.
        /// </summary>
        public pBillEInvoiceSetting eInvoiceSetting { get; set; }
        public bool isEInvoiceEnabled { get; set; }
        public bool isEInvoiceRequested { get; set; }
        public bool isWithinMaxDayRequestEInvoice { get; set; }
        public bool isNeedShowEInvoiceBtn { get; set; }
        public ImageSource invoiceImg { get; set; }
        public Command RequestInvoiceCommand { get; set; }
        public bool isAllowExportInvoiceReceipt { get; set; }
        public bool isValidatedEInvoiceRequest { get; set; }
        public bool isEInvoiceRequestInvalid { get; set; }
        public bool isEInvoiceRequestCancelled { get; set; }
        public int? seasonPassPaymentOption { get; set; }

        // codes the bill fields above hold
        public enum INVOICE_TYPE { RENTAL = 0, RENEWAL = 1, DAMAGE_CARD = 2, COMPANY_PASS = 3 }
        public enum EINVOICE_STATUS { ACTIVE = 1 }
        public enum PAYMENT_METHOD { ONLINE_CARD = 0, OFFLINE_CASH = 1, OFFLINE_EWALLET = 2, ONLINE_FPX = 3, ONLINE_FPX_DD = 4 }
        public enum OfflinePaymentUploadStatus { PENIDNG_VERIFY = 1 }
    }

    /// <summary>
    /// E-invoice state for one bill. isEInvoiceEnable is an int here while pBill keeps a bool flag,
    /// so copying between them needs an explicit conversion.
    /// </summary>
    public class pBillEInvoiceSetting
    {
        public int? eInvoiceStatus { get; set; }
        public string documentId { get; set; }
        public int isEInvoiceEnable { get; set; }
        public string eInvoiceRequestDueDate { get; set; }
        public int? eInvoiceRequestMaxDays { get; set; }
        public string eInvoiceConsentDate { get; set; }
        public List<string> operatorListing { get; set; }
    }

    public class pBillUserGroup
    {
        public int id { get; set; }
        public string name { get; set; }
    }

    public class pBillSeasonPassObj
    {
        public string renewStartDate { get; set; }
        public string renewEndDate { get; set; }
        public string toleranceDate { get; set; }
        public string accessCardNumber { get; set; }
        public string vehicleNos { get; set; }
        public pBillPassUser usedBy { get; set; }
        public int isAdmin { get; set; }
    }
    public class pBillPassUser
    {
        public int id { get; set; }
        public string name { get; set; }
    }
    public class pBillNestedObj
    {
        public pBillNestedParkingInDetail driveIn { get; set; }
        public pBillNestedParkingOutDetail driveOut { get; set; }
    }
    public class pBillNestedParkingInDetail
    {
        public double driveIn_Amount { get; set; }
        public int driveIn_Duration { get; set; }
        public string driveIn_EntryTime { get; set; }
        public string driveIn_ExitTime { get; set; }

    }
    public class pBillNestedParkingOutDetail
    {
        public double driveOut_Amount { get; set; }
        public int driveOut_Duration { get; set; }
        public string driveOut_EntryTime { get; set; }
        public string driveOut_ExitTime { get; set; }
    }

    /// <summary>
    /// Operator company on a company group bill. applySST, isAllowOnlinePayment and isProrateEnable
    /// are ints, some nullable, unlike the bool isAllowOnlinePayment on pBill.
    /// </summary>
    public class rBillParkingOperatorCompany
    {
        public int companyId { get; set; }
        public string name { get; set; }
        public string address { get; set; }
        public string timeZone { get; set; }
        public int applySST { get; set; }
        public double? sstPercentage { get; set; }
        public string currencySymbol { get; set; }
        public string sstId { get; set; }
        public int? isAllowOnlinePayment { get; set; }
        public ParkingLotCompanyCountryObj country { get; set; }
        public int? isProrateEnable { get; set; }
        public int? seasonPassPaymentOption { get; set; }
    }

    public class rBillRate
    {
        public int id { get; set; }
        public string name { get; set; }
        public int type { get; set; }
        public int parkingRateSettingId { get; set; }
        public int contractCycle { get; set; }
        public string contractCycleStr { get; set; }
    }

    /// <summary>
    /// One pass under a group rate. Dates exist both as DateTime and as ready-made strings, and
    /// nothing here derives the string pair from the DateTime pair.
    /// </summary>
    public class rBillRenewSeasonPass
    {
        public int id { get; set; }
        public DateTime issueDate { get; set; }
        public DateTime expiryDate { get; set; }
        public double tax { get; set; }
        public double cost { get; set; }
        public double miscellaneousTaxFee { get; set; }
        public double miscellaneousFee { get; set; }
        public string accessCardNumber { get; set; }
        public string vehicleNos { get; set; }
        public int cycleToPay { get; set; }
        /// <summary>
        /// Hides the cycle count when at most one cycle is due; for example, cycleToPay 1 gives
        /// false and 3 gives true.
        /// </summary>
        public bool IsDisplayCycle => cycleToPay > 1;

        public string issueDateStr { get; set; }
        public string expiryDateStr { get; set; }
        /// <summary>
        /// Recomputed on every read from the four fee parts, for example tax 6 + cost 100 +
        /// miscellaneousFee 10 + miscellaneousTaxFee 0.6 = 116.6. It has no setter, so it never
        /// goes stale.
        /// </summary>
        public double total => tax + cost + miscellaneousFee + miscellaneousTaxFee;
    }

    public class rBillUserGroupRate
    {
        public int purchaseQuantity { get; set; }
        public int buildingSettingId { get; set; }
        public rBillRate rate { get; set; }
        public double tax { get; set; }
        public double subTotal { get; set; }
        public double total { get; set; }
        public List<rBillRenewSeasonPass> renewSeasonPasses { get; set; }
        /// <summary>
        /// Starts at -1 rather than 0, so a negative value marks a height that has not been set
        /// yet.
        /// </summary>
        public double height { get; set; } = -1;
    }

    /// <summary>
    /// A company's group bill with its operator, user-group settings, rate lines and renewal
    /// window. Only lastRenewStartDate is nullable; the other DateTime members stay at
    /// DateTime.MinValue when absent from the data.
    /// </summary>
    public class rBillCompanyGroup
    {
        public int userGroupId { get; set; }
        public string userGroupName { get; set; }
        public rBillParkingOperatorCompany parkingOperatorCompany { get; set; }
        public UserGroupSetting userGroupSetting { get; set; }
        public List<rBillUserGroupRate> userGroupRates { get; set; }
        public double tax { get; set; }
        public double subTotal { get; set; }
        public double total { get; set; }
        public DateTime? lastRenewStartDate { get; set; }
        public DateTime renewStartDate { get; set; }
        public DateTime renewEndDate { get; set; }
        public DateTime timeNow { get; set; }
        public int status { get; set; }
        public int? offlinePaymentStatus { get; set; }
        public string offlinePaymentRejectReason { get; set; }
        public double contractFee { get; set; }
        public double contractFeeTax { get; set; }
        public double miscellaneousFee { get; set; }
        public double miscellaneousTaxFee { get; set; }

        /// <summary>
        /// Same status rules as on pBill: 1 or 2 means a record exists, only 1 means it awaits
        /// verification, and null gives false.
        /// </summary>
        public bool HasOfflinePaymentRecord => offlinePaymentStatus == 1 || offlinePaymentStatus == 2; //1 = pending approval
        public bool IsPendingOfflinePaymentVerification => offlinePaymentStatus == 1; //1 = pending approval

        public string renewStartDateStr { get; set; }
        public string renewEndDateStr { get; set; }
    }

    /// <summary>
    /// A row in an expandable group-pass list. IsHeader separates group headers from pass rows, and
    /// only IsExpand notifies the view when toggled. The other values are strings already formatted
    /// for display.
    /// </summary>
    public class rBillGroupPassItem : ObservableObject
    {
        private bool _IsExpand;

        public bool IsHeader { get; set; }
        public bool IsExpand
        {
            get => _IsExpand;
            set => SetProperty(ref _IsExpand, value);
        }
        public string TitleText { get; set; }
        public string Quantity { get; set; }
        public string id { get; set; }
        public string contractCycle { get; set; }
        public int groupRateId { get; set; }
        public string issueDate { get; set; }
        public string expiryDate { get; set; }
        public string Amount { get; set; }
    }

}
