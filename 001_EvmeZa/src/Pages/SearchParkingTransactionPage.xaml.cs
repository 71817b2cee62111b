/*
 * Lets the user search parking transactions by car plate, payment card number or receipt number.
 * The constructor starts an async e-invoice consent check, which can show a consent panel in place
 * of the search grid; agreeing records consent and reveals the grid. Three flags select the search
 * mode, and each tap handler sets exactly one of them before SetupSearchMethodView clears the
 * entry and restyles the tiles. Each edit is checked against a regex and reverts to the last
 * accepted text. The search button builds a request, serializes it to JSON and opens the result
 * page when a match is found.
 */
using System;
using System.Linq;
using EvmeZa.Constant;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchParkingTransactionPage : ContentPage
    {
        /// <summary>
        /// These three flags act as a one-hot mode selector. SetupControl starts in car plate mode,
        /// and SetupSearchMethodView tests them in the order car plate, card, receipt.
        /// </summary>
        bool isSearchCarPlateNum = false;
        bool isSearchPaymentCardNum = false;
        bool isSearchReceiptNum = false;

        string ImgChecked = ImageExt.Icon_Checkbox_Selected;
        string ImgUnchecked = ImageExt.Icon_Checkbox_Deselect;

        /// <summary>
        /// Backs the save-for-future checkbox. It starts true to match the checked image that
        /// SetupControl assigns directly.
        /// </summary>
        bool isChecked = true;

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                imgCheckBox.Source = value ? ImgChecked : ImgUnchecked;
            }
        }

        /// <summary>
        /// Last text that passed validation, so that a rejected keystroke can be undone.
        /// </summary>
        string oriSearchText = "";

        public SearchParkingTransactionPage()
        {
            InitializeComponent();
            // ValidateUserConsent is async void and not awaited, so the two setup calls run before
            // the consent result arrives. SetupControl must set the car plate flag before
            // SetupSearchMethodView runs, or no branch there would match.
            ValidateUserConsent();
            SetupControl();
            SetupSearchMethodView();
        }

        private async void ValidateUserConsent()
        {
            // When the settings call returns false, no visibility is changed here.
            if (await UserProfileModel.Instance.GetUserEInvoiceRequestSetting())
            {
                // A null consent date means consent has not been given, so the consent panel
                // replaces the search grid.
                if (UserProfileModel.Instance.userEInvoiceSetting.eInvoiceConsentDate == null)
                {
                    lblConsentMsg1.SetBinding(Label.TextProperty, new Binding("[e_invoice_consent_aicb]", source: ResourceLoader.Instance));

                    svConsent.IsVisible = true;
                    bvConsent.IsVisible = true;

                    GridSearchMethod.IsVisible = false;
                }
                else
                {
                    svConsent.IsVisible = false;
                    bvConsent.IsVisible = false;

                    GridSearchMethod.IsVisible = true;
                }
            }
        }

        void SetupControl()
        {
            // Set directly rather than through IsChecked. This is consistent only because
            // isChecked starts as true.
            imgCheckBox.Source = ImgChecked;

            CheckBoxTapGesture.Tapped += (sender, e) =>
            {
                IsChecked = !IsChecked;
            };

            // Stays disabled until the entry holds non-whitespace text, which
            // EntrySearch_TextChanged rechecks on every edit.
            SearchBtn.IsSetDisabled = true;

            EntSearchText.TextChanged += EntrySearch_TextChanged;

            isSearchCarPlateNum = true;
        }

        void SetupSearchMethodView()
        {
            // Clearing the text on every mode switch means an old value never has to meet the new
            // mode's length or character rules.
            ResetEntry();

            if (isSearchCarPlateNum)
            {
                frCarPlate.BackgroundColor = ColorExt.EditorFocusedColor;
                lblCarPlateNum.TextColor = Color.White;
                imgCarPlate.Source = ImageExt.Img_White_Car_Plate;

                frPaymentCard.BackgroundColor = ColorExt.lightGrayBackground;
                lblPaymentCardNum.TextColor = ColorExt.normalTextColor;
                imgPaymentCard.Source = ImageExt.Img_Highlighted_Payment_Card;

                frParkingReceipt.BackgroundColor = ColorExt.lightGrayBackground;
                lblParkingReceiptNum.TextColor = ColorExt.normalTextColor;
                imgParkingReceipt.Source = ImageExt.Img_Highlighted_Receipt_Num;

                GridAlertCheckBox.IsVisible = true;
                // Each mode caps typing differently: 20 for a plate, 16 for a card and 50 for a
                // receipt. Sixteen is the longest card length that SearchBtn_Clicked accepts.
                EntSearchText.MaxLength = 20;
                EntSearchText.Keyboard = Keyboard.Text;
                EntSearchText.Placeholder = ResourceLoader.Instance.GetString("insert_car_plate_number");
            }
            else if (isSearchPaymentCardNum)
            {
                frCarPlate.BackgroundColor = ColorExt.lightGrayBackground;
                lblCarPlateNum.TextColor = ColorExt.normalTextColor;
                imgCarPlate.Source = ImageExt.Img_Highlighted_Car_Plate;

                frPaymentCard.BackgroundColor = ColorExt.EditorFocusedColor;
                lblPaymentCardNum.TextColor = Color.White;
                imgPaymentCard.Source = ImageExt.Img_White_Payment_Card;

                frParkingReceipt.BackgroundColor = ColorExt.lightGrayBackground;
                lblParkingReceiptNum.TextColor = ColorExt.normalTextColor;
                imgParkingReceipt.Source = ImageExt.Img_Highlighted_Receipt_Num;

                GridAlertCheckBox.IsVisible = true;
                EntSearchText.MaxLength = 16;
                EntSearchText.Keyboard = Keyboard.Numeric;
                EntSearchText.Placeholder = ResourceLoader.Instance.GetString("insert_payment_card_number");
            }
            else if (isSearchReceiptNum)
            {
                frCarPlate.BackgroundColor = ColorExt.lightGrayBackground;
                lblCarPlateNum.TextColor = ColorExt.normalTextColor;
                imgCarPlate.Source = ImageExt.Img_Highlighted_Car_Plate;

                frPaymentCard.BackgroundColor = ColorExt.lightGrayBackground;
                lblPaymentCardNum.TextColor = ColorExt.normalTextColor;
                imgPaymentCard.Source = ImageExt.Img_Highlighted_Payment_Card;

                frParkingReceipt.BackgroundColor = ColorExt.EditorFocusedColor;
                lblParkingReceiptNum.TextColor = Color.White;
                imgParkingReceipt.Source = ImageExt.Img_White_Receipt_Num;

                // The checkbox is hidden in receipt mode, and the receipt request always sends
                // isSaveForFuture as false anyway.
                GridAlertCheckBox.IsVisible = false;
                EntSearchText.MaxLength = 50;
                EntSearchText.Keyboard = Keyboard.Text;
                EntSearchText.Placeholder = ResourceLoader.Instance.GetString("insert_parking_receipt_number");
            }
        }
        
        async void AgreeBtn_Clicked(object sender, EventArgs e)
        {
            // The consent panel is hidden only when the update succeeds. On failure, the user
            // stays on the panel.
            if (await UserProfileModel.Instance.UpdateEInvoiceConsentDate())
            {
                svConsent.IsVisible = false;
                bvConsent.IsVisible = false;
                GridSearchMethod.IsVisible = true;
            }
        }

        void DisagreeBtn_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        void OnCarPlateSearchTapped(object sender, EventArgs e)
        {
            isSearchCarPlateNum = true;
            isSearchPaymentCardNum = false;
            isSearchReceiptNum = false;

            SetupSearchMethodView();
        }

        void OnPaymentCardNumSearchTapped(object sender, EventArgs e)
        {
            isSearchCarPlateNum = false;
            isSearchPaymentCardNum = true;
            isSearchReceiptNum = false;

            SetupSearchMethodView();
        }

        void OnParkingReceiptNumSearchTapped(object sender, EventArgs e)
        {
            isSearchCarPlateNum = false;
            isSearchPaymentCardNum = false;
            isSearchReceiptNum = true;

            SetupSearchMethodView();
        }

        void EntrySearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The alphanumeric pattern applies to plate and receipt modes, and card mode swaps in
            // the numeric one. For example, typing "A" after "1234" in card mode fails, so Text is
            // restored to "1234". That assignment raises this handler again with text that passes.
            var validation = Constants.AlphanumericRegex.IsMatch(EntSearchText.Text);

            if (isSearchPaymentCardNum)
            {
                validation = Constants.NumericRegex.IsMatch(EntSearchText.Text);
            }
            
            if (!validation)
            {
                EntSearchText.Text = oriSearchText;
            }

            if (string.IsNullOrWhiteSpace(EntSearchText.Text))
            {
                SearchBtn.IsSetDisabled = true;
            }
            else
            {
                SearchBtn.IsSetDisabled = false;
            }

            // Saved after any revert, so the next invalid edit falls back to this value.
            oriSearchText = EntSearchText.Text;

            EntSearchText.FontAttributes = !string.IsNullOrWhiteSpace(EntSearchText.Text) ? FontAttributes.Bold : FontAttributes.None;
        }

        void ResetEntry()
        {
            EntSearchText.Text = "";
            EntSearchText.FontAttributes = FontAttributes.None;
        }

        async void SearchBtn_Clicked(object sender, EventArgs e)
        {
            // The loading state is cleared on both the invalid-card early return and after the
            // search completes.
            GridMain.IsLoading = true;

            // The default request carries the text as vehicleNo for car plate mode. Card and
            // receipt modes replace it below.
            var json = new ReceiptSearchRequestModel
            {
                vehicleNo = EntSearchText.Text,
                isSaveForFuture = isChecked
            };

            if (isSearchPaymentCardNum)
            {
                // Only 10- or 16-digit entries are accepted. Ten digits are sent unchanged and
                // sixteen go through PaymentCard.MaskDigits first. A 12-digit entry shows the
                // invalid card alert and sends no request.
                if (EntSearchText.Text.Length == 10 || EntSearchText.Text.Length == 16)
                {
                    json = new ReceiptSearchRequestModel
                    {
                        cardNumber = EntSearchText.Text.Length == 10 ? EntSearchText.Text :
                                                                             PaymentCard.MaskDigits(EntSearchText.Text),
                        isSaveForFuture = isChecked
                    };
                }
                else
                {
                    GridMain.IsLoading = false;

                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("invalid_card_number"), TTAlertType.Alert);
                    return;
                }
            }
            else if (isSearchReceiptNum)
            {
                json = new ReceiptSearchRequestModel
                {
                    invoiceNo = EntSearchText.Text,
                    isSaveForFuture = false
                };
            }

            var request = Newtonsoft.Json.JsonConvert.SerializeObject(json);

            // Awaits the lookup, and its boolean decides between navigating and alerting.
            var isFound = await TransactionReceiptModel.Instance.GetSearchResult(request);

            GridMain.IsLoading = false;

            // The result page is pushed only if one is not already on the navigation stack, which
            // avoids stacking duplicates. Otherwise the no-results alert is shown.
            if (isFound && !Navigation.NavigationStack.Any(x => x.GetType() == typeof(SearchParkingTransactionResultPage)))
            {
                Navigation.PushAsync(new SearchParkingTransactionResultPage());
            }
            else
            {
                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("no_results_found"), TTAlertType.Alert);
            }
        }
    }
}
