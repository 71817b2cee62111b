/*
 * Formats date and time strings for display by the user's date-order setting, clock setting and
 * language, and converts between those display strings, the API's "yyyy-MM-dd HH:mm:ss" form, Unix
 * seconds and UTC. Nearly every display method first rebuilds the shared static culture ci through
 * updateCalendarInfo. It then parses its input with Convert.ToDateTime, formats it with ci, and
 * returns the input unchanged if anything throws. getDisplayDate builds on getDov, which labels
 * today and yesterday against SettingInfo.currentDateTime and otherwise falls back to getFullDate,
 * then appends getFullTime. GetServerTime asks the server for its UTC clock, and the remaining
 * helpers are plain conversions.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.SystemService;
using Xamarin.Forms;

namespace EvmeZa.General
{
    public class TTDateTime
    {
        /// <summary>
        /// The 12-hour patterns use "tt", so the AM/PM text comes from ci, which updateCalendarInfo
        /// may fill with resource strings.
        /// </summary>
        public readonly static string timeFormatInwithSecond12 = "h:mm:ss tt";
        public readonly static string timeFormatInwithSecond24 = "HH:mm:ss";
        public readonly static string timeFormatIn12 = "h:mm tt";
        public readonly static string timeFormatIn24 = "HH:mm";
        /// <summary>
        /// The suffix is not the setting value: getDateFormat maps setting 1 to suffix 0 (month
        /// first), setting 0 to suffix 1 (day first) and any other setting to suffix 2 (year
        /// first).
        /// </summary>
        public readonly static string dateFormat_digitShort0 = "MM/dd/yyyy";
        public readonly static string dateFormat_digitShort1 = "dd/MM/yyyy";
        public readonly static string dateFormat_digitShort2 = "yyyy/MM/dd";

        /// <summary>
        /// The same three orders as above, each prefixed with the culture's abbreviated day name.
        /// </summary>
        public readonly static string dateFormat_digitShortwithDov0 = "ddd, MM/dd/yyyy";
        public readonly static string dateFormat_digitShortwithDov1 = "ddd, dd/MM/yyyy";
        public readonly static string dateFormat_digitShortwithDov2 = "ddd, yyyy/MM/dd";

        /// <summary>
        /// Long variants; suffixes 1 and 2 spell the month out, since five M letters print the full
        /// month name just as four do.
        /// </summary>
        public readonly static string dateFormatwithDov_digit0 = "ddd, MM/dd/yyyy";
        public readonly static string dateFormatwithDov_digit1 = "ddd, dd MMMMM, yyyy";
        public readonly static string dateFormatwithDov_digit2 = "ddd, yyyy, MMMMM dd";

        public readonly static string dayShort = "ddd"; //Mon,Tue,Wed
        public readonly static string monthFull = "MMMMM";

        /// <summary>
        /// Fixed year-first date for calendar use; only the time part follows the 12/24-hour
        /// choice.
        /// </summary>
        public readonly static string calendarDateFormat = "yyyy/MM/dd";
        public readonly static string calendarTimeFormat12 = "h:mm tt";
        public readonly static string calendarTimeFormat24 = "HH:mm";

        /// <summary>
        /// API forms, matching what ConvertToAPIDateStr and ConvertToAPIStr produce.
        /// </summary>
        public readonly static string dateFormat = "yyyy-MM-dd";
        public readonly static string dateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Culture used for all display formatting; it is shared and overwritten by almost every
        /// method before use, so it reflects the language setting as of the latest call.
        /// </summary>
        public static CultureInfo ci;
        private static TTDateTime instance;
        /// <summary>
        /// Lazily created single instance; creating it is what first fills ci.
        /// </summary>
        public static TTDateTime Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TTDateTime();
                }
                return instance;
            }
        }

        private TTDateTime()
        {
            ci = updateCalendarInfo();
        }


        /// <summary>
        /// Convert.ToDateTime parses by the current thread culture, then the caller's pattern is
        /// rendered with ci; any parse or format failure returns the input string as it came.
        /// </summary>
        public static string getFormattedDateTime(string dateTime, string format)
        {
            try
            {
                ci = updateCalendarInfo();
                var convertedDatetime = Convert.ToDateTime(dateTime);
                return convertedDatetime.ToString(format, ci);
            }
            catch (Exception ex)
            {
                return dateTime;
            }
        }

        /// <summary>
        /// Maps the stored hour setting to the TimeFormat code: only 24 gives 1 (24-hour), while
        /// null, 12 or any other value gives 0 (12-hour).
        /// </summary>
        public static int getTimeFormatSetting(int? hour)
        {
            if (!hour.HasValue)
            {
                return 0;
            }
            else
            {
                if (hour.Equals(24))
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Maps a date-order code to the DateFormat setting, ignoring case: "mdy" gives 1, "ymd"
        /// gives 2, and anything else, including null, gives 0 (day first).
        /// </summary>
        public static int getDateFormatSetting(string dateFormat)
        {
            if (string.Equals(dateFormat, "mdy", StringComparison.CurrentCultureIgnoreCase))
            {
                return 1;
            }
            else if (string.Equals(dateFormat, "ymd", StringComparison.CurrentCultureIgnoreCase))
            {
                return 2;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Patterns come from resource keys rather than the constants, so each language can supply
        /// its own; the mapping matches getDateFormat, with setting 1 using key suffix 0, setting 0
        /// suffix 1 and any other setting suffix 2. dov picks the keys that include the day of the
        /// week, and failure returns the input.
        /// </summary>
        public static string getFullDate(string datetime, bool dov)
        {
            string output = datetime;

            int format = SettingInfo.DateFormat;

            try
            {
                if (dov)
                {
                    if (format.Equals(1))
                    {
                        ci = updateCalendarInfo();
                        output = Convert.ToDateTime(datetime).ToString(ResourceLoader.Instance.GetString("dateFormatwithDov0"), ci);
                    }
                    else if (format.Equals(0))
                    {
                        ci = updateCalendarInfo();
                        output = Convert.ToDateTime(datetime).ToString(ResourceLoader.Instance.GetString("dateFormatwithDov1"), ci);
                    }
                    else
                    {
                        ci = updateCalendarInfo();
                        output = Convert.ToDateTime(datetime).ToString(ResourceLoader.Instance.GetString("dateFormatwithDov2"), ci);
                    }
                }
                else
                {
                    if (format.Equals(1))
                    {
                        ci = updateCalendarInfo();
                        output = Convert.ToDateTime(datetime).ToString(ResourceLoader.Instance.GetString("dateFormat0"), ci);
                    }
                    else if (format.Equals(0))
                    {
                        ci = updateCalendarInfo();
                        output = Convert.ToDateTime(datetime).ToString(ResourceLoader.Instance.GetString("dateFormat1"), ci);
                    }
                    else
                    {
                        ci = updateCalendarInfo();
                        output = Convert.ToDateTime(datetime).ToString(ResourceLoader.Instance.GetString("dateFormat2"), ci);
                    }
                }
                return output;
            }
            catch (Exception ex)
            {
                return output;
            }
        }

        /// <summary>
        /// Joins the day label from getDov with the time, without seconds, from getFullTime; a
        /// comma follows only the today or yesterday word, while a full date is followed by a plain
        /// space.
        /// </summary>
        public static string getDisplayDate(string dateStr, bool hasDay = false)
        {
            try
            {
                var convertedDatetime = Convert.ToDateTime(dateStr);
                // Repeats getDov's today/yesterday test only to choose the separator; it must use
                // the same reference, SettingInfo.currentDateTime, or separator and label would
                // disagree.
                if (convertedDatetime.Date.Equals(SettingInfo.currentDateTime.Date) ||
                    convertedDatetime.Date.Equals(SettingInfo.currentDateTime.Date.AddDays(-1)))
                {
                    return getDov(dateStr, hasDay) + ", " + getFullTime(dateStr, false);
                }
                else
                {
                    return getDov(dateStr, hasDay) + " " + getFullTime(dateStr, false);
                }
            }
            catch
            {
                return dateStr;
            }
        }

        /// <summary>
        /// Returns the localized word for today or yesterday relative to
        /// SettingInfo.currentDateTime, not the device clock; any other day gets the full date from
        /// getFullDate, with the day name when hasDay is set.
        /// </summary>
        public static string getDov(string datetime, bool hasDay = false)
        {
            string output = datetime;

            try
            {
                ci = updateCalendarInfo();
                output = Convert.ToDateTime(datetime).ToString(dayShort, ci);

                DateTime convertedDatetime = Convert.ToDateTime(datetime);

                if (convertedDatetime.Date.Equals(SettingInfo.currentDateTime.Date))
                {
                    output = ResourceLoader.Instance.GetString("today");
                }
                else if (convertedDatetime.Date.Equals(SettingInfo.currentDateTime.Date.AddDays(-1)))
                {
                    output = ResourceLoader.Instance.GetString("yesterday");
                }
                else
                {
                    output = getFullDate(datetime, hasDay);
                }
                return output;
            }
            catch (Exception ex)
            {
                return output;
            }
        }

        //0 = Sunday; 1 = Monday; etc
        public static int getDateOfWeek(DateTime? dt = null)
        {
            // Uses the device's local clock when dt is null; the numbers follow Sunday = 0 through
            // Saturday = 6.
            var now = dt ?? DateTime.Now;
            switch (now.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    return 1;
                case DayOfWeek.Friday:
                    return 5;
                case DayOfWeek.Saturday:
                    return 6;
                case DayOfWeek.Sunday:
                    return 0;
                case DayOfWeek.Thursday:
                    return 4;
                case DayOfWeek.Tuesday:
                    return 2;
                case DayOfWeek.Wednesday:
                    return 3;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Inverse of getDateOfWeek: gives the localized day name with commas stripped; values
        /// outside 0 to 6 fall back to Sunday.
        /// </summary>
        public static string getDateOfWeekStr(int dateInt)
        {
            switch (dateInt)
            {
                case 1:
                    return ResourceLoader.Instance.GetString("monday").Replace(",", "");
                case 5:
                    return ResourceLoader.Instance.GetString("friday").Replace(",", "");
                case 6:
                    return ResourceLoader.Instance.GetString("saturday").Replace(",", "");
                case 0:
                    return ResourceLoader.Instance.GetString("sunday").Replace(",", "");
                case 4:
                    return ResourceLoader.Instance.GetString("thursday").Replace(",", "");
                case 2:
                    return ResourceLoader.Instance.GetString("tuesday").Replace(",", "");
                case 3:
                    return ResourceLoader.Instance.GetString("wednesday").Replace(",", "");
                default:
                    return ResourceLoader.Instance.GetString("sunday").Replace(",", "");
            }
        }

        /// <summary>
        /// Full month name through ci, which for the special languages holds resource strings;
        /// failure returns the input.
        /// </summary>
        public static string getMonth(string datetime)
        {
            string output = datetime;
            try
            {
                ci = updateCalendarInfo();
                output = Convert.ToDateTime(datetime).ToString(monthFull, ci);
                return output;
            }
            catch (Exception ex)
            {
                return output;
            }
        }

        /// <summary>
        /// TimeFormat 0 selects the 12-hour patterns and any other value 24-hour; second adds
        /// seconds. Example: 15:07:09 gives "3:07:09" plus ci's PM designator in 12-hour mode and
        /// "15:07:09" in 24-hour mode.
        /// </summary>
        public static string getFullTime(string datetime, bool second)
        {
            string output = datetime;

            int format = SettingInfo.TimeFormat;
            try
            {
                if (second)
                {
                    if (format.Equals(0)) //0 is 12 hr
                    {
                        ci = updateCalendarInfo();
                        output = Convert.ToDateTime(datetime).ToString(timeFormatInwithSecond12, ci);
                    }
                    else
                    {
                        ci = updateCalendarInfo();
                        output = Convert.ToDateTime(datetime).ToString(timeFormatInwithSecond24, ci);
                    }
                }
                else
                {
                    if (format.Equals(0)) //0 is 12 hr
                    {
                        ci = updateCalendarInfo();
                        output = Convert.ToDateTime(datetime).ToString(timeFormatIn12, ci);
                    }
                    else
                    {
                        ci = updateCalendarInfo();
                        output = Convert.ToDateTime(datetime).ToString(timeFormatIn24, ci);
                    }
                }
                return output;
            }
            catch (Exception ex)
            {
                return output;
            }
        }

        /// <summary>
        /// -1 means read SettingInfo.DateFormat; same order mapping as getFullDate, but with the
        /// fixed digit-only patterns.
        /// </summary>
        public static string getDateFormat(int format = -1)
        {
            int dateformat = format == -1 ? SettingInfo.DateFormat : format;
            string output = string.Empty;
            if (dateformat.Equals(1))
            {
                output = dateFormat_digitShort0;
            }
            else if (dateformat.Equals(0))
            {
                output = dateFormat_digitShort1;
            }
            else
            {
                output = dateFormat_digitShort2;
            }
            return output;
        }

        /// <summary>
        /// Unlike getFullTime, seconds are included by default here.
        /// </summary>
        public static string getTimeFormat(int format = -1, bool withSecond = true)
        {
            int timeformat = format == -1 ? SettingInfo.TimeFormat : format;
            string output = string.Empty;
            if (timeformat.Equals(0)) //0 is 12 hr
            {
                output = withSecond ? timeFormatInwithSecond12 : timeFormatIn12;
            }
            else
            {
                output = withSecond ? timeFormatInwithSecond24 : timeFormatIn24;
            }
            return output;
        }

        /// <summary>
        /// Reverses display formatting: the input must match the current date pattern plus the
        /// no-seconds time pattern exactly, e.g. DateFormat 0 and TimeFormat 0 give "dd/MM/yyyy
        /// h:mm tt". Parsing uses the invariant culture, so the designator must be "AM" or "PM",
        /// and there is no catch, so a mismatch throws FormatException.
        /// </summary>
        public static string convertIntoAPIDateTimeFormat(string strFormattedDateTime)
        {
            string strFormatfromSetting = TTDateTime.getDateFormat() + " " + TTDateTime.getTimeFormat(-1,false);
            DateTime dt = DateTime.ParseExact(strFormattedDateTime, strFormatfromSetting, System.Globalization.CultureInfo.InvariantCulture);
            // Quoted separators keep dashes and colons literal; because the parse pattern has no
            // seconds, the result always ends in ":00", e.g. "3:07 PM" becomes "15:07:00".
            string formattedDate = dt.ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss", ci);
            return formattedDate;
        }

        /// <summary>
        /// Resource label for the active clock setting, using the same 0 = 12-hour rule as
        /// getFullTime.
        /// </summary>
        public static string getTimeFormatStr()
        {
            if (SettingInfo.TimeFormat == 0)
            {
                return ResourceLoader.Instance.GetString("hour12");
            }
            else
            {
                return ResourceLoader.Instance.GetString("hour24");
            }
        }

        /// <summary>
        /// Adds the seconds to the epoch in UTC, so the result has Kind Utc; e.g. 3600 gives 01:00
        /// UTC on the epoch day and negative values fall before it.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(int unixTimeStamp)
        {
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dateTime = dateTime.AddSeconds(unixTimeStamp);
            return dateTime;
        }

        /// <summary>
        /// ToUniversalTime treats Local and Unspecified values as local time and leaves Utc values
        /// alone; the int cast drops fractional seconds, so a Utc value 90.7 seconds after the
        /// epoch gives 90.
        /// </summary>
        public static int getUnixTime(DateTime dt)
        {
            int unixSystemTicks = (int)dt.ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            return unixSystemTicks;
        }

        /// <summary>
        /// Starts from local DateTime.Now so a non-zero response code still yields a value; that
        /// fallback is local time, while the success path returns a Utc value.
        /// </summary>
        public async static Task<DateTime> GetServerTime()
        {
            var dt = DateTime.Now;
            // ConfigureAwait(false) lets the rest run off the UI thread, so callers that touch
            // Xamarin.Forms views afterwards must return to it.
            var responseJson = await TTHttp.Instance.GET(TTHttpURL.urlGetServerUTCTime, true).ConfigureAwait(false);

            if (responseJson.Code == 0)
            {
                // The server string carries no zone, so appending "Z" makes Parse read it as UTC;
                // Parse then yields local time, and ToUniversalTime turns it back into a Utc
                // value.
                dt = DateTime.Parse(responseJson.JsonData.ToString() + "Z").ToUniversalTime();
            }
            return dt;
        }

        /// <summary>
        /// Formats the value in its own clock with no zone conversion, using the current thread
        /// culture rather than ci.
        /// </summary>
        public static string ConvertToAPIStr(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static string ConvertToAPIDateStr(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Input must be a zone-less date-time string; "Z" marks it as UTC, the offset's DateTime
        /// has Kind Unspecified, which ToLocalTime treats as UTC and shifts to device time.
        /// Example: "12:00:00" on a UTC+2 device comes back as "14:00:00" in API form.
        /// </summary>
        public static string UTCtoLocal(string dateStr)
        {
            DateTimeOffset dto = DateTimeOffset.Parse(dateStr + "Z");
            return ConvertToAPIStr(DateTimeOffset.Parse(dateStr + "Z").DateTime.ToLocalTime());
        }

        /// <summary>
        /// Same conversion as UTCtoLocal, but returns the local DateTime instead of an API string.
        /// </summary>
        public static DateTime UTCtoLocalDate(string dateStr)
        {
            DateTimeOffset dto = DateTimeOffset.Parse(dateStr + "Z");
            return DateTimeOffset.Parse(dateStr + "Z").DateTime.ToLocalTime();
        }

        // UTC+01:30
        public static DateTime UTCToTimeZone(string timeZone)
        {
            // Expects "UTC", a sign, then hh:mm, as in the comment above: index 3 is the sign and
            // everything after it is the offset. Example: "UTC-05:30" gives UtcNow minus 330
            // minutes; strings of another shape throw.
            var timeSpan = TimeSpan.ParseExact(timeZone.Substring(4), @"hh\:mm", CultureInfo.InvariantCulture);

            if (timeZone[3] == '+')
            {
                DateTime dt = DateTime.UtcNow.AddMinutes(timeSpan.TotalMinutes);
                return dt;
            }
            else
            {
                DateTime dt = DateTime.UtcNow.AddMinutes(-timeSpan.TotalMinutes);
                return dt;
            }
        }

        
        /// <summary>
        /// Integer division drops leftover seconds. Example: 3725 gives hour 1 and minute 2, so
        /// "01:02"; 370000 gives hour 102 and minute 46, so "102:46", as hours of 100 or more use
        /// three digits.
        /// </summary>
        public static string GetDurationString(int seconds)
        {
            int hour = Convert.ToInt32(seconds / 3600);
            int minute = Convert.ToInt32(seconds / 60) % 60;
            string minStr = minute.ToString("00");
            string hourStr = hour < 100 ? hour.ToString("00") : hour.ToString("000");
            return hourStr + ":" + minStr;
        }

        /// <summary>
        /// Builds the culture stored in ci; day names are listed Sunday first because DayNames must
        /// follow DayOfWeek order.
        /// </summary>
        public static CultureInfo updateCalendarInfo()
        {
            string[] days = { ResourceLoader.Instance.GetString("sunday"), ResourceLoader.Instance.GetString("monday"), ResourceLoader.Instance.GetString("tuesday"), ResourceLoader.Instance.GetString("wednesday"), ResourceLoader.Instance.GetString("thursday"), ResourceLoader.Instance.GetString("friday"), ResourceLoader.Instance.GetString("saturday") };

            //special language with missing date month
            if (string.Equals(SettingInfo.Language, LanguageConstant.arabic_code, StringComparison.CurrentCultureIgnoreCase) ||
                string.Equals(SettingInfo.Language, LanguageConstant.thai_code, StringComparison.CurrentCultureIgnoreCase) ||
                string.Equals(SettingInfo.Language, LanguageConstant.kurmanji_code, StringComparison.CurrentCultureIgnoreCase) ||
                string.Equals(SettingInfo.Language, LanguageConstant.nepali_code, StringComparison.CurrentCultureIgnoreCase))
            {
                // The thirteenth, empty entry is needed because .NET month-name arrays must hold
                // 13 items, and a 12-item array throws.
                string[] month = { ResourceLoader.Instance.GetString("january"), ResourceLoader.Instance.GetString("february"), ResourceLoader.Instance.GetString("march"), ResourceLoader.Instance.GetString("april"), ResourceLoader.Instance.GetString("may"), ResourceLoader.Instance.GetString("june"), ResourceLoader.Instance.GetString("july"),
                        ResourceLoader.Instance.GetString("august"), ResourceLoader.Instance.GetString("september"), ResourceLoader.Instance.GetString("october"), ResourceLoader.Instance.GetString("november"), ResourceLoader.Instance.GetString("december"), ""};
                // A fresh English culture is the base, so the resource names replace its month and
                // day names; the abbreviated names get the full words too, so "ddd" and "MMM"
                // print them.
                CultureInfo culture = new CultureInfo("en");

                culture.DateTimeFormat.MonthNames = month;
                culture.DateTimeFormat.AbbreviatedMonthNames = month;
                culture.DateTimeFormat.MonthGenitiveNames = month;
                culture.DateTimeFormat.AbbreviatedMonthGenitiveNames = month;
                culture.DateTimeFormat.DayNames = days;
                culture.DateTimeFormat.AbbreviatedDayNames = days;
                culture.DateTimeFormat.AMDesignator = ResourceLoader.Instance.GetString("am"); ;
                culture.DateTimeFormat.PMDesignator = ResourceLoader.Instance.GetString("pm"); ;
                return culture;
            }
            else if (string.Equals(SettingInfo.Language, "en-GB", StringComparison.CurrentCultureIgnoreCase))
            {
                // Keeps the resource loader's culture and only swaps in AM/PM resource text; the
                // last branch uses that culture unchanged, so those languages take day and month
                // names from .NET rather than from resources.
                var culture = ResourceLoader.Instance.getCultureInfo();
                culture.DateTimeFormat.AMDesignator = ResourceLoader.Instance.GetString("am"); ;
                culture.DateTimeFormat.PMDesignator = ResourceLoader.Instance.GetString("pm"); ;
                return culture;
            }
            else
            {
                return ResourceLoader.Instance.getCultureInfo();
            }
        }
    }
}
