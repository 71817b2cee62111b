/*
 * Code-behind for a Xamarin.Forms ContentView whose content is declared in its paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using EvmeZa.SystemService;
using EvmeZa.Constant;

namespace EvmeZa.Pages.ParkingInfo.Views
{
	public partial class BasicEntryCountDownButtonView : ContentView
	{
		public BasicEntryCountDownButtonView()
		{
			// Builds the XAML-declared child views; named elements in the XAML stay null until
			// this runs.
			InitializeComponent ();
		}
	}
}
