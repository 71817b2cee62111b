/*
 * Loads the season passes of one approval group and turns each into a bindable row, splitting its
 * phone into a country key and a local number; edited phones are sent back. GetPassList must run
 * first. It stores the approval id and the raw GroupPassObj that UpdatePassData later rewrites and
 * PUTs whole, matching rows to raw passes by position. Rows keep copies of their loaded name,
 * phone and country so ToggleEdit can restore them when editing is left. Termination is a separate
 * PUT of selected pass ids with a reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.CommunityToolkit.ObjectModel;

using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.Constant;
using EvmeZa.UI.Popup;
using EvmeZa.SystemService;
using Xamarin.Forms;

namespace EvmeZa.Model
{
    public class ManagePassModel : ObservableObject
    {
        //List of passes
        private RangeObservableCollection<ManagePassListData> _SeasonPassList = new RangeObservableCollection<ManagePassListData>();
        /// <summary>
        /// This is the server's group object; the order of its seasonPasses sets the row order in
        /// SeasonPassList and is reused by index when saving.
        /// </summary>
        private GroupPassObj SeasonPassFullList;
        private List<SeasonPassObj> SeasonPassRawList;
        /// <summary>
        /// Backs ShudDisplayBayId, which is true when at least one pass in the loaded group has a
        /// bay name.
        /// </summary>
        private bool _HasParkingBayID = false;
        /// <summary>
        /// Set by GetPassList and reused by UpdatePassData to build the save URL.
        /// </summary>
        private int _approvalId;

        public RangeObservableCollection<ManagePassListData> SeasonPassList
        {
            get
            {
                return _SeasonPassList;
            }
            set
            {
                SetProperty(ref _SeasonPassList, value);
            }
        }
        public bool ShudDisplayBayId
        {
            get
            {
                return _HasParkingBayID;
            }
            set
            {
                SetProperty(ref _HasParkingBayID, value);
            }
        }

        public ManagePassModel()
        {
        }

        public async Task<bool> GetPassList(int approvalId, bool isEditing)
        {
            _approvalId = approvalId;
            // A fresh collection is assigned before the request, so a failed call leaves an empty
            // list and returns false.
            SeasonPassList = new RangeObservableCollection<ManagePassListData>();
            string url = TTHttpURL.urlGetManagePass.Replace("{approvalId}", string.Format("{0}", approvalId));
            HttpResponseObj httpRet = await TTHttp.Instance.GET(url);
            if (httpRet.Code == 0)
            {
                SeasonPassFullList = Newtonsoft.Json.JsonConvert.DeserializeObject<GroupPassObj>(httpRet.JsonData.ToString());
                await processData(isEditing);
            }
            // True only when at least one row was built; a Code of 0 with no passes, or an empty
            // country phone list, also gives false.
            return SeasonPassList?.Count > 0;
        }

        public async Task processData(bool isEditing)
        {
            int n = 1;
            // Bay names are shown for all rows or none: if any pass has one, every row gets its
            // own, otherwise every row gets null.
            ShudDisplayBayId = SeasonPassFullList.seasonPasses.Any(x => !string.IsNullOrEmpty(x.parkingBayName));
            List<ManagePassListData> dataList = new List<ManagePassListData>();
            
            if(CommonService.countryData == null)
            {
                CountryListObj countryData = await CommonService.GetCountryObj();
            }

            // With no country phone entries no rows are built, so the list stays empty.
            if(CommonService.countryData.CountryPhoneList.Count > 0)
            {
                foreach (var data in SeasonPassFullList.seasonPasses)
                {
                    // Passes with status 0 or 5 are inactive, and ToggleEdit never switches
                    // inactive rows into edit mode.
                    bool isActive = data.status != 5 && data.status != 0;
                    // Each row starts on the default country key with no phone, and the c-prefixed
                    // copies hold the loaded values that ToggleEdit restores.
                    var item = new ManagePassListData { seasonPassId = data.seasonPassId, Num = n++, isEditing = isEditing, isViewing = !isEditing, isActive = isActive, PickCountryAction = new Command<ManagePassListData>(PickCountryAction), CountryKey = CommonService.countryData.DefaultCountryPhone.itemKey, cCountry = CommonService.countryData.DefaultCountryPhone.itemKey, cName = data.usedByName, parkingBayName = ShudDisplayBayId ? data.parkingBayName : null, DisplayName = data.usedByName };
                    if (!string.IsNullOrEmpty(data.usedByPhone))
                    {
                        foreach (var country in CommonService.countryData.CountryPhoneList)
                        {
                            // Keys are matched without their first character, and every match is
                            // applied in list order, so the last match decides the split. For
                            // example, a key whose text after the first character is '44' matches
                            // '44123', and the result of ReplaceFirst becomes the local number. A
                            // phone that matches no key keeps the default key and leaves PhoneNum
                            // unset.
                            string countryCode = country.itemKey.Substring(1);
                            if (data.usedByPhone.StartsWith(countryCode))
                            {
                                string phoneNum = CommonService.ReplaceFirst(data.usedByPhone, countryCode, "");
                                item.PhoneNum = phoneNum;
                                item.cPhone = phoneNum;
                                item.CountryKey = country.itemKey;
                                item.cCountry = country.itemKey;
                            }
                        }
                    }
                    dataList.Add(item);
                }
                // All rows are added in one call after the loop, so bound views get one batch
                // update rather than one per row.
                SeasonPassList.AddRange(dataList);
            }
        }

        public void ToggleEdit(bool isEditing)
        {
            // Inactive rows stay in view mode whatever isEditing is. Leaving edit mode discards
            // unsaved edits by copying back the loaded values.
            foreach (var entry in SeasonPassList)
            {
                if (entry.isActive)
                {
                    entry.isEditing = isEditing;
                    entry.isViewing = !isEditing;
                    if (!isEditing)
                    {
                        entry.PhoneNum = entry.cPhone;
                        entry.CountryKey = entry.cCountry;
                        entry.DisplayName = entry.cName;
                    }
                }
            }
        }

        public async Task<bool> UpdatePassData()
        {
            // Row n is written to seasonPasses[n], which relies on processData having built
            // SeasonPassList in the same order. An empty PhoneNum sends null, unless the loaded
            // phone matched no key and was left as it is; otherwise CountryKey without its first
            // character, the form processData splits, is placed directly before PhoneNum.
            for (int n = 0; n < SeasonPassList.Count; n++)
            {
                if (!string.IsNullOrEmpty(SeasonPassList[n].PhoneNum) || SeasonPassList[n].cPhone != null)
                    SeasonPassFullList.seasonPasses[n].usedByPhone = string.IsNullOrEmpty(SeasonPassList[n].PhoneNum) ? null : SeasonPassList[n].CountryKey.Substring(1) + SeasonPassList[n].PhoneNum;
            }
            try
            {
                // The whole group object is sent, including fields this model never changes; any
                // exception while serializing or sending is logged and reported as false.
                String jsonString = CommonService.SerializeDict(SeasonPassFullList);
                //Get Url
                string url = TTHttpURL.urlUpdateManagePassByApprovalId.Replace("{approvalId}", string.Format("{0}", _approvalId));
                //Make call
                HttpResponseObj httpRet = await TTHttp.Instance.PUT(url, true, jsonString).ConfigureAwait(false);
                if (httpRet.Code == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("error serializing Manage Pass Data: " + e.Message);
                return false;
            }
        }

        private void PickCountryAction(ManagePassListData data)
        {
            var Countries = CommonService.countryData.CountryPhoneList;
            // selectedItem is null when no entry has the row's key, and it is passed to the popup
            // as the initial selection.
            var selectedItem = Countries.FirstOrDefault(x => x.itemKey.Equals(data.CountryKey));
            //callback method for picker after item is selected
            var callback = new Action<int>((int index) =>
            {
                // index is a position in Countries, the same list the popup shows; setting
                // CountryKey raises change notification through SetProperty.
                data.CountryKey = Countries[index].itemKey;
            });
            var picker = new ItemPickerPopup(ResourceLoader.Instance.GetString("country"), Countries, selectedItem) { ItemSelectedAction = callback };
            picker.Show();
        }
        
        public async Task<bool> TerminateSelectedPass(List<int> terminatePassIds, int terminateOpt, string entry)
        {
            var d = new Dictionary<string, object>
            {
                { "ids", terminatePassIds },
                { "terminateReasonOption", terminateOpt },
                { "terminateReason", entry },
            };
            string jsonString = CommonService.SerializeDict(d);
            Console.WriteLine(jsonString);
            
            try
            {
                //Get Url
                string url = TTHttpURL.urlTerminatePass;
                //Make call
                HttpResponseObj httpRet = await TTHttp.Instance.PUT(url, true, jsonString).ConfigureAwait(false);
                // Any non-zero Code returns false without showing a message here.
                if (httpRet.Code == 0)
                {
                    Console.WriteLine(httpRet);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("error serializing terminate Pass Data: " + e.Message);
                return false;
            }
        }
    }

    /// <summary>
    /// One bindable row per season pass. PhoneNum, CountryKey and DisplayName hold the editable
    /// values, while cPhone, cCountry and cName are the loaded copies that ToggleEdit restores. The
    /// model always sets isEditing and isViewing to opposite values.
    /// </summary>
    public class ManagePassListData : ObservableObject
    {
        public int Num { get; set; }
        public int seasonPassId { get; set; }
        private string _DisplayName;
        private string _PhoneNum;
        private string _CountryKey;
        public System.Windows.Input.ICommand PickCountryAction { get; set; }
        public string cPhone { get; set; }
        public string cName { get; set; }
        public string cCountry { get; set; }
        public string parkingBayName { get; set; }
        public bool isActive { get; set; }
        private bool _isEditing;
        private bool _isViewing;
        private bool _isSelected;

        public string PhoneNumText
        {
            get
            {
                // Empty when there is no local number, even if a country key is set; otherwise key
                // and number are joined.
                return string.IsNullOrEmpty(PhoneNum) ? "" : CountryKey + PhoneNum;
            }
        }

        public string DisplayInfo
        {
            get
            {
                return PhoneNumText;
            }
        }

        public string DisplayName
        {
            get
            {
                return _DisplayName;
            }
            set
            {
                SetProperty(ref _DisplayName, value);
            }
        }

        public string PhoneNum
        {
            get
            {
                return _PhoneNum;
            }
            set
            {
                SetProperty(ref _PhoneNum, value);
            }
        }

        public string CountryKey
        {
            get
            {
                return _CountryKey;
            }
            set 
            {
                SetProperty(ref _CountryKey, value);
            }
        }

        public bool isEditing
        {
            get
            {
                return _isEditing;
            }
            set
            {
                SetProperty(ref _isEditing, value);
            }
        }

        public bool isViewing
        {
            get
            {
                return _isViewing;
            }
            set
            {
                SetProperty(ref _isViewing, value);
            }
        }

        public bool isSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                SetProperty(ref _isSelected, value);
            }
        }
    }
}
