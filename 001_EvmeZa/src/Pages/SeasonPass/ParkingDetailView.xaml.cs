/*
 * Displays a season pass's parking details in a grid. InitParkingDetailView copies the fields of a
 * PassParkingDetails object into the labels, hides the company section for public passes and shows
 * the bay row only when a bay name is given.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace EvmeZa.Pages.SeasonPass
{
    public partial class ParkingDetailView : Grid
    {
        public ParkingDetailView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null text fields show as empty strings, but parkingDetails itself is dereferenced and
        /// must not be null.
        /// </summary>
        public void InitParkingDetailView(Object.PassParkingDetails parkingDetails, bool isPublicPass, string parkingBayName)
        {
            // For public passes the user group label is never set; its section is hidden instead.
            if (isPublicPass)
            {
                GridCompany.IsVisible = false;
            }
            else
            {
                lblUserGroupVal.Text = parkingDetails.userGroupName ?? "";
            }
            lblParkingLocationVal.Text = parkingDetails.parkingLocation ?? "";
            lblParkingBuildingVal.Text = parkingDetails.parkingBuilding ?? "";
            lblParkingZoneVal.Text = parkingDetails.parkingLots ?? "";
            lblParkingFloornVal.Text = parkingDetails.parkingFloors ?? "";
            // The else branch hides the bay row again if an earlier call had shown it.
            if (!String.IsNullOrEmpty(parkingBayName))
            {
                lblParkingBayVal.Text = parkingBayName;
                GridParkingBayInfo.IsVisible = true;
            }
            else
            {
                GridParkingBayInfo.IsVisible = false;
            }
        }

    }
}
