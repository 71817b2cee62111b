/*
 * Shows a paid penalty: the constructor passes the penalty and a loading callback to vm, which
 * turns GridMain's loader on and off, and the header's left button goes back.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvmeZa.Object;


namespace EvmeZa.Pages.Penalty
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaidPenaltyDetailPage : ContentPage
    {
        public PaidPenaltyDetailPage(PenaltyPaidObj penaltyDetail)
        {
            InitializeComponent();

            GridMain.InitLoader();

            vm.PenaltyDetail = penaltyDetail;
            // Lets vm switch GridMain's loader without holding a reference to the page.
            vm.SetLoading = (isLoading) => SetLoading(isLoading);
        }

        void SetLoading(Boolean isLoading)
        {
            GridMain.IsLoading = isLoading;
        }

        private void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            // Pops only while some PaidPenaltyDetailPage is still on the navigation stack;
            // PopAsync is not awaited.
            if (Navigation.NavigationStack.Any(x => x is PaidPenaltyDetailPage))
            {
                Navigation.PopAsync();
            }
        }
    }
}
