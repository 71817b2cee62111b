/*
 * Holds fixed English texts for the app and a key-to-text table used to localize them. The table
 * starts out with the constant texts. UpdateDict overwrites each entry with the value saved under
 * the same key in Xamarin.Essentials Preferences, and falls back to the constant when nothing is
 * saved. ToLocalize, an extension on string, looks a key up in that table, so UpdateDict has to
 * run after new texts are saved before lookups return them.
 */
using System.Collections.Generic;
using Xamarin.Essentials;

namespace EvmeZa.Droid.Constant
{
    public static partial class StringConstant
    {
        public const string AppCompanyName = "WelbeRix";
        public const string AppName = "WelbeRix Parking";
        public const string AppId = "com.welberix.parking";
        public const string AppTheme = "@style/Theme.App.Starting";
        public const string AppIcon = "@mipmap/ic_launcher";
        public const string AppWidgetProviderPath = "@xml/unlockwidget_provider";

        public const string TXTmsg_turnon_bluetooth = "To be able to use WelbeRix Parking, turn on your bluetooth";
        public const string TXTbluetooth_permission_desc = "WelbeRix Parking didn't have the permission to access your Bluetooth. Please update the permission at Settings.";
        public const string DeeplinkScheme = "evmeza";

        public const string TXTunlocking = "Unlocking...";
        public const string TXTmsg_widget_login_required = "Please login to your account.";
        public const string TXTmsg_empty_seasonpass = "No available season pass at this moment.";
        public const string TXTmsg_widget_wrong_parkinglot = "You are currently in a parking lot that only allow unlocking using app.";
        public const string TXTmsg_setup_unlock_widget = "Select a season pass to be use on unlock widget.";
        public const string TXTmsg_unlock_failed = "Unlock access point failed";
        /// <summary>
        /// Contains a {0} format item, so it must go through string.Format before it is shown; with
        /// "Gate A" it reads "Gate A Unlocked Successfully".
        /// </summary>
        public const string TXTmsg_unlocked_successful = "{0} Unlocked Successfully";
        public const string TXTseason_pass_inactive = "Season Pass Inactive";
        public const string TXTmsg_empty_gate = "No available entrance / exit found.";
    }

    public static partial class StringConstant
    {
        /// <summary>
        /// Each key here matches a Preferences key read in UpdateDict. A key added here without a
        /// matching line there keeps its built-in text.
        /// </summary>
        private static Dictionary<string, string> _langDict = new Dictionary<string, string>()
        {
            {"unlocking", TXTunlocking },

            {"msg_widget_login_required", TXTmsg_widget_login_required },
            {"msg_turnon_bluetooth", TXTmsg_turnon_bluetooth },
            {"bluetooth_permission_desc", TXTbluetooth_permission_desc },
            {"msg_empty_seasonpass", TXTmsg_empty_seasonpass },
            {"msg_widget_wrong_parkinglot", TXTmsg_widget_wrong_parkinglot },
            {"msg_setup_unlock_widget", TXTmsg_setup_unlock_widget },
            {"msg_unlock_failed", TXTmsg_unlock_failed },
            {"msg_unlocked_successful", TXTmsg_unlocked_successful },
            {"season_pass_inactive", TXTseason_pass_inactive },
            {"msg_empty_gate", TXTmsg_empty_gate }
        };

        /// <summary>
        /// Assigning through the indexer replaces the existing entries one by one. Keys not listed
        /// here are left as they are.
        /// </summary>
        public static void UpdateDict()
        {
            _langDict["unlocking"] = Preferences.Get("unlocking", TXTunlocking);

            _langDict["msg_widget_login_required"] =  Preferences.Get("msg_widget_login_required", TXTmsg_widget_login_required);
            _langDict["msg_turnon_bluetooth"] =  Preferences.Get("msg_turnon_bluetooth", TXTmsg_turnon_bluetooth);
            _langDict["bluetooth_permission_desc"] =  Preferences.Get("bluetooth_permission_desc", TXTbluetooth_permission_desc);
            _langDict["msg_empty_seasonpass"] =  Preferences.Get("msg_empty_seasonpass", TXTmsg_empty_seasonpass);
            _langDict["msg_widget_wrong_parkinglot"] =  Preferences.Get("msg_widget_wrong_parkinglot", TXTmsg_widget_wrong_parkinglot);
            _langDict["msg_setup_unlock_widget"] =  Preferences.Get("msg_setup_unlock_widget", TXTmsg_setup_unlock_widget);
            _langDict["msg_unlock_failed"] =  Preferences.Get("msg_unlock_failed", TXTmsg_unlock_failed);
            _langDict["msg_unlocked_successful"] =  Preferences.Get("msg_unlocked_successful", TXTmsg_unlocked_successful);
            _langDict["season_pass_inactive"] =  Preferences.Get("season_pass_inactive", TXTseason_pass_inactive);
            _langDict["msg_empty_gate"] =  Preferences.Get("msg_empty_gate", TXTmsg_empty_gate);
        }

        /// <summary>
        /// Returns the stored text for a known key and the input itself for anything else. For
        /// example, "msg_unlock_failed" gives "Unlock access point failed" until a saved value
        /// replaces it, while "hello" comes back unchanged. A null value throws, because
        /// Dictionary.ContainsKey rejects null keys.
        /// </summary>
        public static string ToLocalize(this string value)
        {
            if (_langDict.ContainsKey(value)) return _langDict[value];
            else return value;
        }
    }
}
