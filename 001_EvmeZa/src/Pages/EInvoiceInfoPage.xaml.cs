/*
 * Shows a form that collects e-invoice buyer details for either a personal or a company buyer,
 * pre-fills it from stored records and enables the submit button only when the personal fields
 * pass validation. Each constructor sets flags that say where the page was opened from, then calls
 * SetupText and SetupPicker. SetupPicker loads the state and country lists before filling any
 * entries, because SetupData looks up picker items in those lists. Tab switches and the loaded
 * records both attach the entry handlers and then re-check validity. The current tab and button
 * options live on the shared EInvoiceInfoModel instance rather than on the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeZa.Constant;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    public partial class EInvoiceInfoPage : ContentPage
    {

        /// <summary>
        /// Both start as empty records and are replaced by the first stored record of their buyer
        /// type when SetupPicker finds one.
        /// </summary>
        UserEInvoiceInfo CompanyData = new UserEInvoiceInfo();
        UserEInvoiceInfo PersonalData = new UserEInvoiceInfo();
        /// <summary>
        /// Holds the list taken from UserProfileModel.Instance.lstUserEInvoiceObj, so it is the
        /// same list object and is not a copy.
        /// </summary>
        List<UserEInvoiceInfo> lstData = new List<UserEInvoiceInfo>();
        /// <summary>
        /// These two flags, isRequestFromPurchaseOrRenewSeasonPass and
        /// isFromCasualParkingReceiptModule make SetupPicker fetch records from the server instead
        /// of using the cached list.
        /// </summary>
        bool isRequestFromBillModule;
        bool isRequestFromBillDetPage;
        /// <summary>
        /// Set only by the invoice-based constructors and kept with the page's state.
        /// </summary>
        int invoiceID;
        
        /// <summary>
        /// Set only by the buyer-type constructor. The two per-type flags below are set only in
        /// SetupPicker's cached-list branch.
        /// </summary>
        bool isHasEInoviceInfo;
        bool isHasPersonalEInoviceInfo;
        bool isHasCompanyEInoviceInfo;
        

        /// <summary>
        /// Filled by SetupPicker and shared by both the personal and company pickers. SetupData
        /// matches stored keys against them, so they must be loaded before it runs.
        /// </summary>
        List<Item> itemStateSrc = new List<Item>();
        List<Item> itemCountrySrc = new List<Item>();

        #region Variable for validation
        /// <summary>
        /// All flags start false, so the submit button stays disabled until each required entry has
        /// raised its TextChanged handler with acceptable text.
        /// </summary>
        bool isNameValid;
        bool isIdentityIdValid;
        bool isEmailValid;
        bool isContactValid;
        bool isAddressValid;
        bool isPostcodeValid;
        bool isCityValid;
        bool isStateValid;
        bool isCountryValid;

        bool isCompanyNameValid;
        bool isCompanyBRegNumValid;
        bool isCompanyTINValid;
        bool isCompanyEmailValid;
        bool isCompanyContactValid;
        bool isCompanyAddressValid;
        bool isCompanyPostcodeValid;
        bool isCompanyCityValid;
        bool isCompanyStateValid;
        bool isCompanyCountryValid;
        bool isCompanySSTIdValid;

        bool isRequestFromPurchaseOrRenewSeasonPass;
        bool isRenewModule;
        /// <summary>
        /// Callback supplied by the season-pass constructor and stored for later use.
        /// </summary>
        Action onDoneRequest;
        #endregion

        private bool isFromCasualParkingReceiptModule;
        private int parkingEntId;
        private int parkingRType;

        /// <summary>
        /// Reset to null by the casual-parking constructor and set in SetupData to the personal
        /// record that was loaded in that mode.
        /// </summary>
        UserEInvoiceInfo tempUserPersonalEInvoiceInfo;

        /// <summary>
        /// Used when opening from the bill module or bill details page. The tab is not set here, so
        /// it keeps the shared model's current value until SetupPicker picks one from the loaded
        /// records.
        /// </summary>
        public EInvoiceInfoPage(int invoiceId, bool isFromBillModule = false, bool isFromBillDetailsPage = false)
        {
            InitializeComponent();

            // EInvoiceInfoModel.Instance is shared, so each constructor writes IsNeedSkipBtn
            // explicitly. Otherwise the value left by an earlier page would carry over.
            EInvoiceInfoModel.Instance.IsNeedSkipBtn = false;
            this.isRequestFromBillModule = isFromBillModule;
            this.isRequestFromBillDetPage = isFromBillDetailsPage;
            this.invoiceID = invoiceId;

            // The button starts disabled and is enabled only by ValidatePersonalFields.
            BtnSubmit.IsSetDisabled = true;
            SetupText();
            SetupPicker();
        }

        /// <summary>
        /// Opens directly on the requested buyer tab and attaches that tab's handlers before
        /// SetupPicker loads any records.
        /// </summary>
        public EInvoiceInfoPage(EnumBuyerType buyerType = EnumBuyerType.Company, bool isHasEInvoiceInfo = false)
        {
            InitializeComponent();

            EInvoiceInfoModel.Instance.IsNeedSkipBtn = false;
            this.isHasEInoviceInfo = isHasEInvoiceInfo;

            BtnSubmit.IsSetDisabled = true;

            if (buyerType == EnumBuyerType.Company)
            {
                EInvoiceInfoModel.Instance.IsCurrentTabPersonal = false;
                SetupControlCompanyFields();
                ValidateCompanyFields();
            }
            else
            {
                EInvoiceInfoModel.Instance.IsCurrentTabPersonal = true;
                SetupControlPersonalFields();
                ValidatePersonalFields();
            }

            SetupText();
            SetupPicker();
        }

        /// <summary>
        /// Season-pass purchase or renewal entry point. It is the only constructor that turns
        /// IsNeedSkipBtn on, and it always starts on the company tab.
        /// </summary>
        public EInvoiceInfoPage(int invoiceId, Action onDoneSubmitEInvoice = null, bool isFromRenew = false)
        {
            InitializeComponent();

            EInvoiceInfoModel.Instance.IsCurrentTabPersonal = false;
            this.isRequestFromPurchaseOrRenewSeasonPass = true;
            this.isRenewModule = isFromRenew;
            this.invoiceID = invoiceId;
            EInvoiceInfoModel.Instance.IsNeedSkipBtn = true;

            BtnSubmit.IsSetDisabled = true;

            this.onDoneRequest = onDoneSubmitEInvoice;
            SetupText();
            SetupPicker();
        }

        /// <summary>
        /// Casual-parking receipt entry point. It shows the request-option section and marks the
        /// buyer profile as needing an update on the shared model.
        /// </summary>
        public EInvoiceInfoPage(int parkingEntryId, int receiptType)
        {
            InitializeComponent();

            EInvoiceInfoModel.Instance.IsNeedSkipBtn = false;
            this.isFromCasualParkingReceiptModule = true;
            this.tempUserPersonalEInvoiceInfo = null;
            EInvoiceInfoModel.Instance.IsNeedUpdateBuyerProfile = true;

            // svRequestOption is visible only when the page comes from the casual-parking receipt
            // module, which here is always true.
            this.svRequestOption.IsVisible = this.isFromCasualParkingReceiptModule;

            this.parkingEntId = parkingEntryId;
            this.parkingRType = receiptType;

            BtnSubmit.IsSetDisabled = true;
            SetupText();
            SetupPicker();
        }

        void SetupText()
        {
            // State and country pickers exist once per tab. Both copies get the same localized
            // titles.
            PickerState.PickerTitle = ResourceLoader.Instance.GetString("state");
            PickerCompanyState.PickerTitle = ResourceLoader.Instance.GetString("state");

            PickerCountry.PickerTitle = ResourceLoader.Instance.GetString("country");
            PickerCompanyCountry.PickerTitle = ResourceLoader.Instance.GetString("country");
        }

        /// <summary>
        /// Runs as async void from the constructors, so the constructor returns before the lists
        /// load and any exception here does not reach the caller. The loading overlay covers the
        /// page until the final Dismiss.
        /// </summary>
        async void SetupPicker()
        {
            await TTLoadingView.ShowLoading();

            // States load before countries. Both lists must be present before any SetupData call
            // below.
            itemStateSrc = await UserProfileModel.Instance.GetStateList();
            PickerState.ItemSource = itemStateSrc;
            PickerCompanyState.ItemSource = itemStateSrc;

            itemCountrySrc = await UserProfileModel.Instance.GetCountryList();
            PickerCountry.ItemSource = itemCountrySrc;
            PickerCompanyCountry.ItemSource = itemCountrySrc;

            Item defaultLstItem = null;
            // The loop does not stop at the first match, so if several items share the name, the
            // last one wins. If none matches, both country pickers are left with a null selection.
            foreach (Item item in itemCountrySrc)
            {
                if (item.name == "Malaysia")
                {
                    defaultLstItem = item;
                }
            }

            PickerCountry.SelectedItem = defaultLstItem;
            PickerCompanyCountry.SelectedItem = defaultLstItem;

            // Any of these four entry points fetches fresh records from the server. The buyer-type
            // constructor sets none of them and relies on the cached list.
            if (this.isRequestFromBillModule || this.isRequestFromBillDetPage || this.isRequestFromPurchaseOrRenewSeasonPass || this.isFromCasualParkingReceiptModule) // call api
            {
                var isGetDataStatus = await UserProfileModel.Instance.GetV2UserEInvoiceData();

                // A failed fetch or an empty result falls through to the else branch, which opens
                // an empty company tab.
                if (isGetDataStatus && UserProfileModel.Instance.lstUserEInvoiceObj.Count > 0)
                {
                    this.lstData = UserProfileModel.Instance.lstUserEInvoiceObj;

                    // With two or more records, each buyer type is filled from its first record
                    // and later records of the same type are ignored. For example, [Personal A,
                    // Company B, Personal C] fills personal from A and company from B, and C is
                    // not used. The current tab is not changed in this case.
                    if (this.lstData.Count > 1)
                    {
                        var isPersonalList = new List<UserEInvoiceInfo>();
                        var isCompanyList = new List<UserEInvoiceInfo>();

                        foreach (UserEInvoiceInfo data in lstData)
                        {
                            // Any buyerType other than Personal is treated as a company record.
                            if (data.buyerType == (int)EnumBuyerType.Personal)
                            {
                                isPersonalList.Add(data);
                            }
                            else
                            {
                                isCompanyList.Add(data);
                            }
                        }

                        if (isPersonalList.Count != 0)
                        {
                            this.PersonalData = isPersonalList.First();
                            // Handlers are attached before SetupData fills the entries, so that if
                            // setting Text raises TextChanged, the validity flags reflect the
                            // loaded values.
                            SetupControlPersonalFields();
                            ValidatePersonalFields();
                            SetupData(isPersonalList.First(), true);
                        }

                        if (isCompanyList.Count != 0)
                        {
                            this.CompanyData = isCompanyList.First();
                            SetupControlCompanyFields();
                            ValidateCompanyFields();
                            SetupData(isCompanyList.First(), false);
                        }

                    }
                    else
                    {
                        // With exactly one record, its buyer type also decides which tab opens.
                        if (this.lstData[0].buyerType == (int)EnumBuyerType.Company)
                        {
                            this.CompanyData = this.lstData[0];

                            EInvoiceInfoModel.Instance.IsCurrentTabPersonal = false;
                            SetupControlCompanyFields();
                            ValidateCompanyFields();
                            SetupData(this.lstData[0], false);
                        }
                        else
                        {
                            this.PersonalData = this.lstData[0];

                            EInvoiceInfoModel.Instance.IsCurrentTabPersonal = true;
                            SetupControlPersonalFields();
                            ValidatePersonalFields();
                            SetupData(this.lstData[0], true);
                        }
                    }
                }
                else
                {
                    EInvoiceInfoModel.Instance.IsCurrentTabPersonal = false;
                    SetupControlCompanyFields();
                    ValidateCompanyFields();

                }
            }
            else // no call
            {
                // A null cached list skips loading entirely, and the tab stays as the constructor
                // set it.
                if (UserProfileModel.Instance.lstUserEInvoiceObj != null)
                {
                    this.lstData = UserProfileModel.Instance.lstUserEInvoiceObj;

                    if (this.lstData.Count > 1)
                    {
                        var isPersonalList = new List<UserEInvoiceInfo>();
                        var isCompanyList = new List<UserEInvoiceInfo>();

                        foreach (UserEInvoiceInfo data in lstData)
                        {
                            if (data.buyerType == (int)EnumBuyerType.Personal)
                            {
                                isPersonalList.Add(data);
                            }
                            else
                            {
                                isCompanyList.Add(data);
                            }
                        }

                        if (isPersonalList.Count != 0)
                        {
                            this.PersonalData = isPersonalList.First();
                            SetupControlPersonalFields();
                            ValidatePersonalFields();
                            SetupData(isPersonalList.First(), true);
                            // Unlike the fetch branch, this branch records which buyer types
                            // already have stored info.
                            isHasPersonalEInoviceInfo = true;
                        }

                        if (isCompanyList.Count != 0)
                        {
                            this.CompanyData = isCompanyList.First();
                            SetupControlCompanyFields();
                            ValidateCompanyFields();
                            SetupData(isCompanyList.First(), false);
                            isHasCompanyEInoviceInfo = true;
                        }
                    }
                    else if (this.lstData.Count == 1)
                    {
                        if (this.lstData[0].buyerType == (int)EnumBuyerType.Company)
                        {
                            this.CompanyData = this.lstData[0];

                            EInvoiceInfoModel.Instance.IsCurrentTabPersonal = false;
                            SetupControlCompanyFields();
                            ValidateCompanyFields();
                            SetupData(this.lstData[0], false);
                            isHasCompanyEInoviceInfo = true;
                        }
                        else
                        {
                            this.PersonalData = this.lstData[0];

                            EInvoiceInfoModel.Instance.IsCurrentTabPersonal = true;
                            SetupControlPersonalFields();
                            ValidatePersonalFields();
                            SetupData(this.lstData[0], true);
                            isHasPersonalEInoviceInfo = true;
                        }
                    }
                    else
                    {
                        EInvoiceInfoModel.Instance.IsCurrentTabPersonal = false;
                        SetupControlCompanyFields();
                        ValidateCompanyFields();

                        isHasPersonalEInoviceInfo = false;
                        isHasCompanyEInoviceInfo = false;
                    }
                }
            }

            await TTLoadingView.Dismiss();
        }

        /// <summary>
        /// Copies one stored record into either the personal or the company entries. The isPersonal
        /// flag selects the set, and the state and country keys are mapped back to picker items.
        /// </summary>
        void SetupData(UserEInvoiceInfo userInfo, bool isPersonal = false)
        {
            Item stateItem = null;
            // A key with no matching state leaves stateItem null, which clears the state picker's
            // selection.
            foreach (Item item in itemStateSrc)
            {
                if (userInfo.state == item.itemKey)
                {
                    stateItem = item;
                }
            }

            // An unknown country key falls back to the default country found by name below.
            Item cntryItem = null;
            foreach (Item item in itemCountrySrc)
            {
                if (userInfo.country == item.itemKey)
                {
                    cntryItem = item;
                }
            }

            Item defaultLstItem = null;
            foreach (Item item in itemCountrySrc)
            {
                if (item.name == "Malaysia")
                {
                    defaultLstItem = item;
                }
            }

            if (isPersonal)
            {
                // In casual-parking mode, a reference to the loaded personal record is kept for
                // later use.
                if (this.isFromCasualParkingReceiptModule)
                {
                    this.tempUserPersonalEInvoiceInfo = userInfo;
                }

                EntName.Text = userInfo.name;
                EntIdentityId.Text = userInfo.identityId;
                EntEmail.Text = userInfo.email;
                EntContact.Text = userInfo.phoneNo;
                EntAddress.Text = userInfo.address1;
                EntAddress2.Text = userInfo.address2;
                EntAddress3.Text = userInfo.address3;
                // postalCode is converted with ToString, so the entry always receives its text
                // form.
                EntPostcode.Text = userInfo.postalCode.ToString();
                EntCity.Text = userInfo.city;
                PickerState.SelectedItem = stateItem;
                PickerCountry.SelectedItem = cntryItem != null ? cntryItem : defaultLstItem;
            }
            else
            {
                EntCompanyName.Text = userInfo.name;
                EntBusinessRegId.Text = userInfo.identityId;
                // The company tab has a TIN field and an SST field, which the personal tab does
                // not have.
                EntCompanyTIN.Text = userInfo.tinNumber;
                EntCompanyEmail.Text = userInfo.email;
                EntCompanyContact.Text = userInfo.phoneNo;
                EntCompanyAddress.Text = userInfo.address1;
                EntCompanyAddress2.Text = userInfo.address2;
                EntCompanyAddress3.Text = userInfo.address3;
                EntCompanyPostcode.Text = userInfo.postalCode.ToString();
                EntCompanyCity.Text = userInfo.city;
                PickerCompanyState.SelectedItem = stateItem;
                PickerCompanyCountry.SelectedItem = cntryItem != null ? cntryItem : defaultLstItem;

                EntSSTId.Text = userInfo.sstId;
                // The SST flag is set directly from the stored value. Any non-empty SST id counts
                // as valid without any format check.
                isCompanySSTIdValid = !string.IsNullOrEmpty(EntSSTId.Text);
            }
        }

        /// <summary>
        /// Acts only when the tab actually changes, then attaches the personal handlers and
        /// re-evaluates the submit button against the personal flags.
        /// </summary>
        void PersonalTapCommand(object sender, System.EventArgs e)
        {
            if (!EInvoiceInfoModel.Instance.IsCurrentTabPersonal)
            {
                EInvoiceInfoModel.Instance.IsCurrentTabPersonal = true;
                SetupControlPersonalFields();
                ValidatePersonalFields();
            }
        }

        /// <summary>
        /// The mirror of PersonalTapCommand. Tapping the already selected company tab does nothing.
        /// </summary>
        void CompanyTapCommand(object sender, System.EventArgs e)
        {
            if (EInvoiceInfoModel.Instance.IsCurrentTabPersonal)
            {
                EInvoiceInfoModel.Instance.IsCurrentTabPersonal = false;
                SetupControlCompanyFields();
                ValidateCompanyFields();
            }
        }

        /// <summary>
        /// Each call subscribes the handlers and adds a new set of length behaviors to the entries.
        /// </summary>
        void SetupControlPersonalFields()
        {
            EntName.EntryText.TextChanged += EntryName_TextChanged;
            EntIdentityId.EntryText.TextChanged += EntryIdentityID_TextChanged;
            EntEmail.EntryText.TextChanged += EntryEmail_TextChanged;
            EntContact.EntryText.TextChanged += EntryContactNo_TextChanged;
            EntAddress.EntryText.TextChanged += EntryAddress_TextChanged;
            EntAddress2.EntryText.TextChanged += EntryAddress2_TextChanged;
            EntAddress3.EntryText.TextChanged += EntryAddress3_TextChanged;
            EntPostcode.EntryText.TextChanged += EntryPostcode_TextChanged;
            EntCity.EntryText.TextChanged += EntryCity_TextChanged;

            EntName.EntryText.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 150 } );
            EntIdentityId.EntryText.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 150 } );
            EntEmail.EntryText.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 150 } );
            EntContact.EntryText.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 40 } );
            EntAddress.EntryText.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 100 } );
            EntAddress2.EntryText.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 100 } );
            EntAddress3.EntryText.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 100 } );
            EntCity.EntryText.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 50 } );
            EntPostcode.EntryText.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 9 } );
        }

        //----------------- Personal entry validation --------------
        void EntryName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Whitespace-only text counts as empty, so "   " fails just like "".
            isNameValid = !string.IsNullOrWhiteSpace(EntName.Text);
            if (!isNameValid)
            {
                EntName.ShowAlertText(ResourceLoader.Instance.GetString("msg_requiredfield"));
            }
            else
            {
                EntName.HideAlertText();
            }
            // Every handler ends by re-checking the whole personal set, so one field becoming
            // valid enables submit only if all the others already are.
            ValidatePersonalFields();
        }

        void EntryIdentityID_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The id must match the alphanumeric pattern and also be non-blank. Failing either
            // shows the alphanumeric-only message rather than the required-field message.
            if (Constants.AlphanumericRegex.IsMatch(EntIdentityId.Text) && !string.IsNullOrWhiteSpace(EntIdentityId.Text))
            {
                isIdentityIdValid = true;
                EntIdentityId.HideAlertText();
            }
            else
            {
                isIdentityIdValid = false;
                EntIdentityId.ShowAlertText(ResourceLoader.Instance.GetString("msg_only_allow_alphanumeric_char"));
            }
            ValidatePersonalFields();
        }

        void EntryEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Validity depends only on the email pattern. Blank text is accepted or rejected
            // according to what that pattern allows.
            if (Constants.EmailRegex.IsMatch(EntEmail.Text))
            {
                isEmailValid = true;
                EntEmail.HideAlertText();
            }
            else
            {
                isEmailValid = false;
                EntEmail.ShowAlertText(ResourceLoader.Instance.GetString("msg_invalid_email"));
            }
            ValidatePersonalFields();
        }

        void EntryContactNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The contact number is checked only for presence. Its length is limited by the
            // behavior added in SetupControlPersonalFields.
            isContactValid = !string.IsNullOrWhiteSpace(EntContact.Text);
            if (!isContactValid)
            {
                EntContact.ShowAlertText(ResourceLoader.Instance.GetString("msg_requiredfield"));
            }
            else
            {
                EntContact.HideAlertText();
            }
            ValidatePersonalFields();
        }

        void EntryAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            isAddressValid = !string.IsNullOrWhiteSpace(EntAddress.Text);
            if (!isAddressValid)
            {
                EntAddress.ShowAlertText(ResourceLoader.Instance.GetString("msg_requiredfield"));
            }
            else
            {
                EntAddress.HideAlertText();
            }
            ValidatePersonalFields();
        }

        void EntryAddress2_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        void EntryAddress3_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        void EntryPostcode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The postcode is checked only for non-blank text. The 9-character cap comes from its
            // length behavior.
            isPostcodeValid = !string.IsNullOrWhiteSpace(EntPostcode.Text);
            if (!isPostcodeValid)
            {
                EntPostcode.ShowAlertText(ResourceLoader.Instance.GetString("msg_requiredfield"));
            }
            else
            {
                EntPostcode.HideAlertText();
            }
            ValidatePersonalFields();
        }

        void EntryCity_TextChanged(object sender, TextChangedEventArgs e)
        {
            isCityValid = !string.IsNullOrWhiteSpace(EntCity.Text);
            if (!isCityValid)
            {
                EntCity.ShowAlertText(ResourceLoader.Instance.GetString("msg_requiredfield"));
            }
            else
            {
                EntCity.HideAlertText();
            }
            ValidatePersonalFields();
        }

        void ValidatePersonalFields()
        {
            var isValid = isNameValid &&
                isIdentityIdValid &&
                isEmailValid &&
                isContactValid &&
                isAddressValid &&
                isPostcodeValid &&
                isCityValid
                ;
            
            // InputTransparent stops touches from reaching the button while it is invalid.
            // IsSetDisabled is the same disabled flag that the constructors set initially.
            BtnSubmit.InputTransparent = !isValid;
            BtnSubmit.IsSetDisabled = !isValid;
        }
    }
}
