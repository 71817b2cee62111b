/*
 * Builds a receipt view that hides the fee label and its value for a season pass, and shows both
 * otherwise.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.UI.Views;
using EvmeZa.Constant;

namespace EvmeZa.Pages.ParkingInfo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasicEntryReceiptView : ContentView
    {
        public BasicEntryReceiptView(bool IsSeasonPass = false)
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the named fee controls that SetupView
            // changes.
            SetupView(IsSeasonPass);
        }

        private void SetupView(bool isSeasonPass)
        {
            lblFee.IsVisible = !isSeasonPass;
            lblFeeValue.IsVisible = !isSeasonPass;
        }
    }
}
