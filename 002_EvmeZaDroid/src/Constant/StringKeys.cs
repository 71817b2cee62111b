/*
 * Defines, as string constants equal to their own names, the keys under which the Android widget's
 * texts are looked up.
 */
namespace EvmeZa.Droid.Constant
{
    /// <summary>
    /// The widget's text keys: ToLocalize looks each up in the language dictionary.
    /// </summary>
    public static partial class StringConstant
    {
        /// <summary>
        /// Each value must stay equal to its entry in LanguageHelper.widgetKeys, because
        /// UpdateLanguage stores the downloaded texts under those Preferences keys.
        /// </summary>
        public const string unlocking = "unlocking";
        public const string msg_widget_login_required = "msg_widget_login_required";
        public const string msg_turnon_bluetooth = "msg_turnon_bluetooth";
        public const string bluetooth_permission_desc = "bluetooth_permission_desc";
        public const string msg_empty_seasonpass = "msg_empty_seasonpass";
        public const string msg_widget_wrong_parkinglot = "msg_widget_wrong_parkinglot";
        public const string msg_unlock_failed = "msg_unlock_failed";
        public const string msg_unlocked_successful = "msg_unlocked_successful";
        public const string season_pass_inactive = "season_pass_inactive";
        public const string msg_empty_gate = "msg_empty_gate";
    }
}
