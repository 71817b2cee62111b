/*
 * Lets the user attach an image or PDF as proof of an offline payment for one invoice, and copies
 * the chosen file into the attachment download folder under the invoice id. The select button
 * checks storage permission before opening the picker. A successful copy swaps the upload button
 * for the attachment row and the confirm button. Confirm passes true and the copied path to the
 * caller's handler, skip passes true and null, and delete hides the row and removes the copy.
 * Closing pops the popup and either reports false or drops the handler, depending on the
 * constructor flag.
 */
using System;
using Xamarin.CommunityToolkit.Extensions;
using EvmeZa.Constant;
using EvmeZa.SystemService;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using System.IO;
using Xamarin.Forms.Xaml;

namespace EvmeZa.UI.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflinePaymentAttchmentPopup : PopupPage
    {
        /// <summary>
        /// Blocks a second picker while one is pending; it is reset once the picker callback ends,
        /// whether or not a file came back.
        /// </summary>
        bool IsSelectingAtt;
        /// <summary>
        /// Caller callback: true on confirm or skip, false on close only when IsNeedReturnRP is
        /// set.
        /// </summary>
        Action<bool, string> OnActionHandler;
        /// <summary>
        /// Set only after the stream copy completes.
        /// </summary>
        string AttachmentPath;
        int InvoiceId;
        bool IsNeedReturnRP;
        public OfflinePaymentAttchmentPopup(Action<bool, string> actionHandler, int invoiceId, bool isNeedReturnRootPage = false)
        {
            OnActionHandler = actionHandler;
            InvoiceId = invoiceId;
            IsNeedReturnRP = isNeedReturnRootPage;
            InitializeComponent();
        }

        private void SelectAttachment()
        {
            if (!IsSelectingAtt)
            {
                IsSelectingAtt = true;
                CommonService.systemInfo.selectFileAsync(EnumFileSelection.ImageandPDF, async (MediaTypeAction actionType, EvmeZa.SystemService.FileData attachmentData) =>
                {
                    if (attachmentData != null)
                    {
                        if (IsCorrectFormat(attachmentData.FileExtension))
                        {
                            try
                            {
                                // The target name is the invoice id plus the picked extension, so
                                // invoice 42 with "png" gives "42.png". Picking again for the same
                                // invoice and extension overwrites the earlier copy, because
                                // File.Create truncates an existing file.
                                var newFilePath = Path.Combine(CommonService.systemInfo.GetDownloadPath(Constants.ATTACHMENT_FOLDER, false), string.Format("{0}.{1}", InvoiceId, attachmentData.FileExtension));

                                // using stream
                                using (var stream = attachmentData.GetStream())
                                {
                                    using (var newStream = File.Create(newFilePath))
                                        await stream.CopyToAsync(newStream);
                                }
                                // The UI switches only after the copy finishes, so the confirm
                                // button appears only once the file is written.
                                AttachmentPath = newFilePath;
                                this.lblAttachmentName.Text = attachmentData.FileNameInDevice;
                                this.GridAttachment.IsVisible = true;
                                this.GridUploadButton.IsVisible = false;
                                this.GridConfirmButton.IsVisible = true;
                                
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("Exception Selecting Attachment for Offline Payment " + e?.ToString());
                                // On failure the popup closes without animation before the error
                                // alert is shown.
                                await PopupNavigation.Instance.PopAsync(false);
                                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                            }
                        }
                        else
                        {
                            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("unsupported_file_format"), TTAlertType.Alert);
                        }
                    }
                    // Also reached when the picker returns null, such as on cancel, so selection
                    // can start again.
                    IsSelectingAtt = false;
                });
            }
        }

        bool IsCorrectFormat(string fileExtension)
        {
            // Lowercasing makes the check case-insensitive, so "JPG" passes. The extension is
            // compared without a dot, because the path format adds one.
            var ext = fileExtension.ToLower();
            return ext.Equals("pdf") || ext.Equals("jpg") || ext.Equals("jpeg") || ext.Equals("bmp") || ext.Equals("png");
        }

        private void btnDeleteAttchment_Clicked(object sender, EventArgs e)
        {
            this.GridAttachment.IsVisible = false;
            this.GridUploadButton.IsVisible = true;
            this.GridConfirmButton.IsVisible = false;

            // Deletion runs off the UI thread; an empty path or a missing file is skipped.
            Task.Run(() =>
            {
                if (!string.IsNullOrEmpty(AttachmentPath))
                {
                    if (File.Exists(AttachmentPath))
                    {
                        File.Delete(AttachmentPath);
                    }
                }
            });
        }

        private void btnConfirm_Clicked(object sender, EventArgs e)
        {
            // Confirm is visible only after a successful copy, so the path is normally set here.
            OnActionHandler?.Invoke(true, AttachmentPath);
        }

        private void btnSelectFile_Clicked(object sender, EventArgs e)
        {
            var appPermission = CommonService.GetAppPermission(AppPermission.Storage);
            // Permission is requested only on Android; other platforms go straight to the picker.
            if (appPermission != sPermissionStatus.Granted && CommonService.IsAndroid)
            {
                CommonService.RequestAppPermission(AppPermission.Storage, (isAllowed) =>
                {
                    if (isAllowed)
                    {
                        // The picker is opened on the main thread, whatever thread the permission
                        // result arrives on.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                       {
                           SelectAttachment();
                       });
                    }
                });
            }
            else
            {
                SelectAttachment();
            }
        }
        private void btnSkip_Clicked(object sender, EventArgs e)
        {
            OnActionHandler?.Invoke(true, null);
        }

        private void CloseButton_Clicked(object sender, EventArgs e)
        {
            if (IsNeedReturnRP)
            {
                OnActionHandler?.Invoke(false, null);
            }
            else
            {
                // With the handler cleared, the caller gets no callback when the popup closes this
                // way.
                OnActionHandler = null;
            }
            PopupNavigation.Instance.PopAsync(false);
        }
    }
}
