/*
 * Season passes on sale and how they are bought: a public pass of a location with its lots and
 * floors, a company's location-building-lot-rate tree, the price tiers, and the purchase
 * selection the summary page prices and confirms.
 */
using System.Collections.Generic;
using Xamarin.CommunityToolkit.ObjectModel;

namespace EvmeZa.Object
{
    /// <summary>
    /// One pass a location sells.
    /// </summary>
    public class SPassLocationPassObj
    {
        public int id { get; set; }
        public string name { get; set; }
        public int? tAndCId { get; set; }
        public int? applicationFormId { get; set; }
        public List<ChargeTier> chargeTiers { get; set; }
        public List<SPassLotSetting> settings { get; set; }
    }

    /// <summary>
    /// A lot the pass covers. floorId is set when the pass is tied to one floor; otherwise the
    /// buyer picks one of floors.
    /// </summary>
    public class SPassLotSetting
    {
        public int lotId { get; set; }
        public string lotName { get; set; }
        public bool isPublic { get; set; }
        public int? floorId { get; set; }
        public List<ParkingFloor> floors { get; set; }
    }

    public class ParkingFloor
    {
        public int id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Bays still free for this pass on the floor.
        /// </summary>
        public int leftSpace { get; set; }
    }

    /// <summary>
    /// Price of one pass when buying between quantityStart and quantityEnd passes.
    /// </summary>
    public class ChargeTier
    {
        public int quantityStart { get; set; }
        public int quantityEnd { get; set; }
        public double price { get; set; }
    }

    /// <summary>
    /// What the user's company offers: its locations, and how many passes it may still buy.
    /// </summary>
    public class SPassCompany
    {
        public int companyId { get; set; }
        public int workingCompanyId { get; set; }
        public string workingCompanyName { get; set; }
        public bool isAdmin { get; set; }
        public bool isDonePurchasedIndividual { get; set; }
        public int availablePass { get; set; }
        public int maxAdvancedPaymentCycle { get; set; }
        public int advancedPaymentCycle { get; set; }
        public List<CompanyLocation> locations { get; set; }
    }

    // The company tree is drilled down in one list, each level showing its name.
    public class CompanyLocation
    {
        public int id { get; set; }
        public string name { get; set; }
        public List<CompanyBuilding> buildings { get; set; }
    }

    public class CompanyBuilding
    {
        public int id { get; set; }
        public string name { get; set; }
        public List<CompanyLot> lots { get; set; }
    }

    public class CompanyLot
    {
        public int id { get; set; }
        public string name { get; set; }
        public List<CompanyRate> rates { get; set; }
    }

    /// <summary>
    /// A pass (parking rate) of a company lot.
    /// </summary>
    public class CompanyRate
    {
        public int id { get; set; }
        public string name { get; set; }
        public int? tAndCId { get; set; }
        public int? applicationFormId { get; set; }
        public List<ChargeTier> chargeTiers { get; set; }
        public List<ParkingFloor> floors { get; set; }
    }

    /// <summary>
    /// The pass being bought, sent to be priced. userGroupId is null for a public pass. The
    /// advance payment cycle is picked on the summary page while shown, so it notifies.
    /// </summary>
    public class PurchaseInvoicePOSTObj : ObservableObject
    {
        public bool isIndividual { get; set; }
        public int? userGroupId { get; set; }
        public int locationId { get; set; }
        public int buildingId { get; set; }
        public int floorId { get; set; }
        public int lotId { get; set; }
        public int parkingRateId { get; set; }
        public int Quantity { get; set; }

        int _AdvancedPaymentCycle;
        public int AdvancedPaymentCycle
        {
            get => _AdvancedPaymentCycle;
            set => SetProperty(ref _AdvancedPaymentCycle, value);
        }
    }
}
