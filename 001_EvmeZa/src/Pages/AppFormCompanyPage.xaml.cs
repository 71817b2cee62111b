/*
 * Loads an application form definition from the server, shows its section-1 fields in a list, and
 * hands its section-2 fields to AppFormHolderPage. The constructor fixes one S3 folder path per
 * page instance, and every attachment upload and the holder page reuse that path. The first
 * OnAppearing starts setup on a background task. That task either binds the list or, when there
 * are no section-1 fields, goes straight to the holder page with an empty company section. On
 * confirm, ValidateField checks each field, writes the answers into the shared request object and
 * collects the uploaded files, and the same request, path, holder fields and file list are passed
 * on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.EventArgs;
using EvmeZa.Constant;
using Newtonsoft.Json;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppFormCompanyPage : ContentPage
    {
        /// <summary>
        /// Request object passed in by the caller and handed on to AppFormHolderPage; ValidateField
        /// and the skip path in SetupAppForm replace its form property.
        /// </summary>
        PurchasePassRequestObj sPassPurchaseRequestObj;
        /// <summary>
        /// Full form from GetAppFormData, or null when the request or JSON parsing failed.
        /// </summary>
        List<PassApplicationFormObj> appFormObj;
        List<PassApplicationFormObj> companySectionForm;
        List<PassApplicationFormObj> holderSectionForm;
        /// <summary>
        /// First field that failed the most recent ValidateField run, used by btnConfirm_Clicked as
        /// the scroll target.
        /// </summary>
        PassApplicationFormObj scrollToField = null;
        /// <summary>
        /// Cleared and refilled on every ValidateField run, and this same list instance is given to
        /// the holder page.
        /// </summary>
        List<EvmeZa.General.S3File> companySectionAttachment = new List<S3File>();

        /// <summary>
        /// Makes setup run once, so appearing again (for example after returning from the holder
        /// page) neither refetches the form nor resets the entered values.
        /// </summary>
        bool isPageSetuped = false;
        string S3FolderPath;

        public AppFormCompanyPage(PurchasePassRequestObj passPurchaseRequestObj)
        {
            sPassPurchaseRequestObj = passPurchaseRequestObj;
            // Computed once, so all uploads from this page land in one folder. The hh specifier is
            // the 12-hour hour with no AM/PM, so 02:15 and 14:15 UTC both render their hour as 02.
            S3FolderPath = string.Format("Application/{0}/{1}/{2:ddMMyyyyhhmm}/", sPassPurchaseRequestObj.parkingDetails.companyId, SettingInfo.User_ID, DateTime.UtcNow);

            InitializeComponent();
            GridMain.InitLoader();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!isPageSetuped)
            {
                SetupAppForm();
                isPageSetuped = true;
            }
        }

        void SetupAppForm()
        {
            GridMain.IsLoading = true;

            // The fetch and processing run off the UI thread, and list binding and navigation are
            // posted back to the main thread.
            Task.Run(async () =>
            {
                appFormObj = await GetAppFormData();

                if (appFormObj != null && appFormObj.Count > 0)
                {
                    // Fields are split by their section value and sorted by sequence. Entries
                    // whose section is neither 1 nor 2 are dropped.
                    companySectionForm = appFormObj.Where(x => x.section == 1).OrderBy(x => x.sequence).ToList();
                    holderSectionForm = appFormObj.Where(x => x.section == 2).OrderBy(x => x.sequence).ToList();

                    if (companySectionForm.Count > 0)
                    {
                        foreach (var f in companySectionForm)
                        {
                            // Attachment rows get a command bound to AttachmentCommand. Required
                            // pick lists with no value are preset to their first option, so the
                            // required check in ValidateField passes unless the user clears it.
                            if (f.DataField.fieldType == (int)FieldType.Attachment)
                            {
                                f.DataField.AttachmentCommand = new Command(AttachmentCommand);
                            }

                            else if (f.DataField.fieldType == (int)FieldType.PickList && f.isRequired)
                            {
                                if (!f.DataField.ValueInt.HasValue)
                                {
                                    f.DataField.ValueInt = f.DataField.options[0].id;
                                    f.DataField.ValueStr = f.DataField.options[0].name;
                                }
                            }
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            SetupControl();
                        });
                    }
                    else
                    {
                        // With no section-1 fields the page skips itself, and
                        // CommonService.countryData is loaded before the holder page is pushed.
                        if (CommonService.countryData == null)
                        {
                            await CommonService.GetCountryObj();
                        }

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // The push is skipped when a holder page is already on the stack,
                            // which prevents duplicate pages.
                            if (Navigation.NavigationStack.Any(x => x.GetType() == typeof(AppFormHolderPage)) == false)
                            {
                                // The form gets a single blank company entry, so the request
                                // carries a company section even though nothing was asked.
                                sPassPurchaseRequestObj.form = new PassAppFormObj
                                {
                                    companySection = new List<PassAppFormDataObj>
                                    {
                                        new PassAppFormDataObj()
                                    }
                                };

                                await Navigation.PushAsync(new AppFormHolderPage(S3FolderPath, sPassPurchaseRequestObj, holderSectionForm, companySectionAttachment));
                                // Removing this page after the push means Back on the holder page
                                // does not land on an empty company form.
                                Navigation.RemovePage(this);
                            }
                        });
                    }
                }

                // This runs on every path, including a null or empty form. On the skip path the
                // data is already loaded, so this is a no-op there.
                if (CommonService.countryData == null)
                {
                    await CommonService.GetCountryObj();
                }

                // Clears the loader on every path. If the form was null or empty, the list stays
                // unbound.
                GridMain.IsLoading = false;
            });
        }

        /// <summary>
        /// The parameter is the row's Grid, and its BindingContext is the field being edited. The
        /// chosen file is renamed and resized, copied into the local attachment folder, then
        /// uploaded into S3FolderPath. ValueStr gets the device file name only after a successful
        /// upload, so the required check in ValidateField sees a value only for uploaded files.
        /// </summary>
        void AttachmentCommand(object param)
        {
            Grid grid = (Grid)param;
            PassApplicationFormObj data = (PassApplicationFormObj)grid.BindingContext;

            CommonService.systemInfo.selectFileAsync(EnumFileSelection.ImageandPDF, (actionType, attachmentData) =>
            {
                // A null result means nothing was picked, and the field is left unchanged.
                if (attachmentData != null)
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            GridMain.IsLoading = true;
                            // Because of ConfigureAwait(false), the remaining steps, including the
                            // writes to the field's properties, run on a thread-pool thread.
                            attachmentData = await attachmentData.RenameAndResizeFile("", -1, "", NameFormat.Attachment, true).ConfigureAwait(false);
                            string newFilePath = Path.Combine(CommonService.systemInfo.GetDownloadPath(Constants.ATTACHMENT_FOLDER, false), attachmentData.FileName);

                            using (Stream stream = attachmentData.GetStream())
                            {
                                using (var newStream = File.Create(newFilePath))
                                {
                                    await stream.CopyToAsync(newStream).ConfigureAwait(false);
                                }
                            }

                            // The S3File pairs the file name with the page's folder, and
                            // ValidateField later builds the submitted value from these same two
                            // parts.
                            S3File attchment = new S3File(attachmentData.FileName, S3FolderPath, newFilePath);
                            bool uploadStatus = await AWSUploader.Instance.UploadFile(attchment).ConfigureAwait(false);

                            if (uploadStatus)
                            {
                                data.DataField.Attachment = attchment;
                                data.DataField.ValueStr = attachmentData.FileNameInDevice;
                                data.DataField.AlertMsg = null;
                            }
                            else
                            {
                                // On a failed upload, any previous Attachment and ValueStr are
                                // kept, but the error alert makes ValidateField reject the field
                                // until a later upload succeeds and clears it.
                                data.DataField.AlertMsg = ResourceLoader.Instance.GetString("error");
                            }

                            GridMain.IsLoading = false;
                        }
                        catch (Exception)
                        {
                            // Any exception during renaming, copying or uploading is turned into
                            // the same error alert, and the loader is released.
                            data.DataField.AlertMsg = ResourceLoader.Instance.GetString("error");
                            GridMain.IsLoading = false;
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Called through BeginInvokeOnMainThread because it touches the ListView. The template
        /// selector picks a cell per field.
        /// </summary>
        void SetupControl()
        {
            lvCompanyInfo.ItemTemplate = new AppFormDataTemplateSelector();
            lvCompanyInfo.ItemsSource = companySectionForm;
        }

        async Task<List<PassApplicationFormObj>> GetAppFormData()
        {
            // Fills the {id} placeholder with the form id from the request.
            string url = TTHttpURL.urlGetApplicationForm.Replace("{id}", string.Format("{0}", sPassPurchaseRequestObj.applicationFormId));

            var response = await TTHttp.Instance.GET(url, true);

            // Only code 0 is treated as success. Any other code, or JSON that fails to parse,
            // yields null, which SetupAppForm handles like an empty form.
            if (response.Code == 0)
            {
                try
                {
                    var passApplication = JsonConvert.DeserializeObject<List<PassApplicationFormObj>>(response.JsonData.ToString());
                    return passApplication;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Walks every company field without stopping at the first failure, so each invalid field
        /// gets its alert in one pass. Each valid field appends a fieldId/value pair to data.
        /// Clearing the attachment list and scroll target first keeps repeated confirms from piling
        /// up duplicates.
        /// </summary>
        bool ValidateField()
        {
            companySectionAttachment.Clear();
            scrollToField = null;
            PassAppFormDataObj data = new PassAppFormDataObj();

            bool validated = true;

            foreach (var section in companySectionForm)
            {
                // A fresh entry per field, added to data only when that field passes.
                PassAppFormDataFieldObj fieldData = new PassAppFormDataFieldObj();

                // Field types without a case here add nothing to the submitted data and never
                // fail.
                switch ((FieldType)section.DataField.fieldType)
                {
                    case FieldType.Text:
                        if (section.isRequired && string.IsNullOrWhiteSpace(section.DataField.ValueStr))
                        {
                            section.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                            validated = false;
                        }
                        else
                        {
                            fieldData.fieldId = section.DataField.id;
                            fieldData.value = section.DataField.ValueStr;
                            data.fields.Add(fieldData);
                        }
                        break;
                    case FieldType.TextArea:
                        if (section.isRequired && string.IsNullOrWhiteSpace(section.DataField.ValueStr))
                        {
                            section.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                            validated = false;
                        }
                        else
                        {
                            fieldData.fieldId = section.DataField.id;
                            fieldData.value = section.DataField.ValueStr;
                            data.fields.Add(fieldData);
                        }
                        break;
                    case FieldType.CheckBox:
                        if (section.isRequired && section.DataField.ValueBool == false)
                        {
                            section.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                            validated = false;
                        }
                        else
                        {
                            fieldData.fieldId = section.DataField.id;
                            // The bool is formatted as "True" or "False". An unchecked optional
                            // box is still sent, as "False".
                            fieldData.value = string.Format("{0}", section.DataField.ValueBool);
                            data.fields.Add(fieldData);
                        }
                        break;
                    case FieldType.Date:
                        if (section.isRequired && (string.IsNullOrEmpty(section.DataField.ValueStr)))
                        {
                            section.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                            validated = false;
                        }
                        else
                        {
                            fieldData.fieldId = section.DataField.id;
                            fieldData.value = section.DataField.ValueStr;
                            data.fields.Add(fieldData);
                        }
                        break;
                    case FieldType.DateTime:
                        if (section.isRequired && (string.IsNullOrEmpty(section.DataField.ValueStr)))
                        {
                            section.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                            validated = false;
                        }
                        else
                        {
                            fieldData.fieldId = section.DataField.id;
                            fieldData.value = section.DataField.ValueStr;
                            data.fields.Add(fieldData);
                        }
                        break;
                    case FieldType.Email:
                        if (section.isRequired && string.IsNullOrWhiteSpace(section.DataField.ValueStr))
                        {
                            section.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                            validated = false;
                        }
                        else
                        {
                            // A non-empty AlertMsg set elsewhere, for instance by an input check
                            // in the cell, blocks submission even when a value is present.
                            if (!string.IsNullOrWhiteSpace(section.DataField.AlertMsg))
                            {
                                validated = false;
                            }
                            else
                            {
                                fieldData.fieldId = section.DataField.id;
                                fieldData.value = section.DataField.ValueStr;
                                data.fields.Add(fieldData);
                            }
                        }
                        break;
                    case FieldType.Number:
                        // The mobile number field is matched by name and joins the country code
                        // without its plus sign to the number. For example, "+65" and "91234567"
                        // give "6591234567".
                        if (section.DataField.name.Equals("user_mobile_number"))
                        {
                            bool phoneNumNotProvideIfOptional = string.IsNullOrWhiteSpace(section.DataField.ValueStr);

                            if (section.isRequired && phoneNumNotProvideIfOptional)
                            {
                                section.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                                validated = false;
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(section.DataField.AlertMsg))
                                {
                                    validated = false;
                                }
                                else
                                {
                                    fieldData.fieldId = section.DataField.id;
                                    // An optional mobile number left blank is still submitted,
                                    // with a null value.
                                    fieldData.value = phoneNumNotProvideIfOptional ? null : section.DataField.PhoneValueStr.Replace("+", "") + section.DataField.ValueStr;
                                    data.fields.Add(fieldData);
                                }
                            }
                        }
                        else
                        {
                            if (section.isRequired && string.IsNullOrWhiteSpace(section.DataField.ValueStr))
                            {
                                section.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                                validated = false;
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(section.DataField.AlertMsg))
                                {
                                    validated = false;
                                }
                                else
                                {
                                    fieldData.fieldId = section.DataField.id;
                                    fieldData.value = section.DataField.ValueStr;
                                    data.fields.Add(fieldData);
                                }
                            }
                        }
                        break;
                    case FieldType.PickList:
                        if (section.isRequired && (string.IsNullOrEmpty(section.DataField.ValueStr)))
                        {
                            section.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                            validated = false;
                        }
                        else
                        {
                            fieldData.fieldId = section.DataField.id;
                            // The pick list is checked through ValueStr but submitted as the
                            // option id. For example, ValueInt 3 is sent as "3", and no id is sent
                            // as null.
                            fieldData.value = section.DataField.ValueInt.HasValue ? string.Format("{0}", section.DataField.ValueInt) : null;
                            data.fields.Add(fieldData);
                        }
                        break;
                    case FieldType.URL:
                        if (section.isRequired && (string.IsNullOrWhiteSpace(section.DataField.ValueStr)))
                        {
                            section.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                            validated = false;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(section.DataField.AlertMsg))
                            {
                                validated = false;
                            }
                            else
                            {
                                fieldData.fieldId = section.DataField.id;
                                fieldData.value = section.DataField.ValueStr;
                                data.fields.Add(fieldData);
                            }
                        }
                        break;
                    case FieldType.Attachment:
                        if (section.isRequired && (string.IsNullOrEmpty(section.DataField.ValueStr)))
                        {
                            section.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                            validated = false;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(section.DataField.AlertMsg))
                            {
                                validated = false;
                            }
                            else
                            {
                                // An uploaded file is submitted as folder plus file name and
                                // recorded for the holder page. An optional attachment never
                                // picked is sent with a null value.
                                if (section.DataField.Attachment != null)
                                {
                                    companySectionAttachment.Add(section.DataField.Attachment);
                                    fieldData.fieldId = section.DataField.id;
                                    fieldData.value = string.Format("{0}{1}", S3FolderPath, section.DataField.Attachment.FileName);
                                    data.fields.Add(fieldData);
                                }
                                else
                                {
                                    fieldData.fieldId = section.DataField.id;
                                    fieldData.value = null;
                                    data.fields.Add(fieldData);
                                }
                            }
                        }
                        break;
                }

                // Since validated never returns to true within the loop, only the first failing
                // field is stored. With fields A valid, B failing and C failing, the scroll target
                // is B.
                if (!validated && scrollToField == null)
                {
                    scrollToField = section;
                }

            }

            // On failure the request's form is left as it was before this call.
            if (validated)
            {
                sPassPurchaseRequestObj.form = new PassAppFormObj
                {
                    companySection = new List<PassAppFormDataObj>
                    {
                        data
                    }
                };
            }

            return validated;
        }

        /// <summary>
        /// On success the holder page is pushed, but this page stays on the stack, unlike the skip
        /// path, so Back returns here with the entered values intact.
        /// </summary>
        void btnConfirm_Clicked(object sender, EventArgs e)
        {
            bool isValidated = ValidateField();

            if (isValidated)
            {
                if (Navigation.NavigationStack.Any(x => x.GetType() == typeof(AppFormHolderPage)) == false)
                {
                    // The push is not awaited, and the stack check only prevents a second holder
                    // page from a repeated tap after it is already on the stack.
                    Navigation.PushAsync(new AppFormHolderPage(S3FolderPath, sPassPurchaseRequestObj, holderSectionForm, companySectionAttachment));
                }
            }
            else
            {
                // Centers the first failing field so its alert is visible.
                lvCompanyInfo.ScrollTo(scrollToField, ScrollToPosition.Center, true);
            }
        }

        async void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            // Pops only when a page of this type is on the navigation stack.
            if (Navigation.NavigationStack.Any(x => x.GetType() == typeof(AppFormCompanyPage)))
            {
                await Navigation.PopAsync();
            }
        }
    }
}
