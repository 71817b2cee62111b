/*
 * Runs the e-invoice request flow for a parking bill. The request button opens EInvoiceInfoPage
 * directly when a consent date is stored in the bill's e-invoice settings. Otherwise it first
 * shows a consent dialog: agreeing records consent through UserProfileModel and then opens the
 * page, while disagreeing shows a message saying consent is required. A separate helper fetches a
 * bill's e-invoice details over HTTP and shows the grid's loading indicator while it waits.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    public partial class ParkingBillDetail : ContentPage
    {
        private void RequestBtn_Clicked(object sender, EventArgs e)
        {

            // A null consent date means the user has not yet agreed, so the consent dialog must
            // come before any e-invoice page.
            if (billData.eInvoiceSetting.eInvoiceConsentDate == null)
            {
                string msgTitle = ResourceLoader.Instance.GetString("e_invoice_consent_aicb");
                string msgMessage = ResourceLoader.Instance.GetString("e_invoice_consent_desc1");
                string consentMessage = (msgTitle + "\n\n" + msgMessage);

                TTAlertBox_Dialog dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("e_invoice_consent"), consentMessage, false, true, TTAlertType.Alert);
                dialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("agree"), TTAlertButtonType.Default, async () =>
                {
                    dialog.Dismiss();

                    // The page opens only if the consent update reports success. On failure the
                    // dialog is already closed and nothing else happens.
                    bool success = await UserProfileModel.Instance.UpdateEInvoiceConsentDate();
                    if (success)
                    {
                        // Skips the push if an EInvoiceInfoPage is already on the stack, so
                        // repeated taps don't stack duplicate pages.
                        if (!this.Navigation.NavigationStack.Any(x => x.GetType() == typeof(EInvoiceInfoPage)))
                        {
                            this.Navigation.PushAsync(new EInvoiceInfoPage(billData.id, false, true));
                        }
                    }
                }));

                dialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("disagree"), TTAlertButtonType.Gray, async () =>
                {
                    dialog.Dismiss();

                    string disagreeMsgTitle = ResourceLoader.Instance.GetString("consent_required_for_e_invoice_issuance");
                    string disagreeMsgMessage1 = ResourceLoader.Instance.GetString("msg_disagree_e_invoice_consent1");
                    string disagreeMsgMessage2 = ResourceLoader.Instance.GetString("msg_disagree_e_invoice_consent2");
                    string disagreeConsentMessage = (disagreeMsgMessage1 + "\n\n" + disagreeMsgMessage2);

                    TTAlertBox_Dialog.ShowMsgDialog(disagreeMsgTitle, disagreeConsentMessage, TTAlertType.Alert);

                }));

                dialog.Show(false);
            }
            else
            {
                if (!this.Navigation.NavigationStack.Any(x => x.GetType() == typeof(EInvoiceInfoPage)))
                {
                    this.Navigation.PushAsync(new EInvoiceInfoPage(billData.id, false, true));
                }
            }

        }

        private async Task<UserEInvoiceInfo> GetBillEInvoiceInfo(int invoiceID)
        {
            GridMain.IsLoading = true;

            // For example, an invoiceID of 42 replaces the {invoiceId} placeholder in the URL
            // template with "42".
            string url = Constant.TTHttpURL.urlViewEInvoice.Replace("{invoiceId}", $"{invoiceID}");
            var response = await General.TTHttp.Instance.GET(url, true);
            GridMain.IsLoading = false;

            // Returns null both when the request fails and when the server answers with a nonzero
            // code, so callers must check for null.
            if (response.IsSuccess && response.Code == 0)
            {
                UserEInvoiceInfo UserEInvoiceInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<UserEInvoiceInfo>(response.JsonData.ToString());
                return UserEInvoiceInfo;
            }

            return null;
        }
    }
}
