/*
 * The user's active parking record (one at a time): where and when the car entered, the rate, the
 * payment state, the channel with its gates and, for a nested car park, the nested segments. The
 * members after the JSON ones answer questions the parking pages ask about the record.
 */
using System;
using System.Linq;
using EvmeZa.General;

namespace EvmeZa.Object
{
    public class UserParkingDataObj
    {
        public int parkingEntriesId { get; set; }
        /// <summary>
        /// A ParkingEntryStatus value; 1 means paid and waiting to exit.
        /// </summary>
        public int parkingEntryStatus { get; set; }
        public int parkingLotId { get; set; }
        public string parkingLotName { get; set; }
        public string buildingName { get; set; }
        public int parkingRateId { get; set; }
        /// <summary>
        /// A ParkingRateType value; 2 is a season pass.
        /// </summary>
        public int parkingRateType { get; set; }
        /// <summary>
        /// Address of an image describing the rate.
        /// </summary>
        public string parkingRateInformation { get; set; }
        /// <summary>
        /// The gate the car came in by.
        /// </summary>
        public int entranceExitId { get; set; }
        public string timeIn { get; set; }
        public string paymentDate { get; set; }
        /// <summary>
        /// Minutes allowed to leave after paying; 15 when the server gives none.
        /// </summary>
        public int? exitGracePeriod { get; set; }
        public int? holidayListId { get; set; }
        public int? userGroupBuildingId { get; set; }
        public rBillParkingOperatorCompany company { get; set; }
        public ChannelObj channel { get; set; }
        public NsParkingDetail nestedParkingDetails { get; set; }
        public SPassUserSeasonPass userSeasonPass { get; set; }

        public int GetEntranceId => entranceExitId;

        /// <summary>
        /// True when the channel, or any nested channel, has a Bluetooth gate.
        /// </summary>
        public bool HasBLEGate => (channel?.HasBLE2EntranceExit() ?? false)
            || (nestedParkingDetails?.channel?.Any(x => x.HasBLE2EntranceExit()) ?? false);

        public bool IsSeasonPassParking() => parkingRateType == (int)ParkingRateType.SeasonPass;

        /// <summary>
        /// When the time to leave after paying runs out; null while unpaid.
        /// </summary>
        public DateTime? ExitTimeOutOn()
        {
            if (string.IsNullOrEmpty(paymentDate))
                return null;
            return Convert.ToDateTime(paymentDate).AddMinutes(exitGracePeriod ?? 15);
        }

        /// <summary>
        /// The channel's exit gate, or the entrance when the channel has no exit.
        /// </summary>
        public int GetDebugExitID()
        {
            var exitGate = channel?.entranceExit?.FirstOrDefault(x => x.type == 2);
            return exitGate?.entranceExitId ?? entranceExitId;
        }

        /// <summary>
        /// Name of the entrance gate, looked up in the channel and then in the nested channels.
        /// </summary>
        public string DisplayGateIn
        {
            get
            {
                var entrance = channel?.entranceExit?.FirstOrDefault(x => x.entranceExitId == entranceExitId)
                    ?? nestedParkingDetails?.channel?.Where(ch => ch.entranceExit != null)
                        .SelectMany(ch => ch.entranceExit).FirstOrDefault(x => x.entranceExitId == entranceExitId);
                return entrance?.device?.name ?? "";
            }
        }

        public string DisplayDateIn => string.IsNullOrEmpty(timeIn) ? "" : TTDateTime.getFullDate(timeIn, false);

        public string DisplayTimeIn => string.IsNullOrEmpty(timeIn) ? "" : TTDateTime.getFullTime(timeIn, false);
    }
}
