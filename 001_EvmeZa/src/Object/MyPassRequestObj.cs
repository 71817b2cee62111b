/*
 * Bodies the My Pass editor sends (pass update, card number check) and the vehicles it offers.
 * They are serialised with these member names as written.
 */
using System.Collections.Generic;

namespace EvmeZa.Object
{
    /// <summary>
    /// The person a pass is issued to. id stays null for a holder entered by phone number only.
    /// </summary>
    public class UsedBy
    {
        public int? id { get; set; }
        public string name { get; set; }
        public string phoneNumber { get; set; }
    }

    public class MyPassNewValue
    {
        public string accessCardNumber { get; set; }
        public UsedBy usedBy { get; set; }
        public List<string> vehicleNos { get; set; }
    }

    public class UpdatePassRequestModel
    {
        public int id { get; set; }
        public int floorId { get; set; }
        public int? userGroupId { get; set; }
        public MyPassNewValue newValues { get; set; }
    }

    public class CheckDuplicateCardNoRequestModel
    {
        public int buildingId { get; set; }
        public int parkingLotId { get; set; }
        public List<SeasonPassCardNo> seasonPassCardNos { get; set; }
    }

    public class SeasonPassCardNo
    {
        public int id { get; set; }
        public string cardNo { get; set; }
    }

    /// <summary>
    /// A vehicle registered to a pass holder.
    /// </summary>
    public class VehicleData
    {
        public int id { get; set; }
        public string description { get; set; }
        public string registrationNumber { get; set; }
        public string type { get; set; }
    }
}
