using System;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvmeZa.General;
using Rg.Plugins.Popup.Services;
using EvmeZa.Constant;
using EvmeZa.SystemService;
using Plugin.BLE;
using EvmeZa.Pages;

namespace EvmeZa.Pages
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class CurrentParkingInfoPage : ContentPage
    {

        /// <summary>
        /// Key under which this page subscribes to, and unsubscribes from, the login-done message,
        /// so both calls must use the same value.
        /// </summary>
        const string tag = "CurrentParkingInfoPage";

        /// <summary>
        /// Set on the first layout pass with a real size so the header insets are re-attached only
        /// once per page instance.
        /// </summary>
        bool IsInsetSetuped;

        public CurrentParkingInfoPage ()
		{
			InitializeComponent ();

            // The loader is set up before the view model gets its callbacks, because the view
            // model may call ToggleLoading while loading parking details.
            GridMain.InitLoader();
            vm.ShowLoading = ToggleLoading;
            vm.ShowLeftHeaderButton = SetLeftHeaderButton;

            InitPage();

            var bleIs = CrossBluetoothLE.Current.IsOn;
        }


        /* This is to fixed the header properly to adjust with inset based on Android and iOS behavior */
        protected override void OnSizeAllocated(double width, double height)
        {
            if (width > 0 && height > 0 && !IsInsetSetuped)
            {
                IsInsetSetuped = true;
                HeaderBar.ReAttachInsets();
            }
            base.OnSizeAllocated(width, height);
        }

        private void InitPage()
        {
            // With no token yet, the detail view is refreshed at once and the full update waits
            // until the app reports that login is done.
            if (string.IsNullOrEmpty(SettingInfo.token))
            {
                vm.RefreshParkingDetailView();

                MessagingCenter.Subscribe<App, bool>(tag, Constants.APP_DONELOGIN_MSG, (page, message) =>
                {
                    // Unsubscribing inside the handler makes it run once, so a later login message
                    // does not trigger a second update.
                    MessagingCenter.Unsubscribe<App, bool>(tag, Constants.APP_DONELOGIN_MSG);
                    vm.UpdateParkingDetail();
                });
            }
            else
            {
                vm.UpdateParkingDetail();
            }
            
            // In debug mode the right header button shows, and tapping it calls DebugExit on the
            // view model.
            if (SettingInfo.IsDebug)
            {
                HeaderBar.RightButtonType = HeaderButtonEnum.PostIcon;
            }
        }

        void SetLeftHeaderButton(bool IsShow)
        {
            HeaderBar.LeftButtonType = IsShow ? HeaderButtonEnum.BackIcon : HeaderButtonEnum.None;
        }

        void ToggleLoading(bool IsLoading)
        {
            GridMain.IsLoading = IsLoading;
        }

        private void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            // Back only works in these two parking states; in any other state the tap does
            // nothing.
            if (vm.CurrentParkingState == ParkingState.BasicEntryReceipt || vm.CurrentParkingState == ParkingState.NonBLEDefault)
            {
                //if user come from history and not insite the parking lot, back against the history
                //if user come from history and insite of the parking lot, back to home
                App.Instance.SetMainTabbedPage(!TransactionHelper.Instance.IsCurrentInParkingLot);
            }
        }

        private void HeaderBar_OnRightBtnTapped(object sender, EventArgs e)
        {
            vm.DebugExit();
        }

        private async void ParkingRate_Tapped(object sender, EventArgs e)
        {
            // A null link, or offline mode, makes the tap do nothing, while a blank link shows the
            // no-results alert.
            if (vm.ParkingDetail.parkingRateInformation != null)
            {
                if (!App.IsOfflineMode)
                {
                    if (!string.IsNullOrWhiteSpace(vm.ParkingDetail.parkingRateInformation))
                    {
                        // The link is fetched raw first, and only a response without
                        // "AccessDenied" is then shown as an image.
                        string responseLink = await TTHttp.Instance.GETRAW(vm.ParkingDetail.parkingRateInformation, false);

                        if (!responseLink.Contains("AccessDenied"))
                        {
                            await ParkingRateView.ShowImageFromURL(vm.ParkingDetail.parkingRateInformation);
                        }
                        else
                        {
                            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("no_results_found"), TTAlertType.Alert);
                        }
                    }
                    else
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("no_results_found"), TTAlertType.Alert);
                    }
                }
            }
        }

    }
}
