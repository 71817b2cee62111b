/*
 * The user's one parking session as the app keeps it: the active parking record from the server,
 * the gate transactions of the session kept on the device (level 1 entry and exit, and the level 2
 * entry and exit of a nested car park), and the season-pass transactions made while offline that
 * wait to be sent. The record and the transactions are stored in Preferences, so the app opens on
 * the current parking after a restart and the widget's process sees the same session. All server
 * calls go through APIService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;
using EvmeZa.Model.ParkingInOut;
using EvmeZa.Object;

namespace EvmeZa.General
{
    public class TransactionHelper
    {
        const string ParkingDetailKey = "CURRENT_PARKING_DETAIL";
        const string InOutDetailKey = "CURRENT_PARKING_INOUT";
        const string OfflineRequestsKey = "OFFLINE_PARKING_REQUESTS";

        public static TransactionHelper Instance { get; } = new TransactionHelper();

        public ParkingInfoService APIService { get; } = new ParkingInfoService();

        UserParkingDataObj currentParkingDetail;
        /// <summary>
        /// The active parking record, null when the user is not parked. Setting it stores it.
        /// </summary>
        public UserParkingDataObj CurrentParkingDetail
        {
            get => currentParkingDetail;
            set
            {
                currentParkingDetail = value;
                Store(ParkingDetailKey, value);
            }
        }

        /// <summary>
        /// Season-pass transactions made offline, oldest first, that wait for
        /// SyncOfflineSeasonPassTransactionAsync.
        /// </summary>
        public List<TXParkingObj> InOutRequests { get; private set; } = new List<TXParkingObj>();

        /// <summary>
        /// The gate transactions of the current session.
        /// </summary>
        TXParkingObj inOutDetail;

        public bool IsCurrentInParkingLot => CurrentParkingDetail != null;

        TransactionHelper()
        {
            RefreshData(false);
        }

        /// <summary>
        /// Reloads the session from storage, for a process that did not make it (the widget).
        /// keepOfflineRequests keeps the queue held in memory instead of the stored one.
        /// </summary>
        public void RefreshData(bool keepOfflineRequests)
        {
            currentParkingDetail = Load<UserParkingDataObj>(ParkingDetailKey);
            inOutDetail = Load<TXParkingObj>(InOutDetailKey);
            if (!keepOfflineRequests)
            {
                InOutRequests = Load<List<TXParkingObj>>(OfflineRequestsKey) ?? new List<TXParkingObj>();
            }
        }

        /// <summary>
        /// Ends the session on the device: no current parking and no gate transactions.
        /// </summary>
        public void Reset()
        {
            CurrentParkingDetail = null;
            ClearLocalInOutDetail();
        }

        public void ClearLocalInOutDetail()
        {
            inOutDetail = null;
            Preferences.Remove(InOutDetailKey);
            Store(OfflineRequestsKey, InOutRequests);
        }

        #region Active parking

        /// <summary>
        /// Asks the server for the active parking and keeps it; no record found ends the session.
        /// On any other failure the record held stays and is returned. Season-pass transactions
        /// made offline are sent first.
        /// </summary>
        public async Task<UserParkingDataObj> GetParkingStatus()
        {
            if (InOutRequests.Count > 0 && !IsOffline)
            {
                await SendOfflineRequests().ConfigureAwait(false);
                if (InOutRequests.Count > 0)
                    return CurrentParkingDetail;
            }

            var (parkingData, code) = await APIService.GetParkingStatus().ConfigureAwait(false);

            if (code == HttpResultCode.Success)
            {
                if (parkingData?.parkingEntriesId != inOutDetail?.entryID)
                {
                    ClearLocalInOutDetail();
                }
                CurrentParkingDetail = parkingData;
            }
            else if (code == HttpResultCode.NoRecordFound)
            {
                Reset();
            }

            return CurrentParkingDetail;
        }

        /// <summary>
        /// After a login: the active parking, and the season-pass gates kept for the widget.
        /// </summary>
        public async Task UpdateActiveParkingInfo()
        {
            await GetParkingStatus().ConfigureAwait(false);
            await TTParkingLotHelper.Instance.GetSPGateParkingLotDataAsync(true).ConfigureAwait(false);
        }

        #endregion

        #region Nested parking state

        /// <summary>
        /// True when the current car park has nested (level 2) segments.
        /// </summary>
        public bool IsCurrentNestedParking()
        {
            return CurrentParkingDetail?.nestedParkingDetails?.nestedParking?.Count > 0;
        }

        public bool HasLevel2EntryRecord() => inOutDetail?.entryLv2 != null;

        public bool HasLevel2ExitRecord() => inOutDetail?.exitLv2 != null;

        public bool HasNestedRecord() => HasLevel2EntryRecord() || HasLevel2ExitRecord();

        /// <summary>
        /// True while the car is inside a nested segment: in by a level 2 entry and not yet out.
        /// </summary>
        public bool InNestedParking() => HasLevel2EntryRecord() && !HasLevel2ExitRecord();

        /// <summary>
        /// The level 1 gates open for the car unless it is inside a nested segment.
        /// </summary>
        public bool IsUseCasualEntrance() => !InNestedParking();

        /// <summary>
        /// A nested segment's gates open for a car parked in a nested car park that is not inside
        /// a segment yet.
        /// </summary>
        public bool IsUseNestedEntrance() => IsCurrentNestedParking() && !InNestedParking();

        #endregion

        #region Entry and exit

        /// <summary>
        /// Records the entry through a level 1 gate and fetches the new active parking. A season
        /// pass entry made offline is kept on the device and sent later.
        /// </summary>
        public async Task<bool> SendTxEntryLevel1(SelectedParkingData data, int entranceExitId)
        {
            if (data == null)
                return false;

            bool isSeasonPass = data.UserSeasonPass != null;
            TXEntryObj entry = new TXEntryObj
            {
                timeIn = TTDateTime.ConvertToAPIStr(DateTime.Now),
                timeIn_Timezone = TimeZoneText(),
                entranceExitId = entranceExitId,
                parkingLotId = data.ParkingBuilding?.currentParkingLot?.parkingLotId ?? 0,
                parkingGroupType = isSeasonPass ? 1 : 0,
                parkingEntryStatus = (int)ParkingEntryStatus.New,
                recordType = (int)EntryExitRecordType.Level1Entry,
                isNestedParking = data.NestedParking != null ? 1 : 0,
                seasonPassId = data.UserSeasonPass?.seasonPassId ?? 0,
                txEntryType = TxEntryType.EntryLv1,
            };

            if (isSeasonPass && IsOffline)
            {
                KeepOfflineEntry(data, entry);
                return true;
            }

            TXEntryReturnObj result = await APIService.SyncEntryTransaction(entry).ConfigureAwait(false);
            if (result == null)
                return false;

            entry.id = result.parkingEntriesId;
            entry.isSynced = true;
            SetInOutDetail(new TXParkingObj { entryLv1 = entry, entryID = result.parkingEntriesId, isSeasonPass = isSeasonPass });

            UserParkingDataObj parking = await GetParkingStatus().ConfigureAwait(false);
            return parking != null;
        }

        /// <summary>
        /// Records leaving through a level 1 exit. seconds is how long a season-pass car stayed.
        /// A season-pass exit made offline is kept on the device and sent later.
        /// </summary>
        public async Task<bool> SendTxExitLvl1(int exitId, bool isSeasonPass, int seconds = 0)
        {
            UserParkingDataObj parking = CurrentParkingDetail;
            if (parking == null)
                return false;

            TXExitObj exit = new TXExitObj
            {
                id = parking.parkingEntriesId,
                timeOut = TTDateTime.ConvertToAPIStr(DateTime.Now),
                timeOut_Timezone = TimeZoneText(),
                entranceExitId = exitId,
                seasonPassDurationSeconds = seconds,
                companyId = parking.company?.companyId ?? 0,
                parkingLotId = parking.parkingLotId,
                userGroupBuildingId = parking.userGroupBuildingId ?? 0,
                parkingRateId = parking.parkingRateId,
                parkingEntryStatus = (int)(isSeasonPass ? ParkingEntryStatus.SeasonPassComplete : ParkingEntryStatus.Completed),
                parkingGroupType = isSeasonPass ? 1 : 0,
                userId = SettingInfo.User_ID,
                seasonPassId = parking.userSeasonPass?.seasonPassId ?? 0,
                isNestedParking = IsCurrentNestedParking() ? 1 : 0,
            };

            if (isSeasonPass && (IsOffline || parking.parkingEntriesId < 0))
            {
                TXParkingObj pending = InOutRequests.LastOrDefault(x => x.entryID == parking.parkingEntriesId);
                if (pending == null)
                {
                    pending = new TXParkingObj { entryID = parking.parkingEntriesId, isSeasonPass = true };
                    InOutRequests.Add(pending);
                }
                pending.exitLv1 = exit;
                Store(OfflineRequestsKey, InOutRequests);
                if (!IsOffline)
                {
                    await SendOfflineRequests().ConfigureAwait(false);
                }
                return true;
            }

            bool sent = await APIService.SyncExitTransaction(exit).ConfigureAwait(false);
            if (sent)
            {
                ClearLocalInOutDetail();
            }
            return sent;
        }

        public Task<bool> SendTxEntryLevel2(UserParkingDataObj parkingDetail, int entranceExitId, int sChannelId)
        {
            return SendLevel2(parkingDetail, entranceExitId, sChannelId, EntryExitRecordType.Level2Entry, TxEntryType.EntryLv2);
        }

        public Task<bool> SendTxExitLevel2(UserParkingDataObj parkingDetail, int entranceExitId, int sChannelId)
        {
            return SendLevel2(parkingDetail, entranceExitId, sChannelId, EntryExitRecordType.Level2Exit, TxEntryType.ExitLv2);
        }

        /// <summary>
        /// A nested segment's gate is recorded as an entry record of the current parking.
        /// </summary>
        async Task<bool> SendLevel2(UserParkingDataObj parkingDetail, int entranceExitId, int sChannelId, EntryExitRecordType recordType, TxEntryType txType)
        {
            if (parkingDetail == null)
                return false;

            NsParkingObj nested = parkingDetail.nestedParkingDetails?.nestedParking?.FirstOrDefault(x => x.channelId == sChannelId);
            TXEntryObj record = new TXEntryObj
            {
                id = parkingDetail.parkingEntriesId,
                timeIn = TTDateTime.ConvertToAPIStr(DateTime.Now),
                timeIn_Timezone = TimeZoneText(),
                entranceExitId = entranceExitId,
                companyId = parkingDetail.company?.companyId ?? 0,
                parkingLotId = parkingDetail.parkingLotId,
                userGroupBuildingId = parkingDetail.userGroupBuildingId,
                parkingRateId = nested?.chargeParkingRateId ?? parkingDetail.parkingRateId,
                parkingGroupType = parkingDetail.IsSeasonPassParking() ? 1 : 0,
                parkingEntryStatus = (int)ParkingEntryStatus.New,
                recordType = (int)recordType,
                isNestedParking = 1,
                seasonPassId = parkingDetail.userSeasonPass?.seasonPassId ?? 0,
                txEntryType = txType,
            };

            TXEntryReturnObj result = await APIService.SyncEntryTransaction(record).ConfigureAwait(false);
            if (result == null)
                return false;

            record.isSynced = true;
            TXParkingObj detail = inOutDetail ?? new TXParkingObj { entryID = parkingDetail.parkingEntriesId, isSeasonPass = parkingDetail.IsSeasonPassParking() };
            if (txType == TxEntryType.EntryLv2)
            {
                detail.entryLv2 = record;
                detail.exitLv2 = null;
            }
            else
            {
                detail.exitLv2 = record;
            }
            SetInOutDetail(detail);
            return true;
        }

        /// <summary>
        /// The time to leave after paying ran out: the paid entry is closed and a new one opened
        /// from the moment the time ran out, linked to it. Then the new active parking is fetched.
        /// </summary>
        public async Task<bool> UpdateExpiredTransaction(bool isSeasonPass)
        {
            UserParkingDataObj parking = CurrentParkingDetail;
            if (parking == null)
                return false;

            DateTime expiredOn = parking.ExitTimeOutOn() ?? DateTime.Now;
            TXEntryObj entry = new TXEntryObj
            {
                timeIn = TTDateTime.ConvertToAPIStr(expiredOn),
                timeIn_Timezone = TimeZoneText(),
                entranceExitId = parking.entranceExitId,
                companyId = parking.company?.companyId ?? 0,
                parkingLotId = parking.parkingLotId,
                userGroupBuildingId = parking.userGroupBuildingId,
                parkingRateId = parking.parkingRateId,
                parkingGroupType = isSeasonPass ? 1 : 0,
                parkingEntryStatus = (int)ParkingEntryStatus.New,
                recordType = (int)EntryExitRecordType.Level1Entry,
                seasonPassId = parking.userSeasonPass?.seasonPassId ?? 0,
                txEntryType = TxEntryType.EntryLv1,
            };

            TXEntryReturnObj result = await APIService.SyncEntryTransaction(entry, parking.parkingEntriesId).ConfigureAwait(false);
            if (result == null)
                return false;

            UserParkingDataObj renewed = await GetParkingStatus().ConfigureAwait(false);
            return renewed != null && renewed.parkingEntriesId == result.parkingEntriesId;
        }

        /// <summary>
        /// Sends the season-pass entries and exits made offline, oldest first, and stops at the
        /// first one the server does not take. Then the active parking is fetched again.
        /// </summary>
        public async Task SyncOfflineSeasonPassTransactionAsync()
        {
            await SendOfflineRequests().ConfigureAwait(false);
            if (InOutRequests.Count == 0)
            {
                await GetParkingStatus().ConfigureAwait(false);
            }
        }

        async Task SendOfflineRequests()
        {
            while (InOutRequests.Count > 0)
            {
                TXParkingObj request = InOutRequests[0];

                if (request.entryLv1 != null && !request.entryLv1.isSynced)
                {
                    TXEntryReturnObj result = await APIService.SyncEntryTransaction(request.entryLv1).ConfigureAwait(false);
                    if (result == null)
                        break;
                    request.entryLv1.isSynced = true;
                    request.entryLv1.id = result.parkingEntriesId;
                    request.entryID = result.parkingEntriesId;
                    Store(OfflineRequestsKey, InOutRequests);
                }

                if (request.exitLv1 != null && !request.exitLv1.isSynced)
                {
                    request.exitLv1.id = request.entryID;
                    if (!await APIService.SyncExitTransaction(request.exitLv1).ConfigureAwait(false))
                        break;
                    request.exitLv1.isSynced = true;
                }

                InOutRequests.RemoveAt(0);
                Store(OfflineRequestsKey, InOutRequests);
            }
        }

        void KeepOfflineEntry(SelectedParkingData data, TXEntryObj entry)
        {
            InOutRequests.Add(new TXParkingObj { entryLv1 = entry, entryID = -1, isSeasonPass = true });
            Store(OfflineRequestsKey, InOutRequests);

            CurrentParkingDetail = new UserParkingDataObj
            {
                parkingEntriesId = -1,
                parkingLotId = entry.parkingLotId,
                buildingName = data.ParkingBuilding?.buildingName,
                parkingRateType = (int)ParkingRateType.SeasonPass,
                entranceExitId = entry.entranceExitId,
                timeIn = entry.timeIn,
                channel = data.sChannel,
                userSeasonPass = data.UserSeasonPass,
            };
        }

        #endregion

        void SetInOutDetail(TXParkingObj detail)
        {
            inOutDetail = detail;
            Store(InOutDetailKey, detail);
        }

        static bool IsOffline => Connectivity.NetworkAccess != NetworkAccess.Internet;

        static string TimeZoneText()
        {
            return "UTC" + DateTime.Now.ToString("zzz");
        }

        static void Store(string key, object value)
        {
            if (value == null)
                Preferences.Remove(key);
            else
                Preferences.Set(key, JsonConvert.SerializeObject(value));
        }

        static T Load<T>(string key) where T : class
        {
            string json = Preferences.Get(key, null);
            if (string.IsNullOrEmpty(json))
                return null;
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
