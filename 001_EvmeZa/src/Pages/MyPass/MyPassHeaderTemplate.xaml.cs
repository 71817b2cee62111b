/*
 * Cell whose views, styles and bindings are all declared in XAML.
 */
using Xamarin.Forms;

namespace EvmeZa.Pages.MyPass
{
	public partial class MyPassHeaderTemplate : ViewCell
	{
		public MyPassHeaderTemplate ()
		{
			// Builds the XAML views; run it before touching them.
			InitializeComponent ();
		}
	}
}
