/*
 * Validates the company tab of the e-invoice buyer form and submits either tab's data. Text
 * handlers on each company entry set a validity flag, show or hide an inline alert, and then
 * recompute whether the submit button is usable from the combined company flags. The submit
 * handler checks the state and country pickers, and on the company tab also the optional SST id
 * and an awaited TIN check, then routes to one request method based on where the page was opened
 * from and whether buyer info already exists. Each request method builds a model from the personal
 * or company controls according to the current tab, serializes it with Newtonsoft.Json and sends
 * it, then closes pages on success or shows an error dialog. The validity flags, the origin flags
 * and the stored PersonalData and CompanyData are state shared across the partial class.
 */
namespace EvmeZa.Pages
{

    #region [REFERENCES]

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using EvmeZa.Constant;
    using Xamarin.Forms;

    #endregion [REFERENCES]

    public partial class EInvoiceInfoPage : ContentPage
    {
        #region [COMPANY CONTROLS SETUP BEHAVIOR]

        /// <summary>
        /// The validity flags only start tracking input once this has run, because it attaches the
        /// handlers that set them; before that they keep whatever values they already hold.
        /// </summary>
        private void SetupControlCompanyFields()
        {
            EntCompanyName.EntryText.TextChanged += EntryCompanyName_TextChanged;
            EntBusinessRegId.EntryText.TextChanged += EntryBRegID_TextChanged;
            EntCompanyTIN.EntryText.TextChanged += EntryCompanyTIN_TextChanged;
            EntCompanyEmail.EntryText.TextChanged += EntryCompanyEmail_TextChanged;
            EntCompanyContact.EntryText.TextChanged += EntryCompanyContact_TextChanged;

            EntCompanyAddress.EntryText.TextChanged += EntryCompanyAddress_TextChanged;
            EntCompanyAddress2.EntryText.TextChanged += EntryCompanyAddress2_TextChanged;
            EntCompanyAddress3.EntryText.TextChanged += EntryCompanyAddress3_TextChanged;
            EntCompanyPostcode.EntryText.TextChanged += EntryCompanyPostcode_TextChanged;
            EntCompanyCity.EntryText.TextChanged += EntryCompanyCity_TextChanged;
            // The SST id is checked on Completed and Unfocused rather than on every keystroke, so
            // its flag only changes when the user confirms or leaves the field. Its handler does
            // not call ValidateCompanyFields, so the SST id never affects the submit button's
            // state; SubmitBtn_Clicked checks it instead.
            EntSSTId.EntryText.Completed += EntryCompanySSTId_TextComplete;
            EntSSTId.EntryText.Unfocused += EntryCompanySSTId_TextComplete;

            // Each entry gets its own EntryLengthValidatorBehavior instance with a per-field
            // MaxLength; for example names and emails allow 150, addresses 100, contact 40 and
            // postcode 9.
            EntCompanyName.EntryText.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 150 });
            EntBusinessRegId.EntryText.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 50 });
            EntCompanyTIN.EntryText.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 50 });
            EntCompanyEmail.EntryText.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 150 });
            EntCompanyContact.EntryText.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 40 });

            EntCompanyAddress.EntryText.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 100 });
            EntCompanyAddress2.EntryText.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 100 });
            EntCompanyAddress3.EntryText.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 100 });
            EntCompanyCity.EntryText.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 50 });
            EntSSTId.EntryText.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 50 });
            EntCompanyPostcode.EntryText.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 9 });
        }

        #endregion [COMPANY CONTROLS SETUP BEHAVIOR]

        #region [COMPANY CONTROLS SETUP BEHAVIOR LOGIC]

        void EntryCompanyName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // IsNullOrWhiteSpace treats whitespace-only text as empty, so "   " fails the same way
            // as a blank field.
            isCompanyNameValid = !string.IsNullOrWhiteSpace(EntCompanyName.Text);

            if (!isCompanyNameValid)
            {
                EntCompanyName.ShowAlertText(SystemService.ResourceLoader.Instance.GetString("msg_requiredfield"));
            }
            else
            {
                EntCompanyName.HideAlertText();
            }

            // Recomputing after each change keeps the submit button in step with all eight company
            // flags, not just the one that changed.
            ValidateCompanyFields();
        }

        void EntryBRegID_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The value passes only when the alphanumeric pattern matches and it has
            // non-whitespace content; either failure shows the same alphanumeric message, so an
            // empty registration id is reported with that message rather than a required-field
            // one.
            if (Constants.AlphanumericRegex.IsMatch(EntBusinessRegId.Text) &&
                !string.IsNullOrWhiteSpace(EntBusinessRegId.Text))
            {
                isCompanyBRegNumValid = true;
                EntBusinessRegId.HideAlertText();
            }
            else
            {
                isCompanyBRegNumValid = false;
                EntBusinessRegId.ShowAlertText(SystemService.ResourceLoader.Instance.GetString("msg_only_allow_alphanumeric_char"));
            }

            ValidateCompanyFields();
        }

        void EntryCompanyTIN_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Uses the same rule and message as the business registration id; the format is
            // re-checked by ValidateCompanyTINField at submit time.
            if (Constants.AlphanumericRegex.IsMatch(EntCompanyTIN.Text) &&
                !string.IsNullOrWhiteSpace(EntCompanyTIN.Text))
            {
                isCompanyTINValid = true;
                EntCompanyTIN.HideAlertText();
            }
            else
            {
                isCompanyTINValid = false;
                EntCompanyTIN.ShowAlertText(SystemService.ResourceLoader.Instance.GetString("msg_only_allow_alphanumeric_char"));
            }

            ValidateCompanyFields();
        }

        void EntryCompanyEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            // There is no separate blank check here, so whether an empty email is accepted depends
            // entirely on Constants.EmailRegex.
            if (Constants.EmailRegex.IsMatch(EntCompanyEmail.Text))
            {
                isCompanyEmailValid = true;
                EntCompanyEmail.HideAlertText();
            }
            else
            {
                isCompanyEmailValid = false;
                EntCompanyEmail.ShowAlertText(SystemService.ResourceLoader.Instance.GetString("msg_invalid_email"));
            }

            ValidateCompanyFields();
        }

        void EntryCompanyContact_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Contact only needs non-blank text; no phone-number format is enforced here.
            isCompanyContactValid = !string.IsNullOrWhiteSpace(EntCompanyContact.Text);
            
            if (!isCompanyContactValid)
            {
                EntCompanyContact.ShowAlertText(SystemService.ResourceLoader.Instance.GetString("msg_requiredfield"));
            }
            else
            {
                EntCompanyContact.HideAlertText();
            }

            ValidateCompanyFields();
        }

        void EntryCompanyAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            isCompanyAddressValid = !string.IsNullOrWhiteSpace(EntCompanyAddress.Text);
            
            if (!isCompanyAddressValid)
            {
                EntCompanyAddress.ShowAlertText(SystemService.ResourceLoader.Instance.GetString("msg_requiredfield"));
            }
            else
            {
                EntCompanyAddress.HideAlertText();
            }

            ValidateCompanyFields();
        }

        void EntryCompanyAddress2_TextChanged(object sender, TextChangedEventArgs e)
        {
            // nothing to implement
        }

        void EntryCompanyAddress3_TextChanged(object sender, TextChangedEventArgs e)
        {
            // nothing to implement
        }

        void EntryCompanyPostcode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only presence is checked here; the request methods later turn this text into a
            // number with int.Parse.
            isCompanyPostcodeValid = !string.IsNullOrWhiteSpace(EntCompanyPostcode.Text);
            
            if (!isCompanyPostcodeValid)
            {
                EntCompanyPostcode.ShowAlertText(SystemService.ResourceLoader.Instance.GetString("msg_requiredfield"));
            }
            else
            {
                EntCompanyPostcode.HideAlertText();
            }

            ValidateCompanyFields();
        }

        void EntryCompanyCity_TextChanged(object sender, TextChangedEventArgs e)
        {
            isCompanyCityValid = !string.IsNullOrWhiteSpace(EntCompanyCity.Text);
            
            if (!isCompanyCityValid)
            {
                EntCompanyCity.ShowAlertText(SystemService.ResourceLoader.Instance.GetString("msg_requiredfield"));
            }
            else
            {
                EntCompanyCity.HideAlertText();
            }

            ValidateCompanyFields();
        }

        void EntryCompanySSTId_TextComplete(object sender, EventArgs e)
        {
            // Text is coalesced to an empty string so the regex always gets a non-null input.
            // Whether empty text matches depends on the pattern, but SubmitBtn_Clicked only looks
            // at this flag when the text is non-blank, so an empty SST id never blocks submission.
            if (!Constants.AlphanumericDashRegex.IsMatch(EntSSTId.Text ?? string.Empty))
            {
                isCompanySSTIdValid = false;
                EntSSTId.ShowAlertText(SystemService.ResourceLoader.Instance.GetString("msg_only_allow_alphanumeric_char"));
                return;
            }

            // Reached only after the pattern matched, so the flag and the hidden alert always
            // agree.
            isCompanySSTIdValid = true;
            EntSSTId.HideAlertText();
        }

        #endregion [COMPANY CONTROLS SETUP BEHAVIOR LOGIC]

        #region [DEFAULT FUNCTION LOGIC]

        /// <summary>
        /// Shows the alert on the active tab's picker only, reading flags that SubmitBtn_Clicked
        /// sets just before calling this; calling it earlier would use whatever the flags last
        /// held.
        /// </summary>
        private void ValidateStatePicker()
        {
            if (!Model.EInvoiceInfoModel.Instance.IsCurrentTabPersonal)
            {
                if (!isCompanyStateValid)
                {
                    PickerCompanyState.ShowAlertText(SystemService.ResourceLoader.Instance.GetString("msg_requiredfield"));
                    return;
                }

                PickerCompanyState.HideAlertText();
                return;
            }

            if (!isStateValid)
            {
                PickerState.ShowAlertText(SystemService.ResourceLoader.Instance.GetString("msg_requiredfield"));
                return;
            }

            PickerState.HideAlertText();
        }

        /// <summary>
        /// Mirrors ValidateStatePicker for the country pickers, choosing the personal or company
        /// picker from IsCurrentTabPersonal.
        /// </summary>
        private void ValidateCountryPicker()
        {
            if (!Model.EInvoiceInfoModel.Instance.IsCurrentTabPersonal)
            {
                if (!isCompanyCountryValid)
                {
                    PickerCompanyCountry.ShowAlertText(SystemService.ResourceLoader.Instance.GetString("msg_requiredfield"));
                    return;
                }

                PickerCompanyCountry.HideAlertText();
                return;
            }

            if (!isCountryValid)
            {
                PickerCountry.ShowAlertText(SystemService.ResourceLoader.Instance.GetString("msg_requiredfield"));
                return;
            }

            PickerCountry.HideAlertText();
            return;
        }

        private void ValidateCompanyFields()
        {
            bool isValid = isCompanyNameValid &&
                            isCompanyBRegNumValid &&
                            isCompanyTINValid &&
                            isCompanyEmailValid &&
                            isCompanyContactValid &&
                            isCompanyAddressValid &&
                            isCompanyPostcodeValid &&
                            isCompanyCityValid;

            // InputTransparent stops the button from receiving touches, and IsSetDisabled is set
            // to the same value alongside it.
            BtnSubmit.InputTransparent = !isValid;
            BtnSubmit.IsSetDisabled = !isValid;
        }

        /// <summary>
        /// Returns true when either the stored personal state or country differs from the picker's
        /// current itemKey; for example the same state but a different country gives true. Both
        /// pickers need a SelectedItem, because itemKey is read directly from it.
        /// </summary>
        private async Task<bool> CheckIsStateOrCountryPickerChanged()
        {
            var isStateChanged = PersonalData.state != PickerState.SelectedItem.itemKey;
            var isCountryChanged = PersonalData.country != PickerCountry.SelectedItem.itemKey;

            var isChanged = isStateChanged || isCountryChanged;

            return isChanged;
        }

        /// <summary>
        /// Same comparison as the personal version, but against CompanyData and the company
        /// pickers.
        /// </summary>
        private async Task<bool> CheckIsCompanyStateOrCountryPickerChanged()
        {
            var isStateChanged = CompanyData.state != PickerCompanyState.SelectedItem.itemKey;
            var isCountryChanged = CompanyData.country != PickerCompanyCountry.SelectedItem.itemKey;

            var isChanged = isStateChanged || isCountryChanged;

            return isChanged;
        }

        #endregion [DEFAULT FUNCTION LOGIC]

        #region [SPECIFIC SERVICE FUNCTION LOGIC]

        /// <summary>
        /// Picker flags are set for both tabs from whether each picker has a selection, but the
        /// alerts shown afterwards only cover the active tab's pickers.
        /// </summary>
        async void SubmitBtn_Clicked(object sender, EventArgs e)
        {
            isStateValid = PickerState.SelectedItem != null;
            isCompanyStateValid = PickerCompanyState.SelectedItem != null;
            ValidateStatePicker();

            isCountryValid = PickerCountry.SelectedItem != null;
            isCompanyCountryValid = PickerCompanyCountry.SelectedItem != null;
            ValidateCountryPicker();

            // On the company tab a non-blank SST id blocks submission when its flag is false;
            // since that flag only updates on Completed or Unfocused, the last confirmed check is
            // what counts.
            if (!Model.EInvoiceInfoModel.Instance.IsCurrentTabPersonal)
            {
                if (!string.IsNullOrWhiteSpace(EntSSTId.Text) && !isCompanySSTIdValid)
                {
                    return;
                }

                // The TIN check is awaited before the picker flags are tested, so it runs even
                // when a company picker is empty; a false result shows the invalid-TIN message and
                // stops.
                var vResult = await ValidateCompanyTINField();
                if (!vResult)
                {
                    EntCompanyTIN.ShowAlertText(SystemService.ResourceLoader.Instance.GetString("msg_invalid_tin"));
                    return;
                }
                else
                {
                    EntCompanyTIN.HideAlertText();
                }

                // Missing pickers stop submission silently here, because their alerts were already
                // shown by ValidateStatePicker and ValidateCountryPicker.
                if (!isCompanyStateValid || !isCompanyCountryValid)
                {
                    return;
                }
            }
            else
            {
                if (!isStateValid || !isCountryValid)
                {
                    return;
                }
            }

            // Routing order matters: bill, bill-detail and season-pass requests are checked first,
            // then casual parking, then create or update. Because each branch returns, a page
            // flagged as both bill and casual parking only sends the bill request.
            if (isRequestFromBillModule || isRequestFromBillDetPage || isRequestFromPurchaseOrRenewSeasonPass)
            {
                RequestBillEInvoice();
                return;
            }

            if (isFromCasualParkingReceiptModule)
            {
                RequestCasualParkingEInvoice();
                return;
            }

            // Picks update or create from the current tab and whether that tab already has stored
            // info. Example: company tab, isHasEInoviceInfo true, isHasCompanyEInoviceInfo false
            // leads to CreateCompanyEInvoiceInfo.
            if (isHasEInoviceInfo)
            {
                if (Model.EInvoiceInfoModel.Instance.IsCurrentTabPersonal && isHasPersonalEInoviceInfo)
                {
                    UpdatePersonalEInvoiceInfo();
                }
                else if (!Model.EInvoiceInfoModel.Instance.IsCurrentTabPersonal && isHasCompanyEInoviceInfo)
                {
                    UpdateCompanyEInvoiceInfo();
                }
                else if (Model.EInvoiceInfoModel.Instance.IsCurrentTabPersonal && !isHasPersonalEInoviceInfo)
                {
                    CreatePersonalEInvoiceInfo();
                }
                else if (!Model.EInvoiceInfoModel.Instance.IsCurrentTabPersonal && !isHasCompanyEInoviceInfo)
                {
                    CreateCompanyEInvoiceInfo();
                }
            }
            else
            {
                // With no stored info at all, the current tab always creates a new record.
                if (Model.EInvoiceInfoModel.Instance.IsCurrentTabPersonal)
                {
                    CreatePersonalEInvoiceInfo();
                }
                else
                {
                    CreateCompanyEInvoiceInfo();
                }
            }
        }

        /// <summary>
        /// Declared async void, so SubmitBtn_Clicked does not wait for it; the loading overlay set
        /// next is what signals that work is in progress.
        /// </summary>
        async void RequestBillEInvoice()
        {
            GridMain.IsLoading = true;

            // Fills the invoice id into the URL template; for example an invoiceID of 42 replaces
            // every "{invoiceId}" in it with "42".
            var requestUrl = TTHttpURL.urlRequestEInvoice.Replace("{invoiceId}", $"{invoiceID}");

            // This initial model is replaced in both branches below, so its default values are
            // never sent.
            var requestModel = new Model.EInvoiceRequestModel();
            // Personal requests send buyerType 1 and a registrationType taken from
            // GetRegistrationType on the identity id; company requests send buyerType 2,
            // registrationType 0, and add tinNumber and sstId.
            if (Model.EInvoiceInfoModel.Instance.IsCurrentTabPersonal)
            {
                var stateKey = PickerState.SelectedItem.itemKey;
                var countryKey = PickerCountry.SelectedItem.itemKey;
                var registrationType = GetRegistrationType(EntIdentityId.Text);
                int registrationTypeValue = (int)registrationType;

                requestModel = new Model.EInvoiceRequestModel
                {
                    buyerType = 1,
                    name = EntName.Text,
                    identityId = EntIdentityId.Text,
                    email = EntEmail.Text,
                    phoneNo = EntContact.Text,
                    address1 = EntAddress.Text,
                    address2 = EntAddress2.Text,
                    address3 = EntAddress3.Text,
                    postalCode = int.Parse(EntPostcode.Text),
                    city = EntCity.Text,
                    state = stateKey,
                    country = countryKey,
                    id = PersonalData.id,
                    registrationType = registrationTypeValue
                };
            }
            else
            {
                var stateKey = PickerCompanyState.SelectedItem.itemKey;
                var countryKey = PickerCompanyCountry.SelectedItem.itemKey;
                requestModel = new Model.EInvoiceRequestModel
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
                    state = stateKey,
                    country = countryKey,
                    sstId = EntSSTId.Text,
                    id = CompanyData.id,
                    registrationType = 0
                };
            }

            // Serialized with Newtonsoft's default settings, so the JSON property names follow the
            // model's property names.
            var jsonBodyVal = Newtonsoft.Json.JsonConvert.SerializeObject(requestModel);

            // POST with token: true; the loading flag is cleared only after this await returns.
            HttpResponseObj response = await General.TTHttp.Instance.POST(requestUrl, token: true, body: jsonBodyVal);

            GridMain.IsLoading = false;

            // Success needs both a transport success and Code 0; a delivered response with any
            // other code goes to the error branch.
            if (response.IsSuccess && response.Code == 0)
            {
                // The success dialog is raised before any page is removed, and here it is not
                // wrapped in BeginInvokeOnMainThread.
                TTAlertBox_Dialog.ShowMsgDialog(SystemService.ResourceLoader.Instance.GetString("request_EInvoice"), SystemService.ResourceLoader.Instance.GetString("success"), TTAlertType.Success);

                if (isRequestFromBillDetPage)
                {
                    // Removes every ParkingBillDetail and EInvoiceInfoPage on the stack, this page
                    // included, so the user lands on whatever lies below them.
                    List<Xamarin.Forms.Page> pages = Navigation.NavigationStack.Where(x => x.GetType() == typeof(ParkingBillDetail) || x.GetType() == typeof(EInvoiceInfoPage))?.ToList();
                    if(pages != null && pages.Count() > 0)
                    {
                        foreach (var page in pages)
                        {
                            Navigation.RemovePage(page);
                        }
                    }
                }
                else if (isRequestFromPurchaseOrRenewSeasonPass && !isRenewModule)
                {
                    // The completion callback runs before pages are removed; for purchases it then
                    // strips every SeasonPassDetailPage and EInvoiceInfoPage from the stack.
                    onDoneRequest?.Invoke();
                    List<Xamarin.Forms.Page> pages = Navigation.NavigationStack.Where(x => x.GetType() == typeof(SeasonPassDetailPage) || x.GetType() == typeof(EInvoiceInfoPage))?.ToList();
                    if(pages != null && pages.Count() > 0)
                    {
                        foreach (var page in pages)
                        {
                            Navigation.RemovePage(page);
                        }
                    }
                }
                else if (isRequestFromPurchaseOrRenewSeasonPass && isRenewModule)
                {
                    // Renewals and every remaining origin only pop this page, on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PopAsync();
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PopAsync();
                    });
                }
            }
            else
            {
                // Logs the code and raw JSON for diagnosis before the error dialog is shown.
                Console.WriteLine($"Code is {response.Code} ,{response.JsonData}");
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The response code replaces the @REMARK@ token in the message; for example
                    // code 1003 puts "1003" where @REMARK@ was.
                    TTAlertBox_Dialog.ShowMsgDialog(SystemService.ResourceLoader.Instance.GetString("error"), SystemService.ResourceLoader.Instance.GetString("msg_validation_error").Replace("@REMARK@", response.Code.ToString()), TTAlertType.Alert);
                });
            }
        }

        /// <summary>
        /// Differs from RequestBillEInvoice in using a fixed URL and sending parkingEntriesId and
        /// parkingRateType; only the personal branch sends isUpdateBuyerProfile, from the shared
        /// model.
        /// </summary>
        async void RequestCasualParkingEInvoice()
        {
            GridMain.IsLoading = true;

            var requestModel = new Model.CasualParkingEInvoiceRequestModel();
            if (Model.EInvoiceInfoModel.Instance.IsCurrentTabPersonal)
            {
                var stateKey = PickerState.SelectedItem.itemKey;
                var countryKey = PickerCountry.SelectedItem.itemKey;
                var registrationType = GetRegistrationType(EntIdentityId.Text);
                int registrationTypeValue = (int)registrationType;

                requestModel = new Model.CasualParkingEInvoiceRequestModel
                {
                    buyerType = 1,
                    parkingEntriesId = parkingEntId,
                    name = EntName.Text,
                    identityId = EntIdentityId.Text,
                    email = EntEmail.Text,
                    phoneNo = EntContact.Text,
                    address1 = EntAddress.Text,
                    address2 = EntAddress2.Text,
                    address3 = EntAddress3.Text,
                    postalCode = int.Parse(EntPostcode.Text),
                    city = EntCity.Text,
                    state = stateKey,
                    country = countryKey,
                    registrationType = registrationTypeValue,
                    id = PersonalData.id,
                    parkingRateType = parkingRType,
                    isUpdateBuyerProfile = Model.EInvoiceInfoModel.Instance.IsNeedUpdateBuyerProfile
                };
            }
            else
            {
                var stateKey = PickerCompanyState.SelectedItem.itemKey;
                var countryKey = PickerCompanyCountry.SelectedItem.itemKey;
                requestModel = new Model.CasualParkingEInvoiceRequestModel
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
                    state = stateKey,
                    country = countryKey,
                    sstId = EntSSTId.Text,
                    parkingEntriesId = parkingEntId,
                    registrationType = 0,
                    id = CompanyData.id,
                    parkingRateType = parkingRType
                };
            }

            var jsonBodyVal = Newtonsoft.Json.JsonConvert.SerializeObject(requestModel);

            HttpResponseObj response = await General.TTHttp.Instance.POST(TTHttpURL.urlRequestCasualParkingEInvoice, token: true, body: jsonBodyVal);

            GridMain.IsLoading = false;

            if (response.IsSuccess && response.Code == 0)
            {
                // The whole success path, dialog and navigation, runs in one main-thread block.
                Device.BeginInvokeOnMainThread(() =>
                {
                    TTAlertBox_Dialog.ShowMsgDialog(SystemService.ResourceLoader.Instance.GetString("request_EInvoice"), SystemService.ResourceLoader.Instance.GetString("success"), TTAlertType.Success);

                    // Removes every page that is not a TransactionReceiptPage, this page included,
                    // so receipt pages are what stay. While this page is on the stack the list is
                    // never empty, so the PopAsync branch only runs when no page matched.
                    var pages = Navigation.NavigationStack.Where(x => x.GetType() != typeof(TransactionReceiptPage))?.ToList();
                    if (pages != null && pages.Count() > 0)
                    {
                        foreach (var page in pages)
                        {
                            Navigation.RemovePage(page);
                        }
                    }
                    else
                    {
                        Navigation.PopAsync();
                    }
                });
            }
            else
            {
                Console.WriteLine($"Code is {response.Code} ,{response.JsonData}");
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The error dialog here shows the generic update message without the response
                    // code, unlike the bill request.
                    TTAlertBox_Dialog.ShowMsgDialog(SystemService.ResourceLoader.Instance.GetString("error"), SystemService.ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                });
            }
        }

        /// <summary>
        /// Sends PersonalData.id with the fields so the server updates the existing personal
        /// record, using PUT rather than POST.
        /// </summary>
        async void UpdatePersonalEInvoiceInfo()
        {
            GridMain.IsLoading = true;

            var requestUrl = TTHttpURL.urlUpdateEInvoiceInfo;
            var stateKey = PickerState.SelectedItem.itemKey;
            var countryKey = PickerCountry.SelectedItem.itemKey;
            var registrationType = GetRegistrationType(EntIdentityId.Text);
            int registrationTypeValue = (int)registrationType;

            var requestModel = new Model.EInvoiceRequestModel
            {
                buyerType = 1,
                id = PersonalData.id,
                name = EntName.Text,
                identityId = EntIdentityId.Text,
                email = EntEmail.Text,
                phoneNo = EntContact.Text,
                address1 = EntAddress.Text,
                address2 = EntAddress2.Text,
                address3 = EntAddress3.Text,
                postalCode = int.Parse(EntPostcode.Text),
                city = EntCity.Text,
                state = stateKey,
                country = countryKey,
                registrationType = registrationTypeValue
            };

            var jsonBodyVal = Newtonsoft.Json.JsonConvert.SerializeObject(requestModel);

            HttpResponseObj response = await General.TTHttp.Instance.PUT(requestUrl, token: true, body: jsonBodyVal);

            GridMain.IsLoading = false;

            // On success the page is simply popped, with no success dialog.
            if (response.IsSuccess && response.Code == 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopAsync();
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TTAlertBox_Dialog.ShowMsgDialog(SystemService.ResourceLoader.Instance.GetString("error"), SystemService.ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                });
            }
        }

        /// <summary>
        /// Same flow as the personal update, but with buyerType 2, CompanyData.id, tinNumber, sstId
        /// and registrationType 0.
        /// </summary>
        async void UpdateCompanyEInvoiceInfo()
        {
            GridMain.IsLoading = true;

            var requestUrl = TTHttpURL.urlUpdateEInvoiceInfo;
            var stateKey = PickerCompanyState.SelectedItem.itemKey;
            var countryKey = PickerCompanyCountry.SelectedItem.itemKey;
            var requestModel = new Model.EInvoiceRequestModel
            {
                buyerType = 2,
                id = CompanyData.id,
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
                state = stateKey,
                country = countryKey,
                sstId = EntSSTId.Text,
                registrationType = 0
            };

            var jsonBodyVal = Newtonsoft.Json.JsonConvert.SerializeObject(requestModel);

            HttpResponseObj response = await General.TTHttp.Instance.PUT(requestUrl, token: true, body: jsonBodyVal);

            GridMain.IsLoading = false;

            if (response.IsSuccess && response.Code == 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopAsync();
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TTAlertBox_Dialog.ShowMsgDialog(SystemService.ResourceLoader.Instance.GetString("error"), SystemService.ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                });
            }
        }

        /// <summary>
        /// Builds the same personal model as the update but without an id, and POSTs it to the
        /// create URL to make a new record.
        /// </summary>
        async void CreatePersonalEInvoiceInfo()
        {
            GridMain.IsLoading = true;

            var requestUrl = TTHttpURL.urlCreateEInvoiceInfo;
            var stateKey = PickerState.SelectedItem.itemKey;
            var countryKey = PickerCountry.SelectedItem.itemKey;
            var registrationType = GetRegistrationType(EntIdentityId.Text);
            int registrationTypeValue = (int)registrationType;

            var requestModel = new Model.EInvoiceRequestModel
            {
                buyerType = 1,
                name = EntName.Text,
                identityId = EntIdentityId.Text,
                email = EntEmail.Text,
                phoneNo = EntContact.Text,
                address1 = EntAddress.Text,
                address2 = EntAddress2.Text,
                address3 = EntAddress3.Text,
                postalCode = int.Parse(EntPostcode.Text),
                city = EntCity.Text,
                state = stateKey,
                country = countryKey,
                registrationType = registrationTypeValue
            };

            var jsonBodyVal = Newtonsoft.Json.JsonConvert.SerializeObject(requestModel);

            // Unlike the updates, a failure here shows the response code in the message through
            // @REMARK@.
            HttpResponseObj response = await General.TTHttp.Instance.POST(requestUrl, token: true, body: jsonBodyVal);

            GridMain.IsLoading = false;

            if (response.IsSuccess && response.Code == 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopAsync();
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TTAlertBox_Dialog.ShowMsgDialog(SystemService.ResourceLoader.Instance.GetString("error"), SystemService.ResourceLoader.Instance.GetString("msg_validation_error").Replace("@REMARK@", response.Code.ToString()), TTAlertType.Alert);
                });
            }
        }
        #endregion [SPECIFIC SERVICE FUNCTION LOGIC]

    }
}
