/*
 * A car park lot the user's season pass opens by Bluetooth gate: the lot, its building, the pass,
 * the pass's effective days and the lot's channels with their gates. The entrance and exit lists
 * and the pass summary are filled in by the pages the first time they need them and then kept on
 * the object.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace EvmeZa.Object
{
    public class SPassLotGateData
    {
        public int parkingLotId { get; set; }
        public string parkingLotName { get; set; }
        public SPassBuilding building { get; set; }
        public SPassUserSeasonPass userSeasonPass { get; set; }
        /// <summary>
        /// Null when the pass has no day restriction.
        /// </summary>
        public SPassRateSetting passRateSetting { get; set; }
        public List<ChannelObj> channels { get; set; }

        //only use in local
        public List<EntranceExitObj> entrances { get; set; }
        public List<EntranceExitObj> exits { get; set; }
        public GatePassInfo gatePassInfo { get; set; }
    }

    public class SPassLotGateList : List<SPassLotGateData>
    {
        public SPassLotGateList() { }

        public SPassLotGateList(IEnumerable<SPassLotGateData> collection) : base(collection) { }
    }

    public class SPassBuilding
    {
        public string buildingName { get; set; }
        public List<SPassParkingLot> parkingLot { get; set; }

        /// <summary>
        /// The lot of parkingLot being entered, picked by the page (only use in local).
        /// </summary>
        public SPassParkingLot currentParkingLot { get; set; }
    }

    public class SPassParkingLot
    {
        public int parkingLotId { get; set; }
        public List<NsParkingObj> nestedParking { get; set; }
    }

    public class SPassUserSeasonPass
    {
        public int seasonPassId { get; set; }
        /// <summary>
        /// 0 when the operator turned off Bluetooth access for this pass.
        /// </summary>
        public int isBleAccess { get; set; }
        public string parkingRateName { get; set; }
        /// <summary>
        /// UTC date string.
        /// </summary>
        public string expiredDate { get; set; }
    }

    public class SPassRateSetting
    {
        /// <summary>
        /// Comma-separated days the pass is valid: "0" Sunday to "6" Saturday, "7" public holidays.
        /// </summary>
        public string effectiveOn { get; set; }
    }

    /// <summary>
    /// The pass summary a gate page shows. language records the app language the dates were
    /// formatted in, so a page reformats them after a language change. A day colour stays gray
    /// unless the page marks the day as effective.
    /// </summary>
    public class GatePassInfo
    {
        public string language { get; set; }
        public string buildingName { get; set; }
        public string passName { get; set; }
        public string expiredDate { get; set; }
        public string passExpiredDate { get; set; }
        public Color cSun { get; set; } = Color.LightGray;
        public Color cMon { get; set; } = Color.LightGray;
        public Color cTue { get; set; } = Color.LightGray;
        public Color cWed { get; set; } = Color.LightGray;
        public Color cThu { get; set; } = Color.LightGray;
        public Color cFri { get; set; } = Color.LightGray;
        public Color cSat { get; set; } = Color.LightGray;
        public bool hasHoliday { get; set; }
    }

    /// <summary>
    /// The lot, pass and channel an entry is made through.
    /// </summary>
    public class SelectedParkingData
    {
        public SPassBuilding ParkingBuilding { get; set; }
        public SPassUserSeasonPass UserSeasonPass { get; set; }
        public List<ChannelObj> AllNestedChannel { get; set; }
        public ChannelObj sChannel { get; set; }
        /// <summary>
        /// Set only when the entry goes into a nested segment.
        /// </summary>
        public NsParkingObj NestedParking { get; set; }
    }

    public class SelectedParkingDataWithStatus
    {
        public ParkingLotErrorStatus Status { get; set; }
        public SelectedParkingData LotReturnObj { get; set; }
    }
}
