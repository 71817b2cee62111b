/*
 * Popup page that collects a card number, a car plate number or both, and passes them to a
 * callback supplied by the caller. The constructor stores the callback and wires text-change
 * handlers that filter input and keep the confirm button disabled while both fields are blank.
 * Confirming closes the popup and then invokes the callback with the two strings, using an empty
 * string for any field left blank. The close button pops the popup without calling the callback.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvmeZa.SystemService;
using EvmeZa.Object;
using EvmeZa.Constant;

namespace EvmeZa.UI.Popup.SeasonPass
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SPCardNumCarPlateNumPopup : PopupPage
    {
        /// <summary>
        /// Receives (card number, plate number); a null handler is tolerated because every call
        /// goes through ?.Invoke.
        /// </summary>
        private Action<string, string> CompletionHandler = null;

        public SPCardNumCarPlateNumPopup(Action<string, string> handler)
        {
            this.InitializeComponent();
            this.CompletionHandler = handler;
            // Handlers are attached after InitializeComponent so the named controls already exist.
            SetupControl();
        }

        private void SetupControl()
        {
            EntCardNum.EntryText.Keyboard = Keyboard.Numeric;
            EntCardNum.EntryText.TextChanged += EntryCardNum_TextChanged;
            
            EntCarPlateNum.EntryText.TextTransform = TextTransform.Uppercase;
            EntCarPlateNum.EntryText.Keyboard = Keyboard.Text;
            EntCarPlateNum.EntryText.MaxLength = 20;
            EntCarPlateNum.EntryText.TextChanged += EntryCarPlateNum_TextChanged;
        }

        private void EntryCardNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            // When the text fails NumericRegex, the handler returns before updating the button or
            // hiding the alert, so both keep their previous state.
            bool isMatched = EvmeZa.Constant.Constants.NumericRegex.IsMatch(EntCardNum.Text);
            if (!isMatched)
                return;

            // Confirm is disabled only when both fields are blank; filling either one enables it.
            BtnConfirm.IsSetDisabled = (string.IsNullOrWhiteSpace(EntCardNum.Text) && string.IsNullOrWhiteSpace(EntCarPlateNum.Text));
            EntCardNum.HideAlertText();
        }

        private void EntryCarPlateNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool isMatched = EvmeZa.Constant.Constants.AlphanumericRegex.IsMatch(EntCarPlateNum.Text);
            if (!isMatched)
            {
                // A non-matching change is undone by dropping the last character, which raises
                // TextChanged again with the shortened text.
                EntCarPlateNum.Text = EntCarPlateNum.Text.Substring(0, EntCarPlateNum.Text.Length - 1);
                return;
            }

            BtnConfirm.IsSetDisabled = (string.IsNullOrWhiteSpace(EntCardNum.Text) && string.IsNullOrWhiteSpace(EntCarPlateNum.Text));
        }

        private void ConfirmTapped(object sender, EventArgs e)
        {
            // A non-blank card number takes this branch, with the plate attached to it if one is
            // present.
            if(!string.IsNullOrWhiteSpace(EntCardNum.Text))
            {
                string cardNum,carPlateNum;

                // This check uses IsNullOrEmpty, so a whitespace-only plate is passed through as
                // typed.
                if (!string.IsNullOrEmpty(EntCarPlateNum.Text))
                {
                    // Only entries of exactly 16 characters are masked with
                    // PaymentCard.MaskDigits; a 15-character entry, for example, is passed
                    // unchanged.
                    cardNum = (EntCardNum.Text.Length == 16) ? PaymentCard.MaskDigits(EntCardNum.Text) : EntCardNum.Text;
                    carPlateNum = EntCarPlateNum.Text;
                    // PopAsync is not awaited, so the callback runs without waiting for the popup
                    // to finish closing.
                    PopupNavigation.Instance.PopAsync(true);
                    this.CompletionHandler?.Invoke(cardNum,carPlateNum);
                }
                else
                {
                    cardNum = (EntCardNum.Text.Length == 16) ? PaymentCard.MaskDigits(EntCardNum.Text) : EntCardNum.Text;
                    carPlateNum = "";
                    PopupNavigation.Instance.PopAsync(true);
                    this.CompletionHandler?.Invoke(cardNum,carPlateNum);
                }
            }
            else if (!string.IsNullOrWhiteSpace(EntCarPlateNum.Text))
            {
                // This branch is reached only with a blank card number; if both fields are blank,
                // nothing happens and the popup stays open.
                string cardNum,carPlateNum;
                cardNum = "";
                carPlateNum = EntCarPlateNum.Text;
                PopupNavigation.Instance.PopAsync(true);
                this.CompletionHandler?.Invoke(cardNum,carPlateNum);
            }
        }

        private void CloseButton_Clicked(object sender, EventArgs e)
        {
            // Dismisses the popup without animation and without invoking the callback.
            PopupNavigation.Instance.PopAsync(false);
        }
    }
}
