/*
 * Shows the user's parking bills in two tabs, unpaid and paid, and handles the header bar, a
 * navigation menu overlay, the back button, export and renewal. Page state such as the current
 * tab, the bill lists, selections and the busy flag lives on the ParkingBillModel instance, not on
 * the page. Tab taps flip viewModel.IsCurrentTabUnpaid and retitle the header. The LoadBillPaid
 * and LoadBillUnpaid commands empty the model's lists and reload them under the IsBusy flag. The
 * NavigationMenu field is the only record of whether the menu is open: handlers create it and add
 * it to GridMain to show it, then remove it and set it to null to hide it, and several handlers
 * close it first.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using EvmeZa.Model;
using EvmeZa.SystemService;
using EvmeZa.Resx;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.Object;
using EvmeZa.Control;
using FFImageLoading.Forms;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Runtime.CompilerServices;

namespace EvmeZa.Pages
{
    public partial class ParkingBillPage : ContentPage
    {
        #region Local Variable

        public BillUnpaidGroup TemporaryBill { get; set; }
        private bool isRequesting;
        private int billOffset;
        private int billCount = 15;
        private bool onScrolling;
        /// <summary>
        /// Taken from ParkingBillModel.Instance in the constructor. Bindings reach the model
        /// through this property because the page, not the model, is the binding context.
        /// </summary>
        public ParkingBillModel viewModel { get; }
        public Command LoadItemsCommand { get; }
        public Command LoadMorePaidItemsCommand { get; }
        public Command LoadMoreUnpaidItemsCommand { get; }
        public Command LoadBillPaid { get; }
        public Command LoadBillUnpaid { get; }
        /// <summary>
        /// Null means the menu overlay is closed. Every open path checks for null first, so at most
        /// one menu from this page is in GridMain at a time.
        /// </summary>
        public NavigationMenu NavigationMenu { get; set; }
        #endregion

        #region Controls

        private CustomGridMain GridMain;
        private HeaderBarView HeaderBar;
        private Grid BillTabLayout;
        private StackLayout UnpaidTab;
        private Label UnpaidText;
        private BoxView UnpaidIndicator;
        private Label PaidText;
        private BoxView PaidIndicator;
        private Grid StackContentViewPaid;
        private Grid selectAllLayout;
        private CheckBox cbSelectAll;
        private BoxView SelectAllDivider;
        private CustomListView lvParkingBillPaid;
        private ButtonBorder ExportBtn;
        private RefreshView StackPaidEmptyView;
        private Grid StackContentViewUnpaid;
        private CustomListView lvParkingBillUnpaid;
        private ButtonBorder RenewBtn;
        private RefreshView StackUnpaidEmptyView;
        private Grid GridOfflineMode;
        private Xamarin.Forms.Image ImgBackground;
        private Button WifiBtn;
        #endregion

         public ParkingBillPage()
        {
            // Must run before the WifiBtn line, because the controls, WifiBtn included, are
            // created here and would still be null before this call.
            InitializeComponent();
            // The wifi form button is only for Dorvirex users and is hidden for everyone else.
            if (!DataAccess.IsDorvirexUser())
                WifiBtn.IsVisible = false;

            viewModel = ParkingBillModel.Instance;
            LoadBillPaid = new Command(async () => await ExecuteLoadBillPaidCommand());
            LoadBillUnpaid = new Command(async () => await ExecuteLoadBillUnpaidCommand());

            // Bindings resolve against the page's own properties, such as viewModel and the
            // commands, not against the model directly.
            BindingContext = this;
        }

        // The page's layout (InitializeComponent, CreateEmptyBillView) was moved to ParkingBillPage.Layout.cs.

        #region Overiden Methods
        protected override void OnAppearing()
        {
            base.OnAppearing();

        }

        /// <summary>
        /// Returns true on every path, so the system never handles back by itself. The checks run
        /// in order and only the first that matches acts.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // With only a close icon on the left and no right button, back is handled by messaging
            // the dashboard instead of popping this page.
            if (HeaderBar.RightButtonType == HeaderButtonEnum.None && HeaderBar.LeftButtonType == HeaderButtonEnum.CloseIcon)
            {
                EventMessagingCenter.Send(this, Constant.EventMSGConstant.DashboardMenu);
                return true;
            }

            // An open menu takes priority: back only closes it and stays on the page.
            if (NavigationMenu != null)
            {
                HideMenuTapped(null, null);
                return true;
            }

            // Pending changes or any CRUD state other than None: back hides the bottom buttons and
            // returns to Read instead of leaving the page. Only a None state pops the page.
            if (IsChangesMade)
            {
                HideBottomBtn();

                CrudRequest = CRUDStatus.Read;
            }
            else
            {
                if (CrudRequest == CRUDStatus.None)
                {
                    Application.Current.MainPage.Navigation.PopAsync();
                }
                else
                {
                    HideBottomBtn();
                    CrudRequest = CRUDStatus.Read;
                }
            }

            return true;
        }

        #endregion

        #region Local Methods

        private async void LogoutTapped(object sender, EventArgs e)
        {
            await ParkingLogin.RequestForSignOutV2();
        }

        /// <summary>
        /// Ignores its arguments, which is why OnBackButtonPressed can pass nulls. Does nothing
        /// when the menu is already closed.
        /// </summary>
        private void HideMenuTapped(object sender, EventArgs e)
        {
            if (NavigationMenu != null)
            {
                NavigationMenu.IsVisible = false;
                GridMain.Children.Remove(NavigationMenu);
                NavigationMenu = null;
            }
        }

        void SettingBtn_Clicked(object sender, EventArgs e)
        {
            // Only opens the menu. Unlike the header's btnMenu branch, a second click does not
            // close it.
            if (NavigationMenu == null)
            {
                var customSetting = new CustomSetting();

                customSetting.NavigateToAnotherPage = NavigateToAnotherPage;

                customSetting.LogoutTap = LogoutTapped;
                customSetting.HideMenuTap = HideMenuTapped;

                // The menu gets this page's navigation, logout and hide handlers as callbacks, so
                // its selections come back into NavigateToAnotherPage and HideMenuTapped.
                NavigationMenu = new NavigationMenu(NavigateToAnotherPage,LogoutTapped, HideMenuTapped, true);

                GridMain.Children.Add(NavigationMenu);
            }
        }

        /// <summary>
        /// The sender is expected to be a string equal to the target page's type name. Selections
        /// are ignored when the menu is not open, and unknown names fall through the default case
        /// without acting.
        /// </summary>
        void NavigateToAnotherPage(object sender)
        {
            if (sender == null)
                return;

            if (NavigationMenu != null)
            {
                string navSelected = (string)sender;
                switch (navSelected)
                {
                    case nameof(ParkingDashboardPage):
                        {
                            // The dashboard is the navigation root, so this pops everything above
                            // it instead of pushing a new page.
                            Application.Current.MainPage.Navigation.PopToRootAsync();
                        }
                        break;
                    case nameof(RenewHistoryPage):
                        {
                            HeaderBar.LeftButtonType = HeaderButtonEnum.BackIcon;
                            // Modally pushed pages get a close icon on the left, and this page's
                            // own header switches to a back icon.
                            Application.Current.MainPage.Navigation.PushModalAsync(new RenewHistoryPage() { HeaderBar = { LeftButtonType = HeaderButtonEnum.CloseIcon } }, false);
                        }
                        break;
                    case nameof(NotificationPage):
                        {
                            HeaderBar.LeftButtonType = HeaderButtonEnum.BackIcon;
                            Application.Current.MainPage.Navigation.PushModalAsync(new NotificationPage() { HeaderBar = { LeftButtonType = HeaderButtonEnum.CloseIcon } }, false);
                        }
                        break;
                    case nameof(ParkingBillPage):
                        {
                            // Pushes a fresh instance of this same page onto the stack rather than
                            // ignoring the selection.
                            Application.Current.MainPage.Navigation.PushAsync(new ParkingBillPage());
                        }
                        break;
                    case nameof(ParkingRedeemPage):
                        {
                            HeaderBar.LeftButtonType = HeaderButtonEnum.BackIcon;
                            Application.Current.MainPage.Navigation.PushModalAsync(new ParkingRedeemPage() { HeaderBar = { LeftButtonType = HeaderButtonEnum.CloseIcon } }, false);
                        }
                        break;
                    case nameof(ParkingNFCPage):
                        {
                            HeaderBar.LeftButtonType = HeaderButtonEnum.BackIcon;
                            Application.Current.MainPage.Navigation.PushModalAsync(new ParkingNFCPage() { HeaderBar = { LeftButtonType = HeaderButtonEnum.CloseIcon} }, false);
                        }
                        break;
                    case nameof(ParkingLocalPage):
                        {
                            HeaderBar.LeftButtonType = HeaderButtonEnum.BackIcon;
                            Application.Current.MainPage.Navigation.PushModalAsync(new ParkingLocalPage() { HeaderBar = { LeftButtonType = HeaderButtonEnum.CloseIcon } }, false);
                        }
                        break;
                    default:
                        { }
                        break;
                }

            }
        }

        void NotificationButton_Clicked(object sender, EventArgs e)
        {
            // This route sets this page's header to the close icon, while the menu route to the
            // same page sets the back icon.
            HeaderBar.LeftButtonType = HeaderButtonEnum.CloseIcon;
            Application.Current.MainPage.Navigation.PushModalAsync(new NotificationPage() { HeaderBar = { LeftButtonType = HeaderButtonEnum.CloseIcon } }, false);
        }

        async void ExportBtn_Clicked(object sender, EventArgs e)
        {
            // The unpaid tab blocks Dorvirex users with an alert. It then returns silently if
            // unpaidItemsCollected is null, and shows an alert if it is empty. Otherwise it hands
            // viewModel.billUnpaidObjects to the platform's ItextDelegate.
            if(viewModel.IsCurrentTabUnpaid)
            {
                if (DataAccess.IsDorvirexUser())
                {
                    await App.CurrentApp.MainPage.DisplayAlert(AppResources.Error, AppResources.DorviRexUnpaidExportRestriction, AppResources.btn_label_ok);

                    return;
                }

                if (unpaidItemsCollected == null)
                    return;

                if (unpaidItemsCollected.Count < 1)
                {
                    await App.CurrentApp.MainPage.DisplayAlert(AppResources.Error, AppResources.NoParkingTransaction, AppResources.btn_label_ok);
                }
                else
                {
                    await DependencyService.Get<ItextDelegate>().GenerateRecieptRecord(viewModel.billUnpaidObjects);
                }
            }
            else
            {
                // The paid tab has no user restriction. A null list returns silently, an empty
                // list shows an alert, and anything else is handed to the exporter.
                if(viewModel.billPaidObjects == null)
                    return;

                if (viewModel.billPaidObjects.Count < 1)
                {
                    await App.CurrentApp.MainPage.DisplayAlert(AppResources.Error, AppResources.NoParkingTransaction, AppResources.btn_label_ok);
                }
                else
                {
                    await DependencyService.Get<ItextDelegate>().GenerateRecieptRecord(viewModel.billPaidObjects);
                }
            }
            
        }

        void RenewBtn_Clicked(object sender, EventArgs e)
        {
            List<ParkingBillObject> itemsSelected;

            // Dorvirex users get a toast and cannot open renewal at all.
            if (DataAccess.IsDorvirexUser())
            {
                DependencyService.Get<IMessage>().LongAlert(AppResources.DorviRexUnpaidRenewalRestriction);

                return;
            }

            // Select-all also resets its own flag, so the next renewal starts from individual
            // checkboxes unless it is toggled again.
            if (viewModel.IsSelectAllToggled)
            {
                viewModel.IsSelectAllToggled = false;

                itemsSelected = viewModel.billUnpaidObjects.ToList();
            }
            else
            {
                itemsSelected = viewModel.billUnpaidObjects.Where(r => r.IsSelected).ToList();
            }

            // At least one bill must be chosen. The alert is not awaited, so the method returns
            // right away.
            if(itemsSelected.Count < 1)
            {
                Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.err_unpaid_bill, AppResources.btn_label_ok);

                return;
            }
            

            // One invalid bill rejects the whole selection. For example, with three bills chosen
            // and the second having display_delete_button set, an alert is shown and nothing is
            // pushed.
            for (var x = 0; x < itemsSelected.Count; ++x)
            {
                if (itemsSelected[x].display_delete_button)
                {
                    Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.err_select_valid_item, AppResources.btn_label_ok);

                    return;
                }
            }

            selectAllLayout.IsVisible = true;

            // The renew page gets both the chosen subset and the full unpaid collection.
            Navigation.PushModalAsync(new ParkingRenewPage(itemsSelected, viewModel.billUnpaidObjects), false);
        }

        void SelectAll_Tapped(object sender, System.EventArgs e)
        {
            // Flips the flag, then writes its new value to every unpaid bill. For example, with 4
            // bills and 2 checked by hand, the first tap checks all 4. A second tap unchecks all
            // 4, including the two checked by hand.
            viewModel.IsSelectAllToggled = !viewModel.IsSelectAllToggled;

            // Uneven row sizing is turned off while the loop rewrites IsSelected and turned back
            // on after it.
            lvParkingBillUnpaid.HasUnevenRows = false;

            if (viewModel.IsSelectAllToggled)
            {
                for (int x = 0; x < viewModel.billUnpaidObjects.Count; ++x)
                {
                    viewModel.billUnpaidObjects[x].IsSelected = true;
                }
            }
            else
            {
                for (int x = 0; x < viewModel.billUnpaidObjects.Count; ++x)
                {
                    viewModel.billUnpaidObjects[x].IsSelected = false;
                }
            }

            lvParkingBillUnpaid.HasUnevenRows = true;
        }

        void WifiBtn_Clicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri(AppResources.label_wififormurl));
        }

        void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            var senderBtn = sender as Button;
            // The sender must be a Button, because the cast uses as and StyleId is read without a
            // null check. Any other StyleId is ignored.
            switch (senderBtn.StyleId)
            {
                case "btnMenu":
                    {
                        // Toggles the menu: it creates and adds the menu when closed, and removes
                        // it and clears the field when open.
                        if (NavigationMenu == null)
                        {
                            NavigationMenu = new NavigationMenu(NavigateToAnotherPage, LogoutTapped, HideMenuTapped);

                            GridMain.Children.Add(NavigationMenu);
                        }
                        else
                        {
                            GridMain.Children.Remove(NavigationMenu);

                            NavigationMenu = null;
                        }
                    }
                    break;
                case "btnModeBack":
                    {
                        // This branch assumes the page was presented modally.
                        Application.Current.MainPage.Navigation.PopModalAsync();
                    }
                    break;
            }
        }

        void HeaderBar_OnRightBtnTapped(object sender, EventArgs e)
        {
            
        }

        void HeaderBar_OnRightBtn1Tapped(object sender, EventArgs e)
        {
            string urlLink = AppResources.label_helpcenter;

            // The menu is closed before any link is opened, whatever the button type.
            if (NavigationMenu != null)
            {
                NavigationMenu.IsVisible = false;
                GridMain.Children.Remove(NavigationMenu);
                NavigationMenu = null;
            }


            // Only the help icon type opens the help center link. Other types do nothing.
            switch (HeaderBar.RightButton1Type)
            {
                case HeaderButtonEnum.NavHelpIcon:
                    {
                        Device.OpenUri(new Uri(urlLink));
                    }
                    break;
                default:
                    {

                    }
                    break;
            }
        }

        async void PaidLvOnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // An empty list returns before any indexing of the last element.
            if (viewModel.billPaidObjects.Count < 1)
                return;

            var current = (ParkingBillObject)e.Item;

            if (onScrolling && !current.is_placeholder)
            {
                if (viewModel.billPaidObjects[viewModel.billPaidObjects.Count - 1] == e.Item)
                {
                }
            }
        }

        async void UnpaidTapCommand(object sender, EventArgs e)
        {
            // Tapping the tab that is already showing does nothing. Because of this guard, the
            // toggle below always sets the flag to true.
            if (viewModel.IsCurrentTabUnpaid)
                return;

            HeaderBar.TitleText = AppResources.label_unpaidbill;

            viewModel.IsCurrentTabUnpaid = viewModel.IsCurrentTabUnpaid ? false : true;
        }

        async void PaidTapCommand(object sender, EventArgs e)
        {
            // The same guard as the unpaid tab, so the toggle below always sets the flag to false.
            if (!viewModel.IsCurrentTabUnpaid)
                return;

            HeaderBar.TitleText = AppResources.label_paidbill;

            viewModel.IsCurrentTabUnpaid = viewModel.IsCurrentTabUnpaid ? false : true;
        }

        async void billList_Refreshing(object sender, EventArgs e)
        {
            // Pull-to-refresh on either list reloads through RenewBillData.
            await RenewBillData();
        }

        #endregion

        #region Commands

        async Task ExecuteLoadBillPaidCommand()
        {
            // A load that starts while another is running returns at once without reloading. The
            // same IsBusy flag also blocks the unpaid loader.
            if (viewModel.IsBusy)
            {
                return;
            }
                
            
            viewModel.IsBusy = true;
            // The lists are replaced before fetching, so the view empties first. SerialList is
            // shared with the unpaid loader and is reset by both loaders. The HashSet passed in is
            // empty, so the new collection starts empty.
            viewModel.SerialList = new List<List<ParkingBillObject>>();
            viewModel.billPaidObjects = new ObservableCollectionRangeExt<ParkingBillObject>(new HashSet<ParkingBillObject>());

            try
            {
                await viewModel.ExecuteLoadPaidItemsCommand();
            }
            catch (Exception ex)
            {
                // Any failure is shown as a long toast instead of propagating. The finally block
                // clears IsBusy so that later loads can run.
                DependencyService.Get<IMessage>().LongAlert(ex.Message);
            }
            finally
            {
                viewModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Mirrors the paid loader, but resets and fills billUnpaidObjects.
        /// </summary>
        async Task ExecuteLoadBillUnpaidCommand()
        {
            if (viewModel.IsBusy)
            {
                return;
            }

            viewModel.IsBusy = true;
            viewModel.SerialList = new List<List<ParkingBillObject>>();
            // Replacing the collection also drops every IsSelected flag on the old unpaid items.
            viewModel.billUnpaidObjects = new ObservableCollectionRangeExt<ParkingBillObject>(new HashSet<ParkingBillObject>());

            try
            {
                await viewModel.ExecuteLoadUnpaidItemsCommand();
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().LongAlert(ex.Message);
            }
            finally
            {
                viewModel.IsBusy = false;
            }
        }

        #endregion
    }
}
