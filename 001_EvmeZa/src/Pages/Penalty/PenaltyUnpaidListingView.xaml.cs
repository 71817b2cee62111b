/*
 * Lists unpaid penalties and sends each tap either to a payment-mode selection or to a detail
 * page. The constructor hands the parent page view model and its loading callback to the local vm.
 * It also gives the vm a callback that closes the detail page and switches the parent to the paid
 * tab.
 */
using System;
using System.Linq;
using EvmeZa.Constant;
using EvmeZa.SystemService;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages.Penalty
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PenaltyUnpaidListingView : ContentView
    {
        public PenaltyUnpaidListingView(PenaltyPageVM penaltyPageVM)
        {
            InitializeComponent();
            vm.SetLoading = penaltyPageVM.SetLoading;
            vm.PenaltyPageVM = penaltyPageVM;
            vm.PopDetailPage = PopDetailPageAndDisplayPaidPenalty;
        }

        public void RefreshData()
        {
            vm.RefreshUnpaidPenalty();
        }

        void PopDetailPageAndDisplayPaidPenalty()
        {
            // Acts only while an UnpaidPenaltyDetailPage is on the stack, so a call at any other
            // time does nothing.
            if (Navigation.NavigationStack.Any(x => (x as UnpaidPenaltyDetailPage) != null))
            {
                // Navigation runs on the main thread, and the tab switches only after the pop has
                // finished.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopAsync();
                    vm.PenaltyPageVM.IsCurrentTabUnpaid = false;
                });
            }
        }

        async void UnpaidPenalty_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (vm.IsPaymentMode)
            {
                // In payment mode a tap selects the penalty instead of opening its details.
                vm.OnUnpaidPenaltyTapped((Object.PenaltyUnpaidObj)e.Item);
                return;
            }

            // Stops repeated taps from pushing a second detail page.
            if (!Navigation.NavigationStack.Any(x => (x as UnpaidPenaltyDetailPage) != null))
            {
                // Passes vm.HandleSinglePayment so that the detail page pays through this same vm.
                await Navigation.PushAsync(new UnpaidPenaltyDetailPage((Object.PenaltyUnpaidObj)e.Item, vm.HandleSinglePayment));
            }
        }
    }
}
