/*
 * Hands the unpaid penalty and the payment callback to the view model that the XAML binds to, and
 * closes the page when the header's back button is tapped.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvmeZa.Object;

namespace EvmeZa.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UnpaidPenaltyDetailPage : ContentPage
	{
        public PenaltyUnpaidObj Item { get; }

        public UnpaidPenaltyDetailPage(PenaltyUnpaidObj penaltyDetail, Action<PenaltyUnpaidObj> handlePaymentFromDetailAction)
		{
			InitializeComponent ();
			GridMain.InitLoader();

			// vm is created by InitializeComponent, so these assignments must come after it.
			vm.PenaltyDetail = penaltyDetail;
			vm.handlePaymentFromDetailAction = handlePaymentFromDetailAction;
		}

        void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            // Pops only when a page of this type is on the navigation stack; otherwise the tap
            // does nothing.
            if (Navigation.NavigationStack.Any(x => x is UnpaidPenaltyDetailPage))
            {
                Navigation.PopAsync();
            }
        }
    }
}
