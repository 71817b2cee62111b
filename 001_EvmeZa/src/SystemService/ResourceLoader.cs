/*
 * Resolves interface text by key, trying LanguageHelper first and then the app's resx resources
 * for a stored culture. Two shared instances exist, one returning text as stored and one in
 * capitals, and the indexer lets bindings ask for strings by key.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Resources;
using EvmeZa.Resx;

namespace EvmeZa.SystemService
{
    /// <summary>
    /// Class helper to get information from Resource
    /// </summary>
    public class ResourceLoader : INotifyPropertyChanged
    {
        private ResourceManager manager;
        private CultureInfo cultureInfo;
        private bool allCaps;
        public static ResourceLoader Instance { get; private set; } = new ResourceLoader(false);
        public static ResourceLoader AllCapsInstance { get; private set; } = new ResourceLoader(true);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each construction replaces the matching static instance. The culture is read once from
        /// CurrentUICulture and changes only through SetCultureInfo.
        /// </summary>
        public ResourceLoader(bool allCaps = false)
        {
            this.allCaps = allCaps;
            this.manager = AppResources.ResourceManager;
            if (allCaps)
            {
                AllCapsInstance = this;
            }
            else
            {
                Instance = this;
            }
            cultureInfo = CultureInfo.CurrentUICulture;
        }

        public string GetString(string resourceName)
        {
            // Any non-null result here wins, even an empty one, and cultureInfo is not used for
            // it.
            string language = LanguageHelper.GetString(resourceName);
            if(language != null)
            {
                language = language.Replace("\\n", Environment.NewLine);
                if (!allCaps)
                {
                    return language;
                }
                else
                {
                    return language.ToUpper();
                }
            }

            string value = this.manager.GetString(resourceName, this.cultureInfo);
            // A missing or empty resource returns the key itself.
            if (string.IsNullOrEmpty(value))
            {
                return resourceName;
            }
            value = value.Replace("\\n", Environment.NewLine);
            if (!allCaps)
            {
                return value;
            }
            else
            {
                return value.ToUpper();
            }
        }

        public string this[string key]
        {
            get { return GetString(key); }
        }

        public void SetCultureInfo(CultureInfo cultureInfo)
        {
            this.cultureInfo = cultureInfo;
            // A null property name tells listeners that every property changed, so indexer
            // bindings reread their strings.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        public CultureInfo getCultureInfo()
        {
            return cultureInfo;
        }
    }
}
