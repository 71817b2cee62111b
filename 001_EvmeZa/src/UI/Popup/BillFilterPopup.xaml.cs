/*
 * Lets the user pick a start and end date for a bill filter, seeded from two date strings given at
 * construction. The two pickers keep the start no later than the end by adjusting each other
 * whenever one changes. Submit closes the popup and passes both dates, widened to whole days, as
 * strings to the handler.
 */
using System;
using EvmeZa.Constant;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace EvmeZa.UI.Popup
{
    public partial class BillFilterPopup
    {
        Action<string, string> CompletionHandler;

        public BillFilterPopup(string dtStartDate, string dtEndDate, Action<string, string> handler)
        {
            InitializeComponent();
			PickerStartDate.TitleText = ResourceLoader.Instance.GetString("start_date");
            PickerEndDate.TitleText = ResourceLoader.Instance.GetString("end_date");
            CompletionHandler = handler;
            InitializeDatePicker(dtStartDate, dtEndDate);
        }

        void InitializeDatePicker(string dtStartDate, string dtEndDate)
        {
			// Parsing uses the current culture and throws on text it cannot read.
			DateTime startDate = Convert.ToDateTime(dtStartDate);
            DateTime endDate = Convert.ToDateTime(dtEndDate);
            PickerEndDate.Value = endDate;
            PickerStartDate.Value = startDate;
        }

        void CloseButton_Clicked(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync(false);
        }

        void SubmitTapped(object sender, EventArgs e)
        {
            DateTime startDate = PickerStartDate.Value;
            DateTime endDate = PickerEndDate.Value;

            // Start gets midnight and end gets 23:59:59, so picking the same day for both still
            // covers that whole day.
            string strStartDate = startDate.ToString("yyyy-MM-dd 00:00:00");
            string strEndDate = endDate.ToString("yyyy-MM-dd 23:59:59");

            PopupNavigation.Instance.PopAsync(false);
            CompletionHandler?.Invoke(strStartDate, strEndDate);
        }

        void PickerStartDate_onSelectionChanged(object sender, DateEventArg e)
        {
            // Moving the start past the end drags the end along, so the range never inverts.
            if (e.DateSelected > PickerEndDate.Value )
            {
                PickerEndDate.Value = e.DateSelected;
            }
        }

        void PickerEndDate_onSelectionChanged(object sender, DateEventArg e)
        {
            // Mirrors the start picker: an end before the start pulls the start back to it.
            if (e.DateSelected < PickerStartDate.Value )
            {
                PickerStartDate.Value = e.DateSelected;
            }
        }
    }
}
