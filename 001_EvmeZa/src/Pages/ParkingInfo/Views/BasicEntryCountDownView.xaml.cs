/*
 * Code-behind that loads the compiled XAML layout of the parking-session labels and values.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages.ParkingInfo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasicEntryCountDownView : ContentView
    {
        public BasicEntryCountDownView()
        {
            // Builds the grid; its bindings expect a CurrentParkingInfoVM as BindingContext.
            InitializeComponent();
        }
    }
}
