/*
 * Tracks which penalty tab is shown. Setting IsCurrentTabUnpaid swaps SelectedView between the
 * paid and unpaid listing views and refreshes the one shown. InitPenaltyListingView creates both
 * views and must run before the tab is switched.
 */
using System;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using EvmeZa.General;

namespace EvmeZa.Pages.Penalty
{
    public class PenaltyPageVM : ObservableObject
    {
        const string MESSENGER_KEY = nameof(PenaltyPageVM);
        
        bool _IsCurrentTabUnpaid = true;
        public bool IsCurrentTabUnpaid
        {
            get => _IsCurrentTabUnpaid;
            set
            {
                SetProperty(ref _IsCurrentTabUnpaid, value);
                // Runs even when the value is unchanged, so selecting the current tab again still
                // refreshes its data.
                UpdateSelectedView();
            }
        }
        
        void UpdateSelectedView()
        {
            if (IsCurrentTabUnpaid)
            {
                SelectedView = unpaidView;
                unpaidView.RefreshData();
            }
            else
            {
                SelectedView = paidView;
                paidView.RefreshData();
            }
        }

        ContentView? _SelectedView;
        PenaltyPaidListingView? paidView;
        PenaltyUnpaidListingView? unpaidView;
        public ContentView? SelectedView
        {
            get => _SelectedView;
            set => SetProperty(ref _SelectedView, value);
        }

        public Action<bool>? SetLoading;
        
        public void InitPenaltyListingView()
        {
            // The paid view gets the delegate SetLoading holds at this moment, so SetLoading has
            // to be assigned before this call.
            paidView = new PenaltyPaidListingView(SetLoading);
            unpaidView = new PenaltyUnpaidListingView(this);
                        
            // Shows the unpaid tab first, because the flag starts as true.
            UpdateSelectedView();
        }
    }
}
