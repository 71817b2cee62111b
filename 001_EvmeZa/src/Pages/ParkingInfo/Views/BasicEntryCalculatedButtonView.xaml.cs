/*
 * Loads the XAML view and, for free access, hides the pay button and shows the exit button
 * instead.
 */
using Xamarin.Forms;

namespace EvmeZa.Pages.ParkingInfo.Views
{
    public partial class BasicEntryCalculatedButtonView : ContentView
    {
        public BasicEntryCalculatedButtonView(bool IsFreeAccess = false)
        {
            // This must run first so both buttons exist before their visibility changes.
            InitializeComponent();

            if (IsFreeAccess)
            {
                this.BtnPayNow.IsVisible = false;
                this.BtnExitNow.IsVisible = true;
            }
        }
    }
}
