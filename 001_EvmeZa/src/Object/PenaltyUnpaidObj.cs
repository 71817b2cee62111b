/*
 * Unpaid penalties as the server lists them, and the request and reply that turn a selection of
 * them into one penalty invoice. Selection, enabling and edit mode change while the rows are on
 * screen, so they notify.
 */
using System.Collections.Generic;
using Xamarin.CommunityToolkit.ObjectModel;

namespace EvmeZa.Object
{
    public class PenaltyUnpaidObj : ObservableObject
    {
        public int id { get; set; }
        public int parkingLotId { get; set; }
        /// <summary>
        /// True when the user can pay this penalty as a company group admin.
        /// </summary>
        public bool isAdmin { get; set; }
        /// <summary>
        /// The user the penalty was charged to.
        /// </summary>
        public int usedBy { get; set; }
        public string taxId { get; set; }
        public int taxPercentage { get; set; }
        public bool IsAllowPayment { get; set; }
        public string operatorCompanyName { get; set; }
        public string operatorCompanyAddress { get; set; }
        public string locationName { get; set; }
        public string buildingName { get; set; }
        public string billTo { get; set; }
        public string description { get; set; }
        public string currencySymbol { get; set; }
        public double amount { get; set; }

        public string DisplayPenalty => currencySymbol + " " + string.Format("{0:0.00}", amount);
        public string DisplayDescription => string.IsNullOrEmpty(description) ? "-" : description;

        bool _IsSelected;
        public bool IsSelected
        {
            get => _IsSelected;
            set => SetProperty(ref _IsSelected, value);
        }

        bool _IsEnable;
        public bool IsEnable
        {
            get => _IsEnable;
            set => SetProperty(ref _IsEnable, value);
        }

        bool _IsEditMode;
        public bool IsEditMode
        {
            get => _IsEditMode;
            set => SetProperty(ref _IsEditMode, value);
        }
    }

    public class CreatePenaltyInvoiceRequestObj
    {
        public List<int> penaltyIds { get; set; }
        public string currencySymbol { get; set; }
        public string taxId { get; set; }
        public int taxPercentage { get; set; }
        /// <summary>
        /// A PenaltyInvoiceType value.
        /// </summary>
        public int penaltyInvoiceType { get; set; }
        /// <summary>
        /// A PenaltyInvoiceRecordChannel value.
        /// </summary>
        public int recordChannel { get; set; }
    }

    public class CreatePenaltyInvoiceRespondObj
    {
        public int id { get; set; }
    }
}
