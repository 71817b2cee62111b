/*
 * One field of a season pass application form as the server defines it, with what the user has
 * entered. The entered values, the alert text and the disabled flag change while the field is on
 * screen, so DataField notifies. A form is copied once per pass holder through JSON; the attachment
 * command is left out of that copy and set again by the page.
 */
using System.Collections.Generic;
using EvmeZa.General;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace EvmeZa.Object
{
    public class PassApplicationFormObj
    {
        /// <summary>
        /// An ApplicationFormSection value: 1 company, 2 holder.
        /// </summary>
        public int section { get; set; }
        public int sequence { get; set; }
        public bool isRequired { get; set; }
        public AppFormField DataField { get; set; }
    }

    public class AppFormField : ObservableObject
    {
        /// <summary>
        /// The fixed fields have PASS_APPLICATION_FIELD_ID ids; 4 is the preferred start date and
        /// 20001 the car plate.
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// A FieldType value.
        /// </summary>
        public int fieldType { get; set; }
        /// <summary>
        /// A resource key from the server, replaced by its text when the form is set up.
        /// </summary>
        public string name { get; set; }
        public List<AppFormOption> options { get; set; }
        public int? maxLength { get; set; }
        public int? lengthOfDigit { get; set; }

        //only use in local
        string _ValueStr;
        public string ValueStr
        {
            get => _ValueStr;
            set => SetProperty(ref _ValueStr, value);
        }

        int? _ValueInt;
        public int? ValueInt
        {
            get => _ValueInt;
            set => SetProperty(ref _ValueInt, value);
        }

        bool _ValueBool;
        public bool ValueBool
        {
            get => _ValueBool;
            set => SetProperty(ref _ValueBool, value);
        }

        /// <summary>
        /// Country dialling prefix of a phone field, e.g. "+60".
        /// </summary>
        string _PhoneValueStr;
        public string PhoneValueStr
        {
            get => _PhoneValueStr;
            set => SetProperty(ref _PhoneValueStr, value);
        }

        string _AlertMsg;
        public string AlertMsg
        {
            get => _AlertMsg;
            set => SetProperty(ref _AlertMsg, value);
        }

        bool isDisabled;
        public bool _IsDisabled
        {
            get => isDisabled;
            set => SetProperty(ref isDisabled, value);
        }

        public S3File Attachment { get; set; }
        public Command AttachmentCommand { get; set; }

        public bool ShouldSerializeAttachmentCommand() => false;
    }

    public class AppFormOption
    {
        public int id { get; set; }
        public string name { get; set; }
    }
}
