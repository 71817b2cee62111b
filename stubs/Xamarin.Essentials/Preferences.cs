// Stand-in for the Xamarin.Essentials package: Preferences, kept as a JSON object of strings in
// preferences.json in the device folder. The file is read on each call and rewritten on each change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        const string FileName = "preferences.json";
        static readonly object gate = new object();

        public static bool ContainsKey(string key)
        {
            lock (gate)
                return Load().ContainsKey(key);
        }

        public static void Remove(string key)
        {
            lock (gate)
            {
                var values = Load();
                if (values.Remove(key))
                    Save(values);
            }
        }

        public static string Get(string key, string defaultValue) =>
            Read(key, out var text) ? text : defaultValue;

        public static bool Get(string key, bool defaultValue) =>
            Read(key, out var text) && bool.TryParse(text, out var value) ? value : defaultValue;

        public static int Get(string key, int defaultValue) =>
            Read(key, out var text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
                ? value : defaultValue;

        public static DateTime Get(string key, DateTime defaultValue) =>
            Read(key, out var text) && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var value)
                ? value : defaultValue;

        // Setting null removes the key, as on a phone.
        public static void Set(string key, string value) => Write(key, value);

        public static void Set(string key, bool value) => Write(key, value ? "true" : "false");

        public static void Set(string key, int value) => Write(key, value.ToString(CultureInfo.InvariantCulture));

        /// <summary>
        /// The DateTime is kept as round-trip text, so its Kind survives a later Get; Essentials
        /// stores it as a 64-bit binary value instead.
        /// </summary>
        public static void Set(string key, DateTime value) => Write(key, value.ToString("o", CultureInfo.InvariantCulture));

        static bool Read(string key, out string text)
        {
            lock (gate)
                return Load().TryGetValue(key, out text);
        }

        static void Write(string key, string text)
        {
            lock (gate)
            {
                var values = Load();
                if (text == null)
                    values.Remove(key);
                else
                    values[key] = text;
                Save(values);
            }
        }

        static Dictionary<string, string> Load()
        {
            var path = DeviceFolder.File(FileName);
            if (!File.Exists(path))
                return new Dictionary<string, string>();
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                ?? new Dictionary<string, string>();
        }

        static void Save(Dictionary<string, string> values)
        {
            var path = DeviceFolder.File(FileName);
            var temp = path + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(values, Formatting.Indented));
            if (File.Exists(path))
                File.Replace(temp, path, null);
            else
                File.Move(temp, path);
        }
    }
}
