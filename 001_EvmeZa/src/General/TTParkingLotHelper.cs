/*
 * The car park lots the user reaches by gate: the season-pass lots with their Bluetooth gates
 * (kept in memory and in Preferences, so the widget's process and an offline phone still have
 * them), the rules that say whether a pass opens its gates now, the lot data an entry by QR needs
 * with its access checks, and the gate list the unlock widget shows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;
using EvmeZa.Constant;
using EvmeZa.Object;

namespace EvmeZa.General
{
    public class TTParkingLotHelper
    {
        const string SPGateDataKey = "SP_GATE_PARKINGLOT_DATA";

        /// <summary>
        /// How near the building an entry by QR must be made when the server sets no radius.
        /// </summary>
        public const int DefaultParkingRadius = 500;

        public static TTParkingLotHelper Instance { get; } = new TTParkingLotHelper();

        SPassLotGateList spGateData;

        TTParkingLotHelper()
        {
        }

        #region Season-pass gates

        /// <summary>
        /// The season-pass lots, from memory unless forceRefresh or none is held; when the server
        /// cannot be reached the stored list is returned.
        /// </summary>
        public async Task<SPassLotGateList> GetSPGateParkingLotDataAsync(bool forceRefresh)
        {
            if (!forceRefresh && spGateData != null)
                return spGateData;

            HttpResponseObj response = await TTHttp.Instance.GET(TTHttpURL.urlGetSeasonPassGate, true).ConfigureAwait(false);
            if (response.Code == 0 && response.JsonData != null)
            {
                try
                {
                    spGateData = JsonConvert.DeserializeObject<SPassLotGateList>(response.JsonData.ToString()) ?? new SPassLotGateList();
                    Preferences.Set(SPGateDataKey, JsonConvert.SerializeObject(spGateData));
                    return spGateData;
                }
                catch (JsonException ex)
                {
                    Console.WriteLine("TTParkingLotHelper: gate data unreadable " + ex.Message);
                }
            }
            else if (response.Code == (int)HttpResultCode.NoRecordFound)
            {
                spGateData = new SPassLotGateList();
                Preferences.Set(SPGateDataKey, JsonConvert.SerializeObject(spGateData));
                return spGateData;
            }

            return spGateData ?? GetLocalSPGateParkingLotData();
        }

        /// <summary>
        /// The stored season-pass lots, empty when none is stored.
        /// </summary>
        public SPassLotGateList GetLocalSPGateParkingLotData()
        {
            string json = Preferences.Get(SPGateDataKey, null);
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    return JsonConvert.DeserializeObject<SPassLotGateList>(json) ?? new SPassLotGateList();
                }
                catch (JsonException)
                {
                }
            }
            return new SPassLotGateList();
        }

        public void ClearParkingLotData()
        {
            spGateData = null;
            Preferences.Remove(SPGateDataKey);
        }

        /// <summary>
        /// The lot of the parked car with the pass it entered by, to leave through its gates.
        /// </summary>
        public async Task<SPassLotGateData> GetSPGateExitData(SPassUserSeasonPass userSeasonPass, int parkingLotId, bool forceRefresh = false)
        {
            SPassLotGateList lots = await GetSPGateParkingLotDataAsync(forceRefresh).ConfigureAwait(false);
            return lots?.FirstOrDefault(x => x.parkingLotId == parkingLotId
                && (userSeasonPass == null || x.userSeasonPass?.seasonPassId == userSeasonPass.seasonPassId));
        }

        /// <summary>
        /// True when some season-pass lot's gates open now.
        /// </summary>
        public async Task<bool> IsAnyActiveGateData()
        {
            SPassLotGateList lots = await GetSPGateParkingLotDataAsync(false).ConfigureAwait(false);
            if (lots == null || lots.Count == 0)
                return false;

            DateTime now = IsOffline ? DateTime.Now : await TTDateTime.GetServerTime().ConfigureAwait(false);
            return lots.Any(x => CheckSPGateUsable(x, now, true, true));
        }

        /// <summary>
        /// Whether the lot's pass opens its gates at now: the pass has Bluetooth access and has not
        /// expired; with checkSlot, now falls on one of the pass's days; with checkGate, the lot
        /// has a Bluetooth gate.
        /// </summary>
        public bool CheckSPGateUsable(SPassLotGateData lot, DateTime now, bool checkSlot = true, bool checkGate = false)
        {
            if (lot?.userSeasonPass == null)
                return false;

            if (lot.userSeasonPass.isBleAccess == 0)
                return false;

            if (IsPassExpired(lot.userSeasonPass, now))
                return false;

            if (checkSlot && !IsEffectiveDay(lot.passRateSetting, now))
                return false;

            if (checkGate && !(lot.channels?.Any(c => c.HasBLE2EntranceExit()) ?? false))
                return false;

            return true;
        }

        /// <summary>
        /// A pass is good up to its expiry date and time (UTC); one without a date does not expire.
        /// </summary>
        public static bool IsPassExpired(SPassUserSeasonPass pass, DateTime now)
        {
            if (string.IsNullOrEmpty(pass?.expiredDate))
                return false;

            if (!DateTime.TryParse(pass.expiredDate, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime expiry))
                return true;

            DateTime nowUtc = now.Kind == DateTimeKind.Utc ? now : now.ToUniversalTime();
            return nowUtc > expiry;
        }

        /// <summary>
        /// True when the pass has no day restriction or now's weekday ("0" Sunday to "6" Saturday)
        /// is one of its days.
        /// </summary>
        public static bool IsEffectiveDay(SPassRateSetting setting, DateTime now)
        {
            if (string.IsNullOrEmpty(setting?.effectiveOn))
                return true;

            DateTime local = now.Kind == DateTimeKind.Utc ? now.ToLocalTime() : now;
            string day = ((int)local.DayOfWeek).ToString(CultureInfo.InvariantCulture);
            return setting.effectiveOn.Split(',').Any(x => x.Trim() == day);
        }

        static bool IsOffline => Connectivity.NetworkAccess != NetworkAccess.Internet;

        #endregion

        #region Entry by QR

        /// <summary>
        /// The lot a scanned entrance QR names, with the checks an entry needs: the gate is one of
        /// the lot's, the phone is near the building, and a season pass (when the user holds one
        /// there, or the lot admits only pass holders) opens the gate now.
        /// </summary>
        public async Task<SelectedParkingDataWithStatus> GetParkingLotData(int buildingId, int companyId, int parkingLotId, int deviceSerialNo)
        {
            var result = new SelectedParkingDataWithStatus { Status = ParkingLotErrorStatus.none };

            string url = TTHttpURL.urlSearchParkingLotByLocation
                + $"?buildingId={buildingId}&companyId={companyId}&parkingLotId={parkingLotId}";
            HttpResponseObj response = await TTHttp.Instance.GET(url, true).ConfigureAwait(false);

            if (response.Code == (int)HttpResultCode.NoRecordFound)
            {
                result.Status = ParkingLotErrorStatus.noLotData;
                return result;
            }
            if (response.Code != 0 || response.JsonData == null)
            {
                result.Status = ParkingLotErrorStatus.FailedRetrieveData;
                return result;
            }

            ParkingLotAccessObj lot = JsonConvert.DeserializeObject<ParkingLotAccessObj>(response.JsonData.ToString());
            DateTime now = IsOffline ? DateTime.Now : await TTDateTime.GetServerTime().ConfigureAwait(false);
            result.Status = CheckLotAccess(lot, deviceSerialNo, TTLocationService.Instance.CurrentLocation, now);
            if (result.Status != ParkingLotErrorStatus.none)
                return result;

            ChannelObj channel = lot.channels.First(c => c.entranceExit?.Any(e => e.device?.serialNo == deviceSerialNo) == true);
            SPassParkingLot currentLot = lot.building?.parkingLot?.FirstOrDefault(x => x.parkingLotId == lot.parkingLotId)
                ?? new SPassParkingLot { parkingLotId = lot.parkingLotId };
            lot.building.currentParkingLot = currentLot;

            result.LotReturnObj = new SelectedParkingData
            {
                ParkingBuilding = lot.building,
                UserSeasonPass = lot.userSeasonPass,
                AllNestedChannel = lot.channels,
                sChannel = channel,
                NestedParking = currentLot.nestedParking?.FirstOrDefault(x => x.channelId == channel.channelId),
            };
            return result;
        }

        /// <summary>
        /// The first rule an entry through the gate with deviceSerialNo breaks, or none.
        /// </summary>
        public static ParkingLotErrorStatus CheckLotAccess(ParkingLotAccessObj lot, int deviceSerialNo, Location location, DateTime now)
        {
            if (lot == null || lot.building == null)
                return ParkingLotErrorStatus.noLotData;

            if (lot.channels == null || lot.channels.Count == 0)
                return ParkingLotErrorStatus.noParkingChannel;

            bool isLotGate = lot.channels.Any(c => c.entranceExit?.Any(e => e.device?.serialNo == deviceSerialNo) == true);
            if (!isLotGate)
                return ParkingLotErrorStatus.wrongEntrance;

            if (location == null)
                return ParkingLotErrorStatus.GPSoff;

            int radius = SettingInfo.ParkingRadius > 0 ? SettingInfo.ParkingRadius : DefaultParkingRadius;
            if (TTLocationService.DistanceInMeters(location.Latitude, location.Longitude, lot.latitude, lot.longitude) > radius)
                return ParkingLotErrorStatus.tooFar;

            SPassUserSeasonPass pass = lot.userSeasonPass;
            if (pass == null)
                return lot.isSeasonPassOnly ? ParkingLotErrorStatus.SeasonPassOnly : ParkingLotErrorStatus.none;

            if (pass.isBleAccess == 0)
                return ParkingLotErrorStatus.SeasonPassInactive;

            if (IsPassExpired(pass, now))
                return ParkingLotErrorStatus.SeasonPassExpired;

            if (!IsEffectiveDay(lot.passRateSetting, now))
                return ParkingLotErrorStatus.invalidAccessTime;

            return ParkingLotErrorStatus.none;
        }

        #endregion

        #region Unlock widget

        /// <summary>
        /// The gates the widget shows for the lot and pass picked in its setup, from the stored
        /// data only: the entrances while not parked, the exits (and a nested segment's entrances)
        /// while parked in that lot. err says why no gate can be shown.
        /// </summary>
        public WidgetSPGateObj GetUnlockWidgetData(int parkingLotId, int seasonPassId, out UnlockWidgetErrorStatus err)
        {
            if (!SettingInfo.IsLoggedIn)
            {
                err = UnlockWidgetErrorStatus.UserNotLogin;
                return null;
            }

            SPassLotGateList lots = GetLocalSPGateParkingLotData();
            if (lots.Count == 0)
            {
                err = UnlockWidgetErrorStatus.NoSeasonpass;
                return null;
            }

            SPassLotGateData lot = lots.FirstOrDefault(x => x.parkingLotId == parkingLotId && x.userSeasonPass?.seasonPassId == seasonPassId);
            if (lot == null)
            {
                err = UnlockWidgetErrorStatus.Success;
                return new WidgetSPGateObj { IsShowSetupButton = true, spGate = new List<EntranceExitObj>() };
            }

            var widget = new WidgetSPGateObj
            {
                buildingName = lot.building?.buildingName,
                parkingLotName = lot.parkingLotName,
                IsShowSetupButton = lots.Count > 1,
                spGate = new List<EntranceExitObj>(),
            };

            UserParkingDataObj parking = TransactionHelper.Instance.CurrentParkingDetail;
            if (parking != null && parking.parkingLotId != lot.parkingLotId)
            {
                err = UnlockWidgetErrorStatus.WrongParkingLot;
                return widget;
            }

            if (!CheckSPGateUsable(lot, DateTime.Now, true, true))
            {
                err = UnlockWidgetErrorStatus.SeasonPassInactive;
                return widget;
            }

            foreach (ChannelObj channel in lot.channels ?? new List<ChannelObj>())
            {
                foreach (EntranceExitObj gate in channel.entranceExit ?? new List<EntranceExitObj>())
                {
                    if (gate.device?.deviceType != 0)
                        continue;

                    bool show = parking == null
                        ? gate.type == 1 && channel.level < 2
                        : gate.type == 2 || (gate.type == 1 && channel.level >= 2);
                    if (show)
                    {
                        gate.sChannelId = channel.channelId ?? 0;
                        widget.spGate.Add(gate);
                    }
                }
            }

            err = widget.spGate.Count == 0 ? UnlockWidgetErrorStatus.NoGate : UnlockWidgetErrorStatus.Success;
            return widget;
        }

        #endregion
    }
}
