/*
 * Keeps one shared list of device contacts that have at least one phone number, a filtered copy
 * for binding, and a lookup from phone number to name. LoadContactAsync reads the contacts through
 * Xamarin.Essentials only while the cached list is empty, then refills the bound collection and
 * builds the lookup. FilterKey narrows the bound list, and IsFilteredEmpty tells the view when
 * nothing matches. GetDisplayNameByPhone finds nothing until LoadContactAsync has run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Linq;
using System.Runtime.CompilerServices;
namespace EvmeZa.Model
{
    public class UserContactsModel : BindableObject, INotifyPropertyChanged
    {
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
        }
        static UserContactsModel _instance;

        List<Contact> _FullContacts = new List<Contact>();
        public static readonly BindableProperty IsFilteredEmptyProperty =
            BindableProperty.Create(nameof(IsFilteredEmpty), typeof(bool), typeof(UserContactsModel), false, BindingMode.OneWay);

        string _filterKey = "";
        public string FilterKey {
            get => _filterKey;
            set{ _filterKey = value;
                FilterContacts();
            }
        }

        /// <summary>
        /// Matches the key as a case-insensitive substring of DisplayName, so "an" matches
        /// "Daniel". A null or empty key restores the full list. IsFilteredEmpty is written only
        /// when its value changes.
        /// </summary>
        private void FilterContacts()
        {
            if(String.IsNullOrEmpty(_filterKey)){
                UserContacts.ClearAndAddRange(_FullContacts);
            }
            else
            {
                var FilterList = _FullContacts.Where(x=>x.DisplayName.ToLowerInvariant().Contains(_filterKey.ToLowerInvariant()));
                UserContacts.ClearAndAddRange(FilterList);
            }

            bool emptyCheck = UserContacts.Any() == false;
            if (IsFilteredEmpty != emptyCheck)
                IsFilteredEmpty = emptyCheck;
        }

        public RangeObservableCollection<Contact> UserContacts { get; set; } = new RangeObservableCollection<Contact>();
        public bool IsFilteredEmpty {
            get => (bool)GetValue(IsFilteredEmptyProperty);
            set => SetValue(IsFilteredEmptyProperty, value);
        }

        public static UserContactsModel Instance { get { if(_instance==null){_instance = new UserContactsModel();} return _instance; } }
        readonly Dictionary<string, string> phoneDict = new Dictionary<string, string>();

        /// <summary>
        /// True only when at least one contact with a phone was kept, so an address book without
        /// numbers is read again on every load.
        /// </summary>
        public bool IsContactLoaded { get { return _FullContacts.Count > 0; } }

        public async Task<bool> LoadContactAsync()
        {
            if (await GetAllContactsAsync())
            {
                FilterContacts();
                foreach (var c in _FullContacts)
                {
                    foreach (var p in c.Phones)
                    {
                        // When the same number appears under several contacts, the last contact
                        // read wins.
                        phoneDict[p.PhoneNumber] = c.DisplayName;
                    }
                }
                return true;
            }
            else
            {
                // A failed or cancelled read shows the empty state and leaves the bound list
                // unchanged.
                IsFilteredEmpty = true;
                return false;
            }
        }

        private async Task<bool> GetAllContactsAsync(){
            try
            {
                if (!IsContactLoaded)
                {
                    var contacts = await Contacts.GetAllAsync();
                    if (contacts == null){
                        return false;
                    }
                    // Contacts without any phone number are dropped here.
                    var phoneContacts = contacts.Where(x => x.Phones.Count > 0);
                    _FullContacts = new List<Contact>(phoneContacts);
                    return true;
                }
                return true;
            
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Returns null when no entry matches. It tries an exact match first. A number starting
        /// with "60" is then retried without its first character, so "60123456789" looks up
        /// "0123456789".
        /// </summary>
        public string GetDisplayNameByPhone(string phoneNo)
        {
            string displayName = null;
            if (phoneDict.ContainsKey(phoneNo))
            {
                displayName = phoneDict[phoneNo];
            }
            // Seems Emulator phone number cannot have '+'
            else if (phoneNo.StartsWith("60") && phoneDict.ContainsKey(phoneNo.Substring(1)))
            {
                displayName = phoneDict[phoneNo.Substring(1)];
            }
            return displayName;
        }
    }
}
