/*
 * Holds parking history data. ParkingRecordsReturnValue is one list row with times, rate type,
 * location and selection state. ParkingRecordsDetailReturnValue is the full record of one session
 * with amounts, payment method and status. Rate type drives row behaviour: type 1 counts as public
 * and shows its checkbox at full opacity, and any other value dims it.
 */
using System;
using Xamarin.CommunityToolkit.ObjectModel;

namespace EvmeZa.Object
{
    public class ParkingRecordsReturnValue : ObservableObject
    {
        //WAS UC.PARKING_RECORD.PARK_ID
        public int id { get; set; }
        //WAS UC.PARKING_RECORD.START_TIME
        public string timeIn { get; set; }
        //WAS UC.PARKING_RECORD.END_TIME
        public string timeOut { get; set; }
        //SAVED for easier handling of accurate date : WAS DERIVED - historyFragment.java line 311
        public string timeInDisplayStr { get; set; }
        //SAVED for easier handling of accurate date : WAS DERIVED - historyFragment.java line 311
        public string timeOutDisplayStr { get; set; }
        //SAVED for easier handling of image : WAS DERIVED 
        //UC.PARKING_RECORD.PARKING_RATE_TYPE == 2 => historyPrivateBuilding.xml, TYPE == 1 => historyPublicBuilding.xml
        public int parkingRateType { get; set; }
        /// <summary>
        /// Icon path set when the row is built; like the other plain properties, it does not notify
        /// the view if changed later.
        /// </summary>
        public string historyIcon { get; set; }
        //SAVED FOR SAKE OF MULTILINGUAL (PHRASE) ISSUE
        public bool isPublicRecord => parkingRateType == 1;
        /// <summary>
        /// Uses the same rule as isPublicRecord; for example, type 2 gives 0.4, and any other
        /// value, including 0, also gives 0.4, so only public records look selectable.
        /// </summary>
        public double CheckboxOpacity => parkingRateType == 1 ? 1 : 0.4;
        public int parkingLotId { get; set; }
        public int buildingId { get; set; }
        public string buildingName { get; set; }

        /// <summary>
        /// Public backing fields: writing _isEditMode or _isChecked directly raises no change
        /// notification, so bound checkboxes only update through the properties.
        /// </summary>
        public bool _isEditMode = false;
        public bool isEditMode
        {
            get => _isEditMode;
            set => SetProperty(ref _isEditMode, value);
        }
        public bool _isChecked;
        public bool isChecked
        {
            get => _isChecked;
            set => SetProperty(ref _isChecked, value);
        }
    }

    /// <summary>
    /// Detail record for one session. Money values are mixed: total and discount are doubles,
    /// taxAmount is a string, and currency is a separate string, so showing an amount means joining
    /// them. duration is a double and paymentMethod an int code.
    /// </summary>
    public class ParkingRecordsDetailReturnValue
    {
        //PARK_ID
        public int id { get; set; }
        //CON.BUILDING
        public string buildingName { get; set; }
        //NEW ADDED FIELD
        public string companyName { get; set; }
        //NEW ADDED FIELD
        public string companyAddress { get; set; }
        //PARKING_LOT
        public int parkingLotId { get; set; }
        //ZONE
        public string parkingLotName { get; set; }
        //ID
        public string entranceDeviceName { get; set; }
        //START TIME
        public string timeIn { get; set; }
        //MODEL
        public string exitDeviceName { get; set; }
        //END TIME
        public string timeOut { get; set; }
        //IN == {1:00:10:25}
        public double duration { get; set; }
        //CONCAT => CONCAT.CURRENCY_SIGN + UC.PARKING_RECORD.TOTAL_AMOUNT
        public string currency { get; set; }
        //(NOT AVAILABLE) Data has been minus out and return
        public double total { get; set; }
        //CONCAT => CONCAT.CURRENCY_SIGN + UC.PARKING_RECORD.DISCOUNT
        public double discount { get; set; }
        //CONCAT => CON.CURRENCY_SIGN + UC.PARKING_RECORD.VAT_AMOUNT
        public string taxAmount { get; set; }
        //(LATER CONCAT {DATE} [{TIME}] / Payment at {DATE} [{TIME}] / Payment completed at {DATE} [{TIME}]
        public string paymentDate { get; set; }
        //NEW ADDED FIELD
        //1 = CASH
        //2 = CREDIT
        //3 = Smart e-Wallet
        //4 = Touch 'n Go
        //5 = Boost
        public int paymentMethod { get; set; }
        //SAVED CARD_NUMBER
        public string cardNumber { get; set; }
        //NEW ADDED FIELD
        public int parkingRateType { get; set; }
        //NEW ADDED FIELD
        public int parkingEntryStatus { get; set; }
    }
}
