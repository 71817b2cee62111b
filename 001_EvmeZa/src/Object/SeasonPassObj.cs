/*
 * Holds the data shapes for season passes, parking entries and exits, payments, nested parking
 * charges, e-invoice settings, terms and conditions, and parking receipts. Almost every class is a
 * bag of public get/set properties with a parameterless constructor, and reference-typed members
 * stay null until a caller assigns them. Several classes are built up from others: SeasonPassInfo
 * gathers the approval, pass, parking, payment and user-group sections, TXParkingObj bundles entry
 * and exit records, and UserParkingData pairs lot data with an entry result. Only two classes hold
 * logic. ParkingQRObj parses a scanned QR string in its constructor, and PaymentReturnObj turns
 * its numeric fee fields into display strings when SetupFeeData is called.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace EvmeZa.Object
{
    /// <summary>
    /// One season pass row, mixing values read from the server with display-only values
    /// (statusColor, statusText, titleLabel, detailLabel) that callers fill for the UI. Because
    /// statusColor is a Xamarin.Forms Color, this model depends on the UI library.
    /// </summary>
    public class SeasonPassObj
    {
        public SeasonPassObj() { }
        public int id { get; set; }
        public string locationName { get; set; }
        public string buildingName { get; set; }
        public string floorName { get; set; }
        public string parkingLotName { get; set; }
        public int purchaseQuantity { get; set; }
        /// <summary>
        /// approvalType, approvalStatus and usedSeasonPassStatus are raw integers, and no
        /// enumeration in this file gives their meanings.
        /// </summary>
        public int approvalType { get; set; }
        public string seasonPassName { get; set; }
        public string companyName { get; set; }
        public int maxPurchaseCount { get; set; }
        public int approvalStatus { get; set; }
        public int usedSeasonPassStatus { get; set; }
        public int invoiceId { get; set; }
        /// <summary>
        /// isAdmin is an int rather than a bool, so any test on it has to compare against a number.
        /// </summary>
        public int isAdmin { get; set; }
        public int useSeasonPassId { get; set; }
        public int activePassCount { get; set; }
        public int pendingTerminateCount { get; set; }
        /* Lost Card Report */
        public string accessCardNumber { get; set; }

        /// <summary>
        /// Belongs with accessCardNumber above, under the lost card report group.
        /// </summary>
        public int lostCardInvoiceId { get; set; }

        public bool isAllowReportLossCard { get; set; }

        public bool isAllowManageSeasonPass { get; set; }

        public bool isAllowTerminateLossCard { get; set; }

        public bool isUseApprovalStatus { get; set; }

        public bool isShowManageButton { get; set; }

        public bool isShowInvoiceButton { get; set; }

        public bool isShowPayButton { get; set; }

        public bool isPublicPass { get; set; }

        public string lastUpdate { get; set; }

        public string updateBy { get; set; }

        public string rejectReason { get; set; }

        public string responseDate { get; set; }

        public string responseBy { get; set; }

        public bool isAllowOnlinePayment { get; set; }

        public string parkingBayName { get; set; }

        /// <summary>
        /// isSelectedReasonOption and seasonPassPaymentOption are plain values with no link to the
        /// other fields inside this class.
        /// </summary>
        public bool isSelectedReasonOption { get; set; }
        public int seasonPassPaymentOption { get; set; }
        public bool isZeroFee { get; set; }

        public Color statusColor { get; set; }
        public string statusText { get; set; }
        public string titleLabel { get; set; }
        public string detailLabel { get; set; }
    }

    /// <summary>
    /// Aggregates the detail sections of one pass. The constructor creates none of them, so each
    /// section reference is null until it is assigned.
    /// </summary>
    public class SeasonPassInfo
    {
        public PassApprovalDetails approvalDetails { get; set; }

        public string currencySymbol { get; set; }

        public PassDetails seasonPassDetails { get; set; }

        public PassParkingDetails parkingDetails { get; set; }

        public PassPaymentDetails paymentDetails { get; set; }

        public UserGroupSetting userGroupSetting { get; set; }

        public bool isAllowExportInvoiceReceipt { get; set; }

        public SeasonPassInfo() { }
    }

    /// <summary>
    /// effectiveDate and lastUpdate are strings here, while the related date fields in PassDetails
    /// and UserGroupSetting are DateTime?.
    /// </summary>
    public class PassApprovalDetails
    {
        public string effectiveDate { get; set; }
        public string lastUpdate { get; set; }
        public string parkingRateName { get; set; }
        public int status { get; set; }

        public PassApprovalDetails() { }
    }

    public class UpdatePaymentStatusResponse
    {
        public int approvalStatus { get; set; }

        public bool isSuccess { get; set; }

        public UpdatePaymentStatusResponse() { }
    }

    /// <summary>
    /// Fee breakdown for a single pass, with amounts held as double. discount and discountTax are
    /// nullable, which lets "no discount" (null) differ from a zero discount.
    /// </summary>
    public class PassDetails
    {
        public bool isIndividual { get; set; }

        public int contractCycle { get; set; }

        public double deposit { get; set; }

        public double contractFee { get; set; }

        public double advancedContractFee { get; set; }

        public double adminFee { get; set; }

        public double tax { get; set; }

        public double advancedTax { get; set; }

        public double lostPassCompound { get; set; }

        public int lostPassSettingId { get; set; }

        /// <summary>
        /// A list of ints that stays null until assigned, so a reader has to check it before
        /// iterating.
        /// </summary>
        public List<int> effectiveOn { get; set; }

        public int parkingBayType { get; set; }

        /// <summary>
        /// expiryDate and issueDate are nullable, so a pass without these dates is allowed.
        /// </summary>
        public DateTime? expiryDate { get; set; }

        public double miscellaneousFee { get; set; }

        public double miscellaneousTaxFee { get; set; }

        public double advancedMiscellaneousFee { get; set; }

        public double advancedMiscellaneousTaxFee { get; set; }

        public double seasonCardFee { get; set; }

        public double adminTaxFee { get; set; }

        public double? discount { get; set; }

        public string discountDesc { get; set; }

        public double? discountTax { get; set; }

        public DateTime? issueDate { get; set; }

        public bool isShow { get; set; }

        public PassDetails() { }
    }

    /// <summary>
    /// Carries both the id and the display name for each level of the location, building, floor and
    /// lot hierarchy. userGroupId is nullable, unlike the other ids.
    /// </summary>
    public class PassParkingDetails
    {
        public int companyId { get; set; }

        public int? userGroupId { get; set; }

        public string userGroupName { get; set; }

        public int locationId { get; set; }

        public string parkingLocation { get; set; }

        public int buildingId { get; set; }

        public string parkingBuilding { get; set; }

        /// <summary>
        /// The time zone is kept as a string on the parking details rather than on each date.
        /// </summary>
        public string timeZone { get; set; }

        public int floorId { get; set; }

        public string parkingFloors { get; set; }
        
        public int lotId { get; set; }

        public string parkingLots { get; set; }

        public PassParkingDetails() { }
    }

    /// <summary>
    /// Quantity-scaled totals for a purchase. taxPercentage is an int, so only whole percentages
    /// fit. totalDiscount is nullable, but totalDiscountTax is a plain double that defaults to 0.
    /// </summary>
    public class PassPaymentDetails
    {
        public int parkingRateId { get; set; }

        public int parkingRateSettingId { get; set; }

        public int quantity { get; set; }

        public double totalDeposit { get; set; }

        public double totalAdminFee { get; set; }

        public double totalAdminTaxFee { get; set; }

        public double totalContractFee { get; set; }

        public double totalTax { get; set; }

        public int applyTax { get; set; }

        public string taxId { get; set; }

        public int taxPercentage { get; set; }

        public double totalBeforeTax { get; set; }

        public double totalAfterTax { get; set; }

        public double totalMiscellaneousFee { get; set; }

        public double totalMiscellaneousTaxFee { get; set; }

        public double totalSeasonCardFee { get; set; }

        public bool isAddOnPurchase { get; set; }

        public double? totalDiscount { get; set; }

        public double totalDiscountTax { get; set; }

        public bool isShow { get; set; }

        public PassPaymentDetails() { }
    }

    /// <summary>
    /// Billing cycle settings for a user group. Every lifecycle date and status is nullable, so a
    /// record can carry any subset of them.
    /// </summary>
    public class UserGroupSetting
    {
        public int id { get; set; }

        public int companyId { get; set; }

        public int? userGroupId { get; set; }

        public int advancedPaymentCycle { get; set; }

        public DateTime? purchaseDate { get; set; }

        public DateTime? issuanceDate { get; set; }

        public DateTime? expiryDate { get; set; }

        public DateTime? renewDate { get; set; }

        public int? status { get; set; }

        public DateTime? approveDate { get; set; }

        public int? approveBy { get; set; }

        public DateTime? toleranceDate { get; set; }

        public DateTime? overdueDate { get; set; }

        public DateTime? noticeDate { get; set; }

        public DateTime? lastReminderDate { get; set; }

        /// <summary>
        /// References a company object whose type is not defined in this file.
        /// </summary>
        public rBillParkingOperatorCompany company { get; set; }

        public UserGroupSetting() { }
    }

    /// <summary>
    /// Groups several SinglePassObj entries under one approval and one location, building, floor
    /// and lot. seasonPasses is null until assigned.
    /// </summary>
    public class GroupPassObj
    {
        public int approvalId { get; set; }
        public int companyId { get; set; }
        public int userGroupId { get; set; }
        public int locationId { get; set; }
        public int buildingId { get; set; }
        public int floorId { get; set; }
        public int lotId { get; set; }
        public List<SinglePassObj> seasonPasses { get; set; }

        public GroupPassObj() { }
    }

    /// <summary>
    /// A single pass inside a group. usedBy and usedByApprovalId are nullable, which lets an
    /// unassigned pass be represented with both as null.
    /// </summary>
    public class SinglePassObj
    {
        public int seasonPassId { get; set; }
        /// <summary>
        /// startDate and endDate are strings, so any date parsing is left to the reader.
        /// </summary>
        public string startDate { get; set; }
        public string endDate { get; set; }
        public int status { get; set; }
        public int? usedBy { get; set; }
        public int? usedByApprovalId { get; set; }
        public string usedByName { get; set; }
        public string usedByPhone { get; set; }
        public string parkingBayName { get; set; }
        public string accessCardNumber { get; set; }

        public SinglePassObj() { }
    }

    /// <summary>
    /// Request body that pairs the pass ids to renew with the URL the payment gateway redirects to.
    /// </summary>
    public class RenewalRequestObj
    {
        public List<int> seasonPassIds { get; set; }
        public string paymentGatewayRedirectURL { get; set; }

        public RenewalRequestObj() { }
    }

    /// <summary>
    /// Same redirect field as RenewalRequestObj, but the renewal target is a whole group object
    /// instead of a list of ids.
    /// </summary>
    public class GroupBillRenewalRequestObj
    {
        public rBillCompanyGroup seasonPassGroup { get; set; }
        public string paymentGatewayRedirectURL { get; set; }

        public GroupBillRenewalRequestObj() { }
    }

    /// <summary>
    /// Request for recording a payment made offline. invoiceType, offlinePaymentMode and
    /// paymentMethod are integer codes, and itemAttachment may be null.
    /// </summary>
    public class OfflinePaymentRequestObj
    {
        public int invoiceId { get; set; }

        public int invoiceType { get; set; }

        public int offlinePaymentMode { get; set; }

        public int paymentMethod { get; set; }

        public OfflinePaymentRequestAttachmentObj itemAttachment { get; set; }

        public OfflinePaymentRequestObj() { }
    }

    public class OfflinePaymentRequestAttachmentObj
    {
        public int userId { get; set; }

        public int companyId { get; set; }

        public string fileName { get; set; }

        /// <summary>
        /// File content is carried as a string next to its file name rather than as a byte array.
        /// </summary>
        public string data { get; set; }

        public OfflinePaymentRequestAttachmentObj() { }
    }

    /// <summary>
    /// Asks about several plate numbers at once for one parking lot and one season pass.
    /// </summary>
    public class CheckDuplicatePlateCarObj
    {
        public int parkingLotId { get; set; }

        public List<string> vehicleNos { get; set; }

        public int seasonPassId { get; set; }

        public CheckDuplicatePlateCarObj() { }
    }

    /*eInvoice */
    public class SPUserEInvoiceReqSetting
    {
        /// <summary>
        /// Enable flag held as an int, whereas ParkingReceiptObj has both an int and a bool for
        /// e-invoice enablement.
        /// </summary>
        public int isEInvoiceEnable { get; set; }

        public int module { get; set; }

        public string eInvoiceConsentDate { get; set; }

        public List<string> operatorListing { get; set; }

        public SPUserEInvoiceReqSetting() { }
    }

    /// <summary>
    /// A terms and conditions record whose text lives in contents, one TermConditionContentObj per
    /// entry, each carrying a languageCode.
    /// </summary>
    public class TermConditionObj
    {
        public int id { get; set; }

        public string name { get; set; }

        public string description { get; set; }

        public int lastUpdateBy { get; set; }

        public string lastUpdate { get; set; }

        public List<TermConditionContentObj> contents { get; set; }

        /// <summary>
        /// termConditionInUsed is an int flag, not a bool.
        /// </summary>
        public int termConditionInUsed { get; set; }

        public string updateByName { get; set; }

        public TermConditionObj() { }
    }

    public class TermConditionContentObj
    {
        public int id { get; set; }

        public int tandCid { get; set; }

        public string languageCode { get; set; }

        public string content { get; set; }

        public TermConditionContentObj() { }
    }

    /* Nested Segment */
    public class NsParkingDetail
    {
        /// <summary>
        /// Both lists are null until assigned, and nothing in this class links an NsParkingObj to
        /// an entry of channel.
        /// </summary>
        public List<NsParkingObj> nestedParking { get; set; }

        public List<ChannelObj> channel { get; set; }

        public NsParkingDetail() { }
    }

    public class NsParkingObj
    {
        /// <summary>
        /// sequence orders the nested parking segments. Nothing here sorts or checks it.
        /// </summary>
        public int sequence { get; set; }

        public int channelId { get; set; }

        public int chargeParkingRateId { get; set; }

        public NsParkingObj() { }
    }

    /// <summary>
    /// Location and device identifiers parsed out of scanned QR text. All five values are set only
    /// by the constructor, though their setters stay public.
    /// </summary>
    public class ParkingQRObj
    {
        public int CompanyId { get; set; }

        public int BuildingId { get; set; }

        public int ParkingLotId { get; set; }

        public int DeviceSerialNo { get; set; }

        public string MacAddress { get; set; }

        /// <summary>
        /// Splits text on '_' and reads segments 1 to 5, ignoring segment 0 and any segments after
        /// 5. For example, "Q_12_3_45_678_AABB" gives CompanyId 12, BuildingId 3, ParkingLotId 45,
        /// DeviceSerialNo 678 and MacAddress "AABB". Fewer than six segments throws
        /// IndexOutOfRangeException. A non-numeric or empty id segment makes Convert.ToInt32 throw
        /// FormatException, and null text throws NullReferenceException.
        /// </summary>
        public ParkingQRObj(string text)
        {
            string[] data = text.Split('_');
            CompanyId = Convert.ToInt32(data[1]);
            BuildingId = Convert.ToInt32(data[2]);
            ParkingLotId = Convert.ToInt32(data[3]);
            DeviceSerialNo = Convert.ToInt32(data[4]);
            // MacAddress is only segment 5, so any '_' inside the trailing value moves the rest of
            // it into segments that are ignored.
            MacAddress = data[5];
        }
    }
	//Parking Calculate Payment
	public class PaymentReturnObj
	{
		/// <summary>
		/// Fee calculation result for a parking session. Times are strings, while estimateExitTime
		/// is a nullable DateTime.
		/// </summary>
		public string calculateTime { get; set; }
		public string inTime { get; set; }
		public string outTime { get; set; }
		/// <summary>
		/// Multiplied by 60 in SetupOutTimeData, because the duration formatter is given seconds.
		/// </summary>
		public int parkingDurationMinutes { get; set; } //in minutes
		public double totalPay { get; set; } //net parking fees
		public int taxType { get; set; }
		/// <summary>
		/// tax is nullable, while taxAmount is a plain double that defaults to 0.
		/// </summary>
		public double? tax { get; set; }
		public double taxAmount { get; set; } 
		public int promoType { get; set; }
		/// <summary>
		/// promoDeduction is nullable, which separates "no promotion applied" from a zero
		/// deduction.
		/// </summary>
		public double? promoDeduction { get; set; }
		public bool isFlatRate { get; set; }          
		public bool isHoliday { get; set; }
		public string holidayName { get; set; }
		public double netPay { get; set; }
		public DateTime? estimateExitTime { get; set; }

		//only use in local
		public string DisplayDuration { get; set; }
		/// <summary>
		/// The Display* strings stay null until SetupFeeData or SetupOutTimeData runs.
		/// </summary>
		public string DisplayFee { get; set; }
		public string DisplayTax { get; set; }
		public string DisplayTotal { get; set; } 
		public string DisplayDateOut { get; set; } 
		public string DisplayTimeOut { get; set; } 

		/// <summary>
		/// Fills three money strings and then the duration and exit strings, so one call prepares
		/// all six display fields. The format "{0:0.00}" always shows two decimals in the current
		/// culture. For example, with "RM" and totalPay 3.5 the result is "RM 3.50". A null symbol
		/// joins as empty text and gives " 3.50".
		/// </summary>
		public void SetupFeeData(string currencySymbol)
		{
			DisplayFee = currencySymbol + " " + string.Format("{0:0.00}", totalPay);
			DisplayTax = currencySymbol + " " + string.Format("{0:0.00}", taxAmount);
			DisplayTotal = currencySymbol + " " + string.Format("{0:0.00}", netPay);
			SetupOutTimeData();
		}

		/// <summary>
		/// Can be called on its own when only the duration and exit time need refreshing. For
		/// example, 90 minutes becomes 5400 seconds before formatting.
		/// </summary>
		public void SetupOutTimeData()
		{
			DisplayDuration = EvmeZa.General.TTDateTime.GetDurationString(parkingDurationMinutes * 60);
			// If outTime is null or empty, DisplayDateOut and DisplayTimeOut keep their earlier
			// values, which means null if they were never set. The duration string is updated
			// either way.
			if (!string.IsNullOrEmpty(outTime))
			{
				DisplayDateOut = EvmeZa.General.TTDateTime.getFullDate(outTime, false);
				DisplayTimeOut = EvmeZa.General.TTDateTime.getFullTime(outTime, false);
			}
		}

		/// <summary>
		/// Recomputed on every read from an exact double comparison, so 0.0 counts as free but a
		/// tiny leftover such as 0.001 does not.
		/// </summary>
		public bool IsFreeAccess { get { return netPay == 0; } }
	}	

	/// <summary>
	/// Result for a parking payment that already exists. promoDeduction is typed object, so a
	/// reader must check its runtime type before using it as a number.
	/// </summary>
	public class PaymentExistReturnObj
	{
		public int parkingEntriesId { get; set; }
		public string inTime { get; set; }     
		public string outTime { get; set; }    
		public int parkingDurationMinutes { get; set; }
		public int taxType { get; set; }
		public double netPay { get; set; }
		public double taxAmount { get; set; }
		public object promoDeduction { get; set; }
		public string paymentDate { get; set; }
		public int txnStatus { get; set; }
		public int parkingEntryStatus { get; set; }
		public int paymentMethod { get; set; }
		public int isManualCheckout { get; set; }
	}

    //Transaction Record
    public class TXEntryObj
    {
        public int id { get; set; }
        public string timeIn { get; set; }
        public string timeIn_Timezone { get; set; }
        public int entranceExitId { get; set; }
        public bool dst { get; set; }
        public string vehicleNo { get; set; }
        /// <summary>
        /// prevParkingEntriesId is nullable, so an entry may have no earlier entry linked to it.
        /// </summary>
        public int? prevParkingEntriesId { get; set; }
        public int companyId { get; set; }
        public int parkingLotId { get; set; }
        public int? userGroupBuildingId { get; set; }
        public int parkingRateId { get; set; }
        public int parkingEntryStatus { get; set; }
        public int parkingGroupType { get; set; }
        public int recordType { get; set; }
        /// <summary>
        /// isNestedParking is an int flag here and in TXExitObj.
        /// </summary>
        public int isNestedParking { get; set; }
        public int seasonPassId { get; set; }
        public string customerName { get; set; }
        public int parkingBayId { get; set; }
        public int holidayListId { get; set; }
        public bool isSynced { get; set; }
        public TxEntryType txEntryType { get; set; }

        public TXEntryObj() { }
    }

    /// <summary>
    /// Entry result holding only the created entry id and its time-in string. UserParkingData pairs
    /// it with lot data.
    /// </summary>
    public class TXEntryReturnObj
    {
        public int parkingEntriesId { get; set; }
        public string timeIn { get; set; }

        public TXEntryReturnObj() { }
    }

    /// <summary>
    /// Bundles the records of one parking session across two levels. entryLv1, entryLv2 and exitLv2
    /// are all TXEntryObj, while only exitLv1 is a TXExitObj. Any of them may be null.
    /// </summary>
    public class TXParkingObj
    {
        public TXEntryObj entryLv1 { get; set; }
        public TXEntryObj entryLv2 { get; set; }
        public TXEntryObj exitLv2 { get; set; }
        public TXExitObj exitLv1 { get; set; }
        public int entryID { get; set; }
        public bool isSeasonPass { get; set; }

        public TXParkingObj() { }
    }

    /// <summary>
    /// An exit record. It carries the season pass duration in seconds and, through
    /// nestedParkingPaymentInfo, the nested parking charge breakdown.
    /// </summary>
    public class TXExitObj
    {
        public int id { get; set; }
        public string timeOut_Timezone { get; set; }
        public int entranceExitId { get; set; }
        public int seasonPassDurationSeconds { get; set; }
        public string timeOut { get; set; }
        public int companyId { get; set; }
        public int parkingLotId { get; set; }
        public int userGroupBuildingId { get; set; }
        public int parkingRateId { get; set; }
        public int parkingEntryStatus { get; set; }
        public int parkingGroupType { get; set; }
        public int userId { get; set; }
        public int seasonPassId { get; set; }
        public int isNestedParking { get; set; }
        public int isManualCheckout { get; set; }
        public string vehicleNo { get; set; }
        public bool dst { get; set; }
        /// <summary>
        /// Null unless a caller attaches the nested payment result.
        /// </summary>
        public rTxNestedPayment nestedParkingPaymentInfo { get; set; }
        public bool isSynced { get; set; }

        public TXExitObj() { }
    }

    /* Payment Gateway */
    public class TransactionPaymentRequestObj
    {
        public int id { get; set; }

        public int total { get; set; }

        public int discount { get; set; }

        public int status { get; set; }

        public int duration { get; set; }

        public string paymentDate { get; set; }

        public string paymentMethod { get; set; }

        public string paymentReference { get; set; }

        public string promoCode { get; set; }

        public List<TransactionParkingEntryDetailObj> parkingEntryDetail { get; set; }

        public TransactionPaymentRequestObj() { }
    }

    /// <summary>
    /// One described line in parkingEntryDetail, with an int amount.
    /// </summary>
    public class TransactionParkingEntryDetailObj
    {
        public string description { get; set; }

        public int amount { get; set; }

        public TransactionParkingEntryDetailObj() { }
    }

    /* Nested Parking */

    public class TxNestedPaymentObj
    {
        public int seasonPassId { get; set; }
        public int parkingEntriesId { get; set; }
        public int parkingRateId { get; set; }
        public int userGroupBuildingId { get; set; }
        public int parkingLotId { get; set; }
        public int holidayListId { get; set; }
        public string timeZone { get; set; }

        public TxDriveInOutRecord driveIn { get; set; }
        public TxDriveInOutRecord driveOut { get; set; }

        public TxNestedPaymentObj() { }
    }

    /// <summary>
    /// Times for one drive-in or drive-out step at a given entrance or exit.
    /// </summary>
    public class TxDriveInOutRecord
    {
        public int entranceExitId { get; set; }
        public string entryTime { get; set; }
        public string exitTime { get; set; }

        public TxDriveInOutRecord() { }
    }

    /// <summary>
    /// Nested parking charge result, with separate driveIn and driveOut payment parts plus overall
    /// tax and totals. tax is nullable, as in PaymentReturnObj.
    /// </summary>
    public class rTxNestedPayment
    {
        public bool enabledNestedParking { get; set; }
        public TxDriveInOutPayment driveIn { get; set; }
        public TxDriveInOutPayment driveOut { get; set; }
        public string calculateTime { get; set; }
        public bool isHoliday { get; set; }
        public string holidayName { get; set; }
        public int taxType { get; set; }
        public double? tax { get; set; }
        public double taxAmount { get; set; }
        public double totalPay { get; set; }
        public double netPay { get; set; }

        public rTxNestedPayment() { }
    }

    /// <summary>
    /// Charge breakdown for one drive-in or drive-out step, including the duration, charge type and
    /// rate id, and a fixed amount.
    /// </summary>
    public class TxDriveInOutPayment
    {
        public string entryExitTime { get; set; }
        public double total { get; set; }
        public double amount { get; set; }
        public double taxAmount { get; set; }
        public int taxType { get; set; }
        public int durations { get; set; }
        public int chargesType { get; set; }
        public int chargeRateId { get; set; }
        public double chargesFixAmount { get; set; }
        public int entranceExitId { get; set; }

        public TxDriveInOutPayment() { }
    }

    /// <summary>
    /// Pairs lot data with an entry result. It has no parameterless constructor, so both parts must
    /// be passed in.
    /// </summary>
    public class UserParkingData
    {
        public ParkingLotReturnObj parkingData { get; set; }
        public TXEntryReturnObj parkingInfo { get; set; }

        /// <summary>
        /// Stores both arguments as given, without null checks.
        /// </summary>
        public UserParkingData(ParkingLotReturnObj parkingData, TXEntryReturnObj parkingInfo)
        {
            this.parkingData = parkingData;
            this.parkingInfo = parkingInfo;
        }
    }

    /// <summary>
    /// Receipt row for binding in the UI. Although it derives from ObservableObject, these
    /// auto-properties raise no PropertyChanged of their own, so values changed after binding are
    /// not pushed to the view by this class.
    /// </summary>
    public class ParkingReceiptObj : Xamarin.CommunityToolkit.ObjectModel.ObservableObject
    {
        public int id { get; set; }
        public int receiptType { get; set; }
        public string timeZone { get; set; }
        public string invoiceNo { get; set; }
        public int? receiverId { get; set; }
        public string documentId { get; set; }
        public int? eInvoiceStatus { get; set; }
        /// <summary>
        /// isEInvoiceEnable (int) and isEInvoiceEnabled (bool) are separate fields, and nothing in
        /// this class keeps them in step.
        /// </summary>
        public int isEInvoiceEnable { get; set; }
        /// <summary>
        /// Nullable, so a receipt may carry no limit on the number of days for an e-invoice
        /// request.
        /// </summary>
        public int? eInvoiceRequestMaxDays { get; set; }
        //UI Binding
        public string currencySymbol { get; set; }
        public string companyName { get; set; }
        public string paymentDate { get; set; }
        public string timeIn { get; set; }
        public string timeOut { get; set; }
        public double total { get; set; }
        public int status { get; set; }
        public string buildingName { get; set; }
        public string buildingLogo { get; set; }
        public bool isAllowRequestEInvoice { get; set; }
        public bool isAllowDownloadReceipt { get; set; }
        public string parkingDesc { get; set; }
        public string entryTime { get; set; }
        public string paidDate { get; set; }
        public bool isEInvoiceEnabled { get; set; }
        public bool isEInvoiceRequested { get; set; }
        public bool isNeedShowEInvoiceBtn { get; set; }
        /// <summary>
        /// invoiceImg and RequestInvoiceCommand are Xamarin.Forms types assigned by callers for
        /// binding, and they are null until then.
        /// </summary>
        public ImageSource invoiceImg { get; set; }
        public Command RequestInvoiceCommand { get; set; }
        public bool isValidatedEInvoiceRequest { get; set; }
        /// <summary>
        /// isValidatedEInvoiceRequest, isEInvoiceRequestInvalid and isEInvoiceRequestCancelled are
        /// independent bools with nothing here keeping them exclusive.
        /// </summary>
        public bool isEInvoiceRequestInvalid { get; set; }
        public bool isEInvoiceRequestCancelled { get; set; }
    }
}
