/*
 * Operator companies that sell passes and the parking offices the user can contact, as the
 * server lists them, and the two-per-row pairs the grid pages show. The tap command is set by the
 * page.
 */
using Xamarin.Forms;

namespace EvmeZa.Object
{
    public class ParkingOperatorCompany
    {
        public int companyId { get; set; }
        public string companyName { get; set; }
        public string companyLogoUrl { get; set; }

        //only use in local
        public Command TappedCommand { get; set; }
    }

    /// <summary>
    /// One grid row; Right is null in the last row of an odd count.
    /// </summary>
    public class ParkingOperatorCompanyPair
    {
        public ParkingOperatorCompany Left { get; set; }
        public ParkingOperatorCompany Right { get; set; }
    }

    public class ParkingOfficeSupport
    {
        public string companySiteName { get; set; }
        public string companySiteEmail { get; set; }
        public string companySiteLogoUrl { get; set; }

        //only use in local
        public Command TappedCommand { get; set; }
    }

    /// <summary>
    /// One grid row; Right is null in the last row of an odd count.
    /// </summary>
    public class ParkingOfficeSupportPair
    {
        public ParkingOfficeSupport Left { get; set; }
        public ParkingOfficeSupport Right { get; set; }
    }
}
