/*
 * Holds the server's version-control settings: iOS and Android bounds kept as strings, obsolete
 * lists, modules under maintenance, language and radius. It also holds country data for pickers.
 * The two default country Items share one display name but use different keys, a country name and
 * a dialling prefix.
 */
using System;
using System.Collections.Generic;
using EvmeZa.Constant;
using EvmeZa.SystemService;

namespace EvmeZa.Object
{
    public class AppVersionControl
    {
        public string ios_min_version { get; set; }
        public string ios_max_version { get; set; }

        /// <summary>
        /// Starts as an empty list, so an absent entry can be iterated without a null check; an
        /// explicit JSON null still replaces it.
        /// </summary>
        public List<AppModuleInfo> maintenance { get; set; } = new List<AppModuleInfo>();

        public string android_min_code { get; set; }
        public string android_max_code { get; set; }
        public List<string> ios_obsolete_version { get; set; }
        public List<string> android_obsolete_code { get; set; }
        public string language { get; set; }
        public int radius { get; set; }
    }

    public class AppModuleInfo
    {
        public int module { get; set; }
        public string description { get; set; }
    }

    public class CountryListObj
    {
        public int min { get; set; } = 4;
        public int max { get; set; } = 11;

        public List<CountryObj> prefixes { get; set; }

        public List<Item> CountryPhoneList { get; set; } = new List<Item>();

        public List<Item> CountryList { get; set; } = new List<Item>();

        public Item DefaultCountry = new Item("Malaysia", "Malaysia (+60)");
        public Item DefaultCountryPhone = new Item("+60", "Malaysia (+60)");

    }
    public class CountryObj
    {
        public string Country { get; set; }
        public string Code { get; set; }
    }


}
