/*
 * Holds the signed-in user's profile, e-invoice details and e-invoice request settings in one
 * shared instance. Each public field is filled by a GET through TTHttp, and the getter reports
 * success as a bool. Callers run a getter, check its result, then read the matching field. A
 * response counts as success only when IsSuccess is true and Code is 0, and only then is the JSON
 * payload deserialized. Consent is recorded with a body-less PUT that raises an alert on failure,
 * and the country and state lists come from plain HttpClient calls turned into Item lists.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.CommunityToolkit.ObjectModel;

using EvmeZa.Object;
using EvmeZa.General;
using EvmeZa.UI.Popup;
using EvmeZa.SystemService;
using Xamarin.Forms;
using System.Globalization;
using System.Net.Http;

namespace EvmeZa.Model
{
    public class UserProfileModel : ObservableObject
    {
        /// <summary>
        /// Each of these is set only by its matching getter below, so read it after that getter
        /// returned true.
        /// </summary>
        public UserProfileReturnObj userProfileObj;
        public UserEInvoiceInfo userEInvoiceObj;
        public UserEInvoiceReqSetting userEInvoiceSetting;
        public List<UserEInvoiceInfo> lstUserEInvoiceObj;
        #region singleton
        /// <summary>
        /// Created lazily on the first read of Instance; the private constructor makes that the
        /// only way to get one, so every caller shares the loaded fields.
        /// </summary>
        static UserProfileModel _instance;
        public static UserProfileModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UserProfileModel();
                }
                return _instance;
            }
        }
        UserProfileModel()
        {

        }
        #endregion

        #region UserProfile Methods
        public async Task<bool> GetUserProfileData()
        {
            HttpResponseObj httpRet = await TTHttp.Instance.GET(Constant.TTHttpURL.urlGetProfile).ConfigureAwait(false);
            if (httpRet.IsSuccess == true && httpRet.Code == 0)
            {
                // On failure this getter leaves the previous userProfileObj in place, whereas the
                // e-invoice getters set their field to null.
                userProfileObj = Newtonsoft.Json.JsonConvert.DeserializeObject<UserProfileReturnObj>(httpRet.JsonData.ToString());
                return true;
            }
            else
            {
                return false;
            }
        }
        public async Task<bool> GetUserEInvoiceData()
        {
            HttpResponseObj httpRet = await TTHttp.Instance.GET(Constant.TTHttpURL.urlGetEInvoiceInfo).ConfigureAwait(false);
            if (httpRet.IsSuccess == true && httpRet.Code == 0)
            {
                userEInvoiceObj = Newtonsoft.Json.JsonConvert.DeserializeObject<UserEInvoiceInfo>(httpRet.JsonData.ToString());
                return true;
            }
            else
            {
                userEInvoiceObj = null;
                return false;
            }
        }

        public async Task<bool> GetV2UserEInvoiceData()
        {
            HttpResponseObj httpRet = await TTHttp.Instance.GET(Constant.TTHttpURL.urlGetEInvoiceInfoV2).ConfigureAwait(false);
            if (httpRet.IsSuccess == true && httpRet.Code == 0)
            {
                // This endpoint returns an array, so the result goes into a list rather than into
                // the single userEInvoiceObj.
                lstUserEInvoiceObj = Newtonsoft.Json.JsonConvert.DeserializeObject<List<UserEInvoiceInfo>>(httpRet.JsonData.ToString());
                return true;
            }
            else
            {
                lstUserEInvoiceObj = null;
                return false;
            }
        }
        public async Task<bool> GetUserEInvoiceRequestSetting()
        {
            HttpResponseObj httpRet = await TTHttp.Instance.GET(Constant.TTHttpURL.urlGetUserEInvoiceRequestSetting).ConfigureAwait(false);
            if (httpRet.IsSuccess == true && httpRet.Code == 0)
            {
                userEInvoiceSetting = Newtonsoft.Json.JsonConvert.DeserializeObject<UserEInvoiceReqSetting>(httpRet.JsonData.ToString());
                return true;
            }
            else
            {
                userEInvoiceSetting = null;
                return false;
            }
        }

        public async Task<bool> UpdateEInvoiceConsentDate()
        {
            // The null is cast so the call binds to the dictionary overload of PUT; only Code is
            // checked here, not IsSuccess.
            HttpResponseObj httpRet = await TTHttp.Instance.PUT(Constant.TTHttpURL.urlUpdateConsentDate, (Dictionary<string, string>)null);
            if (httpRet.Code == 0)
            {
                return true;
            }
            else
            {
                // The alert is posted to the main thread so the dialog is shown on the UI thread
                // whatever thread this code resumed on.
                Device.BeginInvokeOnMainThread(() => TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert));
                return false;
            }
        }

        public async Task<List<Item>> GetCountryList()
        {
            // This uses its own HttpClient on TTHttp.COUNTRY_LIST rather than TTHttp.Instance, so
            // success is judged by the HTTP status code alone.
            HttpClient client = new HttpClient();
            Uri uri = new Uri(TTHttp.COUNTRY_LIST);

            var response = await client.GetAsync(uri);

            List<Item> cList = new List<Item>();

            // A non-success status gives an empty list, never null.
            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();

                List<CountryItem> countryList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CountryItem>>(content);

                TextInfo ti = new CultureInfo("en-US", false).TextInfo;

                foreach (var country in countryList)
                {
                    // Lowercasing first is needed because TextInfo.ToTitleCase leaves
                    // all-uppercase words unchanged: 'UNITED STATES' becomes 'united states' and
                    // then 'United States'. This also changes the deserialized CountryItem, but
                    // that list is local.
                    country.Country = country.Country.ToLower();
                    cList.Add(new Item(country.Code, ti.ToTitleCase(country.Country), null));
                }
            }
            response.Dispose();
            client.Dispose();
            return cList;
        }


        public async Task<List<Item>> GetStateList()
        {
            HttpClient client = new HttpClient();
            Uri uri = new Uri(TTHttp.STATE_LIST);

            var response = await client.GetAsync(uri);

            List<Item> sList = new List<Item>();

            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();

                List<StateItem> stateList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<StateItem>>(content);


                foreach (var state in stateList)
                {
                    // State names are passed through as received, with no casing applied.
                    sList.Add(new Item(state.Code, state.State, null));
                }
            }
            response.Dispose();
            client.Dispose();
            return sList;
        }
        #endregion

    }
}
