/*
 * Code-behind whose constructor only loads the compiled XAML grid of caption-value rows.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages.ParkingInfo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BasicEntryCalculatedView : ContentView
	{
		public BasicEntryCalculatedView()
		{
			// Value bindings resolve once a CurrentParkingInfoVM is set as BindingContext.
			InitializeComponent();
		}
	}
}
