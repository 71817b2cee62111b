/*
 * Lets the user pick a date range, a location and a parking type, then hands the choices back
 * through a callback when they submit. The constructor fills the date and type pickers at once,
 * while the location list arrives later from an HTTP request and is put into its picker on the
 * main thread. The two date-change handlers keep the start date from passing the end date. On
 * submit the dates become day-bounded strings, the picker keys become integers, and the popup
 * closes before the callback runs.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.UI.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryFilterPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Holds the location items, with the "all" entry at index 0 followed by the buildings in
        /// server order.
        /// </summary>
        List<Item> BuildingList;
        Action<string, string, int, int> CompletionHandler;
        public HistoryFilterPopup(string dtStartDate, string dtEndDate, int buildingID, int type, Action<string, string, int, int> handler)
        {
            InitializeComponent();

            PickerStartDate.TitleText = ResourceLoader.Instance.GetString("start_date");
            PickerEndDate.TitleText = ResourceLoader.Instance.GetString("end_date");
            PickerLocation.PickerTitle = ResourceLoader.Instance.GetString("location");
            PickerParkingType.PickerTitle = ResourceLoader.Instance.GetString("type");

            this.CompletionHandler = handler;

            InitializeDatePicker(dtStartDate, dtEndDate);
            InitializeTypePicker(type);
            GetLocationList(buildingID);
        }

        void InitializeTypePicker(int type)
        {
            var ItemType = new List<Item>
            {
                new Item("0", ResourceLoader.Instance.GetString("all"), null),
                new Item("1", ResourceLoader.Instance.GetString("public_parking"), null),
                new Item("2", ResourceLoader.Instance.GetString("seasonpass"), null),
            };
            PickerParkingType.ItemSource = ItemType;
            // The type is used as a list index, so it must be 0, 1 or 2, which also equal the item
            // keys; any other value throws.
            PickerParkingType.SelectedItem = ItemType[type];
        }

        void CloseButton_Clicked(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync(false);
        }

        void InitializeDatePicker(string dtStartDate, string dtEndDate)
        {
            // Convert.ToDateTime parses with the current culture, so text it cannot read throws a
            // FormatException.
            DateTime startDate = Convert.ToDateTime(dtStartDate);
            DateTime endDate = Convert.ToDateTime(dtEndDate);

            PickerStartDate.Value = startDate;
            PickerEndDate.Value = endDate;
        }

        async void GetLocationList (int buildingID)
        {
            var url = TTHttpURL.urlGetAvailableBuildingList;

            HttpResponseObj Rslt;

            // ConfigureAwait(false) lets the rest of the method run off the UI thread, which is
            // why the picker is updated through BeginInvokeOnMainThread.
            var shouldRetry = await TTHttp.Instance.GET(url, true).ConfigureAwait(false);

            Rslt = shouldRetry;

            // Any non-zero code leaves the location picker empty, with no message shown.
            if (Rslt.Code == 0)
            {
                var responseData = Rslt.JsonData.ToString();

                List<GetAvailableBuildingListReturnValue> returnValues = JsonConvert.DeserializeObject<List<GetAvailableBuildingListReturnValue>>(responseData,
                new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                });

                if (returnValues != null)
                {
                    // The "all" entry has key -1, so a submit with it selected returns -1 as the
                    // building ID, not 0.
                    BuildingList = new List<Item>
                    {
                        new Item("-1", ResourceLoader.Instance.GetString("all"), null),
                    };

                    for (int i = 0; i < returnValues.Count; i ++)
                    {
                        BuildingList.Add(new Item($"{returnValues[i].buildingId}", returnValues[i].buildingName, null));
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PickerLocation.ItemSource = BuildingList;

                        if (buildingID > 0)
                        {
                            for (int i = 0; i < returnValues.Count; i++)
                            {
                                if (returnValues[i].buildingId == buildingID)
                                {
                                    // The "all" entry shifts every building up by one: a building
                                    // found at returnValues[2] is BuildingList[3]. If no ID
                                    // matches, no location is selected.
                                    PickerLocation.SelectedItem = BuildingList[i + 1];
                                }
                            }
                        }
                        else
                        {
                            PickerLocation.SelectedItem = BuildingList[0];
                        }
                    });
                }
            }            
        }

        void SubmitTapped(object sender, EventArgs e)
        {
            DateTime st = PickerStartDate.Value;
            DateTime ed = PickerEndDate.Value;

            // The start gets midnight and the end 23:59:59, so equal start and end dates cover
            // that whole day.
            string start = st.ToString("yyyy-MM-dd 00:00:00");
            string end = ed.ToString("yyyy-MM-dd 23:59:59");

            int buildingID = 0;
            int type = 0;

            // With no location selected, for example while the list is still loading or after a
            // failed request, the building ID stays 0.
            if (PickerLocation.SelectedItem != null)
            {
                buildingID = Convert.ToInt32(PickerLocation.SelectedItem.itemKey);
            }

            if (PickerParkingType.SelectedItem != null)
            {
                type = Convert.ToInt32(PickerParkingType.SelectedItem.itemKey);
            }

            PopupNavigation.Instance.PopAsync(false);
            // PopAsync is not awaited, so the callback may run while the popup is still closing.
            CompletionHandler?.Invoke(start, end, buildingID, type);
        }

        void PickerStartDate_onSelectionChanged(object sender, EvmeZa.Object.DateEventArg e)
        {
            // Moving the start past the end pulls the end forward to match, so start never exceeds
            // end.
            if (e.DateSelected > PickerEndDate.Value)
            {
                PickerEndDate.Value = e.DateSelected;
            }
        }

        void PickerEndDate_onSelectionChanged(object sender, EvmeZa.Object.DateEventArg e)
        {
            // Moving the end before the start pulls the start back, the mirror of the start-date
            // handler.
            if (e.DateSelected < PickerStartDate.Value)
            {
                PickerStartDate.Value = e.DateSelected;
            }
        }
    }
}
