/*
 * Shows the season passes tied to one pass, lets the user pick active ones, and sends the picked
 * IDs to a termination popup. Each time the page appears, offline mode sends it back to the root
 * page; otherwise the list loads through the model bound to the list view. Tapping a row or
 * changing a checkbox decides whether the confirm button is disabled. The isDialogShown flag stops
 * a second popup from opening while one is already open. When the popup calls back, the page
 * returns to root and shows a details popup with the stored expiry date.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeZa.Constant;
using EvmeZa.Effect;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.SystemService;
using EvmeZa.UI;
using EvmeZa.UI.Popup.TerminateSeasonPass;
using EvmeZa.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TerminatePassPage : ContentPage
    {
        private SeasonPassObj passData;

        /// <summary>
        /// The list view is bound to this model in SetupControl, so SeasonPassList is both what the
        /// list shows and what selection reads.
        /// </summary>
        private ManagePassModel lvModel = new ManagePassModel();
        private DateTime? PassExpiryDate;

        public bool isDialogShown = false;

        // Constructor to receive PassObj from previous page and show details
        public TerminatePassPage(SeasonPassObj pass, DateTime? expiryDate)
        {
            passData = pass;
            this.PassExpiryDate = expiryDate;
            InitializeComponent();
            // GridMain only exists after InitializeComponent, so the loader must be set up here;
            // GetPassData later turns its IsLoading on and off.
            this.GridMain.InitLoader();

            SetupControl();
        }

        private void SetupControl()
        {
            lvPassUser.SetBinding(ListView.ItemsSourceProperty, "SeasonPassList");
            lvPassUser.BindingContext = lvModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (App.IsOfflineMode)
            {
                await Navigation.PopToRootAsync();
                return;
            }

            // GetPassData is async void, so OnAppearing does not wait for the load, and the load
            // runs again each time the page reappears.
            GetPassData();
        }

        private async void GetPassData()
        {
            GridMain.IsLoading = true;
            // StackContentView stays hidden unless the load succeeds.
            if (await lvModel.GetPassList(passData.id, false))
            {
                StackContentView.IsVisible = true;
                GridMain.IsLoading = false;
            }
            else
            {
                GridMain.IsLoading = false;

                Device.BeginInvokeOnMainThread(() =>
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                });
            }
        }

        private async void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            // Pops only when more than two pages are on the stack; with exactly two, the tap does
            // nothing.
            if (this.Navigation.NavigationStack.Count > 2)
                await Navigation.PopAsync();
        }

        private void BtnConfirm_Clicked(object sender, EventArgs e)
        {
            if (!isDialogShown)
            {
                ShowTerminatePopup();
            }
        }

        private async void ShowTerminatePopup()
        {
            var selectedPassIds = new List<int>();

            for(int i = 0; i < lvModel.SeasonPassList.Count; i++)
            {
                if (lvModel.SeasonPassList[i].isSelected)
                {
                    selectedPassIds.Add(lvModel.SeasonPassList[i].seasonPassId);
                }
            }

            // CloseExistingPage is passed as the popup's completion callback.
            var terminatePopup = new TerminateSeasonPassPopup(selectedPassIds, CloseExistingPage);

            terminatePopup.Disappearing += (s, e) =>
            {
                this.isDialogShown = false;
            };

            this.isDialogShown = true;
            await PopupNavigation.Instance.PushAsync(terminatePopup);
        }

        private async void CloseExistingPage()
        {
            // Returns to the root page before pushing the details popup, so the details popup
            // opens over the root page and not over this page.
            await Navigation.PopToRootAsync();
            var detailPopup = new TerminateSeasonPassDetails(this.PassExpiryDate);

            await PopupNavigation.Instance.PushAsync(detailPopup);
        }

        private void UpdateButtonState()
        {
            // The button is enabled when at least one row is selected; an empty list leaves it
            // disabled.
            var selected = lvModel.SeasonPassList.Where(x => x.isSelected == true).FirstOrDefault();
            if (selected == null)
            {
                this.BtnConfirm.IsSetDisabled = true;
            }
            else
            {
                this.BtnConfirm.IsSetDisabled = false;
            }
        }

        #region Events
        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            UpdateButtonState();
        }

        private void lvPassUser_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var selected = e.Item as ManagePassListData;

            // An active row toggles its selection, and an inactive row is always set to
            // unselected; clearing SelectedItem removes the list's own selection highlight.
            selected.isSelected = selected.isActive ? !selected.isSelected : false;
            lvPassUser.SelectedItem = null;

            UpdateButtonState();
        }

        #endregion
    }
}
