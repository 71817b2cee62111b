/*
 * Small lists the server or a public file sends: countries and states (with PascalCase keys), and
 * the buildings a user's parking history can be filtered by.
 */
namespace EvmeZa.Object
{
    public class CountryItem
    {
        public string Country { get; set; }
        public string Code { get; set; }
    }

    public class StateItem
    {
        public string State { get; set; }
        public string Code { get; set; }
    }

    public class GetAvailableBuildingListReturnValue
    {
        public int buildingId { get; set; }
        public string buildingName { get; set; }
    }
}
