/*
 * Checks how TTDateTime turns API timestamps in "yyyy-MM-dd HH:mm:ss" form into text that follows
 * the date-order and clock settings, and how it parses shown text back. SettingInfo values are
 * static, so each test sets DateFormat and TimeFormat itself rather than relying on the order the
 * tests run in.
 */
using System;
using System.Globalization;
using System.IO;
using EvmeZa.General;
using Xunit;

namespace EvmeZa.Tests
{
    // Dates and times as the user's date-order and clock settings show them, and back to the API form.
    public class TTDateTimeTests
    {
        public TTDateTimeTests()
        {
            // Each test instance gets a new folder name under the temp path, made unique by a GUID
            // in "N" form (no dashes).
            Environment.SetEnvironmentVariable("EVMEZA_DEVICE_DIR", Path.Combine(Path.GetTempPath(), "evmeza-tests-" + Guid.NewGuid().ToString("N")));
            // The invariant culture keeps results independent of the machine's regional settings.
            // The app's English (UK) language and resources are set separately.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            SettingInfo.Language = "en-gb";
            EvmeZa.SystemService.ResourceLoader.Instance.SetCultureInfo(new CultureInfo("en-GB"));
        }

        [Theory]
        [InlineData(1, "03/25/2024")]
        [InlineData(0, "25/03/2024")]
        [InlineData(2, "2024/03/25")]
        public void FullDateFollowsTheDateOrderSetting(int setting, string shown)
        {
            SettingInfo.DateFormat = setting;
            // The same timestamp comes out month-first for 1, day-first for 0 and year-first for
            // 2.
            Assert.Equal(shown, TTDateTime.getFullDate("2024-03-25 14:07:00", false));
        }

        [Fact]
        public void TodayAndYesterdayAreNamedAndOtherDaysDated()
        {
            SettingInfo.DateFormat = 0;
            SettingInfo.TimeFormat = 1;
            // Only the time part is fixed, so the Today and Yesterday cases hold on whatever day
            // the tests run.
            DateTime now = SettingInfo.currentDateTime;
            string today = now.ToString("yyyy-MM-dd") + " 09:05:00";
            string yesterday = now.AddDays(-1).ToString("yyyy-MM-dd") + " 23:40:00";

            Assert.Equal("Today, 09:05", TTDateTime.getDisplayDate(today));
            Assert.Equal("Yesterday, 23:40", TTDateTime.getDisplayDate(yesterday));
            // An older day is shown as the date in day-first order, with 24-hour time and no
            // seconds.
            Assert.Equal("25/03/2024 14:07", TTDateTime.getDisplayDate("2024-03-25 14:07:00"));
        }

        [Fact]
        public void ShownDateTimeGoesBackToTheApiForm()
        {
            SettingInfo.DateFormat = 1;
            SettingInfo.TimeFormat = 0;
            // Month-first with TimeFormat 0 reads "3:07 PM" as 15:07. A day-first string throws
            // because 25 is not a valid month.
            Assert.Equal("2024-03-25 15:07:00", TTDateTime.convertIntoAPIDateTimeFormat("03/25/2024 3:07 PM"));
            Assert.Throws<FormatException>(() => TTDateTime.convertIntoAPIDateTimeFormat("25/03/2024 15:07"));
        }

        [Fact]
        public void DurationCountsHoursPastOneHundred()
        {
            // 3725 s is 1 h 2 min 5 s, shown as "01:02" with the seconds dropped. 370000 s is 102
            // h 46 min 40 s, and the hours are neither wrapped at 24 nor kept to two digits.
            Assert.Equal("01:02", TTDateTime.GetDurationString(3725));
            Assert.Equal("102:46", TTDateTime.GetDurationString(370000));
        }
    }
}
