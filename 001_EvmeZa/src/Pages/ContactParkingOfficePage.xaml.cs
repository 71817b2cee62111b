/*
 * Lets the user pick an inquiry category (general, season pass or app issue), then either tap a
 * preset issue button or type a description, and routes the resulting message to a parking-office
 * support page or to an email draft. The picker sets the shared SelectedItem and decides which of
 * three layouts is visible. Each preset button stores its own text in the shared contactMsg and
 * highlights itself through SetupButton. It then either opens the support selection directly or
 * first shows a card/plate popup, whose callback SetupCardNumCarPlateNumData appends those numbers
 * before opening it. OpenParkingOfficeSupportSelection asks the service for a support list: a null
 * or empty list falls back to email, otherwise ParkingOfficeSupportPage is pushed.
 */
using System;
using System.Linq;
using EvmeZa.Constant;
using EvmeZa.Object;
using EvmeZa.SystemService;
using EvmeZa.UI;
using EvmeZa.UI.Popup.SeasonPass;
using EvmeZa.Utils;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactParkingOfficePage : ContentPage
    {
        /// <summary>
        /// Current category; always one of the three items below, since the handler compares
        /// against it by reference and assigns only these. Its name goes into the email subject and
        /// the support page.
        /// </summary>
        Item SelectedItem;
        Item generalItem;
        Item seasonPassItem;
        Item appIssueItem;

        /// <summary>
        /// Message being built for the selected issue: a button handler or BtnNext_Clicked sets it,
        /// and SetupCardNumCarPlateNumData may append card and plate lines to it.
        /// </summary>
        string contactMsg = "";

        public ContactParkingOfficeService service = new ContactParkingOfficeService();

        public ContactParkingOfficePage()
        {
            InitializeComponent();
            // Must follow InitializeComponent because SetupControl reads and writes the
            // XAML-generated controls.
            SetupControl();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Called with no arguments, so every issue button is shown unhighlighted each time the
            // page reappears, for example after returning from the support page.
            SetupButton();
        }

        public void SetupControl()
        {
            PickerType.PickerTitle = ResourceLoader.Instance.GetString("type");

            // The keys "0", "1" and "2" are what PickerType_OnItemSelected and BtnNext_Clicked
            // branch on; changing them means changing those checks too.
            generalItem = new Item("0", ResourceLoader.Instance.GetString("general_inquiry"), null);
            seasonPassItem = new Item("1", ResourceLoader.Instance.GetString("seasonpass"), null);
            appIssueItem = new Item("2", ResourceLoader.Instance.GetString("app_issue"), null);

            var dataSource = new System.Collections.Generic.List<EvmeZa.Object.Item>
            {
                generalItem,
                seasonPassItem,
                appIssueItem
            };
            PickerType.ItemSource = dataSource;

            // The selection handler is attached only afterwards, so this initial selection does
            // not pass through it; SelectedItem and the general layout's visibility are set by
            // hand instead.
            PickerType.SelectedItem = generalItem;
            SelectedItem = generalItem;
            flGeneralInquiry.IsVisible = true;

            PickerType.OnItemSelected += PickerType_OnItemSelected;
        }

        private void PickerType_OnItemSelected(object sender, EventItem e)
        {
            if (e.SelectedItem != null)
            {
                // Reference comparison: re-picking the current item changes nothing, and a key
                // outside "0"–"2" also leaves state and layouts untouched.
                if (e.SelectedItem == SelectedItem)
                    return;

                if (e.SelectedItem.itemKey == "0")
                {
                    SelectedItem = generalItem;

                    flGeneralInquiry.IsVisible = true;
                    flSeasonPass.IsVisible = false;
                    flAppIssue.IsVisible = false;
                }
                else if (e.SelectedItem.itemKey == "1")
                {
                    SelectedItem = seasonPassItem;

                    flGeneralInquiry.IsVisible = false;
                    flSeasonPass.IsVisible = true;
                    flAppIssue.IsVisible = false;
                }
                else if (e.SelectedItem.itemKey == "2")
                {
                    SelectedItem = appIssueItem;

                    flGeneralInquiry.IsVisible = false;
                    flSeasonPass.IsVisible = false;
                    flAppIssue.IsVisible = true;
                }
            }
        }

        private async void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            // Pops only when a page lies beneath this one; if this page is the root, the tap does
            // nothing.
            if (Navigation.NavigationStack.Count >= 2)
            {
                await Navigation.PopAsync();
            }
        }

        private async void ReportFailedRenewOrBuySP(object sender, EventArgs e)
        {
            // Button text becomes the start of the message; the popup callback later appends the
            // card and plate details to it.
            contactMsg = BtnFailRenewOrBuySP.Text;
            SetupButton(IsClickedOnFailedRenewOrBuySP: true);
            SPCardNumCarPlateNumPopup popupView = new SPCardNumCarPlateNumPopup(SetupCardNumCarPlateNumData);
            // SetupCardNumCarPlateNumData is handed to the popup as a delegate taking (cardNum,
            // carPlateNum); once the push is awaited, SetupButton() clears the highlight on every
            // button.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupView, false);
            SetupButton();
        }

        private void ReportCannotEnterExit(object sender, EventArgs e)
        {
            // Issues that need no card or plate go straight to the support selection; the
            // highlight set here stays until the email branch or OnAppearing resets it.
            contactMsg = BtnCannotEnterExit.Text;
            SetupButton(IsClickedOnCannotEnterExit: true);
            OpenParkingOfficeSupportSelection(contactMsg);
        }

        private void ReportParkingLotUsedByOthers(object sender, EventArgs e)
        {
            contactMsg = BtnParkingLotUsedByOthers.Text;
            SetupButton(IsClickedOnParkingLotUsedByOthers: true);
            OpenParkingOfficeSupportSelection(contactMsg);
        }

        private void ReportParkingLotNotInGoodCondition(object sender, EventArgs e)
        {
            contactMsg = BtnParkingLotNotInGoodCondition.Text;
            SetupButton(IsClickedOnParkingLotNotInGoodCondition: true);
            OpenParkingOfficeSupportSelection(contactMsg);
        }

        private void ReportOvercharged(object sender, EventArgs e)
        {
            contactMsg = BtnOvercharged.Text;
            SetupButton(IsClickedOnOvercharged: true);
            OpenParkingOfficeSupportSelection(contactMsg);
        }

        private void ReportVehicleSabotage(object sender, EventArgs e)
        {
            contactMsg = BtnVehicleSabotage.Text;
            SetupButton(IsClickedOnVehicleSabotage: true);
            OpenParkingOfficeSupportSelection(contactMsg);
        }

        private void InquiryParkingRate(object sender, EventArgs e)
        {
            contactMsg = BtnParkingRate.Text;
            SetupButton(IsClickedOnInquiryParkingRate: true);
            OpenParkingOfficeSupportSelection(contactMsg);
        }

        private void InquiryHowToApply(object sender, EventArgs e)
        {
            contactMsg = BtnHowToApply.Text;
            SetupButton(IsClickedOnInquiryHowToApply: true);
            OpenParkingOfficeSupportSelection(contactMsg);
        }

        private async void InquiryApprovalForApplication(object sender, EventArgs e)
        {
            contactMsg = BtnEnquiryApproval.Text;
            SetupButton(IsClickedOnInquiryApprovalForApplication: true);
            // Same popup flow as ReportFailedRenewOrBuySP: the approval inquiry also collects card
            // and plate numbers before routing.
            SPCardNumCarPlateNumPopup popupView = new SPCardNumCarPlateNumPopup(SetupCardNumCarPlateNumData);
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupView, false);
            SetupButton();
        }

        private async void InquiryDepositRefund(object sender, EventArgs e)
        {
            contactMsg = BtnEnquiryDepositRefund.Text;
            SetupButton(IsClickedOnInquiryDepositRefund: true);
            SPCardNumCarPlateNumPopup popupView = new SPCardNumCarPlateNumPopup(SetupCardNumCarPlateNumData);
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupView, false);
            SetupButton();
        }

        private void InquiryOTPRequest(object sender, EventArgs e)
        {
            contactMsg = BtnEnquiryOTP.Text;
            SetupButton(IsClickedOnInquiryOTPRequest: true);
            OpenParkingOfficeSupportSelection(contactMsg);
        }

        private void InquiryForgotPassword(object sender, EventArgs e)
        {
            contactMsg = BtnEnquiryForgotPassword.Text;
            SetupButton(IsClickedOnInquiryForgotPassword: true);
            OpenParkingOfficeSupportSelection(contactMsg);
        }

        private void InquiryUnableUpdateProfilePhoto(object sender, EventArgs e)
        {
            contactMsg = BtnEnquiryUnableUpdatePhoto.Text;
            SetupButton(IsClickedOnInquiryUnableUpdateProfilePhoto: true);
            OpenParkingOfficeSupportSelection(contactMsg);
        }

        /// <summary>
        /// Every flag defaults to false, so a call naming one flag highlights only that button and
        /// a call with none clears them all. A new issue button needs its own parameter and colour
        /// pair here.
        /// </summary>
        private void SetupButton(bool IsClickedOnCannotEnterExit = false,
                                 bool IsClickedOnParkingLotUsedByOthers = false,
                                 bool IsClickedOnParkingLotNotInGoodCondition = false,
                                 bool IsClickedOnOvercharged = false,
                                 bool IsClickedOnInquiryParkingRate = false,
                                 bool IsClickedOnVehicleSabotage = false,
                                 bool IsClickedOnInquiryHowToApply = false,
                                 bool IsClickedOnInquiryApprovalForApplication = false,
                                 bool IsClickedOnFailedRenewOrBuySP = false,
                                 bool IsClickedOnInquiryDepositRefund = false,
                                 bool IsClickedOnInquiryOTPRequest = false,
                                 bool IsClickedOnInquiryForgotPassword = false,
                                 bool IsClickedOnInquiryUnableUpdateProfilePhoto = false)
        {
            // Highlighted: EditorFocusedColor background with white text; otherwise a transparent
            // background with EditorFocusedColor text.
            BtnCannotEnterExit.BackgroundColor = IsClickedOnCannotEnterExit ? ColorExt.EditorFocusedColor : Color.Transparent;
            BtnCannotEnterExit.TextColor = IsClickedOnCannotEnterExit ? Color.White : ColorExt.EditorFocusedColor;

            BtnParkingLotUsedByOthers.BackgroundColor = IsClickedOnParkingLotUsedByOthers ? ColorExt.EditorFocusedColor : Color.Transparent;
            BtnParkingLotUsedByOthers.TextColor = IsClickedOnParkingLotUsedByOthers ? Color.White : ColorExt.EditorFocusedColor;

            BtnParkingLotNotInGoodCondition.BackgroundColor = IsClickedOnParkingLotNotInGoodCondition ? ColorExt.EditorFocusedColor : Color.Transparent;
            BtnParkingLotNotInGoodCondition.TextColor = IsClickedOnParkingLotNotInGoodCondition ? Color.White : ColorExt.EditorFocusedColor;

            BtnOvercharged.BackgroundColor = IsClickedOnOvercharged ? ColorExt.EditorFocusedColor : Color.Transparent;
            BtnOvercharged.TextColor = IsClickedOnOvercharged ? Color.White : ColorExt.EditorFocusedColor;

            BtnVehicleSabotage.BackgroundColor = IsClickedOnVehicleSabotage ? ColorExt.EditorFocusedColor : Color.Transparent;
            BtnVehicleSabotage.TextColor = IsClickedOnVehicleSabotage ? Color.White : ColorExt.EditorFocusedColor;

            BtnParkingRate.BackgroundColor = IsClickedOnInquiryParkingRate ? ColorExt.EditorFocusedColor : Color.Transparent;
            BtnParkingRate.TextColor = IsClickedOnInquiryParkingRate ? Color.White : ColorExt.EditorFocusedColor;

            BtnHowToApply.BackgroundColor = IsClickedOnInquiryHowToApply ? ColorExt.EditorFocusedColor : Color.Transparent;
            BtnHowToApply.TextColor = IsClickedOnInquiryHowToApply ? Color.White : ColorExt.EditorFocusedColor;

            BtnEnquiryApproval.BackgroundColor = IsClickedOnInquiryApprovalForApplication ? ColorExt.EditorFocusedColor : Color.Transparent;
            BtnEnquiryApproval.TextColor = IsClickedOnInquiryApprovalForApplication ? Color.White : ColorExt.EditorFocusedColor;

            BtnFailRenewOrBuySP.BackgroundColor = IsClickedOnFailedRenewOrBuySP ? ColorExt.EditorFocusedColor : Color.Transparent;
            BtnFailRenewOrBuySP.TextColor = IsClickedOnFailedRenewOrBuySP ? Color.White : ColorExt.EditorFocusedColor;

            BtnEnquiryDepositRefund.BackgroundColor = IsClickedOnInquiryDepositRefund ? ColorExt.EditorFocusedColor : Color.Transparent;
            BtnEnquiryDepositRefund.TextColor = IsClickedOnInquiryDepositRefund ? Color.White : ColorExt.EditorFocusedColor;

            BtnEnquiryOTP.BackgroundColor = IsClickedOnInquiryOTPRequest ? ColorExt.EditorFocusedColor : Color.Transparent;
            BtnEnquiryOTP.TextColor = IsClickedOnInquiryOTPRequest ? Color.White : ColorExt.EditorFocusedColor;

            BtnEnquiryForgotPassword.BackgroundColor = IsClickedOnInquiryForgotPassword ? ColorExt.EditorFocusedColor : Color.Transparent;
            BtnEnquiryForgotPassword.TextColor = IsClickedOnInquiryForgotPassword ? Color.White : ColorExt.EditorFocusedColor;

            BtnEnquiryUnableUpdatePhoto.BackgroundColor = IsClickedOnInquiryUnableUpdateProfilePhoto ? ColorExt.EditorFocusedColor : Color.Transparent;
            BtnEnquiryUnableUpdatePhoto.TextColor = IsClickedOnInquiryUnableUpdateProfilePhoto ? Color.White : ColorExt.EditorFocusedColor;
        }

        private void SetupCardNumCarPlateNumData(string cardNum, string carPlateNum)
        {
            String temp = "";
            // Only non-empty values are included. For cardNum "A1" and carPlateNum "" only the
            // card line is built; with both empty temp stays "".
            if (cardNum != "" && carPlateNum != "")
            {
                temp = ResourceLoader.Instance.GetString("card_number") + ": " + cardNum + "\n" + ResourceLoader.Instance.GetString("car_plate_number") + ": " + carPlateNum;
            }
            else if (cardNum != "")
            {
                temp = ResourceLoader.Instance.GetString("card_number") + ": " + cardNum;
            }
            else if (carPlateNum != "")
            {
                temp = ResourceLoader.Instance.GetString("car_plate_number") + ": " + carPlateNum;
            }
            // Example: contactMsg "Overcharged" and the card line above give
            // "Overcharged\n<card_number label>: A1". When both inputs are empty, a bare newline
            // is still appended.
            contactMsg = contactMsg + "\n" + temp;
            OpenParkingOfficeSupportSelection(contactMsg);
        }

        private async void OpenParkingOfficeSupportSelection(String reportIssue)
        {
            // Loading overlay covers the wait for the service call and is cleared in both branches
            // before any further await.
            GridMain.IsLoading = true;
            var companySitesSupportList = await service.GetCompanySitesSupportList();

            // A null or empty list means no site contacts to offer, so the message goes out as an
            // email, with the selected category's name in the subject.
            if (companySitesSupportList == null || companySitesSupportList.Count == 0)
            {
                GridMain.IsLoading = false;
                MailUtils mailUtils = new MailUtils("Contact Us [" + SelectedItem.name + "]: Contoso", reportIssue, null);
                await mailUtils.OnSendEmail();
                // Clears the highlight on every button after the email step, since no support page
                // was pushed.
                SetupButton();
            }
            else
            {
                GridMain.IsLoading = false;
                // Skips the push when a ParkingOfficeSupportPage is already on the stack, so
                // repeated taps while the list loads do not stack duplicate pages.
                if (!Navigation.NavigationStack.Any(x => x.GetType() == typeof(ParkingOfficeSupportPage)))
                    await Navigation.PushAsync(new ParkingOfficeSupportPage(reportIssue, companySitesSupportList, SelectedItem.name));
            }
        }

        private void EntDescription_TextChanged(object sender, TextChangedEventArgs e)
        {
            // IsNullOrWhiteSpace already covers null and empty, so whitespace-only text counts as
            // empty: "   " shows "0/250" and disables Next.
            bool isNull = string.IsNullOrEmpty(EntDescription.Text) || string.IsNullOrWhiteSpace(EntDescription.Text);
            // Counts characters, not words: "Gate stuck" shows "10/250".
            string wordcount = isNull ? "0" : string.Format("{0}", EntDescription.Text.Length);

            lblWordCount.Text = wordcount + "/250";
            BtnNext.IsSetDisabled = isNull;
        }

        private async void BtnNext_Clicked(object sender, EventArgs e)
        {
            // Season-pass descriptions replace contactMsg and go through the card/plate popup,
            // whose callback appends the numbers and opens the support selection. Other categories
            // send the raw text directly and leave contactMsg as it was.
            if (SelectedItem.itemKey == "1")
            {
                contactMsg = EntDescription.Text;
                SPCardNumCarPlateNumPopup popupView = new SPCardNumCarPlateNumPopup(SetupCardNumCarPlateNumData);
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupView, false);
            }
            else
            {
                OpenParkingOfficeSupportSelection(EntDescription.Text);
            }
        }
    }
}
