/*
 * Handles the actions on a season pass detail page: reporting a lost pass with or without a
 * compound fee, paying the pass fee online through a payment web view or offline with an attached
 * document, e-invoice consent, termination, cancellation and emailing the parking office. Each
 * server call goes through TTHttp, and its JSON payload is deserialized only when Code is 0.
 * ReportLostCard and PayPassFeeOnline share the page's isWorking flag, which stops either from
 * starting while one of them is running. They also share PaymentReqestObj: ReportLostCard fills
 * it, and PayPassFeeOnline and UpdatePaymentStatus read it later. Successful payments end in
 * UpdatePaymentStatus or UpdatePaymentStatusOffline, where approvalStatus chooses between the root
 * page, the e-invoice flow and the registration-complete alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.Object.SeasonPass;
using EvmeZa.UI;
using EvmeZa.UI.Popup.TerminateSeasonPass;
using EvmeZa.Pages.SeasonPass;
using Rg.Plugins.Popup.Services;
using EvmeZa.SystemService;
using EvmeZa.UI.Popup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvmeZa.Utils;

namespace EvmeZa.Pages
{
    public partial class SeasonPassDetailPage : ContentPage
    {
        /// <summary>
        /// Builds the lost-pass dialog, and its body depends on whether a compound fee is owed.
        /// With lostPassCompound above zero, the grid gets three auto rows (intro, amount, closing
        /// text) and a pay-now button. Otherwise it gets only two rows and a confirm button. Both
        /// buttons dismiss the dialog before calling ReportLostCard, which decides between payment
        /// and an offline report from the same fee value.
        /// </summary>
        private async void ShowLostCompoundPopup()
        {
            var lostCompondDialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("report_loss_pass"), null, false, true, TTAlertType.Alert);
            // Message and Message3 are later guarded with ?? "" when used as label text, so a
            // missing resource string gives an empty label rather than a null Text.
            var Message = ResourceLoader.Instance.GetString("msg_lostpass1");
            var Message2 = ResourceLoader.Instance.GetString("msg_lostpass2_amount");
            var Message3 = ResourceLoader.Instance.GetString("msg_lostpass3");

            var GridLayout = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                RowSpacing = 5,
            };

            // This fee test matches the one in ReportLostCard, since both read lostPassCompound.
            // That keeps the dialog's promise of a payment and the request's isOffline flag in
            // agreement.
            if (passDetail.seasonPassDetails.lostPassCompound > 0)
            {
                GridLayout.RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto}
                };

                var formattedString = new FormattedString();
                formattedString.Spans.Add(new Span { Text = Message2 + " \n", TextColor = Color.Black, FontSize = 13 });
                // The fee is written with two decimals after the currency symbol and a space. For
                // example, symbol "$" with a fee of 5 gives "$ 5.00", and 12.5 gives "$ 12.50".
                formattedString.Spans.Add(new Span { Text = passDetail.currencySymbol + " " + string.Format("{0:0.00}", (object)passDetail.seasonPassDetails.lostPassCompound), TextColor = Color.Black, FontAttributes = FontAttributes.Bold, FontSize = 13 });

                CustomLabel lblMessage = new CustomLabel { Text = Message ?? "", LineBreakMode = LineBreakMode.WordWrap, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Black, FontSize = 13 };
                CustomLabel lblMessage2 = new CustomLabel { FormattedText = formattedString, LineBreakMode = LineBreakMode.WordWrap, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Black, FontSize = 13 };
                CustomLabel lblMessage3 = new CustomLabel { Text = Message3 ?? "", LineBreakMode = LineBreakMode.WordWrap, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Black, FontSize = 13 };

                // Grid.Children.Add(view, column, row) puts each label in column 0 of its own row,
                // in reading order, matching the row definitions set above.
                GridLayout.Children.Add(lblMessage, 0, 0);
                GridLayout.Children.Add(lblMessage2, 0, 1);
                GridLayout.Children.Add(lblMessage3, 0, 2);

                // Add button
                lostCompondDialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("pay_now"), TTAlertButtonType.Orange, () => { lostCompondDialog.Dismiss(); ReportLostCard(); }));
            }
            else
            {
                GridLayout.RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto}
                };


                CustomLabel lblMessage = new CustomLabel { Text = Message ?? "", LineBreakMode = LineBreakMode.WordWrap, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Black, FontSize = 13 };
                CustomLabel lblMessage3 = new CustomLabel { Text = Message3 ?? "", LineBreakMode = LineBreakMode.WordWrap, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Black, FontSize = 13 };

                GridLayout.Children.Add(lblMessage, 0, 0);
                GridLayout.Children.Add(lblMessage3, 0, 1);

                // Add button
                lostCompondDialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("confirm"), TTAlertButtonType.Orange, () => { lostCompondDialog.Dismiss();  ReportLostCard(); }));
            }

            lostCompondDialog.AddCustomView(GridLayout);
            await lostCompondDialog.ShowAsync(false);
        }

        /// <summary>
        /// Reports the pass as lost. isWorking is checked and set first, so repeated taps are
        /// ignored while a request is in flight, and it is cleared on the success, server-error and
        /// exception paths. When a fee is owed, the response carries payment data that opens a
        /// PaymentWebView. When no fee is owed, the report is offline and the page stack simply
        /// returns to the root.
        /// </summary>
        private async void ReportLostCard()
        {
            if (!isWorking)
            {
                isWorking = true;

                try
                {
                    // isOffline is the inverse of isPaymentRequired and is sent as the bool's text
                    // form. A fee of 0 sends "True" and a fee of 3.50 sends "False".
                    bool isPaymentRequired = passDetail.seasonPassDetails.lostPassCompound > 0 ? true : false;

                    // Both ids are run through string.Format so the dictionary holds only strings
                    // before CommonService.SerializeDict turns it into the request body.
                    var dict = new Dictionary<string, string>
                    {
                        { "approvalId", string.Format("{0}", passData.id) },
                        { "seasonPassId", string.Format("{0}", passData.useSeasonPassId) },
                        {"isOffline", string.Format("{0}", !isPaymentRequired) }
                    };

                    var jsonData = CommonService.SerializeDict(dict);

                    GridMain.IsLoading = true;

                    string urlReq = TTHttpURL.urlMyPassReportLostCard;
                    HttpResponseObj response = await TTHttp.Instance.POST(urlReq, true, jsonData);


                    GridMain.IsLoading = false;

                    if (response.Code == 0)
                    {
                        // The payload is stored in the shared PaymentReqestObj even in the offline
                        // case. A later PayPassFeeOnline on this page then reuses it instead of
                        // requesting an invoice, and UpdatePaymentStatus(true) reads its
                        // invoiceId.
                        PaymentReqestObj = JsonConvert.DeserializeObject<PaymentDataReturnObj>(response.JsonData.ToString());
                        if (isPaymentRequired)
                        {
                            // The payment content is handed to the web view prefixed with
                            // encryptedData=. OnCompoundPaid receives the success or failure
                            // result that the web view reports.
                            PaymentWebView lostCardPayment = new PaymentWebView(
                                PaymentReqestObj.url,
                                "encryptedData=" + PaymentReqestObj.content,
                                PaymentReqestObj.invoiceId,
                                OnCompoundPaid);

                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await PopupNavigation.Instance.PushAsync(lostCardPayment);
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Navigation.PopToRootAsync();
                            });
                        }

                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                        });
                    }

                    isWorking = false;
                }
                catch
                {
                    isWorking = false;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                    });
                }
            }
        }

        /// <summary>
        /// Callback for the lost-card payment view. On success it closes the payment popup and
        /// starts UpdatePaymentStatus with isCompound set, without waiting for the pop to finish.
        /// That call updates the compound invoice and ends with a success alert on the root page.
        /// On failure, the popup is closed first and the payment-failed message is shown after it.
        /// </summary>
        private void OnCompoundPaid(bool isSuccess)
        {
            if (isSuccess)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await PopupNavigation.Instance.PopAsync(false);
                });

                UpdatePaymentStatus(true);
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await PopupNavigation.Instance.PopAsync(false);

                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("payment"), ResourceLoader.Instance.GetString("payment_fail_msg"), TTAlertType.Alert);
                });
            }
        }

        /// <summary>
        /// Opens online payment for the pass fee. If PaymentReqestObj is already filled, it is used
        /// directly. Otherwise the payment invoice for passData.invoiceId is requested, and the
        /// response is stored for later reuse. Like ReportLostCard, it runs only when isWorking is
        /// clear and sets it for the duration.
        /// </summary>
        private async void PayPassFeeOnline()
        {
            if (!isWorking)
            {
                isWorking = true;
                try
                {
                    GridMain.IsLoading = true;

                    // The stored object is whichever response arrived last, from this method or
                    // from ReportLostCard. Reusing it skips the server round trip.
                    if (PaymentReqestObj != null)
                    {
                        PaymentWebView passFeePayment = new PaymentWebView(
                            PaymentReqestObj.url,
                            "encryptedData=" + PaymentReqestObj.content,
                            PaymentReqestObj.invoiceId,
                            OnPassFeePaid);

                        await PopupNavigation.Instance.PushAsync(passFeePayment);

                        isWorking = false;
                    }
                    else
                    {
                        // Request for payment Url
                        string urlReq = TTHttpURL.urlGetPaymentInvoice.Replace("{invoiceId}", string.Format("{0}", passData.invoiceId));
                        // The request goes to the URL whose {invoiceId} placeholder was filled
                        // from passData.invoiceId just above.
                        HttpResponseObj response = await TTHttp.Instance.POST(urlReq, null, true);

                        if (response.Code == 0)
                        {
                            PaymentReqestObj = JsonConvert.DeserializeObject<PaymentDataReturnObj>(response.JsonData.ToString());

                            PaymentWebView passFeePayment = new PaymentWebView(
                            PaymentReqestObj.url,
                            "encryptedData=" + PaymentReqestObj.content,
                            PaymentReqestObj.invoiceId,
                            OnPassFeePaid);

                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await PopupNavigation.Instance.PushAsync(passFeePayment);
                            });

                            isWorking = false;
                        }
                        else
                        {
                            isWorking = false;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                            });

                        }
                    }

                    // Reached after both branches, so the spinner clears on success and on a
                    // server error. An exception clears it in the catch instead.
                    GridMain.IsLoading = false;
                }
                catch
                {
                    GridMain.IsLoading = false;
                    isWorking = false;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                    });
                }
            }
        }

        /// <summary>
        /// Mirrors OnCompoundPaid, but calls UpdatePaymentStatus with isCompound left false. The
        /// pass's own invoice is updated, and approvalStatus drives the next screen.
        /// </summary>
        private void OnPassFeePaid(bool isSuccess)
        {
            if (isSuccess)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await PopupNavigation.Instance.PopAsync(false);
                });

                UpdatePaymentStatus();
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await PopupNavigation.Instance.PopAsync(false);

                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("payment"), ResourceLoader.Instance.GetString("payment_fail_msg"), TTAlertType.Alert);
                });
            }
        }

        /// <summary>
        /// Tells the server a payment was made, using a PUT to the update-payment URL, then routes
        /// the user from the returned approvalStatus. The invoice id is the pass's own unless
        /// isCompound is set and PaymentReqestObj holds an invoiceId. For example, with pass
        /// invoice 100 and a stored compound invoice 205, a call from OnCompoundPaid updates 205
        /// and a call from OnPassFeePaid updates 100.
        /// </summary>
        private async void UpdatePaymentStatus(bool isCompound = false)
        {
            GridMain.IsLoading = true;

            int invoiceId = passData.invoiceId;

            // Both conditions are needed. A pass-fee call keeps the pass invoice even when
            // PaymentReqestObj is set, and a stored object without an invoiceId also falls back to
            // it.
            if (isCompound && PaymentReqestObj != null)
            {
                if (PaymentReqestObj.invoiceId.HasValue)
                {
                    invoiceId = PaymentReqestObj.invoiceId.Value;
                }
            }

            string urlReq = TTHttpURL.urlUpdatePurchasePayment.Replace("{invoiceId}", string.Format("{0}", invoiceId));
            HttpResponseObj httpResponse = await TTHttp.Instance.PUT(urlReq, null, true);

            GridMain.IsLoading = false;

            if (httpResponse.Code == 0)
            {
                UpdatePaymentStatusResponse responseData = JsonConvert.DeserializeObject<UpdatePaymentStatusResponse>(httpResponse.JsonData.ToString());

                // In the compound case the result is always a return to the root plus a success
                // alert. For the pass fee, status 1 returns to the root, status 2 continues to the
                // e-invoice prompt or the completion alert, and any other status leaves the screen
                // as it is.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (isCompound)
                    {
                        await Navigation.PopToRootAsync();

                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("payment"), ResourceLoader.Instance.GetString("payment_success"), TTAlertType.SuccessV2);
                    }
                    else
                    {
                        if (responseData.approvalStatus == 1)
                        {
                            await Navigation.PopToRootAsync();
                        }
                        else if (responseData.approvalStatus == 2)
                        {
                            // The e-invoice flow is used only for a pass tied to a user group with
                            // a positive id that is not marked individual. A null userGroupId, or
                            // 0, falls through to the completion alert.
                            if (passDetail.parkingDetails.userGroupId != null && passDetail.parkingDetails.userGroupId > 0 && !passDetail.seasonPassDetails.isIndividual)
                            {
                                PromptEInvoice(passData.invoiceId);
                            }
                            else
                            {
                                await Navigation.PopToRootAsync();

                                ShowRegCompleteAlert();
                            }
                        }
                    }
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                });
            }
        }

        /// <summary>
        /// Finishes an approved payment according to the server's e-invoice setting for this
        /// invoice. An isEInvoiceEnable of 0 returns to the root and shows the completion alert. A
        /// value of 1 either asks for consent or opens EInvoiceInfoPage. A null setting returns to
        /// the root with a data-failure error, and a non-null setting with any other value does
        /// nothing.
        /// </summary>
        private async void PromptEInvoice(int invoiceId)
        {
            var eInvoiceRequestSetting = await SeasonPassModel.Instance.GetSPEInvoiceRequestSetting(invoiceId);

            if (eInvoiceRequestSetting != null && eInvoiceRequestSetting.isEInvoiceEnable == 0)
            {
                await Navigation.PopToRootAsync();

                ShowRegCompleteAlert();
            }
            else if (eInvoiceRequestSetting != null && eInvoiceRequestSetting.isEInvoiceEnable == 1)
            {
                //consent is null => E Invoice Consent dialog
                //consent is date => E Invoice info dialog
                if (eInvoiceRequestSetting.eInvoiceConsentDate == null)
                {
                    //shows E Invoice Consent dialog
                    string paragraph1 = ResourceLoader.Instance.GetString("e_invoice_consent_aicb");
                    string paragraph2 = ResourceLoader.Instance.GetString("e_invoice_consent_desc1");

                    string message = paragraph1 + "\n\n" + paragraph2;

                    TTAlertBox_Dialog dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("e_invoice_consent"), message, false, true, TTAlertType.Alert);
                    // Agreeing saves the consent date first. EInvoiceInfoPage opens only if that
                    // update reports success, and it receives ShowRegCompleteAlert as its
                    // callback.
                    dialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("agree"), TTAlertButtonType.Default, async () =>
                    {
                        dialog.Dismiss();

                        var success = await UserProfileModel.Instance.UpdateEInvoiceConsentDate();
                        if (success)
                        {
                            // The stack check stops a second EInvoiceInfoPage from being pushed
                            // while one is already on the navigation stack.
                            if (!Navigation.NavigationStack.Any(x => x.GetType() == typeof(EInvoiceInfoPage)))
                            {
                                await Navigation.PushAsync(new EInvoiceInfoPage(invoiceId, ShowRegCompleteAlert));
                            }
                        }
                    }));
                    // Disagreeing only explains that consent is required for issuance. No
                    // navigation follows, so the user stays where they are.
                    dialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("disagree"), TTAlertButtonType.Gray, async () =>
                    {
                        dialog.Dismiss();

                        string title = ResourceLoader.Instance.GetString("consent_required_for_e_invoice_issuance");
                        string paragraph01 = ResourceLoader.Instance.GetString("msg_disagree_e_invoice_consent1");
                        string paragraph02 = ResourceLoader.Instance.GetString("msg_disagree_e_invoice_consent2");
                        string disagreeMessage = paragraph01 + "\n\n" + paragraph02;

                        TTAlertBox_Dialog.ShowMsgDialog(title, disagreeMessage, TTAlertType.Alert);
                    }));

                    dialog.Show(false);
                }
                else
                {
                    //shows E Invoice Info dialog
                    if (!Navigation.NavigationStack.Any(x => x.GetType() == typeof(EInvoiceInfoPage)))
                    {
                        await Navigation.PushAsync(new EInvoiceInfoPage(invoiceId, ShowRegCompleteAlert));
                    }
                }
            }
            else if (eInvoiceRequestSetting == null)
            {
                await Navigation.PopToRootAsync();

                Device.BeginInvokeOnMainThread(() =>
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_failed_obtaindata"), TTAlertType.Alert);
                });
            }
        }

        /// <summary>
        /// Starts the offline payment flow only when no popup is showing, so a repeated tap cannot
        /// stack a second attachment popup. The attachment popup reports whether the user confirmed
        /// and the chosen file's path. A confirmation closes it and shows a final dialog whose
        /// confirm button passes the path to UpdatePaymentStatusOffline. An unconfirmed result does
        /// nothing here.
        /// </summary>
        private void PayPassFeeOffline()
        {
            if (PopupNavigation.Instance.PopupStack.Count == 0)
            {
                PopupNavigation.Instance.PushAsync(new OfflinePaymentAttchmentPopup
                (
                    async (IsConfirmed, attchmentPath) =>
                    {
                        if (IsConfirmed)
                        {
                            await PopupNavigation.Instance.PopAsync(false);

                            var offlinePaymentMessage1 = ResourceLoader.Instance.GetString("msg_offline_payment1");
                            var offlinePaymentMessage2 = ResourceLoader.Instance.GetString("msg_offline_payment2");
                            var offlinePaymentMessage3 = ResourceLoader.Instance.GetString("confirm_offline_payment");

                            var message = offlinePaymentMessage1 + "\n\n" + offlinePaymentMessage2 + "\n\n" + offlinePaymentMessage3;

                            var offlineConfirmationPopup = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("offline_payment"), message, false, false, TTAlertType.Alert);

                            offlineConfirmationPopup.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("confirm"), TTAlertButtonType.Default, () =>
                            {
                                offlineConfirmationPopup.Dismiss();
                                UpdatePaymentStatusOffline(attchmentPath);
                            }));

                            await offlineConfirmationPopup.ShowAsync(true);
                        }
                    },
                    invoiceId: passData.invoiceId,
                    false
                ), true);
            }
        }

        /// <summary>
        /// Uploads the offline payment as multipart form data from a background task. Because the
        /// body runs on Task.Run, every UI change is posted to the main thread. The supporting
        /// document is read into memory and added as supportDocument with the file name image.jpeg
        /// only when a path was given; a null or empty path sends the form without a file.
        /// </summary>
        private void UpdatePaymentStatusOffline(string attchmentPath)
        {
            Task.Run(async () =>
            {
                //shows loading indicator
                Device.BeginInvokeOnMainThread(() => GridMain.IsLoading = true);

                // Disposing the multipart content at the end of the block also disposes the parts
                // added to it, once the PUT has completed.
                using (MultipartFormDataContent formData = new MultipartFormDataContent())
                {
                    string urlReq = TTHttpURL.urlUpdatePurchasePayment.Replace("{invoiceId}", string.Format("{0}", passData.invoiceId));

                    formData.Add(new StringContent(urlReq), "http");

                    if (!string.IsNullOrEmpty(attchmentPath))
                    {
                        byte[] output = await FileOps.ReadFully(attchmentPath);
                        formData.Add(new ByteArrayContent(output), "supportDocument", "image.jpeg");
                    }

                    HttpResponseObj httpResponse = await TTHttp.Instance.PUT(urlReq, formData);
                
                    Device.BeginInvokeOnMainThread(() => GridMain.IsLoading = false);

                    if (httpResponse.Code == 0)
                    {
                        UpdatePaymentStatusResponse responseData = JsonConvert.DeserializeObject<UpdatePaymentStatusResponse>(httpResponse.JsonData.ToString());

                        // Status 2 is handled differently from the online path. An individual pass
                        // shows the completion alert, and every other pass goes to PromptEInvoice
                        // without the user-group test used in UpdatePaymentStatus.
                        Device.BeginInvokeOnMainThread(async () => 
                        {
                            if (responseData.approvalStatus == 1)
                            {
                                await Navigation.PopToRootAsync();
                            }
                            else if (responseData.approvalStatus == 2)
                            {
                                if (passDetail.seasonPassDetails.isIndividual == true)
                                {
                                    await Navigation.PopToRootAsync();

                                    ShowRegCompleteAlert();
                                }
                                else
                                {
                                    PromptEInvoice(passData.invoiceId);
                                }
                            }
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                        });
                    }

                }
            }).ContinueWith(t =>
            {
                // The continuation runs once the background task ends. t.Exception is set only
                // when the task faulted, for example if the file read or the PUT throws. In that
                // case the spinner is cleared and the generic error is shown on the main thread.
                if (t.Exception != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        GridMain.IsLoading = false;
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                    });
                }
            });
        }

        /// <summary>
        /// Shows the new-application alert with the building and group names highlighted. Each name
        /// is wrapped in "+" before formatting, so splitting on "+" isolates it as its own segment.
        /// Segments equal to a name get ColorExt.ButtonText_Black, and the rest get
        /// ColorExt.normalTextColor. A pass without a userGroupId uses the public-pass message,
        /// which takes only the building.
        /// </summary>
        private async void ShowRegCompleteAlert()
        {
            string msgContent;

            if (passDetail.parkingDetails.userGroupId == null)
            {
                msgContent = string.Format(ResourceLoader.Instance.GetString("msg_publicpass_application"), "+" + passDetail.parkingDetails.parkingBuilding + "+");
            }
            else
            {
                msgContent = string.Format(ResourceLoader.Instance.GetString("msg_seasonpass_application"), "+" + passDetail.parkingDetails.parkingBuilding + "+", "+" + passDetail.parkingDetails.userGroupName + "+");
            }

            // Suppose the resource text were "Applied at {0} for {1}." with building Tower A and
            // group Staff. The formatted "Applied at +Tower A+ for +Staff+." then splits into
            // "Applied at ", "Tower A", " for ", "Staff" and ".", and the second and fourth pieces
            // are highlighted.
            var msgSplit = msgContent.Split(new[] { "+" }, StringSplitOptions.None);

            var layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            var formattedString = new FormattedString();

            for (int i = 0; i < msgSplit.Length; ++i)
            {
                bool isBold = msgSplit[i].Equals(passDetail.parkingDetails.parkingBuilding) || msgSplit[i].Equals(passDetail.parkingDetails.userGroupName) ? true : false;
                formattedString.Spans.Add(new Span { Text = msgSplit[i], TextColor = isBold ? ColorExt.ButtonText_Black : ColorExt.normalTextColor });
            }

            layout.Children.Add(new CustomLabel
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FormattedText = formattedString
            });

            var dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("new_application"), "", false, true, TTAlertType.Alert);
            dialog.AddCustomView(layout);

            await dialog.ShowAsync(false);
        }

        /// <summary>
        /// Individual passes are terminated through a popup that takes a list of season pass ids,
        /// which here holds only this pass's useSeasonPassId. CloseExistingPage is handed to the
        /// popup as its callback.
        /// </summary>
        private async void ShowTerminatePopup()
        {
            List<int> seasonPassIdList = new List<int>() { passData.useSeasonPassId };

            var terminateSPassPopup = new TerminateSeasonPassPopup(seasonPassIdList, CloseExistingPage);
            await PopupNavigation.Instance.PushAsync(terminateSPassPopup, true);
        }

        /// <summary>
        /// Returns to the root page first, and only then pushes the termination details popup with
        /// the pass expiry date. The popup therefore appears over the root page rather than over
        /// this one.
        /// </summary>
        private async void CloseExistingPage()
        {
            await Navigation.PopToRootAsync();

            var popup = new TerminateSeasonPassDetails(passDetail.seasonPassDetails.expiryDate);
            await PopupNavigation.Instance.PushAsync(popup, true);
        }

        /// <summary>
        /// An approvalType of INDIVIDUAL uses the termination popup. Every other approval type
        /// opens TerminatePassPage with the pass data and expiry date.
        /// </summary>
        private async void BtnTerminatePass_Clicked(object sender, EventArgs e)
        {
            if (passData.approvalType == (int)SPIndividual.INDIVIDUAL)
            {
                ShowTerminatePopup();
            }
            else
            {
                await Navigation.PushAsync(new TerminatePassPage(passData, passDetail.seasonPassDetails.expiryDate));
            }
        }

        /// <summary>
        /// Cancels the pending purchase with a PUT to the cancel URL, built from the approval id in
        /// passData.id. Success returns to the root page, and any non-zero Code shows the generic
        /// update error. The spinner is cleared on both branches before the UI work is posted.
        /// </summary>
        private async void CancelPass()
        {
            GridMain.IsLoading = true;

            string urlReq = TTHttpURL.urlCancelPassPurchase.Replace("{approvalId}", string.Format("{0}", passData.id));
            HttpResponseObj httpResponse = await TTHttp.Instance.PUT(urlReq, true, null);

            if (httpResponse.Code == 0)
            {
                GridMain.IsLoading = false;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopToRootAsync();
                });
            }
            else
            {
                GridMain.IsLoading = false;

                Device.BeginInvokeOnMainThread(() => {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                });
            }
        }

        /// <summary>
        /// Asks for confirmation before cancelling. Only the confirm button reaches CancelPass, and
        /// it dismisses the dialog first.
        /// </summary>
        private async void BtnCancelPass_Clicked(object sender, EventArgs e)
        {
            var cancelPassDialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("alert")
                , ResourceLoader.Instance.GetString("msg_cancel_purchase_pass"), false, true, TTAlertType.Alert);

            cancelPassDialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("confirm"), TTAlertButtonType.Default, () =>
            {
                cancelPassDialog.Dismiss();

                Device.BeginInvokeOnMainThread(() => CancelPass());
            }));

            await cancelPassDialog.ShowAsync(false);
        }

        /// <summary>
        /// Opens a mail composer addressed to the parking office. The text names the building and
        /// the localized pass type from GetPassType. The recipient address and company name come
        /// from the passSiteData field and fall back to empty strings when it is null. Once the
        /// mail call returns, this page is popped.
        /// </summary>
        private async void LblContactParkingOffice_Clicked(object sender, EventArgs e)
        {
            string tempPassType = await GetPassType();
            string passType = tempPassType;

            string SubjectKey = ResourceLoader.Instance.GetString("season_pass_name") + ": " + ResourceLoader.Instance.GetString("seasonpass") + " - " + passDetail.parkingDetails.parkingBuilding;
            // The two-line text built here (the pass label with the building, then the pass type)
            // goes to MailUtils after the address and the Contact Us title.
            string Subject = SubjectKey + "\n" + ResourceLoader.Instance.GetString("pass_type") + ": " + passType;
            GridMain.IsLoading = false;

            string email = passSiteData != null ? passSiteData.parkingSiteProfile.email : "";
            string name = passSiteData != null ? passSiteData.companyName : "";

            MailUtils mailUtils = new MailUtils(
                email,
                "Contact Us [" + ResourceLoader.Instance.GetString("seasonpass") + "]: " + name,
                Subject,
                null
            );

            await mailUtils.OnSendEmail();

            await Navigation.PopAsync();
        }

        /// <summary>
        /// Fetches all season pass locations and returns the first whose companyId matches this
        /// pass's parking company, or null when none match. It turns the page spinner on and leaves
        /// clearing it to the caller.
        /// </summary>
        private async Task<SPassLocationObj> GetSPassSiteData()
        {
            GridMain.IsLoading = true;

            var passSites = await SeasonPassModel.Instance.GetSPassLocations();
            var passSiteData = passSites.Where(x => x.companyId == passDetail.parkingDetails.companyId);

            var passSite = passSiteData.FirstOrDefault();
            if (passSite != null)
                return passSite;
            else
                return null;
        }

        /// <summary>
        /// Chooses the localized pass type label. A public pass takes priority over its
        /// approvalType. Otherwise INDIVIDUAL and SHARED map to their own labels, and any other
        /// approvalType, or a missing resource string, gives an empty string.
        /// </summary>
        private async Task<string> GetPassType()
        {
            string passType = "";
            if (passData.isPublicPass)
            {
                passType = ResourceLoader.Instance.GetString("public_pass") ?? "";
            }
            else
            {
                switch (passData.approvalType)
                {
                    case (int)SPIndividual.INDIVIDUAL:
                        //Individual
                        passType = ResourceLoader.Instance.GetString("individual_pass") ?? "";
                        break;
                    case (int)SPIndividual.SHARED:
                        //Shared
                        passType = ResourceLoader.Instance.GetString("group_pass") ?? "";
                        break;
                }
            }

            return passType;
        }
    }
}
