/*
 * Code-behind that builds a Xamarin.Forms content view from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace EvmeZa.Pages.ParkingInfo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BasicEntryReceiptButtonView : ContentView
	{
		public BasicEntryReceiptButtonView()
		{
			// Without this call, none of the XAML-declared children are created.
			InitializeComponent();
		}
	}
}
