/*
 * Enums for the page header buttons and for season pass, invoice, approval, parking lot error,
 * vehicle, card, form field and entry or exit concepts. Most members carry explicit numbers, so
 * their integer values, not their order, decide what a cast or comparison means. Reordering
 * members changes nothing, but renumbering one changes what stored or received values mean.
 */
using System;

namespace EvmeZa
{
/// <summary>
/// Declared in the root namespace EvmeZa, so every file of the app can use it without a using
/// directive and XAML can name it through clr-namespace:EvmeZa.
/// </summary>
public enum HeaderButtonEnum
{
    None = 0,
    MenuIcon = 1,
    BackIcon = 2,
    CloseIcon = 3,
    TickIcon = 4,
    PostIcon = 5,
    SearchIcon = 6,
    AddIcon = 7,
    FilterIcon = 8,
    EditIcon = 9,
    DownloadIcon = 10,
    ListIcon = 11,
    MapIcon = 12,
    GateIcon = 13,
    InfoIcon = 14,
    BlockIcon = 15,
    TipsIcon = 16,
    GrayBackIcon = 17,
    AddBtn = 18,
    EditBtn = 19,
    CancelImg = 20,
    DoneLbl = 21,
    EditLblCancel = 22
}
}

namespace EvmeZa.Object
{
    public enum AppModuleCode
    {
        seasonPass = 101
    }

    public enum EnumSpassAction
    {
        PurchasePass = 0,
        PurchaseGroupPass = 1,
        JoinCompany = 2
    }

    public enum EnumInvoiceType
    {
        PurchaseSeasonPass = 0,
        RenewSeasonPass = 1,
        ReportLostCard = 2,
        RenewSeasonPassGroup = 3
    }

    /// <summary>
    /// Duplicates EvmeZa.Model.ParkingRateType value for value. The two are distinct types and
    /// need a cast to convert between them.
    /// </summary>
    public enum ParkingRateType
    {
        EntryBasic = 1,
        SeasonPass = 2,
        ValetParking = 3
    }

    /// <summary>
    /// Values 0 to 5 line up with PassApprovalStatus, but 6 differs: here it is Expired, while
    /// there it is PartialTerminated and Expired is 8. The two enums match by value only from 0 to
    /// 5.
    /// </summary>
    public enum UsedSeasonPassStatus
    {
        Undefined = -1,
        Terminated = 0,
        Active = 1,
        PendingApprove = 2,
        Rejected = 3,
        PendingChangeCard = 4,
        PendingTerminate = 5,
        Expired = 6,
    }

    public enum PassApprovalStatus
    {
        All = -99,
        Inactive = 0,
        Active = 1,
        PendingApprove = 2,
        Rejected = 3,
        PendingChangeCard = 4,
        PendingTerminate = 5,
        PartialTerminated = 6,
        PendingPayment = 7,
        Expired = 8,
        PartialExpired = 9,
        userCancelled = 10
    }

    public enum SPModuleForEInvoice
    {
        Purchase = 1,
        Renew = 2,
    }

    public enum SPPaymentOption
    {
        OnlineOnly = 1,
        OnlineOrOffline = 2,
    }

    public enum EnumOfflineBillPaymentStatus
    {
        Complete = 0,
        PendingPaymentVerification = 1,
        Rejected = 2
    }

    public enum PassApprovalType
    {
        OldRecord = 0,
        JoinCompany = 1,
        PurchaseSeasonPass = 2,
        PurchaseIndividualSeasonPass = 3,
        OperatorInvite = 4,
        CompanyInvite = 5
    }

    public enum TerminateReasonOption
    {
        NoLongerWorkOrStayHere = 1,
        LessVisitToThisArea = 2,
        Other = 3
    }

    public enum ParkingLotErrorStatus
    {
        /// <summary>
        /// GPSoff is 1 and the next five members take 2 to 6 implicitly. 7 is unused, and
        /// SeasonPassInactive is 21 although it is listed before 10. Inserting a member inside the
        /// implicit run shifts every number after it up to FailedRetrieveData.
        /// </summary>
        none = -1,
        GPSoff = 1,
        invalidAccessTime,
        wrongEntrance,
        SeasonPassWrongLot,
        tooFar,
        FailedRetrieveData,
        SeasonPassExpired = 8,
        SeasonPassOnly = 9,
        SeasonPassInactive = 21,
        denied = 10,
        noLotData = 11,
        noParkingDetail = 12,
        noBuilding = 13,
        rateNotEffective = 14,
        InactiveRate = 15,
        noParkingRate = 16,
        noParkingChannel = 17,
        noNestedChannel = 18,
        noMatchChannel = 19,
        attemptDirectNested = 20
    }

    public enum VehicleType
    {
        Sedan = 1,
        MPV = 2,
        Hatchback = 3,
        SUV = 4,
        Crossover = 5,
        Coupe = 6,
        Convertible = 7
    }

    public enum CardType
    {
        TNG = 1, Visa = 2, Master = 3, MyDebit = 4
    }

    public enum FieldType
    {
        Text = 1,
        TextArea = 2,
        CheckBox = 3,
        Date = 4,
        DateTime = 5,
        Email = 6,
        Number = 7,
        PickList = 8,
        URL = 9,
        Label = 10,
        Attachment = 11,
        /// <summary>
        /// Plate at 20001 stands apart from the 1 to 11 run of general field kinds.
        /// </summary>
        Plate = 20001
    }

    public enum ApplicationFormSection
    {
        CompanyInformation = 1,
        HolderInformation = 2
    }

    /// <summary>
    /// These record numbers (0, 3, 4) differ from TxEntryType's 0, 1, 2 for steps with matching
    /// names, so converting between the two needs an explicit mapping, not a cast.
    /// </summary>
    public enum EntryExitRecordType
    {
        Level1Entry = 0,
        Level2Entry = 3,
        Level2Exit = 4,
    }

    public enum TxEntryType
    {
        EntryLv1 = 0,
        EntryLv2 = 1,
        ExitLv2 = 2,
    }
}
