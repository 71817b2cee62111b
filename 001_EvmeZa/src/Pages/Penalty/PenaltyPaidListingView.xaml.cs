/*
 * Shows a list of paid penalties: the constructor passes a loading callback to the view model,
 * RefreshData reloads it, and tapping an item opens its detail page.
 */
using EvmeZa.Object;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;

namespace EvmeZa.Pages.Penalty
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PenaltyPaidListingView : ContentView
    {
        public PenaltyPaidListingView(Action<bool> setLoading)
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates vm.
            vm.SetLoading = setLoading;
        }

        public void RefreshData()
        {
            this.vm.RefreshPaidPenalty();
        }

        private async void PaidPenalty_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Blocks a second detail page, as from a quick double tap.
            if (!Navigation.NavigationStack.Any(x => x is PaidPenaltyDetailPage))
            {
                // The cast throws if a tapped item is not a PenaltyPaidObj.
                await Navigation.PushAsync(new PaidPenaltyDetailPage((PenaltyPaidObj)e.Item));
            }
        }
    }
}
