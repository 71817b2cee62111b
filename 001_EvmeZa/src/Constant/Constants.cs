/*
 * Holds the fixed values that the rest of the app reads from one place: storage and messaging
 * keys, text resource keys, payment table metadata, input patterns, image file names, language
 * data and text sizes. Most values are plain strings. Readers must use the same field on both
 * sides of an exchange, such as a store and a load or a send and a subscribe, so the text always
 * matches. Const fields are copied into each caller when it is compiled. Static readonly fields
 * are set once, when the type is first used, including the compiled Regex objects. The four static
 * int layout values are the only shared state that can change while the app runs.
 */
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvmeZa.Constant
{
    /// <summary>
    /// Holds the app-wide keys, patterns and names, grouped by how they are used. Keys that are
    /// stored or sent must keep their exact text, or values written under the old text can no
    /// longer be found.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Values of an isEInvoiceEnable setting.
        /// </summary>
        public enum ENUM_E_INVOICE_STATUS { DISABLED = 0, ENABLED = 1 }

        /// <summary>
        /// These two keys name the selected parking lot and season pass that a widget reads. The
        /// writer and the widget must share both the key text and the APP_GROUP container, or the
        /// widget reads nothing.
        /// </summary>
        public const string WIDGET_PARKINGLOT_ID_KEY = "WIDGET_SELECTED_PARKING_LOT_KEY";
        public const string WIDGET_SEASONPASS_ID_KEY = "WIDGET_SELECTED_SEASONPASS_KEY";
        public const int maxSize = 1080;
        /// <summary>
        /// The settings keys below index saved app state. Changing a key's text orphans whatever
        /// was already saved under the old key.
        /// </summary>
        public const string APPSETTING_USERINFO_KEY = "USERINFO_KEY";
        public const string APPSETTING_PUSHID_KEY = "PUSHID_KEY";
        public const string APPSETTING_ISBACKDOOR_SIT = "ISBACKDOOR_SIT";
        public const string APPSETTING_ISDEFAULTLIVE = "ISDEFAULTLIVE";
        /// <summary>
        /// These keys keep sign-up progress (the chosen country, the typed contact number and the
        /// time of the OTP request) so the flow can read them back on a later screen.
        /// </summary>
        public const string SIGNUP_COUNTRY_SELECTED = "SIGNUP_COUNTRY_SELECTED";
        public const string SIGNUP_CONTACT_NO_INPUT = "SIGNUP_CONTACT_NO_INPUT";
        public const string SIGNUP_OTP_REQUESTED_DATE_TIME = "SIGNUP_OTP_REQUESTED_DATE_TIME";
        public const string SIT_SIGN_UP_VERIFIER_PIN = "SIT_SIGN_UP_VERIFIER_PIN";
        /// <summary>
        /// The value follows the iOS app group naming form, "group." followed by a reverse domain.
        /// It has to match the group the app is entitled to use, or shared storage between the app
        /// and its extensions fails.
        /// </summary>
        public const string APP_GROUP = "group.com.fenlalor.parking";
        public const string AppName = "FENLALOR";
        /// <summary>
        /// From here through msg_e_invoice_consent each value is a resource key, not display text.
        /// The visible wording comes from looking the key up, so editing the value changes which
        /// entry is found.
        /// </summary>
        public const string msg_forceupdate = "fenlalor_new_version_msg";
        public const string msg_updateavailable = "fenlalor_update_available_msg";
        public const string msg_turnon_bluetooth = "fenlalor_msg_turnon_bluetooth";
        public const string bluetooth_permission_desc = "fenlalor_bluetooth_permission_desc";
        public const string msg_delete_account3 = "fenlalor_msg_account_deletion_3";
        public const string loc_desc_accessrequired = "fenlalor_loc_desc_accessrequired";
        public const string loc_desc_turnongps = "fenlalor_loc_desc_turnongps";
        public const string spass_desc_1 = "fenlalor_spass_desc_1";
        public const string storage_permission_desc = "fenlalor_storage_permission_desc";
        public const string camera_permission_desc = "fenlalor_camera_permission_desc";
        public const string location_permission_desc = "fenlalor_location_permission_desc";
        public const string msg_require_bluetooth = "fenlalor_msg_require_bluetooth";
        public const string msg_generated_by = "fenlalor_msg_generated_by";
        public const string contact_permission_desc = "fenlalor_contact_permission_desc";
        public const string msg_receipt_record_empty = "fenlalor_receipt_record_empty_msg";
        public const string msg_e_invoice_consent = "e_invoice_consent_fenlalor";
        public const string file_name_title = "FENLALOR";
        public const string APP_MAIN_PAGE = "FENLALOR_MAIN_PAGE";
        /// <summary>
        /// Unlike the const fields above, these four are mutable statics. A change made at runtime
        /// is seen by every later reader, and code compiled with a const copy would not see it.
        /// </summary>
        public static int buttonCornerRadius = 10;
        public static int popupCornerRadius = 10;
        public static int popupHeaderPadding = 5;
        public static int popupContainerPadding = 5;


        /// <summary>
        /// These are literal English labels stored directly in code, not resource keys, so they do
        /// not pass through the resource lookup used by the msg_ keys.
        /// </summary>
        public static readonly string str_allowed = "Allowed";
        public static readonly string str_denied = "Denied";
        public static readonly string str_restricted = "Restricted";
        public static readonly string str_notdetermined = "Not determined";
        public static readonly string str_neveraskagain = "Never ask again";

        /// <summary>
        /// The extension is stored without a leading dot. attachment_resize is a suffix, so joining
        /// a name and an extension needs the dot added by the caller.
        /// </summary>
        public static readonly string PDF = "pdf";
        public static readonly string attachment_resize = "-resized";

        /// <summary>
        /// INOUT and NESTED resolve to the same table, and their audience types and column lists
        /// below are the same too. Editing one of a pair without the other makes two payment paths
        /// point at different data.
        /// </summary>
        public static readonly string PAYMENT_INOUT_TABLENAME = "parking_entries";
        public static readonly string PAYMENT_NESTED_TABLENAME = "parking_entries";
        public static readonly string PAYMENT_BILL_TABLENAME = "user_season_pass";

        public static readonly string PAYMENT_INOUT_AUDIENCETYPE = "PaymentMobileEntries";
        public static readonly string PAYMENT_NESTED_AUDIENCETYPE = "PaymentMobileEntries";
        /// <summary>
        /// Each column field is one string that holds two column names joined by a comma, not a
        /// collection of names.
        /// </summary>
        public static readonly string PAYMENT_INOUT_TABLECOLUMN = "TxnStatus,PaymentMethod";
        public static readonly string PAYMENT_NESTED_TABLECOLUMN = "TxnStatus,PaymentMethod";
        public static readonly string PAYMENT_BILL_TABLECOLUMN = "RenewTxnStatus, RenewPaymentMethod";
        public static readonly string PAYMENT_BILL_AUDIENCETYPE = "PaymentMobileSeasonPass";

        /// <summary>
        /// The lookaheads are tried from the start of the text, so the whole string must be at
        /// least six characters and contain a digit, a lowercase letter and an uppercase letter.
        /// For example, "Abc123" passes, while "abc123" fails because it has no capital letter.
        /// Because '.' does not match a newline, input with a line break does not match.
        /// </summary>
        public static readonly Regex PasswordRegex = new Regex(@"^.*(?=.{6,})(?=.*\d)(?=.*[a-z])(?=.*[A-Z]).*$");
        /// <summary>
        /// Both sides of the @ are built from word characters joined by single separators. For
        /// example, "a.b@c-d.com" is read as "a" then ".b", the @, then "c" and "-d", then the
        /// final ".com". A separator at the start or end, or two separators in a row, fails the
        /// match.
        /// </summary>
        public static readonly Regex EmailRegex = new Regex(@"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");
        /// <summary>
        /// The pattern has no ^ or $ anchors, so IsMatch finds a link anywhere in longer text, and
        /// Match can be used to pull that link out. Each alternative requires a dot followed by at
        /// least two characters that are not whitespace.
        /// </summary>
        public static readonly Regex UrlRegex = new Regex(@"(https?:\/\/(?:www\.|(?!www))[a-zA-Z0-9][a-zA-Z0-9-]+[a-zA-Z0-9]\.[^\s]{2,}|www\.[a-zA-Z0-9][a-zA-Z0-9-]+[a-zA-Z0-9]\.[^\s]{2,}|https?:\/\/(?:www\.|(?!www))[a-zA-Z0-9]+\.[^\s]{2,}|www\.[a-zA-Z0-9]+\.[^\s]{2,})");
        /// <summary>
        /// The three patterns below use '*' between the anchors, so they accept an empty string as
        /// well as any run of the allowed characters. A required field needs its own empty check.
        /// </summary>
        public static readonly Regex AlphanumericRegex = new Regex(@"^[a-zA-Z0-9]*$");
        /// <summary>
        /// Only the ASCII digits 0 to 9 match, so signs, decimal points and spaces are rejected.
        /// </summary>
        public static readonly Regex NumericRegex = new Regex(@"^[0-9]*$");
        /// <summary>
        /// The hyphen is placed last in the character class, so it is read as a literal dash rather
        /// than as a range.
        /// </summary>
        public static readonly Regex AlphanumericDashRegex = new Regex(@"^[a-zA-Z0-9-]*$");

        /// <summary>
        /// The message names below identify app events such as login done, map loaded, sleep,
        /// resume and profile changes. The sender and every subscriber must use the same field, or
        /// the message is never delivered.
        /// </summary>
        public static readonly string APP_DONELOGIN_MSG = "APP_DONE_LOGIN";
        public static readonly string APP_DONELOADMAP_MSG = "APP_DONE_LOADMAP";
        public static readonly string APP_SLEEP_MSG = "APP_SLEEP";
        public static readonly string APP_RESUME_MSG = "APP_RESUMED";
        public static readonly string APP_USERNAMECHANGED_MSG = "APP_USERNAMECHANGED";
        public static readonly string APP_USERPHOTOCHANGED_MSG = "APP_USERPHOTOCHANGED";

        /// <summary>
        /// These two are identifiers used for iOS-specific exchanges, one when the email app is
        /// opened and one as a sender for system info.
        /// </summary>
        public static readonly string APP_EMAILAPPOPEND_IOS = "APP_EMAILAPPOPEN_IOS";
        public static readonly string APP_SYSINFOIOS_SENDER = "SYSINFO_IOS";

        /// <summary>
        /// The notification names tell which screen a notification should open: an application
        /// detail here and a bill below.
        /// </summary>
        public static readonly string APP_NOTIFICATION_APPLICATIONDETAIL = "NOTIFICATION_SHOW_APPLICATIONDETAIL";

        public static readonly string APP_NOTIFICATION_BILL = "NOTIFICATION_SHOW_BILL";

        /// <summary>
        /// The offline and online completion messages are separate, so a listener that must react
        /// to both payment kinds has to subscribe to each one.
        /// </summary>
        public static readonly string APP_BILL_OFFLINE_PAYMENT_COMPLETE = "APP_BILL_OFFLINE_PAYMENT_COMPLETE";
        public static readonly string APP_BILL_ONLINE_PAYMENT_COMPLETE = "APP_BILL_ONLINE_PAYMENT_COMPLETE";

        public static readonly string APP_UPDATE_MY_PASS_COMPLETE = "APP_UPDATE_MY_PASS_COMPLETE";

        /// <summary>
        /// Both are plain names with no extension or path, so callers add those when they build a
        /// file location.
        /// </summary>
        public static readonly string PROFILE_IMG = "userphoto";
        public static readonly string ATTACHMENT_FOLDER = "parkingattachment";

    }

    /// <summary>
    /// Has only an empty public constructor and no members, so an instance carries no data or
    /// behavior.
    /// </summary>
    public class HeaderButtonType
    {
        public HeaderButtonType()
        {
        }
    }
    /// <summary>
    /// Maps UI roles to image resource names that the platform image loader resolves. Most names
    /// include ".png", but the Bg_ entries and a few others are bare names. A rename here has to
    /// match the resource file exactly, including case, or the image does not show.
    /// </summary>
    public static class ImageExt
    {
        public static readonly string Icon_Gray_VelbebexLogo = "velbebex_ic_logo.png";
        public static readonly string Icon_Grey_Noresult = "icn_noresultfound.png";
        public static readonly string Icon_Attachment = "icn_attachment.png";
        public static readonly string Icon_Download = "icn_download.png";
        public static readonly string Icon_Edit = "icn_edit.png";
        public static readonly string Icon_Edit_White = "icn_edit_white.png";
        public static readonly string Icon_Cancel_Gray = "icn_cancel_grey.png";
        public static readonly string Icon_Green_Tick = "icon_green_tick.png";
        public static readonly string Icon_White_Tick = "icn_white_tick.png";
        public static readonly string Icon_Grey_ArrowLeft = "icon_grey_arrowleft.png";
        public static readonly string Icon_Grey_ArrowRight = "icon_grey_arrowright.png";
        public static readonly string Icon_Grey_Dropdown = "ap_dropdown.png";
        public static readonly string Icon_Red_Close = "icon_red_close.png";
        public static readonly string Icon_Gray_Close = "icn_cancel_gray.png";
        public static readonly string Icon_Grey_Add = "icn_add_gray.png";
        public static readonly string Icon_Select = "icn_select.png";
        public static readonly string Icon_Deselect = "icn_deselect.png";
        public static readonly string Icon_Checkbox_Deselect = "icn_checkbox_gray.png";
        public static readonly string Icon_Checkbox_Selected = "icn_checkbox_green.png";
        public static readonly string Icon_Grey_ArwDown = "icn_org_down.png";
        public static readonly string Icon_Grey_ArwLeft = "icn_org_left.png";
        public static readonly string Icon_Grey_ArwUp = "icn_org_up.png";
        public static readonly string Icon_Grey_ArwRight = "icn_org_right.png";
        public static readonly string Icon_In = "icn_in.png";
        public static readonly string Icon_Out = "icn_out.png";
        public static readonly string Icon_Block_View = "ic_block_view.png";
        public static readonly string Icon_White_ArwUp = "icn_arrow_up.png";
        public static readonly string Icon_White_ArwDown = "icn_arrow_down.png";
        public static readonly string Icon_Alert = "icn_msg_alert.png";
        public static readonly string Icon_Profile_Camera = "icon_profile_camera.png";
        public static readonly string Icon_No_Img = "icn_no_image.png";
        public static readonly string Icon_Green_Lock = "img_lock_green.png";
        public static readonly string Icon_Gray_Lock = "img_lock_gray.png";
        public static readonly string Icon_Red_Lock = "img_lock_red.png";
        public static readonly string Icon_Arrow_Right = "icon_arrow_right.png";
        public static readonly string Icon_Arrow_Left = "icon_arrow_left.png";
        public static readonly string Icon_Machine = "icn_machine.png";
        public static readonly string Icon_Human = "icn_human.png";
        public static readonly string Img_Profile_Default = "img_profile_default.png";

        /// <summary>
        /// The password and user icons below are drawn as decorations on the login input fields.
        /// </summary>
        public static readonly string Icon_Grey_Password = "icn_password.png";
        public static readonly string Icon_Grey_User = "icn_username.png";

        public static readonly string Icon_Login_Option = "icon_login_option.png";
        public static readonly string Icon_White_Expand = "icon_white_expand.png";
        public static readonly string Icon_White_Collapse = "icon_white_collapse.png";
        /// <summary>
        /// The grey expand and collapse icons are the only entries here with capital letters in
        /// their file names. File systems that care about case need that exact spelling.
        /// </summary>
        public static readonly string Icon_Grey_Expand = "icn_arrowDown.png";
        public static readonly string Icon_Grey_Collapse = "icn_arrowUP.png";

        public static readonly string Icon_YesNo = "icn_msg_yesno.png";
        public static readonly string Icon_Success = "icn_msg_success.png";

        /// <summary>
        /// The header icons are used on the page title bar. Icon_Header_Tick names the same file as
        /// Icon_White_Tick above, so replacing that image changes both.
        /// </summary>
        public static readonly string Icon_Header_Menu = "icon_white_menu.png";
        public static readonly string Icon_Header_Close = "ap_cancel.png";
        public static readonly string Icon_Header_Back = "ap_back.png";
        public static readonly string Icon_Header_Search = "ap_search.png";
        public static readonly string Icon_Header_Add = "ap_add.png";
        public static readonly string Icon_Header_Post = "ap_post.png";
        public static readonly string Icon_Header_Tick = "icn_white_tick.png";
        public static readonly string Icon_Header_Filter = "parking_filter.png";
        public static readonly string Icon_Header_List = "icn_list_white.png";
        public static readonly string Icon_Header_Map = "icn_map_white.png";
        public static readonly string Icon_Header_Barrier = "icn_white_barrier.png";
        public static readonly string Icon_Header_Gray_Back = "icn_back_gray.png";

        /// <summary>
        /// The grey set below and the orange set further down use the same six names (more, home,
        /// history, scan, pass, receipt), so each grey icon has a matching orange one.
        /// </summary>
        public static readonly string Icon_Grey_More = "gray_more.png";
        public static readonly string Icon_Grey_Home = "gray_home.png";
        public static readonly string Icon_Grey_History = "gray_history.png";
        public static readonly string Icon_Grey_Scan = "gray_scan.png";
        public static readonly string Icon_Grey_SeasonPass = "gray_pass.png";
        public static readonly string Icon_Grey_Receipt = "gray_receipt.png";

        public static readonly string Icon_Map_Location = "icon_map_location.png";

        /// <summary>
        /// Each access or network image is paired with a background name that carries no extension,
        /// such as bg_location with the location icon.
        /// </summary>
        public static readonly string Icon_Location_Access = "icon_location_access.png";
        public static readonly string Bg_Location = "bg_location";
        public static readonly string Icon_Bluetooth_Access = "icon_bluetooth_access.png";
        public static readonly string Bg_Bluetooth = "bg_bluetooth";
        public static readonly string Icon_Network_Wifi = "img_network_wifi.png";
        public static readonly string Bg_Network = "bg_network";
        public static readonly string Img_Search_Receipt = "img_searchreceipt.png";
        public static readonly string Img_White_Car_Plate = "icn_white_carplate.png";
        public static readonly string Img_White_Payment_Card = "icn_white_paymentcard.png";
        public static readonly string Img_White_Receipt_Num = "icn_white_receiptno.png";

        public static readonly string Bg_Landing = "fenlalor_bg_landing";
        public static readonly string Bg_Login = "";
        public static readonly string Icon_Page_Setting = "fenlalor_db_settings.png";
        public static readonly string Icon_Page_FAQ = "fenlalor_db_faq.png";
        public static readonly string Icon_Page_Bill = "fenlalor_db_bills.png";
        public static readonly string Icon_Page_Penalty = "fenlalor_icn_penalty.png";
        public static readonly string Icon_Page_Contact_Office = "fenlalor_db_contactoffice.png";

        /// <summary>
        /// The payment images come in normal and tapped pairs, so the tapped state can swap one
        /// file for the other.
        /// </summary>
        public static readonly string Img_Online_Payment = "fenlalor_icn_online_payment.png";
        public static readonly string Img_Online_Payment_Tapped = "fenlalor_icn_online_payment_tapped.png";
        public static readonly string Img_Offline_Payment = "fenlalor_icn_offline_payment";
        public static readonly string Img_Offline_Payment_Tapped = "fenlalor_icn_offline_payment_tapped.png";

        public static readonly string Icon_Orange_Add = "fenlalor_icn_add_orange.png";
        public static readonly string Icon_Delete_Orange = "fenlalor_icn_delete.png";
        public static readonly string Img_RegParkingAccess = "icn_regparkaccess.png";

        public static readonly string Icon_Setting_Email = "fenlalor_icon_setting_email.png";
        public static readonly string Icon_Setting_Website = "fenlalor_icon_setting_website.png";

        public static readonly string Img_Login_Header = "fenlalor_img_login_header.png";

        public static readonly string Img_Ticket = "fenlalor_icn_ticket.png";
        public static readonly string Img_SeasonPass = "fenlalor_icn_seasonpass.png";

        public static readonly string Img_Contact_Orange = "fenlalor_icon_contact.png";
        public static readonly string Img_Contact_Framed = "fenlalor_icon_contact_framed.png";

        public static readonly string Icon_Round_Check = "fenlalor_img_forgotpassword_check.png";
        public static readonly string Icon_Round_Code = "fenlalor_img_forgotpassword_code.png";

        /// <summary>
        /// Notification buttons have a read and an unread image in two color variants. The normal
        /// button uses the orange pair and the inverted one uses the white pair.
        /// </summary>
        public static readonly string Icon_NormalNotBtn_Read = "fenlalor_icon_notification_orange_off.png";
        public static readonly string Icon_NormalNotBtn_Unread = "fenlalor_icon_notification_orange.png";

        public static readonly string Icon_InvertNotBtn_Read = "fenlalor_icon_notification_white_off.png";
        public static readonly string Icon_InvertNotBtn_Unread = "fenlalor_icon_notification_white.png";

        public static readonly string Icon_Orange_More = "fenlalor_orange_more.png";
        public static readonly string Icon_Orange_Home = "fenlalor_orange_home.png";
        public static readonly string Icon_Orange_History = "fenlalor_orange_history.png";
        public static readonly string Icon_Orange_Scan = "fenlalor_orange_scan.png";
        public static readonly string Icon_Orange_SeasonPass = "fenlalor_orange_pass.png";
        public static readonly string Icon_Orange_Receipt = "fenlalor_orange_receipt.png";

        /// <summary>
        /// The invoice icons cover the states download, request, submitted, invalid and cancelled,
        /// plus a general info icon that has no app prefix.
        /// </summary>
        public static readonly string Icon_DownloadInv = "fenlalor_icn_downloadinv.png";
        public static readonly string Icon_RequestInv = "fenlalor_icn_requestinv.png";
        public static readonly string Icon_SubmittedInv = "fenlalor_icn_submittedinv.png";
        public static readonly string Icon_Info = "icn_info.png";
        public static readonly string Icon_InvalidInv = "fenlalor_icn_invalidinv.png";
        public static readonly string Icon_CancelledInv = "fenlalor_icn_cancelinv.png";

        /// <summary>
        /// These orange images share their subjects (car plate, payment card, receipt number) with
        /// the white Img_ entries above, so each white one has a highlighted match.
        /// </summary>
        public static readonly string Img_Highlighted_Car_Plate = "fenlalor_icn_orange_carplate.png";
        public static readonly string Img_Highlighted_Payment_Card = "fenlalor_icn_orange_paymentcard.png";
        public static readonly string Img_Highlighted_Receipt_Num = "fenlalor_icn_orange_receiptno.png";

        public static readonly string Img_Orange_Pay = "fenlalor_icn_pay.png";
    }

    /// <summary>
    /// Keeps three parallel lists keyed by the same prefix: a culture-style code, a display name
    /// and a human-translation coding name. Adding a language means adding all three entries under
    /// the same prefix so that lookups stay aligned.
    /// </summary>
    public static class LanguageConstant
    {
        public static readonly string appName = "FENLALOR";
        //Use machine Translation Language Code
        public static readonly string arabic_code = "ar-ae";
        /// <summary>
        /// Each code has the form language-region in lowercase, for example "en-gb".
        /// </summary>
        public static readonly string english_code = "en-gb";
        public static readonly string bulgarian_code = "bg-bg";
        public static readonly string bengali_code = "bn-bd";
        public static readonly string german_code = "de-de";
        public static readonly string spanish_code = "es-es";
        public static readonly string french_code = "fr-fr";
        public static readonly string hindi_code = "hi-in";
        public static readonly string indonesian_code = "id-id";
        public static readonly string italian_code = "it-it";
        public static readonly string japanese_code = "ja-jp";
        public static readonly string korean_code = "ko-kr";
        public static readonly string kurmanji_code = "ar-iq";
        public static readonly string nepali_code = "ne-np";
        public static readonly string malay_code = "ms-my";
        public static readonly string dutch_code = "nl-nl";
        public static readonly string persian_code = "fa-ir";
        public static readonly string portuguese_code = "pt-pt";
        public static readonly string russian_code = "ru-ru";
        public static readonly string thai_code = "th-th";
        public static readonly string turkish_code = "tr-tr";
        public static readonly string vietnamese_code = "vi-vn";
        public static readonly string simChinese_code = "zh-cn";
        public static readonly string traChinese_code = "zh-tw";

        /// <summary>
        /// These two labels name the translation kinds, and the entries after them are the display
        /// names shown for each language.
        /// </summary>
        public static readonly string humanTranslation = "Human Translation";
        public static readonly string machineTranslation = "Machine Translation";
        public static readonly string arabic = "Arabic";
        public static readonly string english = "English";
        public static readonly string bulgarian = "Bulgarian";
        public static readonly string bengali = "Bengali";
        public static readonly string german = "German";
        public static readonly string spanish = "Spanish";
        public static readonly string french = "French";
        public static readonly string hindi = "Hindi";
        public static readonly string indonesian = "Indonesian";
        public static readonly string italian = "Italian";
        public static readonly string japanese = "Japanese";
        public static readonly string korean = "Korean";
        public static readonly string kurmanji = "Kurdish (Kurmanji)";
        public static readonly string nepali = "Nepali";
        public static readonly string malay = "Malay";
        public static readonly string dutch = "Dutch";
        public static readonly string persian = "Persian";
        public static readonly string portuguese = "Portuguese";
        public static readonly string russian = "Russian";
        public static readonly string thai = "Thai";
        public static readonly string turkish = "Turkish";
        public static readonly string vietnamese = "Vietnamese";
        public static readonly string simChinese = "Chinese (Simplified)";
        public static readonly string traChinese = "Chinese (Traditional)";

        //Use Human Translation Language Coding
        public static readonly string arabic_coding = "Arabic";
        /// <summary>
        /// Coding names are not always the same as display names. For example, spanish uses "Spain"
        /// here but "Spanish" for display, and simChinese uses "SimplifiedChinese" but "Chinese
        /// (Simplified)" for display. Code that matches a language must compare against the right
        /// list.
        /// </summary>
        public static readonly string english_coding = "English";
        public static readonly string bulgarian_coding = "Bulgarian";
        public static readonly string bengali_coding = "Bengali";
        public static readonly string german_coding = "German";
        public static readonly string spanish_coding = "Spain";
        public static readonly string french_coding = "French";
        public static readonly string hindi_coding = "Hindi";
        public static readonly string indonesian_coding = "Indonesian";
        public static readonly string italian_coding = "Italian";
        public static readonly string japanese_coding = "Japanese";
        public static readonly string korean_coding = "Korean";
        public static readonly string kurmanji_coding = "Kurdish (Kurmanji)";
        public static readonly string nepali_coding = "Nepali";
        public static readonly string malay_coding = "Malay";
        public static readonly string dutch_coding = "Dutch";
        public static readonly string persian_coding = "Persian";
        public static readonly string portuguese_coding = "Portuguese";
        public static readonly string russian_coding = "Russian";
        public static readonly string thai_coding = "Thai";
        public static readonly string turkish_coding = "Turkish";
        public static readonly string vietnamese_coding = "Vietnamese";
        public static readonly string simChinese_coding = "SimplifiedChinese";
        public static readonly string traChinese_coding = "TraditionalChinese";

    }

    /// <summary>
    /// Defines a fixed ladder of font sizes as doubles, which is the type Xamarin.Forms uses for
    /// FontSize. Because they are const, their values are copied into callers when those callers
    /// are compiled.
    /// </summary>
    public class RuntimeConstant
    {
        /// <summary>
        /// The sizes rise from 10 at the smallest to 22 for headers. Most steps are one point, and
        /// the gaps widen near the top (15 to 17, 17 to 20, 20 to 22).
        /// </summary>
        public const double NanoTextSize = 10;
        public const double MicroTextSize = 11;
        public const double SmallerTextSize = 12;
        public const double SmallTextSize = 13;
        public const double MediumSmallTextSize = 14;
        public const double MediumTextSize = 15;
        public const double LargeTextSize = 17;
        public const double LargerTextSize = 20;
        public const double HeaderTextSize = 22;
    }
}
