/*
 * Code-behind for a XAML-compiled view that only loads its markup, which binds parking entry
 * captions and values.
 */
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages.ParkingInfo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasicEntryDefaultView : ContentView
	{
		public BasicEntryDefaultView ()
		{
			// Builds the grid of labels from the compiled XAML; the value labels fill in once a
			// binding context is set.
			InitializeComponent ();
		}
	}
}
