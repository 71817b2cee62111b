/*
 * Fetches the support office listing over HTTP and returns it as an observable collection. Result
 * code 0 deserializes the JSON payload, code 1 gives an empty list, and any other code or an
 * exception shows a failure alert and returns the empty list rather than throwing.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using static EvmeZa.App;
using EvmeZa.General;
using EvmeZa.Constant;
using EvmeZa.SystemService;
using Newtonsoft.Json;
using EvmeZa.Object;
using Xamarin.Forms;

namespace EvmeZa.Pages
{
    public class ContactParkingOfficeService
    {
        public async Task<RangeObservableCollection<ParkingOfficeSupport>> GetCompanySitesSupportList()
        {
            RangeObservableCollection<ParkingOfficeSupport> supportCompaniesList = new RangeObservableCollection<ParkingOfficeSupport>();
            try
            {
                // Get list of Support Company

                HttpResponseObj httpResult = await TTHttp.Instance.GET(TTHttpURL.urlGetSupportOfficeListing, true).ConfigureAwait(false);

                if (httpResult.Code == 0)
                {
                    
                    supportCompaniesList = JsonConvert.DeserializeObject<RangeObservableCollection<ParkingOfficeSupport>>(httpResult.JsonData.ToString());
                }
                else if (httpResult.Code == 1) {
                    // Code 1 counts as having no entries rather than as an error, so no alert is
                    // shown.
                    supportCompaniesList = new RangeObservableCollection<ParkingOfficeSupport>();
                }
                else
                {
                    // The await uses ConfigureAwait(false), so this code may not be on the UI
                    // thread; the alert is therefore posted to the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Failed to obtain the Response Data
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("msg_failed_obtaindata"), TTAlertType.Alert);
                     
                    });
                }

            }
            catch (Exception e)
            {
                // The exception is only written to the console; the user sees the same generic
                // alert as for an unexpected code.
                Console.WriteLine(e.Message);
                Device.BeginInvokeOnMainThread(() =>
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("msg_failed_obtaindata"), TTAlertType.Alert);
                });
                
            }

            return supportCompaniesList;

        }
    }
}
