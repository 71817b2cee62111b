/*
 * Opens the delete-account page without stacking a duplicate, and sets the vehicle edit icon from
 * the parking-status result: hidden when the request succeeds, shown when no record exists.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using FFImageLoading;
using FFImageLoading.Transformations;
using Rg.Plugins.Popup.Extensions;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.Pages.Common;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvmeZa.Pages
{
    public partial class ProfilePage : ContentPage
    {

        private void BtnDeleteAccount_Clicked(object sender, EventArgs e)
        {
            // Skips the push if a DeleteAccountPage is already anywhere in the navigation stack.
            if (!Navigation.NavigationStack.Any(x => x is DeleteAccountPage))
            {
                Navigation.PushAsync(new DeleteAccountPage());
            }
        }

        async void VehicleInvisible()
        {
            var (result, code) = await TransactionHelper.Instance.APIService.GetParkingStatus();
            // Codes other than Ok and NoRecordFound leave the icon's visibility unchanged.
            if (code == HttpResultCode.Ok)
            {            
                imgEditVehicle.IsVisible = false;               
            }
            else if (code== HttpResultCode.NoRecordFound)
            {
                imgEditVehicle.IsVisible = true;             
            }
        }
    }


}
