/*
 * Hosts the penalty listing and switches the header between normal and payment mode based on
 * messages from the listing. While the page is visible it listens for a MessagingCenter message
 * sent under MESSENGER_KEY, and the bool it carries sets isPaymentMode and the header buttons. In
 * payment mode, header taps go back to the listing as OnActionButtonClicked, with false for close
 * and true for confirm. Otherwise the left tap pops the page. Tab taps only flip
 * vm.IsCurrentTabUnpaid.
 */
using System;
using System.Linq;
using EvmeZa.Pages.Penalty;
using EvmeZa.SystemService;
using EvmeZa.Constant;
using EvmeZa.Object;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PenaltyPage : ContentPage
    {
        public const string MESSENGER_KEY = "PenaltyUnpaidListingView";
        public const string OnActionButtonClicked = "OnActionButtonClicked";
        bool isPaymentMode = false;
        public PenaltyPage()
        {
            InitializeComponent();
            GridMain.InitLoader();
            // SetLoading is handed to the view model before InitPenaltyListingView, so any loading
            // state raised during set-up reaches the grid loader that InitLoader prepared.
            vm.SetLoading = SetLoading;
            vm.InitPenaltyListingView();
        }

        void SetPaymentMode(string sender, bool IsPaymentMode)
        {
            isPaymentMode = IsPaymentMode;
            if(IsPaymentMode)
            {
                HeaderBar.LeftButtonType = HeaderButtonEnum.CloseIcon;
                HeaderBar.RightButtonType = HeaderButtonEnum.TickIcon;
            }
            else{
                HeaderBar.LeftButtonType = HeaderButtonEnum.BackIcon;
                HeaderBar.RightButtonType = HeaderButtonEnum.None;
            }
        }

        #region Lifecycle Reference Cleanup
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The subscription lives only between appearing and disappearing, so mode changes sent
            // while the page is hidden are ignored.
            MessagingCenter.Subscribe<string,bool>(MESSENGER_KEY,
               "SETPAYMENTMODE_KEY",
               SetPaymentMode);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<string,bool>(MESSENGER_KEY, "SETPAYMENTMODE_KEY");
        }
        #endregion

        #region Methods
        private void SetLoading(bool isShowLoading)
        {
            GridMain.IsLoading = isShowLoading;
        }
        #endregion

        private void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            if(isPaymentMode)
            {
                MessagingCenter.Send<string, bool>(MESSENGER_KEY, OnActionButtonClicked, false);
            }
            else
            {
                PopPenaltyPage();
            }
        }

         private void HeaderBar_OnRightBtnTapped(object sender, EventArgs e)
        {
            if(isPaymentMode)
            {
                MessagingCenter.Send<string, bool>(MESSENGER_KEY, OnActionButtonClicked, true);
            }
        }

        async void PopPenaltyPage()
        {
            // Pops only when a PenaltyPage is on the navigation stack; otherwise the back tap does
            // nothing.
            if (Navigation.NavigationStack.Any(x => x is PenaltyPage))
            {
                await Navigation.PopAsync();
            }
        }

        void UnpaidTapCommand(object sender, EventArgs e) => vm.IsCurrentTabUnpaid = true;

        void PaidTapCommand(object sender, EventArgs e) => vm.IsCurrentTabUnpaid = false;
    }
}
