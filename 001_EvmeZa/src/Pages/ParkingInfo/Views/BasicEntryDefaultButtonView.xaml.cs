/*
 * Picks which of three buttons to show from the season-pass and BLE-gate flags, setting their
 * visibility once when the view is built.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages.ParkingInfo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasicEntryDefaultButtonView : ContentView
    {
        public BasicEntryDefaultButtonView(bool IsSeasonPass = false,bool IsBLEGate=true)
        {
            InitializeComponent();
            // Must follow InitializeComponent, which loads the XAML that creates the buttons this
            // method toggles.
            SetupView(IsSeasonPass,IsBLEGate);

        }

        private void SetupView(bool isSeasonPass,bool IsBLEGate)
        {
            // At a BLE gate the two flags choose between the exit and calculate buttons, and the
            // scan button stays hidden.
            if (IsBLEGate)
            {
                SpassExitBtn.IsVisible = isSeasonPass;
                BasicCalculateBtn.IsVisible = !isSeasonPass;
                BasicScanLPRBtn.IsVisible = false;
            }
            else
            {
                // Off a BLE gate, a season pass hides all three buttons, so no button shows;
                // otherwise only the scan button appears.
                if (isSeasonPass)
                {
                    SpassExitBtn.IsVisible = false;
                    BasicCalculateBtn.IsVisible = false;
                    BasicScanLPRBtn.IsVisible = false;
                }
                else
                {
                    SpassExitBtn.IsVisible = false;
                    BasicCalculateBtn.IsVisible = false;
                    BasicScanLPRBtn.IsVisible = true;
                }
            }
        }

    }
}
