/*
 * Collects a pass count, full name and address for a public season pass, then works out which lot
 * and floor the pass is for before opening the payment summary page. Each entry's text changes
 * update a validity flag, and UpdateButtonState turns on the confirm button only when all three
 * flags hold and the count is positive. BtnConfirm_Clicked checks the count against the last
 * charge tier and calls ProceedToPurchase. That method sets sLotId first and sFloorId second,
 * choosing by itself when there is one option and showing lvLocation when there are several.
 * Tapping an item in that list fills the pending id and calls ProceedToPurchase again, until both
 * ids are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeZa.Constant;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchasePublicPassPage : ContentPage
    {
        /// <summary>
        /// Location and pass given to the constructor; their ids go into the purchase request, and
        /// the pass settings supply the lots, floors and charge tiers.
        /// </summary>
        private SPassLocationObj SPassLocation;
        private SPassLocationPassObj SPass;

        /// <summary>
        /// Lot and floor chosen for this purchase; null means not chosen yet. ProceedToPurchase
        /// fills sLotId before sFloorId, and resetSelection clears both.
        /// </summary>
        private int? sFloorId = null;
        private int? sLotId = null;
        /// <summary>
        /// Parsed pass count; int.TryParse leaves it 0 when the text is not a whole number.
        /// </summary>
        private int sPassCount = 0;

        bool IsValidFullName = false;
        bool IsValidAddress = false;
        bool IsValidPassCount = false;

        public PurchasePublicPassPage(SPassLocationObj location, SPassLocationPassObj spass)
        {
            SPassLocation = location;
            SPass = spass;
            // InitializeComponent has to run before SetupControl and the label assignments,
            // because they use controls created from the XAML.
            InitializeComponent();
            GridMain.InitLoader();

            SetupControl();
            lblBuildingName.Text = location.buildingName;
            lblCompanyName.Text = location.companyName;
            lblSeasonPassName.Text = spass.name;
        }

        protected override bool OnBackButtonPressed()
        {
            HeaderBar_OnLeftBtnTapped(null, null);

            // Returning true stops the default back navigation, so the header handler decides
            // whether to close the list or pop the page.
            return true;
        }

        private void SetupControl()
        {
            this.EntTotalPass.EntryText.Keyboard = Keyboard.Numeric;
            this.EntTotalPass.EntryText.TextChanged += (s, e) =>
            {
                // A negative entry such as "-3" still parses and sets the flag, so
                // UpdateButtonState also requires sPassCount to be above zero.
                IsValidPassCount = int.TryParse(e.NewTextValue, out sPassCount);
                UpdateButtonState();
            };

            this.EntFullName.EntryText.Keyboard = Keyboard.Plain;
            this.EntFullName.EntryText.TextChanged += (s, e) =>
            {
                // Text made only of spaces counts as filled here.
                IsValidFullName = !String.IsNullOrEmpty(e.NewTextValue);
                UpdateButtonState();
            };

            this.EntAddress.EntryText.Keyboard = Keyboard.Plain;
            this.EntAddress.EntryText.TextChanged += (s, e) =>
            {
                IsValidAddress = !String.IsNullOrEmpty(e.NewTextValue);
                UpdateButtonState();
            };
        }

        /// <summary>
        /// Each call moves one step: find the lot, then the floor, then build the request. When
        /// there is only one choice, it sets the id and calls itself again. When there are several,
        /// it shows the list and returns, and lvLocation_ItemTapped picks up from there.
        /// </summary>
        private async void ProceedToPurchase()
        {
            if (!sLotId.HasValue)
            {
                //select lot if have
                //get list of lot from public
                var listLot = SPass.settings.Where(x => x.isPublic).ToList();

                // Only public lots are offered; if there are none, an error is shown and the
                // purchase stops.
                if (listLot.Count == 0)
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                }
                else if (listLot.ToList().Count == 1)
                {
                    //auto select lot
                    sLotId = listLot[0].lotId;
                    ProceedToPurchase();
                }
                else
                {
                    //select lot
                    List<Item> lotDS = new List<Item>();
                    foreach (var i in listLot)
                    {
                        lotDS.Add(new Item(i.lotId, i.lotName));
                    }

                    lvLocation.ItemsSource = lotDS;
                    GridLocationView.IsVisible = true;

                    return;
                }
                return;
            }
            else
            {
                if (!sFloorId.HasValue)
                {
                    var lot = SPass.settings.Where(x => x.isPublic && x.lotId == sLotId).FirstOrDefault();

                    // A lot with no floor list can still go on if it has its own floorId; with
                    // neither, the purchase stops with an error.
                    if (lot == null || lot.floors == null || lot.floors.Count == 0)
                    {
                        if (lot == null || !lot.floorId.HasValue)
                        {
                            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                            return;
                        }
                    }

                    // The lot's floorId is used before its floor list, so the list is shown only
                    // when the lot has no floorId and more than one floor.
                    if (lot.floorId.HasValue)
                    {
                        sFloorId = lot.floorId;
                        ProceedToPurchase();
                    }
                    else if (lot.floors.Count == 1)
                    {
                        //auto select floor
                        sFloorId = lot.floors[0].id;
                        ProceedToPurchase();
                    }
                    else
                    {
                        //select floor
                        List<Item> lotDS = new List<Item>();
                        foreach (var i in lot.floors)
                        {
                            lotDS.Add(new Item(i.id, i.name));
                        }

                        lvLocation.ItemsSource = lotDS;
                        GridLocationView.IsVisible = true;

                        return; //stay
                    }
                }
                else
                {
                    // The lot and floor are looked up again from the stored ids because the
                    // floor's leftSpace is passed to the summary page.
                    var lot = SPass.settings.Where(x => x.isPublic && x.lotId == sLotId).FirstOrDefault();

                    if (lot == null || lot.floors == null)
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                        return;
                    }

                    var floor = lot.floors.Where(x => x.id == sFloorId).FirstOrDefault();
                    if (floor == null)
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                        return;
                    }

                    // Both ids are set on this branch, so GetValueOrDefault gives back the chosen
                    // values.
                    PurchaseInvoicePOSTObj post = new PurchaseInvoicePOSTObj 
                    { 
                        isIndividual = false, 
                        userGroupId = null, //individual only
                        locationId = SPassLocation.locationId, 
                        buildingId = SPassLocation.buildingId,
                        floorId = sFloorId.GetValueOrDefault(), 
                        lotId = sLotId.GetValueOrDefault(), 
                        parkingRateId = SPass.id, 
                        Quantity = sPassCount
                    };

                    await Navigation.PushAsync(
                        new PassPaymentSummaryPage(false, post, SPass.tAndCId, SPass.applicationFormId,
                        Convert.ToInt32(floor.leftSpace), 1, SPass.chargeTiers, EntFullName.Text.Trim(), EntAddress.Text.Trim())
                        );

                    // Runs after the summary page has been pushed, so coming back to this page
                    // starts lot selection again.
                    resetSelection();
                }
            }
        }

        private void resetSelection()
        {
            sLotId = null;
            sFloorId = null;
            lvLocation.ItemsSource = null;
            GridLocationView.IsVisible = false;
        }

        /// <summary>
        /// While the lot or floor list is open, back only closes it and clears both ids; otherwise
        /// the page is popped.
        /// </summary>
        private async void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            if (GridLocationView.IsVisible)
            {
                //cancel the location select
                resetSelection();
            }
            else
            {
                if (Navigation.NavigationStack.Any(x => x.GetType() == typeof(PurchasePublicPassPage)))
                {
                    await Navigation.PopAsync();
                }
            }
        }

        private void UpdateButtonState()
        {
            if (IsValidAddress && IsValidFullName && IsValidPassCount)
            {
                // An entry of "0" parses but still leaves the button disabled.
                if (sPassCount > 0)
                {
                    BtnConfirm.IsSetDisabled = false;
                    return;
                }
            }

            BtnConfirm.IsSetDisabled = true;
        }

        private void BtnConfirm_Clicked(object sender, EventArgs e)
        {
            // The quantityEnd of the last tier in the list is the largest count allowed; if that
            // tier ends at 50, a count of 60 shows the alert with 50 and stops.
            if (SPass.chargeTiers != null && SPass.chargeTiers.Count > 0)
            {
                //if more than tier, alert
                if (sPassCount > SPass.chargeTiers[SPass.chargeTiers.Count - 1].quantityEnd)
                {
                    var tierObj = SPass.chargeTiers[SPass.chargeTiers.Count - 1];

                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"),
                        String.Format(ResourceLoader.Instance.GetString("msg_spass_exceeded_tier_setting"),
                        tierObj.quantityEnd), TTAlertType.Alert);
                    return;
                }
            }

            // Does nothing if a summary page is already on the stack, so repeated taps do not
            // start a second purchase.
            if (!base.Navigation.NavigationStack.Any(x => x.GetType() == typeof(PassPaymentSummaryPage)))
            {
                ProceedToPurchase();
            }
        }

        private void lvLocation_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = (Item)e.Item;

            // The list shows lots until sLotId is set and floors after that, so the pending id
            // decides which field the tapped key fills.
            if (!sLotId.HasValue)
            {
                sLotId = item.intKey;
            }
            else
            {
                sFloorId = item.intKey;
            }
            ProceedToPurchase();
        }
    }
}
