/*
 * The user's chosen language. English comes from the app's own resources; any other language's
 * texts are downloaded from the server's language folder as { languageCode, version,
 * data: [{ textkey, description }] } and kept in Preferences, so ResourceLoader finds them here
 * before it falls back to the resources. A held language is fetched again when the version in the
 * server's version-control file (SettingInfo.languageVersion) differs. The widget's texts are
 * copied to the Preferences keys the Android widget reads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using EvmeZa.Constant;
using EvmeZa.General;

namespace EvmeZa.SystemService
{
    public static class LanguageHelper
    {
        const string HeldLanguageKey = "LANGUAGE_TEXTS";

        static readonly string[] widgetKeys =
        {
            "unlocking", "msg_widget_login_required", "msg_turnon_bluetooth", "bluetooth_permission_desc",
            "msg_empty_seasonpass", "msg_widget_wrong_parkinglot", "msg_setup_unlock_widget",
            "msg_unlock_failed", "msg_unlocked_successful", "season_pass_inactive", "msg_empty_gate"
        };

        static readonly string[,] languages =
        {
            { LanguageConstant.english_code, LanguageConstant.english },
            { LanguageConstant.arabic_code, LanguageConstant.arabic },
            { LanguageConstant.bulgarian_code, LanguageConstant.bulgarian },
            { LanguageConstant.bengali_code, LanguageConstant.bengali },
            { LanguageConstant.german_code, LanguageConstant.german },
            { LanguageConstant.spanish_code, LanguageConstant.spanish },
            { LanguageConstant.french_code, LanguageConstant.french },
            { LanguageConstant.hindi_code, LanguageConstant.hindi },
            { LanguageConstant.indonesian_code, LanguageConstant.indonesian },
            { LanguageConstant.italian_code, LanguageConstant.italian },
            { LanguageConstant.japanese_code, LanguageConstant.japanese },
            { LanguageConstant.korean_code, LanguageConstant.korean },
            { LanguageConstant.kurmanji_code, LanguageConstant.kurmanji },
            { LanguageConstant.nepali_code, LanguageConstant.nepali },
            { LanguageConstant.malay_code, LanguageConstant.malay },
            { LanguageConstant.dutch_code, LanguageConstant.dutch },
            { LanguageConstant.persian_code, LanguageConstant.persian },
            { LanguageConstant.portuguese_code, LanguageConstant.portuguese },
            { LanguageConstant.russian_code, LanguageConstant.russian },
            { LanguageConstant.thai_code, LanguageConstant.thai },
            { LanguageConstant.turkish_code, LanguageConstant.turkish },
            { LanguageConstant.vietnamese_code, LanguageConstant.vietnamese },
            { LanguageConstant.simChinese_code, LanguageConstant.simChinese },
            { LanguageConstant.traChinese_code, LanguageConstant.traChinese }
        };

        static string heldCode;
        static string heldVersion;
        static Dictionary<string, string> heldTexts;

        /// <summary>
        /// The downloaded text for the key in the user's language, or null (English, nothing
        /// downloaded, or a key the download lacks).
        /// </summary>
        public static string GetString(string key)
        {
            var texts = heldTexts;
            if (texts == null || !string.Equals(heldCode, SettingInfo.Language, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return texts.TryGetValue(key, out string text) ? text : null;
        }

        /// <summary>
        /// Brings the texts in line with SettingInfo.Language, then tells every bound text to read
        /// itself again.
        /// </summary>
        public static async void UpdateLanguage()
        {
            string code = SettingInfo.Language;

            if (string.Equals(code, LanguageConstant.english_code, StringComparison.OrdinalIgnoreCase))
            {
                heldTexts = null;
                Preferences.Remove(HeldLanguageKey);
            }
            else
            {
                if (heldTexts == null)
                {
                    Hold(Preferences.Get(HeldLanguageKey, null));
                }

                bool isCurrent = string.Equals(heldCode, code, StringComparison.OrdinalIgnoreCase)
                    && (SettingInfo.languageVersion == null || heldVersion == SettingInfo.languageVersion);
                if (!isCurrent)
                {
                    string json = await TTHttp.Instance.GETRAW(TTHttp.LANGUAGE_FOLDER + code + ".json", false);
                    if (Hold(json))
                    {
                        Preferences.Set(HeldLanguageKey, json);
                    }
                }
            }

            foreach (string key in widgetKeys)
            {
                Preferences.Set(key, GetString(key));
            }

            CultureInfo culture;
            try
            {
                culture = new CultureInfo(code);
            }
            catch (CultureNotFoundException)
            {
                culture = CultureInfo.InvariantCulture;
            }
            ResourceLoader.Instance.SetCultureInfo(culture);
            ResourceLoader.AllCapsInstance.SetCultureInfo(culture);
        }

        public static string getLanguageCode(string languageName)
        {
            for (int i = 0; i < languages.GetLength(0); i++)
            {
                if (languages[i, 1] == languageName)
                {
                    return languages[i, 0];
                }
            }
            return LanguageConstant.english_code;
        }

        public static string getLanguageName(this string languageCode)
        {
            for (int i = 0; i < languages.GetLength(0); i++)
            {
                if (string.Equals(languages[i, 0], languageCode, StringComparison.OrdinalIgnoreCase))
                {
                    return languages[i, 1];
                }
            }
            return LanguageConstant.english;
        }

        /// <summary>
        /// Takes a downloaded language file; anything else (an error page, nothing) is refused and
        /// what was held stays.
        /// </summary>
        static bool Hold(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return false;
            }

            try
            {
                var file = JObject.Parse(json);
                var data = file["data"] as JArray;
                if (data == null || file["languageCode"] == null)
                {
                    return false;
                }

                heldTexts = data.Where(t => t["textkey"] != null)
                    .GroupBy(t => (string)t["textkey"])
                    .ToDictionary(g => g.Key, g => (string)g.First()["description"]);
                heldCode = (string)file["languageCode"];
                heldVersion = (string)file["version"];
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }
    }
}
