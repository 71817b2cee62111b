/*
 * Shapes building lookup data. The offset return gives an id, a name and a company, while
 * BuildingReturnObj adds location, file links, public access and parking lots. Only replacing
 * parkingLots notifies bindings; adding to or removing from the existing list does not.
 */
using System;
using Xamarin.CommunityToolkit.ObjectModel;

namespace EvmeZa.Object
{
    public class BuildingOffsetReturnObj
    {
        public BuildingCompanyObj company { get; set; }
        public int id { get; set; }
        public string name { get; set; }
    }

    public class BuildingCompanyObj
    {
        public int id { get; set; }
        public string name { get; set; }
    }

    public class BuildingReturnObj : ObservableObject
    {
        public BuildingCompanyObj company { get; set; }
        public int id { get; set; }
        public string name { get; set; }
        public string longitude { get; set; }
        public string latitude { get; set; }
        public string parkingRateFileURL { get; set; }
        public string logoFileURL { get; set; }
        public bool isOpenForPublic { get; set; }

        private System.Collections.Generic.List<BuildingParkingLotObj> _parkingLots;
        public System.Collections.Generic.List<BuildingParkingLotObj> parkingLots
        {
            get => _parkingLots;
            set => SetProperty(ref _parkingLots, value);
        }
    }

    //User Only
    public class BuildingParkingLotObj
    {
        public int buildingId { get; set; }
        public int id { get; set; }
        public string zoneName { get; set; }
        public double totalCasualParkingSpace { get; set; }
        public double currentConsumptionSpace { get; set; }

        /// <summary>
        /// Built on each read; for example, zone "B1" with 12 of 50 spaces used gives "B1 - 12/50".
        /// The doubles format with the current culture, so fractions also show.
        /// </summary>
        public string parkingSpaceStr => $"{zoneName} - {currentConsumptionSpace}/{totalCasualParkingSpace}";
    }

    /// <summary>
    /// Pairs a building with its company for a parking space query.
    /// </summary>
    public class BuildingParkingSpaceInfoRequestModel
    {
        public int buildingId { get; set; }
        public int companyId { get; set; }
    }
}
