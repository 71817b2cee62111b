/*
 * Fills the profile page's sections from data held by the shared user profile model and the stored
 * settings, and handles the user's actions on them. Payment cards are rebuilt into a grid below a
 * title. E-invoice records are fetched, split by buyer type into a personal panel and a company
 * panel, and given "-" for empty fields and one formatted address line. Opening the e-invoice
 * editor first asks for consent when none is recorded. The profile photo is shown from a local
 * file, downloaded, picked from the gallery or removed, with settings persisted and a message
 * broadcast on change. These paths share the loading flag on GridMain, the pageModel display flags
 * and isSelectingProfileImg, and they send UI work from background continuations through
 * Device.BeginInvokeOnMainThread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
namespace EvmeZa.Pages
{
    public partial class ProfilePage : ContentPage
    {
        /// <summary>
        /// Rebuilds the payment card section from the profile model's cardInfo list.
        /// PaymentCardInfoChild keeps its title at child index 0, and the card grid, when present,
        /// sits at index 1. An empty or null list removes that grid, collapses the section and
        /// turns on the empty-state flag. Otherwise a new two-column grid is built with three rows
        /// per card (number, type, spacer) and swapped in on the main thread.
        /// </summary>
        private void SetupPaymentCardData()
        {
            GridMain.IsLoading = true;
            var cardList = EvmeZa.Model.UserProfileModel.Instance.userProfileObj.cardInfo;
            if (cardList == null || cardList.Count == 0)
            {
                if (PaymentCardInfoChild.Children.Count > 1)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Only index 1 is removed, so the section expects at most one grid after
                        // the title.
                        PaymentCardInfoChild.Children.RemoveAt(1);     // remove old view except title
                    });
                }
                // These two flags are always set as a pair, so the section is either expanded with
                // cards or collapsed with the empty message.
                pageModel.IsExpandPaymentCardInfo = false;
                pageModel.IsDisplayPaymnetCardEmpty = true;
            }
            else
            {
                pageModel.IsExpandPaymentCardInfo = true;
                pageModel.IsDisplayPaymnetCardEmpty = false;
                string labelCardNo = EvmeZa.SystemService.ResourceLoader.Instance.GetString("card_no");
                // The card number label is cut at its last space only to measure it for the column
                // width; the label itself still shows the full text. An index of 0 or -1 (a
                // leading space or no space) keeps the whole string.
                int indexEmpty = labelCardNo.LastIndexOf(" ", System.StringComparison.Ordinal);
                if (indexEmpty > 0)
                {
                    labelCardNo = labelCardNo.Substring(0, indexEmpty);
                }
                // Picks the label column's star weight against the fixed 5-star value column. For
                // example, a trimmed label of length 11 gives 5:5, length 9 gives 4:5 and length 4
                // gives 3:5.
                double width1FR = labelCardNo.Length > 10 ? 5 : labelCardNo.Length > 8 ? 4 : 3;

                Grid newCardGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(width1FR, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
                    },
                    Padding = 0,
                    RowSpacing = 0,
                    ColumnSpacing = 5,
                };

                // Each card takes three Auto rows: card number, card type and a spacer. The spacer
                // row of the last card gets no child.
                for (int chk = 0; chk < cardList.Count; chk++)
                {
                    newCardGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    newCardGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    newCardGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    var item = cardList[chk];

                    CustomLabel lblCardNo1 = new CustomLabel()
                    {
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalTextAlignment = TextAlignment.Start,
                        TextColor = EvmeZa.Constant.ColorExt.normalTextColor,
                        FontSize = 13,
                        Text = EvmeZa.SystemService.ResourceLoader.Instance.GetString("card_no"),
                        LineBreakMode = LineBreakMode.WordWrap,
                    };
                    StackLayout cardNoLabelSubGrid1 = new StackLayout()
                    {
                        Padding = 0,
                        Margin = 0,
                        VerticalOptions = LayoutOptions.Start,            // HPTLAND-713, remove extra space
                        HorizontalOptions = LayoutOptions.Start,
                    };
                    cardNoLabelSubGrid1.Children.Add(lblCardNo1);
                    CustomLabel lblCardType1 = new CustomLabel()
                    {
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalTextAlignment = TextAlignment.Start,
                        TextColor = EvmeZa.Constant.ColorExt.normalTextColor,
                        FontSize = 13,
                        Text = EvmeZa.SystemService.ResourceLoader.Instance.GetString("type"),
                        LineBreakMode = LineBreakMode.CharacterWrap,
                    };
                    StackLayout cardTypeLabelSubGrid1 = new StackLayout()
                    {
                        Padding = 0,
                        Margin = 0,
                        VerticalOptions = LayoutOptions.Start,            // HPTLAND-713, remove extra space
                        HorizontalOptions = LayoutOptions.Start,
                    };
                    cardTypeLabelSubGrid1.Children.Add(lblCardType1);
                    CustomLabel lblCardNoContent1 = new CustomLabel()
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalTextAlignment = TextAlignment.Start,
                        TextColor = EvmeZa.Constant.ColorExt.textColor66,
                        FontSize = 13,
                        Text = string.IsNullOrEmpty(item.cardNo) ? "-"
                                : item.cardNo.Length == 10 ? item.cardNo : EvmeZa.Object.PaymentCard.MaskDigits(item.cardNo),
                        LineBreakMode = LineBreakMode.CharacterWrap,
                    };
                    StackLayout cardNoLabelSubGrid2 = new StackLayout()
                    {
                        Padding = 0,
                        Margin = 0,
                        VerticalOptions = LayoutOptions.Start,            // HPTLAND-713, remove extra space
                        HorizontalOptions = LayoutOptions.Start,
                    };
                    cardNoLabelSubGrid2.Children.Add(lblCardNoContent1);
                    // The fallback type follows the same 10-character rule as the number display.
                    // A null cardNo makes the null-conditional length null, which is not 10, so it
                    // falls back to "Credit/Debit Card".
                    string defaultType = item.cardNo?.Length == 10 ? "TnG" : "Credit/Debit Card";
                    CustomLabel lblCardTypeContent1 = new CustomLabel()
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalTextAlignment = TextAlignment.Start,
                        TextColor = EvmeZa.Constant.ColorExt.textColor66,
                        FontSize = 13,
                        Text = string.IsNullOrEmpty(item.type.ToString()) || item.type == 0 ? defaultType
                               : EvmeZa.Object.PaymentCard.GetCardType((int)item.type),
                        LineBreakMode = LineBreakMode.CharacterWrap,
                    };
                    StackLayout cardTypeLabelSubGrid2 = new StackLayout()
                    {
                        Padding = 0,
                        Margin = 0,
                        VerticalOptions = LayoutOptions.Start,            // HPTLAND-713, remove extra space
                        HorizontalOptions = LayoutOptions.Start,
                    };
                    cardTypeLabelSubGrid2.Children.Add(lblCardTypeContent1);
                    // Row base for this card. For example, the card at index 2 uses rows 6 and 7
                    // for its labels and row 8 for its spacer.
                    int nextRowIdx = chk * 3;
                    newCardGrid.Children.Add(cardNoLabelSubGrid1, 0, nextRowIdx);
                    newCardGrid.Children.Add(cardNoLabelSubGrid2, 1, nextRowIdx);
                    newCardGrid.Children.Add(cardTypeLabelSubGrid1, 0, nextRowIdx + 1);
                    newCardGrid.Children.Add(cardTypeLabelSubGrid2, 1, nextRowIdx + 1);
                    if (chk < cardList.Count - 1)
                    {
                        // The column arguments 0 to 2 make the spacer span both columns, and the
                        // row arguments cover the single spacer row. It is added only between
                        // cards, not after the last one.
                        newCardGrid.Children.Add(new BoxView { HeightRequest = 14 }, 0, 2, nextRowIdx + 2, nextRowIdx + 3);
                    }
                }

                // The grid is built off the visual tree, and only the swap runs on the main
                // thread. Removing and adding in one queued action keeps the title at index 0 and
                // leaves at most one grid after it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (PaymentCardInfoChild.Children.Count > 1)
                    {
                        PaymentCardInfoChild.Children.RemoveAt(1);     // remove old view except title
                    }
                    PaymentCardInfoChild.Children.Add(newCardGrid);
                });
            }
            // The loading flag is cleared right away, while the grid swap above is only queued to
            // the main thread.
            GridMain.IsLoading = false;
        }

        /// <summary>
        /// Flips the e-invoice section between expanded and collapsed through the page model.
        /// </summary>
        private void EInvoiceInfo_ToggleVisible(object sender, EventArgs e)
        {
            pageModel.IsExpandEInvoiceInfo = !pageModel.IsExpandEInvoiceInfo;
        }

        /// <summary>
        /// Fetches the user's e-invoice request setting before opening the e-invoice editor. If the
        /// fetch fails, an error dialog is shown. If no consent date is recorded, a consent dialog
        /// with agree and disagree buttons comes first. Otherwise the editor page is pushed
        /// directly.
        /// </summary>
        private async void EInvoiceInfo_Edit(object sender, EventArgs e)
        {
            bool isSuccess = await EvmeZa.Model.UserProfileModel.Instance.GetUserEInvoiceRequestSetting();
            if (isSuccess)
            {
                if(EvmeZa.Model.UserProfileModel.Instance.userEInvoiceSetting.eInvoiceConsentDate == null)
                {
                    string msgAICBTitle = EvmeZa.SystemService.ResourceLoader.Instance.GetString("e_invoice_consent_aicb");
                    string msgAICBContent = EvmeZa.SystemService.ResourceLoader.Instance.GetString("e_invoice_consent_desc1");
                    string msgAICBCombined = msgAICBTitle + "\n\n" + msgAICBContent;

                    var dialog = new TTAlertBox_Dialog(
                              EvmeZa.SystemService.ResourceLoader.Instance.GetString("e_invoice_consent"),
                                msgAICBCombined, false, true, TTAlertType.Alert);
                    // Agree dismisses the dialog and records the consent date on the server. The
                    // editor opens only if that update reports success.
                    dialog.AddButton(new TTAlertButton(EvmeZa.SystemService.ResourceLoader.Instance.GetString("agree"), TTAlertButtonType.Default, async () =>
                    {
                        dialog.Dismiss();
                        bool isAgree = await EvmeZa.Model.UserProfileModel.Instance.UpdateEInvoiceConsentDate();
                        if(isAgree)
                        {
                            // An EInvoiceInfoPage already on the navigation stack blocks pushing a
                            // second one.
                            bool isEInvoiceInfoPageFound = Navigation.NavigationStack.Any(x => x.GetType() == typeof(EInvoiceInfoPage));

                            if (!isEInvoiceInfoPageFound)
                            {
                                // With no stored e-invoice records, the editor opens for a Company
                                // buyer using the one-argument constructor. Otherwise the buyer
                                // type comes from EInvoicing.BuyerType: 1 maps to Individual and
                                // any other value to Company.
                                if (EvmeZa.Model.UserProfileModel.Instance.lstUserEInvoiceObj == null || EvmeZa.Model.UserProfileModel.Instance.lstUserEInvoiceObj.Count == 0)
                                {
                                    Navigation.PushAsync(new EInvoiceInfoPage(EvmeZa.Model.EnumBuyerType.Company));
                                }
                                else
                                {
                                    EvmeZa.Model.EnumBuyerType buyerType = (EvmeZa.Object.EInvoicing.BuyerType == 1) ? EvmeZa.Model.EnumBuyerType.Individual : EvmeZa.Model.EnumBuyerType.Company;
                                    Navigation.PushAsync(new EInvoiceInfoPage(buyerType, true));
                                }
                            }
                        }
                    }));

                    // Disagree only dismisses the dialog and shows an explanation. Nothing is
                    // recorded and no page is opened.
                    dialog.AddButton(new TTAlertButton(EvmeZa.SystemService.ResourceLoader.Instance.GetString("disagree"), TTAlertButtonType.Gray, async () =>
                    {
                        dialog.Dismiss();

                        string msgConsentTitle = EvmeZa.SystemService.ResourceLoader.Instance.GetString("consent_required_for_e_invoice_issuance");
                        string msgAICBContent1 = EvmeZa.SystemService.ResourceLoader.Instance.GetString("msg_disagree_e_invoice_consent1");
                        string msgAICBContent2 = EvmeZa.SystemService.ResourceLoader.Instance.GetString("msg_disagree_e_invoice_consent2");
                        string msgDisagreeCombined = msgAICBContent1 + "\n\n" + msgAICBContent2;
                        TTAlertBox_Dialog.ShowMsgDialog(msgConsentTitle, msgDisagreeCombined, TTAlertType.Alert);
                    }));

                    // The dialog is shown only after both buttons are added.
                    dialog.Show();
                }
                else
                {
                    // Consent is already recorded here, so the same duplicate check and buyer-type
                    // choice as in the agree path run without a dialog.
                    bool isEInvoiceInfoPageFound = Navigation.NavigationStack.Any(x => x.GetType() == typeof(EInvoiceInfoPage));

                    if (!isEInvoiceInfoPageFound)
                    {
                        if (EvmeZa.Model.UserProfileModel.Instance.lstUserEInvoiceObj == null || EvmeZa.Model.UserProfileModel.Instance.lstUserEInvoiceObj.Count == 0)
                        {
                            Navigation.PushAsync(new EInvoiceInfoPage(EvmeZa.Model.EnumBuyerType.Company));
                        }
                        else
                        {
                            EvmeZa.Model.EnumBuyerType buyerType = (EvmeZa.Object.EInvoicing.BuyerType == 1) ? EvmeZa.Model.EnumBuyerType.Individual : EvmeZa.Model.EnumBuyerType.Company;
                            Navigation.PushAsync(new EInvoiceInfoPage(buyerType, true));
                        }
                    }
                }
            }
            else
            {
                // A failed fetch ends with an error dialog, shown on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    TTAlertBox_Dialog.ShowMsgDialog(
                        EvmeZa.SystemService.ResourceLoader.Instance.GetString("error"),
                        EvmeZa.SystemService.ResourceLoader.Instance.GetString("msg_failed_obtaindata"),
                        TTAlertType.Alert);
                });
            }
        }

        /// <summary>
        /// Starts the e-invoice load by turning on the loading indicator and fetching the records
        /// into the profile model. Success with at least one record hands off to SetupEInvoiceData,
        /// which clears the loading flag itself. Any other outcome shows the empty state and clears
        /// the flag here.
        /// </summary>
        private async void GetEInvoiceData()
        {
            GridMain.IsLoading = true;
            bool isSuccess = await EvmeZa.Model.UserProfileModel.Instance.GetV2UserEInvoiceData();
            // Short-circuiting means the record count is read only after a successful fetch.
            if (isSuccess && EvmeZa.Model.UserProfileModel.Instance.lstUserEInvoiceObj.Count > 0)
            {
                SetupEInvoiceData();
            }
            else
            {
                pageModel.IsExpandEInvoiceInfo = false;
                pageModel.IsDisplaylblEInvoiceEmpty = true;
                // Panel visibility follows the personal and company data pageModel already holds;
                // this branch does not change that data.
                lblCompany.IsVisible = pageModel.UserCompanyEInvoiceData != null;
                GridCompanyEInvoiceInfo.IsVisible = pageModel.UserCompanyEInvoiceData != null;
                lblPersonal.IsVisible = pageModel.UserPersonalEInvoiceData != null;
                GridPersonalEInvoiceInfo.IsVisible = pageModel.UserPersonalEInvoiceData != null;
                GridMain.IsLoading = false;
            }
        }

        /// <summary>
        /// Shows the first personal record and the first company record from the model's list. It
        /// reads index 0 directly, so it needs a non-empty list, which GetEInvoiceData checks
        /// before calling it. A buyerType of 1 counts as personal and every other value as company.
        /// For example, the records [company A, personal B, company C] show B as personal and A as
        /// company.
        /// </summary>
        private async void SetupEInvoiceData()
        {
            List<EvmeZa.Object.UserEInvoiceInfo> tempContainer = EvmeZa.Model.UserProfileModel.Instance.lstUserEInvoiceObj;

            pageModel.IsExpandEInvoiceInfo = true;
            pageModel.IsDisplaylblEInvoiceEmpty = false;

            // With a single record there is nothing to split, so that record is routed by its
            // buyer type in the else branch.
            if (tempContainer.Count > 1)
            {
                List<EvmeZa.Object.UserEInvoiceInfo> individualList = new List<EvmeZa.Object.UserEInvoiceInfo>();
                List<EvmeZa.Object.UserEInvoiceInfo> companyList = new List<EvmeZa.Object.UserEInvoiceInfo>();
                
                foreach (EvmeZa.Object.UserEInvoiceInfo model in tempContainer)
                {
                    if (model.buyerType == 1)
                    {
                        individualList.Add(model);
                    }
                    else
                    {
                        companyList.Add(model);
                    }
                }

                if(individualList.Count != 0)
                {
                    pageModel.UserPersonalEInvoiceData = individualList.First();
                    CheckEInvoiceNullValue(individualList.First(), true);
                    SetupEInvoiceAddressFields(individualList.First(), true);
                }

                if(companyList.Count != 0)
                {
                    pageModel.UserCompanyEInvoiceData = companyList.First();
                    CheckEInvoiceNullValue(companyList.First());
                    SetupEInvoiceAddressFields(companyList.First());
                }
            }
            else
            {
                if(tempContainer[0].buyerType == 1)
                {
                    pageModel.UserPersonalEInvoiceData = tempContainer[0];
                    CheckEInvoiceNullValue(tempContainer[0], true);
                    SetupEInvoiceAddressFields(tempContainer[0], true);
                }
                else
                {
                    pageModel.UserCompanyEInvoiceData = tempContainer[0];
                    CheckEInvoiceNullValue(tempContainer[0]);
                    SetupEInvoiceAddressFields(tempContainer[0]);
                }
            }
            
            // Each header and grid pair is visible only when pageModel holds data of that kind.
            // When only one kind exists, the other pair is hidden.
            lblCompany.IsVisible = pageModel.UserCompanyEInvoiceData != null;
            GridCompanyEInvoiceInfo.IsVisible = pageModel.UserCompanyEInvoiceData != null;
            lblPersonal.IsVisible = pageModel.UserPersonalEInvoiceData != null;
            GridPersonalEInvoiceInfo.IsVisible = pageModel.UserPersonalEInvoiceData != null;
            GridMain.IsLoading = false;
        }

        /// <summary>
        /// Writes one address line into the personal or the company address label. address1 is
        /// always included, while address2 and address3 are included only when not null. The parts
        /// are joined with spaces, and state and country codes are turned into names from lookup
        /// lists. For example, "1 Main St", postal code 50000, city "Town", state "S" and country
        /// "C" produce "1 Main St, 50000 Town, S, C".
        /// </summary>
        private async void SetupEInvoiceAddressFields(EvmeZa.Object.UserEInvoiceInfo userData, bool isPersonal = false)
        {
            List<string> tempContainer = new List<string>();
            tempContainer.Add(userData.address1);
            if(userData.address2 != null)
            {
                tempContainer.Add(userData.address2);
            }
            if (userData.address3 != null)
            {
                tempContainer.Add(userData.address3);
            }
            string strAddress = string.Join(" ", tempContainer);

            // Both lookup lists are awaited one after the other before any text is built.
            List<EvmeZa.Object.Item> itemStateSrc = await EvmeZa.Model.UserProfileModel.Instance.GetStateList();
            List<EvmeZa.Object.Item> itemCountrySrc = await EvmeZa.Model.UserProfileModel.Instance.GetCountryList();
            string strState = "";
            string strCountry = "";

            // Matching is by itemKey equal to the stored code. If several items match, the last
            // one wins, and no match leaves the part empty.
            foreach (var model in itemStateSrc)
            {
                if (model.itemKey == userData.state)
                {
                    strState = ", " + model.name;
                }
            }

            foreach (var model in itemCountrySrc)
            {
                if(model.itemKey == userData.country)
                {
                    strCountry = ", " + model.name;
                }
            }

            // Only an empty text form gives "-". Any other postal code gets a ", " prefix so it
            // follows the street text.
            string strPostalCode = userData.postalCode.ToString();

            if(string.IsNullOrEmpty(strPostalCode))
            {
                strPostalCode = "-";
            }
            else
            {
                strPostalCode = ", " + strPostalCode;
            }

            if (isPersonal)
            {
                lblAddressPersonalEInvoice.Text = strAddress + strPostalCode + " " + userData.city + strState + strCountry;
            }
            else
            {
                lblAddressCompanyEInvoice.Text = strAddress + strPostalCode + " " + userData.city + strState + strCountry;
            }
        }

        /// <summary>
        /// Puts "-" in the name, ID, email and phone labels of the chosen panel when the matching
        /// field is null or empty. Labels for non-empty fields are not written by this method.
        /// </summary>
        private void CheckEInvoiceNullValue(EvmeZa.Object.UserEInvoiceInfo userData, bool isPersonal = false)
        {
            if (isPersonal)
            {
                if (string.IsNullOrEmpty(userData.name))
                {
                    lblEInvoicePersonalName.Text = "-";
                }

                if (string.IsNullOrEmpty(userData.identityId))
                {
                    lblEInvoicePersonalId.Text = "-";
                }

                if (string.IsNullOrEmpty(userData.email))
                {
                    lblEInvoicePersonalEmail.Text = "-";
                }

                if (string.IsNullOrEmpty(userData.phoneNo))
                {
                    lblEInvoicePersonalPhoneNo.Text = "-";
                }
            }
            else
            {
                if (string.IsNullOrEmpty(userData.name))
                {
                    lblEInvoiceCompanyName.Text = "-";
                }

                if (string.IsNullOrEmpty(userData.identityId))
                {
                    lblEInvoiceCompanyId.Text = "-";
                }

                if (string.IsNullOrEmpty(userData.email))
                {
                    lblEInvoiceCompanyEmail.Text = "-";
                }

                if (string.IsNullOrEmpty(userData.phoneNo))
                {
                    lblEInvoiceCompanyPhoneNo.Text = "-";
                }
            }
        }

        /// <summary>
        /// Sets the initials, the full name and the profile image. With no profileData, the
        /// filename stored in settings is looked up locally, and if there is no local file a
        /// non-empty name is downloaded. With profileData, the filename from the server is compared
        /// with the stored one. A new filename is saved and downloaded, and an empty photoFile
        /// shows the initials instead of the image.
        /// </summary>
        private void SetupProfilePhoto()
        {
            // The initials use the first character of each name. For example, "Ann" and "Lee" give
            // "AL", and a missing last name gives just "A".
            string aliasName1 = string.IsNullOrEmpty(EvmeZa.General.SettingInfo.FirstName) ? 
                    "" : EvmeZa.General.SettingInfo.FirstName.Substring(0, 1);
            string aliasName2 = string.IsNullOrEmpty(EvmeZa.General.SettingInfo.LastName) ?
                    "" : EvmeZa.General.SettingInfo.LastName.Substring(0, 1);

            lblAlias.Text = aliasName1 + aliasName2;
            lblName.Text = EvmeZa.General.SettingInfo.UserFullName;

            if (profileData == null)
            {
                localImagePath = CommonService.systemInfo.GetFileLocation(EvmeZa.General.SettingInfo.ProfilePhoto, "", false,
                                    EvmeZa.Constant.Constants.PROFILE_IMG);
                // A local file is shown at once. Without one, a download is started only if a
                // filename is stored, and otherwise the view is left as it is.
                if (!string.IsNullOrEmpty(localImagePath))
                {
                    ProfileImg.Source = ImageSource.FromFile(localImagePath);
                    ProfileImg.IsVisible = true;
                    lblAlias.IsVisible = false;
                }
                else if (!string.IsNullOrEmpty(EvmeZa.General.SettingInfo.ProfilePhoto))
                {
                    DownloadProfileImage(EvmeZa.General.SettingInfo.ProfilePhoto);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(profileData.personalInfo.photoFile))
                {
                    // Only the last path segment is kept as the filename. For example,
                    // "a/b/pic.jpg" gives "pic.jpg", and a value without "/" is kept whole.
                    string[] splits = profileData.personalInfo.photoFile.Split('/');
                    string filename = splits.Last();

                    if (filename.Equals(EvmeZa.General.SettingInfo.ProfilePhoto))
                    {
                        // check the local image file is exist or not     
                        var localPath = CommonService.systemInfo.GetFileLocation(filename, "", false,
                                                                EvmeZa.Constant.Constants.PROFILE_IMG);
                        if (string.IsNullOrEmpty(localPath))
                        {
                            // if local image file doesn't exist, download it later
                            DownloadProfileImage(filename);
                        }
                        else
                        {
                            ProfileImg.Source = ImageSource.FromFile(localPath);
                            ProfileImg.IsVisible = true;
                            lblAlias.IsVisible = false;
                        }
                    }
                    else
                    {
                        // save the new value and retrieve new image from HostURI
                        EvmeZa.General.SettingInfo.ProfilePhoto = filename;
                        // The new filename is persisted before the download starts, so later loads
                        // compare against it.
                        EvmeZa.General.SettingInfo.StoreCurrentSetting();
                        DownloadProfileImage(filename);
                    }
                }
                else
                {
                    ProfileImg.IsVisible = false;
                    lblAlias.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Downloads the named profile image through CommonService and shows it once a local path
        /// comes back. A null path leaves the view unchanged and sends no message.
        /// </summary>
        private async void DownloadProfileImage(string filename)
        {
            // ConfigureAwait(false) lets the rest of this method run off the UI thread, which is
            // why the view change is queued to the main thread.
            string filePath = await CommonService.DownloadProfileImage(filename).ConfigureAwait(false);
            if (filePath != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ProfileImg.Source = ImageSource.FromFile(filePath);
                    ProfileImg.IsVisible = true;
                    lblAlias.IsVisible = false;
                });
                // Broadcasts the new local path with a string sender and a string argument, both
                // using the photo-changed constant, so subscribers must register with those same
                // types.
                MessagingCenter.Send(EvmeZa.Constant.Constants.APP_USERPHOTOCHANGED_MSG, EvmeZa.Constant.Constants.APP_USERPHOTOCHANGED_MSG, filePath);
            }
        }

        #region Event Handling

        /// <summary>
        /// Pops only when this page is not the root of the stack.
        /// </summary>
        private void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            if (Navigation.NavigationStack.Count > 1)
                Navigation.PopAsync();
        }

        /// <summary>
        /// Opens the photo picker. On Android, if storage permission is not granted, it asks first
        /// and opens the picker on the main thread only if the user allows it; a denial does
        /// nothing. When the permission is granted, or on other platforms, the picker opens at
        /// once. With no stored photo the picker offers the gallery only; otherwise it also offers
        /// removal.
        /// </summary>
        void ProfileImg_Tapped(System.Object sender, System.EventArgs e)
        {
            sPermissionStatus status = CommonService.GetAppPermission(AppPermission.Storage);
            if (status != sPermissionStatus.Granted && CommonService.IsAndroid)
            {
                CommonService.RequestAppPermission(AppPermission.Storage, (isAllowed) =>
                {
                    if (isAllowed)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            EnumFileSelection option = string.IsNullOrEmpty(EvmeZa.General.SettingInfo.ProfilePhoto) ?
                                 EnumFileSelection.SelectFromOnlyByGallery : EnumFileSelection.SelectFromByGalleryOrRemove;

                            // The flag is set before the picker opens and is cleared by the remove
                            // path.
                            isSelectingProfileImg = true;
                            CommonService.systemInfo.selectFileAsync(option, (type, photo) =>
                            {
                                SavePhotoAsync(type, photo);
                            });
                        });
                    }
                });
            }
            else
            {
                EnumFileSelection option = string.IsNullOrEmpty(EvmeZa.General.SettingInfo.ProfilePhoto) ?
                     EnumFileSelection.SelectFromOnlyByGallery : EnumFileSelection.SelectFromByGalleryOrRemove;

                isSelectingProfileImg = true;
                CommonService.systemInfo.selectFileAsync(option, (type, photo) =>
                {
                    SavePhotoAsync(type, photo);
                });
            }
        }

        /// <summary>
        /// Handles the picker result. A remove action calls RemoveProfilePhoto. A returned photo
        /// turns on the loading indicator and reloads the image on a background task. A null photo
        /// with any other action does nothing, so isSelectingProfileImg keeps the value set before
        /// the picker opened.
        /// </summary>
        void SavePhotoAsync(MediaTypeAction type, EvmeZa.SystemService.FileData photo)
        {
            if (type == MediaTypeAction.removePhoto)
            {
                RemoveProfilePhoto();
                // RemoveProfilePhoto returns at its first await, so this clears the flag before
                // the server call ends; that method clears it again when it finishes.
                isSelectingProfileImg = false;
            }
            else if (photo != null)
            {
                GridMain.IsLoading = true;
                // ReloadPhotoAsync runs through Task.Run, so it works off the UI thread.
                Task.Run(async () =>
                {
                    string fileName = Regex.Replace(DateTime.UtcNow.ToString("yyyy-MM-g"), "[^A-Za-z0-9 ]", "") + ".jpg";
                    await ReloadPhotoAsync(photo);
                });
            }
        }

        /// <summary>
        /// Clears the photo on the server by sending a PUT whose body is the serialized nested
        /// dictionary personalInfo with photoFile set to an empty string. The call counts as
        /// successful only when the response reports success and code 0. Success clears and
        /// persists the stored filename, shows the initials and broadcasts a null path; any failure
        /// shows an update error.
        /// </summary>
        private async void RemoveProfilePhoto()
        {
            var dictTempPersonalInfo = new Dictionary<string, string>
            {
                { "photoFile", "" },
            };

            var dictPersonalInfo = new Dictionary<string, object>
            {
                { "personalInfo", dictTempPersonalInfo}
            };

            string param = CommonService.SerializeDict(dictPersonalInfo);
            string apiPath = EvmeZa.Constant.TTHttpURL.urlUpdateProfile;
            // After ConfigureAwait(false) the method may continue off the UI thread, so each view
            // change below is queued to the main thread.
            var rsp = await EvmeZa.General.TTHttp.Instance.PUT(apiPath, true, param).ConfigureAwait(false);

            // The loading indicator is cleared whether or not the update succeeded.
            Device.BeginInvokeOnMainThread(() => GridMain.IsLoading = false);
            if (rsp.IsSuccess && rsp.Code == 0)
            {
                // delete photo successfully
                EvmeZa.General.SettingInfo.ProfilePhoto = "";
                EvmeZa.General.SettingInfo.StoreCurrentSetting();
                Device.BeginInvokeOnMainThread(() =>
                {
                    ProfileImg.Source = null;
                    ProfileImg.IsVisible = false;
                    lblAlias.IsVisible = true;
                });
                // The explicit type arguments are needed because a bare null argument gives the
                // compiler no type to infer.
                MessagingCenter.Send<string, string>(EvmeZa.Constant.Constants.APP_USERPHOTOCHANGED_MSG, EvmeZa.Constant.Constants.APP_USERPHOTOCHANGED_MSG, null);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TTAlertBox_Dialog.ShowMsgDialog(
                        EvmeZa.SystemService.ResourceLoader.Instance.GetString("error"),
                        EvmeZa.SystemService.ResourceLoader.Instance.GetString("msg_err_update"),
                        TTAlertType.Alert);
                });
            }
            // Runs on both the success and the failure path, so the selection flag ends cleared
            // either way.
            isSelectingProfileImg = false;
        }

        /// <summary>
        /// Uses the same permission check, option choice and picker flow as tapping the profile
        /// image.
        /// </summary>
        void BtnEditProfileImg_Clicked(System.Object sender, System.EventArgs e)
        {
            sPermissionStatus status = CommonService.GetAppPermission(AppPermission.Storage);
            if (status != sPermissionStatus.Granted && CommonService.IsAndroid)
            {
                CommonService.RequestAppPermission(AppPermission.Storage, (isAllowed) =>
                {
                    if (isAllowed)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            EnumFileSelection option = string.IsNullOrEmpty(EvmeZa.General.SettingInfo.ProfilePhoto) ?
                                 EnumFileSelection.SelectFromOnlyByGallery : EnumFileSelection.SelectFromByGalleryOrRemove;

                            isSelectingProfileImg = true;
                            CommonService.systemInfo.selectFileAsync(option, (type, photo) =>
                            {
                                SavePhotoAsync(type, photo);
                            });
                        });
                    }
                });
            }
            else
            {
                EnumFileSelection option = string.IsNullOrEmpty(EvmeZa.General.SettingInfo.ProfilePhoto) ?
                     EnumFileSelection.SelectFromOnlyByGallery : EnumFileSelection.SelectFromByGalleryOrRemove;

                isSelectingProfileImg = true;
                CommonService.systemInfo.selectFileAsync(option, (type, photo) =>
                {
                    SavePhotoAsync(type, photo);
                });
            }
        }
        #endregion
    }
}
