/*
 * Popup offering two actions on the bills passed in: exporting a proforma invoice through the
 * shared bill renewal model, or closing and handing the same list to the caller's payment
 * callback.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using EvmeZa.Constant;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.UI.Popup.Bills;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.UI.Popup.Bills {
    public partial class RenewalInvoiceOrPaymentPopup : Rg.Plugins.Popup.Pages.PopupPage {

        List<pBill> _selectedData;
        Action<List<pBill>> onTappedPay;
        /// <summary>
        /// Set after the first export so later taps return early; nothing here resets it, so the
        /// export runs once per popup.
        /// </summary>
        bool isInvoiceTapped = false;

        public RenewalInvoiceOrPaymentPopup(List<pBill> selectedData, Action<List<pBill>> onPaymentTapped) {
            InitializeComponent();
            onTappedPay = onPaymentTapped;
            _selectedData = selectedData; 
        }

        void CloseButton_Clicked(System.Object sender, System.EventArgs e) {
            PopupNavigation.Instance.PopAsync(false);
        }

        void Invoice_Tapped(System.Object sender, System.EventArgs e) {

            if (isInvoiceTapped) {
                return;
            }

            ExportSeasonPassInvoice(_selectedData);
            isInvoiceTapped = true;
            // Dimming the invoice frame shows that it was already used.
            frInovoice.Opacity = 0.5;
        }

        void ExportSeasonPassInvoice(List<pBill> selectedData) {
            ParkingBillModel.Instance.BillRenewal.ExportProformaInvoice(selectedData);        
        }

        void Pay_Tapped(System.Object sender, System.EventArgs e) {
            // The pop starts animated and is not awaited, so the callback runs while the popup is
            // still closing.
            PopupNavigation.Instance.PopAsync(true);
            onTappedPay?.Invoke(_selectedData);
        }
    }
}
