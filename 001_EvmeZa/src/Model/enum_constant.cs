/*
 * Enums for application status, buyer type, parking rate type and registration document type. This
 * ParkingRateType is a separate type from the same-named one in EvmeZa.Object, though both use
 * the values 1 to 3.
 */
namespace EvmeZa.Model
{
    public enum EnumApplicationStatus
    {
        All = -1,
        Suspend = 0,
        Approve = 1,
        Pending = 2,
        Reject = 3
    }

    public enum EnumBuyerType
    {
        Personal = 1,
        Individual = Personal,
        Company = 2
    }

    public enum ParkingRateType
    {
        EntryBasic = 1,
        SeasonPass = 2,
        ValetParking = 3
    }

    public enum RegistrationType
    {
        BRN = 0,
        NRIC = 1,
        Passport = 2,
        Army = 3
    }
}
