/*
 * Runs the holder part of a season pass application: the holder form template is copied once per
 * pass, the user pages through the copies, and the entries are checked and packed into the
 * purchase request. The constructor stores the request, template, company attachments and upload
 * folder, then SetupPage builds the per-holder field lists once and pre-fills or relabels fields
 * by id. Confirm runs ValidateFields, which rewrites holderSection and collects car plates; the
 * plates then go through a local and a server duplicate check before ShowConfirmationDialog sends
 * the purchase. CurrentHolderIndex is 1-based while holderForms is 0-based, so each lookup
 * subtracts one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppFormHolderPage : ContentPage
    {
        // MVVM Binding
        public int PassQuantity { get; set; }
        /// <summary>
        /// One field list per pass holder, in holder order; position 0 is holder 1. Filled once by
        /// SetupPage and then edited in place through the bound ListView.
        /// </summary>
        private List<List<PassApplicationFormObj>> holderForms = new List<List<PassApplicationFormObj>>();
        /// <summary>
        /// Per-holder uploaded files, written only by ValidateFields when every holder passes, so
        /// it never holds a partial set.
        /// </summary>
        private List<HolderS3File> AllHoldersAttachment = new List<HolderS3File>();

        /// <summary>
        /// Set through the CurrentHolderIndex setter: true on the last holder, so Next cannot step
        /// past PassQuantity.
        /// </summary>
        bool _IsDisableNextButton;
        public bool IsDisableNextButton  
        {
            set
            {
                _IsDisableNextButton = value;
                OnPropertyChanged(nameof(IsDisableNextButton));
            }      
            get => _IsDisableNextButton;
        }
        /// <summary>
        /// Starts true because CurrentHolderIndex starts at 1, and the CurrentHolderIndex setter
        /// only updates it when the index changes.
        /// </summary>
        bool _IsDisablePrevButton = true;
        public bool IsDisablePrevButton
        {
            set
            {
                _IsDisablePrevButton = value;
                OnPropertyChanged(nameof(IsDisablePrevButton));
            }
            get => _IsDisablePrevButton;
        }
        bool _IsDisableConfirmButton = true;
        public bool IsDisableConfirmButton
        {
            set
            {
                _IsDisableConfirmButton = value;
                OnPropertyChanged(nameof(IsDisableConfirmButton));
            }
            get => _IsDisableConfirmButton;
        }
        /// <summary>
        /// The holder list currently shown; lvHolderInfo's ItemsSource is bound to this property,
        /// so assigning a different holder's list swaps the whole form on screen.
        /// </summary>
        List<PassApplicationFormObj> _CurrentHolderForm;

        public List<PassApplicationFormObj> CurrentHolderForm
        {
            set
            {
                _CurrentHolderForm = value;
                OnPropertyChanged("CurrentHolderForm");
            }
            get => _CurrentHolderForm;
        }
        /// <summary>
        /// 1-based holder number shown to the user; holderForms[CurrentHolderIndex - 1] is the
        /// matching list.
        /// </summary>
        int _CurrentHolderIndex = 1;

        public int CurrentHolderIndex
        {
            // The setter also recomputes both button flags. Example with PassQuantity 3: index 1
            // disables Prev only, 2 enables both, 3 disables Next only. With PassQuantity 1 both
            // end up disabled, and SetupPage also hides the buttons.
            set
            {
                _CurrentHolderIndex = value;
                IsDisableNextButton = (_CurrentHolderIndex == PassQuantity);
                IsDisablePrevButton = (_CurrentHolderIndex == 1);
                OnPropertyChanged("CurrentHolderIndex");
            }
            get => _CurrentHolderIndex;
        }
        private PurchasePassRequestObj sPassPurchaseRequestObj;
        private List<PassApplicationFormObj> formTemplate;
        /// <summary>
        /// First invalid field found by the latest ValidateFields run; Confirm scrolls to it. Reset
        /// to null at the start of each run.
        /// </summary>
        private PassApplicationFormObj scrollToField;
        private List<S3File> companyAttachment = new List<S3File>();
        /// <summary>
        /// Plate values gathered by ValidateFields from field id 20001, one entry per holder
        /// reached; a blank plate is stored as "" rather than skipped.
        /// </summary>
        public List<string> carPlateList = new List<string>();
        private CompanyLocation passCompany;
        private CheckDuplicatePlateCarObj checkDuplicatePlate;
        private pBill parkingLot;
        /// <summary>
        /// Guards SetupPage so the field lists are built and their commands attached only once.
        /// </summary>
        private bool isPageSetuped;
        /// <summary>
        /// Set while the confirmation dialog is open and cleared on its Disappearing event, so
        /// repeated Confirm taps do not stack dialogs.
        /// </summary>
        private bool isConfirmDialogShown;
        private bool isDuplicatePlate = false;
        private string S3FolderPath;
        /// <summary>
        /// The request object is kept by reference: holderSection is later replaced on it directly,
        /// and the same object is sent to the purchase call.
        /// </summary>
        public AppFormHolderPage(string s3FolderPath, PurchasePassRequestObj invoiceobj, List<PassApplicationFormObj> holderSectionForm, List<S3File> companySectionAttachment)
        {
            sPassPurchaseRequestObj = invoiceobj;
            S3FolderPath = s3FolderPath;
            formTemplate = holderSectionForm;
            companyAttachment = companySectionAttachment;
            // PassQuantity must be read before SetupPage runs, because it decides how many holder
            // copies are made.
            PassQuantity = sPassPurchaseRequestObj.paymentDetails.quantity;
            InitializeComponent();
            // Sets up the loading overlay before SetupPage and the later handlers toggle
            // GridMain.IsLoading.
            GridMain.InitLoader();
            SetupPage();
        }
        /// <summary>
        /// Builds holderForms from formTemplate, then walks every field of every holder to attach
        /// commands, pre-fill values and swap labels, and finally binds the first holder to the
        /// list. Each field matches at most one branch of the if/else chain, tried in order.
        /// </summary>
        private void SetupPage()
        {
            if (!isPageSetuped)
            {
                // For several passes, adding the same template reference N times would make all
                // holders share one set of field objects; the JSON round trip below turns the N
                // references into N independent copies.
                if (PassQuantity > 1)
                {
                    List<List<PassApplicationFormObj>> holderForms_template = new List<List<PassApplicationFormObj>>();

                    for (int i = 0; i < PassQuantity; i++)
                    {
                        holderForms_template.Add(formTemplate);
                    }

                    // Serialising and deserialising gives each holder its own
                    // PassApplicationFormObj instances, so typing into holder 2 does not change
                    // holder 1. Example: quantity 3 gives three lists with equal content and
                    // distinct objects.
                    holderForms = JsonConvert.DeserializeObject<List<List<PassApplicationFormObj>>>(CommonService.SerializeDict(holderForms_template));
                }
                else
                {
                    // With a single pass no copy is made: the holder list is formTemplate itself,
                    // so edits go into the caller's template objects.
                    holderForms.Add(formTemplate);
                }
                // Commands and pre-filled values are set after the copying, on the objects that
                // will actually be displayed.
                foreach (var holderformTemplate in holderForms)
                {
                    foreach (var field in holderformTemplate)
                    {
                        // Attachment fields get the picker command; the tapped row passes its
                        // Grid, whose BindingContext identifies the field.
                        if (field.DataField.fieldType == (int)FieldType.Attachment)
                        {
                            field.DataField.AttachmentCommand = new Command(AttachmentCommand);
                        }

                        else if (field.DataField.fieldType == (int)FieldType.Number && field.DataField.name.Equals("user_mobile_number") && field.DataField.id == 1)
                        {
                            // Only individual purchases pre-fill and lock the mobile number; for
                            // others the field stays editable but is still made required below.
                            if (sPassPurchaseRequestObj.seasonPassDetails.isIndividual)
                            {
                                string userPhone = SettingInfo.UserName;
                                // Keeps only the digits of the stored user name. Example: "012-345
                                // 6789" becomes "0123456789".
                                string UserNumber = new string(userPhone.Where(c => Char.IsNumber(c)).ToArray());

                                // A number starting with "01" loses its leading zero and gets the
                                // fixed prefix. Example: "0123456789" becomes "123456789" with
                                // PhoneValueStr "+60".
                                if (UserNumber.StartsWith("01"))
                                {
                                    UserNumber = UserNumber.Substring(1);
                                    field.DataField.PhoneValueStr = "+60";
                                }
                                else if (CommonService.countryData != null)
                                {
                                    // Otherwise each known country key, with its first character
                                    // dropped, is tried as a leading match; the first match is
                                    // stripped from the number and its key stored as the prefix.
                                    // If none match, the number stays whole and no prefix is set.
                                    foreach (Item _object in CommonService.countryData.CountryPhoneList)
                                    {
                                        string result = _object.itemKey.Substring(1);

                                        if (UserNumber.StartsWith(result))
                                        {
                                            UserNumber = CommonService.ReplaceFirst(UserNumber, result, "");
                                            field.DataField.PhoneValueStr = _object.itemKey;
                                            break;
                                        }
                                    }
                                }
                                else 
                                {
                                    // With no country data, the first two digits are dropped when
                                    // the number is longer than three digits; shorter numbers are
                                    // kept as they are.
                                    if (UserNumber.Length > 3)
                                        UserNumber = UserNumber.Substring(2);
                                }
                                field.DataField.ValueStr = UserNumber;
                                // Locks the pre-filled number so it cannot be edited on this form.
                                field.DataField._IsDisabled = true;
                            }

                            // The mobile number field is always required, whatever the template
                            // said, so ValidateFields will reject it when empty.
                            field.isRequired = true;
                        }
                        else if (field.DataField.id == 2)
                        {
                            // Field id 2 is forced to the Number type, so ValidateFields checks it
                            // in the Number branch (no leading zero) and not under Text. Its name
                            // is replaced by the localised string keyed by its current name.
                            field.DataField.fieldType = (int)FieldType.Number;
                            field.DataField.name = ResourceLoader.Instance.GetString(field.DataField.name);
                        }
                        else if (field.DataField.id == 3)
                        {
                            field.DataField.name = ResourceLoader.Instance.GetString("parking_bay_id");
                            // The parking bay field reuses the attachment slot to open the floor
                            // plan page instead of a file picker.
                            field.DataField.AttachmentCommand = new Command(ViewFloorPlan);
                        }
                        else if (field.DataField.id == 4)
                        {
                            field.DataField.name = ResourceLoader.Instance.GetString("preferred_start_date");
                            // Preferred start date defaults to today in yyyy-MM-dd form, so a
                            // required Date check passes unless the user clears it.
                            field.DataField.ValueStr = DateTime.Today.ToString("yyyy-MM-dd");
                        }
                        else if (field.DataField.id == 20001)
                        {
                            // Id 20001 is the car plate field; ValidateFields gathers its values
                            // into carPlateList for the duplicate checks.
                            field.DataField.name = ResourceLoader.Instance.GetString("car_plate_number");
                        }
                        else if (field.DataField.fieldType == (int)FieldType.PickList && field.isRequired)
                        {
                            // Required pick lists with no choice default to the first option, so
                            // this assumes options holds at least one entry; the preset value also
                            // satisfies ValidateFields' required check.
                            if (field.DataField.ValueInt == null)
                            {
                                field.DataField.ValueInt = field.DataField.options[0].id;
                                field.DataField.ValueStr = field.DataField.options[0].name;
                            }
                        }
                    }
                }
                // The first holder is shown first, matching the CurrentHolderIndex start value of
                // 1.
                CurrentHolderForm = holderForms[0];
                lvHolderInfo.ItemTemplate = new AppFormDataTemplateSelector();
                // Binding by property name means later assignments to CurrentHolderForm refresh
                // the list through OnPropertyChanged.
                lvHolderInfo.SetBinding(ListView.ItemsSourceProperty, new Binding("CurrentHolderForm", source: this));
                // Ensures holderSection is a list before anything reads it; ValidateFields later
                // replaces it only when all holders pass.
                if (sPassPurchaseRequestObj.form.holderSection == null)
                {
                    sPassPurchaseRequestObj.form.holderSection = new List<PassAppFormDataObj>();
                }
                // A single holder needs no paging, so both paging buttons are hidden.
                if (PassQuantity == 1)
                {
                    BtnNextHolder.IsVisible = false;
                    BtnPrevHolder.IsVisible = false;

                }
                isPageSetuped = true;
            }
        }
        /// <summary>
        /// Lets the user pick an image or PDF, copies it into the local attachment folder, uploads
        /// it to S3FolderPath and records the result on the tapped field. Success stores the S3File
        /// and fills ValueStr; any failure leaves an error alert on the field.
        /// </summary>
        private void AttachmentCommand(object param)
        {
            Grid grid = (Grid)param;

            // The row Grid's BindingContext is the field object itself, so results are written
            // straight into the holder list shown.
            PassApplicationFormObj data = (PassApplicationFormObj)grid.BindingContext;

            CommonService.systemInfo.selectFileAsync(EnumFileSelection.ImageandPDF, async (actionType, attachmentData) =>
            {
                // A cancelled pick returns null and leaves the field untouched.
                if (attachmentData == null) return;

                await Task.Run(async () =>
                {
                    try
                    {
                        GridMain.IsLoading = true;
                        // Renames and resizes the file in the attachment naming format; the later
                        // copy and upload use the renamed FileName.
                        attachmentData = await attachmentData.RenameAndResizeFile("", -1, "", NameFormat.Attachment).ConfigureAwait(false);

                        // The local copy is saved under the same name, and that path is what the
                        // S3File uploads from.
                        string newFilePath = Path.Combine(CommonService.systemInfo.GetDownloadPath(Constants.ATTACHMENT_FOLDER, false), attachmentData.FileName);
                        using (Stream stream = attachmentData.GetStream())
                        using (var newStream = File.Create(newFilePath))
                        {
                            await stream.CopyToAsync(newStream);
                        }

                        var attchment = new S3File(attachmentData.FileName, S3FolderPath, newFilePath);
                        bool isUploaded = await AWSUploader.Instance.UploadFile(attchment).ConfigureAwait(false);
                        if (isUploaded)
                        {
                            // ValueStr gets the device-side file name; the Attachment branch of
                            // ValidateFields treats a non-empty ValueStr as filled in, while the
                            // uploaded object is kept in Attachment.
                            data.DataField.Attachment = attchment;
                            data.DataField.ValueStr = attachmentData.FileNameInDevice;
                            data.DataField.AlertMsg = null;
                        }
                        else
                        {
                            // A failed upload leaves the old value alone but sets an alert, and
                            // ValidateFields rejects any Attachment field with an alert.
                            data.DataField.AlertMsg = ResourceLoader.Instance.GetString("error");
                        }

                        GridMain.IsLoading = false;
                    }
                    catch (Exception ex)
                    {
                        // Any exception from resize, copy or upload ends the same way as a failed
                        // upload, and the loader is still turned off.
                        data.DataField.AlertMsg = ResourceLoader.Instance.GetString("error");
                        GridMain.IsLoading = false;
                    }
                });
            });
        }
        /// <summary>
        /// Opens the floor plan of the chosen floor in a WebViewPage.
        /// </summary>
        private void ViewFloorPlan(object param)
        {
            string url = TTHttp.PARKINGWEB_URL;
            // The floor id and a fixed mobile key are each encrypted before being put into the
            // query string; the language setting selects the page language.
            string viewFloorPlanURL = url + $"App_Mobile/ParkingBay/View.aspx?key={TTEncryption.Instance.WelbeRixEncrypt($"{sPassPurchaseRequestObj.parkingDetails.floorId}")}&mobileKey={TTEncryption.Instance.WelbeRixEncrypt("TTParking")}&lang={SettingInfo.Language}";

            Console.WriteLine(viewFloorPlanURL);

            // Skips the push when a WebViewPage is already on the stack, so repeated taps do not
            // open several copies.
            if (!Navigation.NavigationStack.Any(x => x.GetType() == typeof(WebViewPage)))
            {
                try
                {
                    Navigation.PushAsync(new WebViewPage(viewFloorPlanURL, "floor_plan"));
                }
                catch (Exception err)
                {
                    Console.WriteLine(err);
                }
            }
        }
        /// <summary>
        /// Checks every field of each holder in order, collects the values to submit, and returns
        /// false at the first holder that has any invalid field. ErrorHolderIndex is the 1-based
        /// number of that holder, or -1 when all pass.
        /// </summary>
        private bool ValidateFields(out int ErrorHolderIndex)
        {
            // -1 is only a default; callers read the index only when the result is false.
            ErrorHolderIndex = -1;
            bool isValid = true;
            scrollToField = null;
            var newHolderSectionForm = new List<PassAppFormDataObj>();
            var newHolderS3Files = new List<HolderS3File>();
            // Rebuilt on each run, so plates from an earlier attempt are not counted twice. On
            // failure it holds plates only from the holders checked so far.
            carPlateList = new List<string>();
            for (int i = 0; i < holderForms.Count; i++)
            {
                var holderForm = holderForms[i];
                // _index and index are 1-based, matching the holder numbers shown to the user.
                PassAppFormDataObj newholder = new PassAppFormDataObj()
                {
                    _index = (i + 1)
                };
                HolderS3File newS3File = new HolderS3File()
                {
                    index = (i + 1)
                };
                // All fields of a holder are checked even after one fails, so each invalid field
                // in that holder shows its alert in one pass.
                foreach (var field in holderForm)
                {
                    PassAppFormDataFieldObj data = new PassAppFormDataFieldObj();
                    switch ((FieldType)field.DataField.fieldType)
                    {
                        case FieldType.Text:

                            // Text fields fail only when required and blank; whitespace-only
                            // counts as blank.
                            if (field.isRequired && string.IsNullOrWhiteSpace(field.DataField.ValueStr))
                            {
                                field.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                                isValid = false;
                            }
                            else
                            {
                                if (field.DataField.id == 2 && !string.IsNullOrEmpty(field.DataField.ValueStr))
                                {
                                    
                                    // Only accepts values of 1 to 10 characters that do not begin
                                    // with "0"; example "0123" fails here.
                                    if (field.DataField.ValueStr.Length > 10 || field.DataField.ValueStr.Length < 1 || field.DataField.ValueStr.StartsWith("0"))
                                    {
                                        field.DataField.AlertMsg = string.Format(ResourceLoader.Instance.GetString("msg_invalid_entry_length"), $"1 - 10");
                                        isValid = false;
                                        // This break leaves the switch early, so the rejected
                                        // value is not added to the holder's fields.
                                        break;
                                    }
                                }

                                // Get Car Plate List 
                                if (field.DataField.id == 20001)
                                {
                                    // A blank plate is recorded as "" so carPlateList still has an
                                    // entry for this holder; CheckDuplicatePlateNumber filters
                                    // these out.
                                    string str = field.DataField.ValueStr;
                                    bool value = string.IsNullOrWhiteSpace(field.DataField.ValueStr);
                                    if (value) { str = ""; carPlateList.Add(str); }
                                    else { str = field.DataField.ValueStr; carPlateList.Add(str); }
                                }

                                data.fieldId = field.DataField.id;
                                data.value = field.DataField.ValueStr;
                                newholder.fields.Add(data);
                            }
                            break;
                        case FieldType.TextArea:

                            if (field.isRequired && string.IsNullOrWhiteSpace(field.DataField.ValueStr))
                            {
                                field.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                                isValid = false;
                            }
                            else
                            {
                                data.fieldId = field.DataField.id;
                                data.value = field.DataField.ValueStr;
                                newholder.fields.Add(data);
                            }
                            break;
                        case FieldType.CheckBox:

                            if (field.isRequired && !field.DataField.ValueBool)
                            {
                                field.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                                isValid = false;
                            }
                            else
                            {
                                data.fieldId = field.DataField.id;
                                // Check boxes are sent as the text of the bool; a required box
                                // must be ticked to pass.
                                data.value = $"{field.DataField.ValueBool}";
                                newholder.fields.Add(data);
                            }
                            break;
                        case FieldType.Date:

                            // Date and DateTime use IsNullOrEmpty, so a value of spaces counts as
                            // filled, unlike Text and Email.
                            if (field.isRequired && string.IsNullOrEmpty(field.DataField.ValueStr))
                            {
                                field.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                                isValid = false;
                            }
                            else
                            {
                                data.fieldId = field.DataField.id;
                                data.value = field.DataField.ValueStr;
                                newholder.fields.Add(data);
                            }
                            break;
                        case FieldType.DateTime:

                            if (field.isRequired && string.IsNullOrEmpty(field.DataField.ValueStr))
                            {
                                field.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                                isValid = false;
                            }
                            else
                            {
                                data.fieldId = field.DataField.id;
                                data.value = field.DataField.ValueStr;
                                newholder.fields.Add(data);
                            }
                            break;
                        case FieldType.Email:

                            if (field.isRequired && string.IsNullOrWhiteSpace(field.DataField.ValueStr))
                            {
                                field.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                                isValid = false;
                            }
                            else if (!string.IsNullOrEmpty(field.DataField.AlertMsg))
                            {
                                // A non-empty AlertMsg on the field counts as a failure even when
                                // a value is present, since this method never clears alerts
                                // itself.
                                isValid = false;
                            }
                            else
                            {
                                data.fieldId = field.DataField.id;
                                data.value = field.DataField.ValueStr;
                                newholder.fields.Add(data);
                            }

                            break;
                        case FieldType.Number:
                            // The mobile number field is matched by its name, ahead of the other
                            // Number rules.
                            if (field.DataField.name.Equals("user_mobile_number"))
                            {
                                bool isInputEmpty = string.IsNullOrWhiteSpace(field.DataField.ValueStr);
                                if (field.isRequired && isInputEmpty)
                                {
                                    field.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                                    isValid = false;
                                }
                                else if (!string.IsNullOrEmpty(field.DataField.AlertMsg))
                                {
                                    isValid = false;
                                }
                                else
                                {
                                    data.fieldId = field.DataField.id;
                                    // The stored value is the prefix without "+" followed by the
                                    // typed digits. Example: prefix "+12" and "3456" give
                                    // "123456"; an empty, non-required entry is sent as null.
                                    data.value = isInputEmpty ? null : field.DataField.PhoneValueStr.Replace("+","") + field.DataField.ValueStr;
                                    newholder.fields.Add(data);
                                }
                            }
                            else if (field.DataField.id == 2 && !string.IsNullOrEmpty(field.DataField.ValueStr) && field.DataField.ValueStr.StartsWith("0"))
                            {
                                // Field id 2 with a leading zero is rejected even when not
                                // required.
                                field.DataField.AlertMsg = string.Format(ResourceLoader.Instance.GetString("msg_invalid_number"));
                                isValid = false;
                            }
                            else if (field.isRequired && string.IsNullOrWhiteSpace(field.DataField.ValueStr))
                            {
                                field.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                                isValid = false;
                            }
                            else if (!string.IsNullOrEmpty(field.DataField.AlertMsg))
                            {
                                isValid = false;
                            }
                            else
                            {
                                data.fieldId = field.DataField.id;
                                data.value = field.DataField.ValueStr;
                                newholder.fields.Add(data);
                            }
                            break;
                        case FieldType.PickList:

                            if (field.isRequired && string.IsNullOrEmpty(field.DataField.ValueStr))
                            {
                                field.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                                isValid = false;
                            }
                            else
                            {
                                data.fieldId = field.DataField.id;
                                // Pick lists submit the option id, not the shown name; the
                                // required check still looks at ValueStr.
                                data.value = field.DataField.ValueInt != null ? $"{field.DataField.ValueInt}" : null;
                                newholder.fields.Add(data);
                            }
                            break;
                        case FieldType.URL:

                            if (field.isRequired && string.IsNullOrWhiteSpace(field.DataField.ValueStr))
                            {
                                field.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                                isValid = false;
                            }
                            else if (!string.IsNullOrEmpty(field.DataField.AlertMsg))
                            {
                                isValid = false;
                            }
                            else
                            {
                                data.fieldId = field.DataField.id;
                                data.value = field.DataField.ValueStr;
                                newholder.fields.Add(data);
                            }
                            break;
                        case FieldType.Attachment:

                            if (field.isRequired && string.IsNullOrEmpty(field.DataField.ValueStr))
                            {
                                field.DataField.AlertMsg = ResourceLoader.Instance.GetString("msg_requiredfield");
                                isValid = false;
                            }
                            else if (!string.IsNullOrEmpty(field.DataField.AlertMsg))
                            {
                                isValid = false;
                            }
                            else if (field.DataField.Attachment != null)
                            {
                                // Uploaded files are kept per holder so AllHoldersAttachment
                                // matches each holder.
                                newS3File.s3Files.Add(field.DataField.Attachment);

                                data.fieldId = field.DataField.id;
                                // The S3 key is the folder path joined to the file name with no
                                // separator added, so S3FolderPath must already end with its
                                // separator.
                                data.value = S3FolderPath + field.DataField.Attachment.FileName;
                                newholder.fields.Add(data);
                            }
                            else
                            {
                                // An optional attachment that was never uploaded is still
                                // submitted, with a null value.
                                data.fieldId = field.DataField.id;
                                data.value = null;
                                newholder.fields.Add(data);
                            }
                            break;
                    }
                    // isValid never turns back to true within a run, so this captures the very
                    // first failing field and later fields do not replace it.
                    if (!isValid && scrollToField == null)
                    {
                        scrollToField = field;
                        Console.WriteLine(scrollToField.DataField.name);
                    }
                }

                // Stops at the first holder with errors, so later holders are neither checked nor
                // added.
                if (isValid)
                {
                    newHolderSectionForm.Add(newholder);
                    newHolderS3Files.Add(newS3File);
                }
                else
                {
                    ErrorHolderIndex = (i + 1);
                    break;
                }
            }

            // Replaces holderSection and the stored attachments only when every holder passed; on
            // failure the request keeps its earlier contents.
            if (isValid && newHolderSectionForm.Count == PassQuantity)
            {
                sPassPurchaseRequestObj.form.holderSection = newHolderSectionForm;
                AllHoldersAttachment = newHolderS3Files;
            }

            return isValid;
        }
        /// <summary>
        /// Validates all holders, runs the plate checks when any plate field was reached, and
        /// either opens the confirmation dialog or moves the form to the first holder with an
        /// error.
        /// </summary>
        private async void btnConfirm_Clicked(object sender, EventArgs e)
        {
            bool IsValidated = ValidateFields(out int errHolderIndex);

            // The plate check runs even when validation failed, because carPlateList already holds
            // plates from the holders checked before the failure.
            if (carPlateList.Count > 0) // SP vehicle exist or not 
            {
                bool isPlateNoDuplicate = await CheckDuplicatePlateNumber(carPlateList);

                // A false plate result stops the flow here; CheckDuplicatePlateNumber has already
                // shown an alert on each of its own false paths.
                if (IsValidated == true && isPlateNoDuplicate == false)
                {
                    return;
                }
                else if (IsValidated == true && isPlateNoDuplicate == true)
                {
                    // Only a valid form with a true plate result reaches the purchase dialog.
                    ShowConfirmationDialog();
                }
                else
                {
                    // Moves to the failing holder and shows its fields. Example: an error on
                    // holder 2 sets the index to 2 and shows holderForms[1].
                    CurrentHolderIndex = errHolderIndex;
                    CurrentHolderForm = holderForms[errHolderIndex - 1];
                    if (scrollToField != null)
                        lvHolderInfo.ScrollTo(scrollToField, ScrollToPosition.Center, true);
                }
            }
            else if (IsValidated)
            {
                ShowConfirmationDialog();
            }
            else
            {
                CurrentHolderIndex = errHolderIndex;
                CurrentHolderForm = holderForms[errHolderIndex - 1];
                if (scrollToField != null)
                    lvHolderInfo.ScrollTo(scrollToField, ScrollToPosition.Center, true);
            }
        }

        /// <summary>
        /// Returns true when the purchase may go on and false when it must stop. Blank plates are
        /// removed first; the remaining plates are compared among themselves, then sent to the
        /// server, whose bool reply becomes the result.
        /// </summary>
        private async Task<bool> CheckDuplicatePlateNumber(List<string> vehicleNos)
        {
            // The request is built before blank entries are removed; its vehicleNos is swapped for
            // the filtered list below.
            checkDuplicatePlate = new CheckDuplicatePlateCarObj
            {
                vehicleNos = vehicleNos,
                parkingLotId = sPassPurchaseRequestObj.parkingDetails.lotId,
                seasonPassId = 0, //when calling api before purchase ()
            };

            // When every plate is blank there is nothing to check, so true is returned and the
            // purchase can go on.
            if (vehicleNos.Contains(""))
            {
                vehicleNos = vehicleNos.Where(x => x != "").ToList();
                if (vehicleNos.Count == 0)
                {
                    return true;
                }
                checkDuplicatePlate.vehicleNos = vehicleNos;
            }

            // An empty list that never held a blank returns false here with no alert.
            if (vehicleNos.Count == 0)
            {
                return false;
            }

            // Plates are compared with whitespace removed and in lower case. Example: "ABC 123"
            // and "abc123" both become "abc123" and count as a duplicate; the server still gets
            // the original strings.
            List<string> VehicleNoList_LowerCaseNoWhiteSpace = vehicleNos.Select(x => new string(x.ToCharArray().Where(c => !Char.IsWhiteSpace(c)).ToArray())).ToList();
            VehicleNoList_LowerCaseNoWhiteSpace = VehicleNoList_LowerCaseNoWhiteSpace.Select(x => x.ToLowerInvariant()).ToList();
            bool isTestDup =  VehicleNoList_LowerCaseNoWhiteSpace.Count() != VehicleNoList_LowerCaseNoWhiteSpace.Distinct().Count();

            if (isTestDup == true)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("duplicate_car_plate"), TTAlertType.Alert);
                });

                // A duplicate within this form stops the purchase before any server call.
                return false;
            }

            string CheckDuplicateStr = JsonConvert.SerializeObject(checkDuplicatePlate);
            // ConfigureAwait(false) means the rest may run off the main thread, which is why
            // alerts are posted with BeginInvokeOnMainThread.
            var results = await TTHttp.Instance.POST(TTHttpURL.urlCheckDuplicateVehicle, true, CheckDuplicateStr).ConfigureAwait(false);
            

            if (results != null)
            {
                // Only a bool reply is trusted; any other shape, or no reply, shows the duplicate
                // plate alert and returns false.
                if (results.JsonData is bool)
                {
                    bool isDuplicatePlate = (bool)results.JsonData;
                    return isDuplicatePlate;
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("duplicate_car_plate"), TTAlertType.Alert);
                    });
                    return false;
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("duplicate_car_plate"), TTAlertType.Alert);
                });
                return false;
            }
        }
            /// <summary>
            /// Asks the user to confirm, then sends the purchase and acts on the result code:
            /// success goes to payment or zero-fee handling, code 100 goes back to the root page,
            /// and other known codes show their own message.
            /// </summary>
            private async void ShowConfirmationDialog()
        {
            // Guards against a second dialog while one is open; the flag is cleared when the
            // dialog disappears.
            if (isConfirmDialogShown) return;

            var dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("confirm"), ResourceLoader.Instance.GetString("msg_spass_appform_confirmation_2") , false, true, TTAlertType.Alert);
            dialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("yes"), TTAlertButtonType.Default, async () =>
            {
                dialog.Dismiss();

                GridMain.IsLoading = true;
                // Sends the request whose holderSection ValidateFields just filled.
                var results = await SeasonPassModel.PurchaseSeasonPass(sPassPurchaseRequestObj);

                if (results.Code == 0)
                {
                    try
                    {
                        // On success the reply is parsed for an invoice id; the pass data for that
                        // invoice decides the next step.
                        var paymentReqObj = JsonConvert.DeserializeObject<PaymentDataReturnObj>(results.JsonData.ToString());

                        // With no parsed object or no invoice id nothing more happens, and only
                        // the loader is turned off.
                        if(paymentReqObj != null && paymentReqObj.invoiceId != null)
                        {
                            var passData = await SeasonPassModel.Instance.GetPassDataWithInvoiceId(paymentReqObj.invoiceId ?? 0);

                            // Passes with no fee skip the payment page and go through the zero-fee
                            // upload path.
                            if (passData.isZeroFee)
                            {
                                SkipPaymentAndUpdateStatus(passData);

                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Navigation.PushAsync(new SeasonPassDetailPage(passData, paymentReqObj));
                                });
                            }
                        }
                    }
                    catch(Exception err)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                        });
                    }
                }
                
                else if (results.Code == 100) // already order book
                {
                    // Code 100 shows the order-booked dialog and returns to the root page.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var dialogs = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("order_book"), ResourceLoader.Instance.GetString("msg_order_booked"), false, true, TTAlertType.Alert);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            dialogs.Show();
                        });
                        await Navigation.PopToRootAsync();
                    });
                    
                }

                else if (results.Code == 24) // pending payment approval
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_purchase_user_setting_pending_payment_approval"), TTAlertType.Alert);
                    });
                }

                else if (results.Code == 23) // user setting make payment by payment 
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_purchase_user_setting_pending_payment"), TTAlertType.Alert);
                    });
                }

                else if (results.Code == 21) // pending (approver) approval
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_purchase_user_setting_pending_approval"), TTAlertType.Alert);
                    });
                }

                else if (results.Code == 22) // expired (approver) approval
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_purchase_user_setting_expired"), TTAlertType.Alert);
                    });
                }


                else if (results.Code == 7) // Payment Gateway not setup
                {
                    // The confirm button's disabled flag is switched off and then on around the
                    // payment gateway alert.
                    btnConfirm.IsSetDisabled = false;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_payment_gateway_setting"), TTAlertType.Alert);
                    });
                    btnConfirm.IsSetDisabled = true;
                }

                else if (results.Code == 12) // GroupPass Feature is unfavailbale for particular parking lot
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_grouppass_feature_unavailable"), TTAlertType.Alert);
                    });
                }

                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                    });
                }

                // Runs after every result branch; the zero-fee path manages its own loader state
                // separately.
                GridMain.IsLoading = false;
            }));
            dialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("no"), TTAlertButtonType.Default, () =>
            {
                dialog.Dismiss();
            }));

            // Clearing the flag on Disappearing allows a later Confirm to open the dialog again.
            dialog.Disappearing += (s, e) => { isConfirmDialogShown = false; };

            isConfirmDialogShown = true;
            await dialog.ShowAsync();
        }
        /// <summary>
        /// Runs the zero-fee receipt step in the background; the loader is turned on before the
        /// call and turned off in finally, whether it succeeds or throws.
        /// </summary>
        private void SkipPaymentAndUpdateStatus(SeasonPassObj pData)
        {
            Task.Run(async () =>
            {
                try
                {
                    // The loader is set through BeginInvokeOnMainThread because this code runs
                    // inside Task.Run.
                    Device.BeginInvokeOnMainThread(() => { GridMain.IsLoading = true; });
                    await SeasonPassModel.Instance.UploadPaymentReceiptPopupForZeroFee(pData, Navigation);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                    });
                }
                finally
                {
                    Device.BeginInvokeOnMainThread(() => { GridMain.IsLoading = false; });
                }
            });
        }
        /// <summary>
        /// Steps back one holder; the index setter updates both buttons before the list is swapped.
        /// </summary>
        private async void BtnPrevHolder_Clicked(object sender, EventArgs e)
        {
            CurrentHolderIndex = CurrentHolderIndex - 1;
            CurrentHolderForm = holderForms[CurrentHolderIndex - 1];
            // The short delay lets the rebinding from the CurrentHolderForm change take effect
            // before ScrollTo targets the first item of the new list.
            await Task.Delay(100);
            lvHolderInfo.ScrollTo(CurrentHolderForm[0], ScrollToPosition.Start, true);
        }
        private async void BtnNextHolder_Clicked(object sender, EventArgs e)
        {
            // Next is disabled on the last holder, so the index stays within 1 to PassQuantity and
            // holderForms[CurrentHolderIndex - 1] stays in range.
            CurrentHolderIndex = CurrentHolderIndex + 1;
            CurrentHolderForm = holderForms[CurrentHolderIndex - 1];
            await Task.Delay(100);
            lvHolderInfo.ScrollTo(CurrentHolderForm[0], ScrollToPosition.Start, true);
        }
        /// <summary>
        /// The header back button pops this page only when an AppFormHolderPage is on the
        /// navigation stack.
        /// </summary>
        private async void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            if (Navigation.NavigationStack.Any(x => x.GetType() == typeof(AppFormHolderPage)))
            {
                await Navigation.PopAsync();
            }
        }
    }
}
