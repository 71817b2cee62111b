/*
 * Handles the e-invoice page's actions: submitting company buyer details, checking a company TIN
 * with the server, back and skip navigation, switching between the "my request" and "on behalf"
 * options, and classifying a registration number. The handlers share the page's loading overlay
 * (GridMain), its entry and picker controls, and the EInvoiceInfoModel singleton's tab and
 * profile-update flags. Server calls serialize a request model to JSON and post it through TTHttp,
 * then read IsSuccess and Code from the response.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using EvmeZa.Constant;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.SystemService;
using EvmeZa.General;
using Newtonsoft.Json;

namespace EvmeZa.Pages
{
    public partial class EInvoiceInfoPage : ContentPage
    {
        async void CreateCompanyEInvoiceInfo()
        {
            // The loading overlay is cleared after the POST returns, before either the success or
            // the error branch runs.
            GridMain.IsLoading = true;

            var url = TTHttpURL.urlCreateEInvoiceInfo;
            // Both pickers must have a selection here, because itemKey is read directly from
            // SelectedItem.
            var forStateId = PickerCompanyState.SelectedItem.itemKey;
            var forCountryId = PickerCompanyCountry.SelectedItem.itemKey;

            EInvoiceRequestModel eInvoiceRequestModel = new EInvoiceRequestModel
            {
                buyerType = 2,
                name = EntCompanyName.Text,
                identityId = EntBusinessRegId.Text,
                tinNumber = EntCompanyTIN.Text,
                email = EntCompanyEmail.Text,
                phoneNo = EntCompanyContact.Text,
                address1 = EntCompanyAddress.Text,
                address2 = EntCompanyAddress2.Text,
                address3 = EntCompanyAddress3.Text,
                postalCode = int.Parse(EntCompanyPostcode.Text),
                city = EntCompanyCity.Text,
                state = forStateId,
                country = forCountryId,
                sstId = EntSSTId.Text,
                registrationType = 0
            };

            var jsonRequestParam = JsonConvert.SerializeObject(eInvoiceRequestModel);
            HttpResponseObj response = await TTHttp.Instance.POST(url, true, jsonRequestParam);

            GridMain.IsLoading = false;

            // Both transport success and server code 0 are required; for example, a reply with
            // code 5 shows the validation message with "@REMARK@" replaced by "5".
            if (response.IsSuccess && response.Code == 0)//Update success
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopAsync();
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"),
                        ResourceLoader.Instance.GetString("msg_validation_error").Replace("@REMARK@", response.Code.ToString()), TTAlertType.Alert);
                });
            }
        }

        private async void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            // The page is popped only when there is a page beneath it to return to.
            if (Navigation.NavigationStack.Count >= 2)
            {
                await Navigation.PopAsync();
            }
        }


        private async void SkipBtn_Clicked(object sender, EventArgs e)
        {
            // From a purchase flow (not the renew module), skipping returns to the root page and
            // then runs the onDoneRequest callback; from the renew module it pops one page; in any
            // other case it does nothing.
            if (isRequestFromPurchaseOrRenewSeasonPass && !isRenewModule)
            {
                await Navigation.PopToRootAsync();
                onDoneRequest?.Invoke();
            }
            else
            {
                if (isRequestFromPurchaseOrRenewSeasonPass && isRenewModule)
                {

                    if (Navigation.NavigationStack.Count >= 2)
                    {
                        await Navigation.PopAsync();
                    }

                }
            }
        }

        private RegistrationType GetRegistrationType(string regNum)
        {
            // On the personal tab, a 12-character all-numeric value maps to NRIC, any other value
            // matching the alphanumeric pattern maps to Passport, and anything else maps to Army.
            // On any other tab the result is BRN, whatever the input.
            if (EInvoiceInfoModel.Instance.IsCurrentTabPersonal)
            {
                //Validation Check Should follow same as Front end
                if (regNum.Length == 12 && Constants.NumericRegex.IsMatch(regNum))
                {
                    return RegistrationType.NRIC;
                }
                else if (Constants.AlphanumericRegex.IsMatch(regNum))
                {
                    return RegistrationType.Passport;
                }
                else
                {
                    return RegistrationType.Army;
                }
            }

            return RegistrationType.BRN;
        }

        void Option_Tapped(object sender, EventArgs e)
        {
            if (sender == GridOptionMyRequest)
            {
                RadioButtonMyRequest.IsChecked = true;
                EInvoiceInfoModel.Instance.IsNeedUpdateBuyerProfile = true;

                // The saved personal details are restored only if they were loaded earlier.
                if (tempUserPersonalEInvoiceInfo != null)
                {
                    SetupData(tempUserPersonalEInvoiceInfo, true);
                }
            }
            else if (sender == GridOptionRequestOnBehalf)
            {
                RadioButtonRequestOnBehalf.IsChecked = true;
                EInvoiceInfoModel.Instance.IsNeedUpdateBuyerProfile = false;

                Item item = null;
                // If several entries are named "Malaysia", the loop keeps the last one; if none
                // is, the country picker is set to null.
                foreach (Item c in itemCountrySrc)
                {
                    if (c.name == "Malaysia")
                    {
                        item = c;
                    }
                }


                // Fields are cleared and their alert texts hidden, so nothing from the user's own
                // profile carries over into an on-behalf request.
                EntName.Text = "";
                EntName.HideAlertText();
                EntIdentityId.Text = "";
                EntIdentityId.HideAlertText();

                EntEmail.Text = "";
                EntEmail.HideAlertText();

                EntContact.Text = "";
                EntContact.HideAlertText();

                EntAddress.Text = "";
                EntAddress.HideAlertText();

                EntAddress2.Text = "";
                EntAddress3.Text = "";

                EntPostcode.Text = "";
                EntPostcode.HideAlertText();

                EntCity.Text = "";
                EntCity.HideAlertText();

                PickerState.SelectedItem = null;

                PickerCountry.SelectedItem = item;


            }
        }

        private async Task<bool> ValidateCompanyTINField()
        {
            TINValidationRequestModel tinValidationRequestModel = new TINValidationRequestModel
            {
                tin = EntCompanyTIN.Text,
                idType = 0,
                idValue = EntBusinessRegId.Text
            };

            var jsonRequestParam = JsonConvert.SerializeObject(tinValidationRequestModel);
            // Because of ConfigureAwait(false), the code after the await may not run on the UI
            // thread, and nothing after it touches UI controls.
            HttpResponseObj httpResponse = await TTHttp.Instance.POST(TTHttpURL.urlValidateTaxpayerTIN, true, jsonRequestParam).ConfigureAwait(false);

            if (httpResponse.IsSuccess)
            {
                if (httpResponse.Code == 0)
                {
                    // True is returned only when the call succeeded, the code is 0 and the
                    // server's data is true; every other outcome returns false.
                    var validateTinResult = (bool)httpResponse.JsonData;
                    return validateTinResult;
                }

            }

            return false;

        }
    }
}
