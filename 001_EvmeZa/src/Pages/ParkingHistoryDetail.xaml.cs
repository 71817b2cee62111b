/*
 * Shows the detail of one parking record, fetched for the buildingID given to the constructor. The
 * constructor stores the id, builds the XAML, starts the grid loader and fires
 * GetParkingRecordsDetail without awaiting it. That method sets the loading flag around the GET
 * and deserializes the JSON. On success it calls SetHistoryDetailContent on the main thread and
 * then reveals the header and content stacks. SetHistoryDetailContent turns missing strings into
 * "-", splits date-time strings into date and time, picks a payment label and hides the payment
 * rows for one rate type.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ParkingHistoryDetail : ContentPage
	{
	    /// <summary>
	    /// Put in place of the "{id}" placeholder in the detail URL; set once by the constructor.
	    /// </summary>
	    int buildingID;

        public ParkingHistoryDetail(int buildingID)
		{
		    this.buildingID = buildingID;
            // Must run before GridMain is touched, because the named XAML elements are only
            // assigned by InitializeComponent.
            InitializeComponent();
            GridMain.InitLoader();

		    // Started without await, since a constructor cannot await, so the page shows while the
		    // request is still running.
		    GetParkingRecordsDetail();
		}
		
		protected override void OnAppearing()
		{
			base.OnAppearing();
            // In offline mode the page pops back to the root on every appearance, and the returned
            // task is discarded.
            if (App.IsOfflineMode)
            {
                _ = Navigation.PopToRootAsync();
            }
		}


	    private async void GetParkingRecordsDetail()
	    {
	        GridMain.IsLoading = true;
	        var url = Constant.TTHttpURL.urlGetParkingRecordsDetail;
	        // Replace swaps every "{id}" occurrence, so with buildingID 15 the placeholder becomes
	        // "15".
	        url = url.Replace("{id}", buildingID + "");
	        HttpResponseObj result = await TTHttp.Instance.GET(url, true);
	        // Loading is cleared before the code is checked, so the spinner stops on both success
	        // and failure.
	        GridMain.IsLoading = false;

	        if (result.Code == 0)
	        {
	            string jsonData = result.JsonData.ToString();
	            // NullValueHandling.Ignore skips JSON nulls, leaving those properties at their
	            // defaults; for strings that is null, which the "-" fallbacks below catch.
	            ParkingRecordsDetailReturnValue parkingRecordsDetailReturnValue =
	                JsonConvert.DeserializeObject<ParkingRecordsDetailReturnValue>(jsonData, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
	            // The labels are filled first and the stacks made visible after, so the details
	            // never show half-filled.
	            Device.BeginInvokeOnMainThread(() =>
	            {
	                SetHistoryDetailContent(parkingRecordsDetailReturnValue);

	                StackDetailHeader.IsVisible = true;
	                StackDetailContent.IsVisible = true;
                });
            }
            else
	        {
	            // Any code other than 0 shows the "no results" alert and never makes the detail
	            // stacks visible.
	            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"),
	                ResourceLoader.Instance.GetString("no_results_found"), TTAlertType.Alert);
            }
        }

	    void SetHistoryDetailContent(ParkingRecordsDetailReturnValue parkingRecordsDetailReturnValue)
	    {
	        // Each missing string becomes "-", and later steps treat "-" as the sign that there is
	        // no date to parse.
	        string locationNameStr = parkingRecordsDetailReturnValue.buildingName != null
	            ? parkingRecordsDetailReturnValue.buildingName
	            : "-";
	        string parkingManagementStr = parkingRecordsDetailReturnValue.companyName != null
	            ? parkingRecordsDetailReturnValue.companyName
	            : "-";
	        string addressStr = parkingRecordsDetailReturnValue.companyAddress != null
	            ? parkingRecordsDetailReturnValue.companyAddress
	            : "-";
	        
	        string parkingFloorStr = parkingRecordsDetailReturnValue.parkingLotName != null
	            ? parkingRecordsDetailReturnValue.parkingLotName
	            : "-";
	        string gateInStr = parkingRecordsDetailReturnValue.entranceDeviceName != null
	            ? parkingRecordsDetailReturnValue.entranceDeviceName
	            : "-";
	        string timeInStr = parkingRecordsDetailReturnValue.timeIn != null
	            ? parkingRecordsDetailReturnValue.timeIn
	            : "-";
	        string gateOutStr = parkingRecordsDetailReturnValue.exitDeviceName != null
	            ? parkingRecordsDetailReturnValue.exitDeviceName
	            : "-";
	        string timeOutStr = parkingRecordsDetailReturnValue.timeOut != null
	            ? parkingRecordsDetailReturnValue.timeOut
	            : "-";
	        // Cast to int before it is turned into a display string by GetDurationString.
	        int duration = (int) parkingRecordsDetailReturnValue.duration;
	        string currencyStr = parkingRecordsDetailReturnValue.currency != null
	            ? parkingRecordsDetailReturnValue.currency
	            : "-";
	        // Two fixed decimals, so a total of 25.5 becomes "25.50", and currencyStr is later
	        // prefixed with no separator.
	        string feeStr = String.Format("{0:0.00}", parkingRecordsDetailReturnValue.total);
	        
	        string paymentDateStr = parkingRecordsDetailReturnValue.paymentDate != null
	            ? parkingRecordsDetailReturnValue.paymentDate
	            : "-";
	        int paymentMethod = parkingRecordsDetailReturnValue.paymentMethod;
	        string cardNumberStr = parkingRecordsDetailReturnValue.cardNumber != null
	            ? parkingRecordsDetailReturnValue.cardNumber
	            : "-";
	        
	        int parkingEntryStatus = parkingRecordsDetailReturnValue.parkingEntryStatus;
	        // Index 0 holds the payment date and index 1 the payment time. Both stay "-" unless
	        // paymentDate is present.
	        String[] paymentDateTimeStr = {"-", "-"};
	        if (!paymentDateStr.Equals("-"))
	        {
                // ParseExact accepts only the "yyyy-MM-dd HH:mm:ss" shape; any other shape throws
                // a FormatException.
                DateTime dtDate = DateTime.ParseExact(paymentDateStr, "yyyy'-'MM'-'dd' 'HH':'mm':'ss", CultureInfo.InvariantCulture);
                paymentDateTimeStr[0] = dtDate.ToString(TTDateTime.getDateFormat(-1), TTDateTime.ci);
                // Upper-cased so that any AM/PM designator in the time format shows in capitals.
                paymentDateTimeStr[1] = dtDate.ToString(TTDateTime.getTimeFormat(-1, false), TTDateTime.ci).ToUpper();
            }

	      
	        // Defaults to an empty string, unlike exitTimeOutStr's "-". With no timeIn, the
	        // date-in field is blank while the time-in field shows "-".
	        string entryTimeInStr = "";
	        if (!timeInStr.Equals("-"))
	        {
	            DateTime dtTimeIn = DateTime.ParseExact(timeInStr, "yyyy'-'MM'-'dd' 'HH':'mm':'ss", CultureInfo.InvariantCulture);
	            entryTimeInStr = dtTimeIn.ToString(TTDateTime.getDateFormat(-1), TTDateTime.ci);
	            // timeInStr is overwritten with only the time part, because the date part has
	            // moved to entryTimeInStr.
	            timeInStr = dtTimeIn.ToString(TTDateTime.getTimeFormat(-1, false), TTDateTime.ci).ToUpper();
	        }

	        string exitTimeOutStr = "-";
	        if (!timeOutStr.Equals("-"))
	        {
	            DateTime dtTimeOut = DateTime.ParseExact(timeOutStr, "yyyy'-'MM'-'dd' 'HH':'mm':'ss",
	                CultureInfo.InvariantCulture);
	            exitTimeOutStr = dtTimeOut.ToString(TTDateTime.getDateFormat(-1), TTDateTime.ci);
	            timeOutStr = dtTimeOut.ToString(TTDateTime.getTimeFormat(-1, false), TTDateTime.ci).ToUpper();
	        }

	        string paymentTypeStr = "";
	        // Codes 0 and 3 are both credit-card variants, and any value outside 0 to 4 gets the
	        // same text as 0.
	        switch (paymentMethod)
	        {
	            case 0:
                    paymentTypeStr = ResourceLoader.Instance.GetString("credit_card") + " (Online 3D/Non3D)";
	                break;
	            case 1:
	                paymentTypeStr = ResourceLoader.Instance.GetString("cash");
	                break;
	            case 2:
	                paymentTypeStr = ResourceLoader.Instance.GetString("e_wallet");
	                break;
	            case 3:
	                paymentTypeStr = ResourceLoader.Instance.GetString("credit_card") + " (MOTO – Mail Order Telephone Order)";
	                break;
	            case 4:
	                paymentTypeStr = ResourceLoader.Instance.GetString("direct_debit");
	                break;
	            default:
	                paymentTypeStr = ResourceLoader.Instance.GetString("credit_card") + " (Online 3D/Non3D)";
	                break;
	        }

	        // Status 4 replaces whatever payment label was chosen with "-".
	        if (parkingEntryStatus == 4)
	        {
	            paymentTypeStr = "-";
	        }

	        var _durationFormat = TTDateTime.GetDurationString(duration);

	        locationName.Text = locationNameStr;
	        lblParkingManagement.Text = parkingManagementStr;
	        address.Text = addressStr;
	        
	        // INFORMATION
	        lblParkingFloor.Text = ResourceLoader.Instance.GetString("parking_zone");
	        descParkingFloor.Text = parkingFloorStr;

	        lblGateIn.Text = ResourceLoader.Instance.GetString("gate_in");
	        descGateIn.Text = gateInStr;

	        lblDateIn.Text = ResourceLoader.Instance.GetString("date_in");
	        descDateIn.Text = entryTimeInStr;
	       
            lblTimeIn.Text = ResourceLoader.Instance.GetString("time_in");
            descTimeIn.Text = timeInStr;

	        lblGateOut.Text = ResourceLoader.Instance.GetString("gate_out");
	        descGateOut.Text = gateOutStr;
	        
	        lblDateOut.Text = ResourceLoader.Instance.GetString("date_out");
	        descDateOut.Text = exitTimeOutStr;

            lblTimeOut.Text = ResourceLoader.Instance.GetString("time_out");
            descTimeOut.Text = timeOutStr;
            
            lblDuration.Text = ResourceLoader.Instance.GetString("duration");
            // If GetDurationString returns null, the field shows empty text.
            descDuration.Text = _durationFormat ?? "";
	        
            lblFee.Text = ResourceLoader.Instance.GetString("fee");
            descFee.Text = currencyStr + feeStr;
            
            lblPaidBy.Text = ResourceLoader.Instance.GetString("paid_by");
            descPaidBy.Text = paymentTypeStr;
            
            lblDate.Text = ResourceLoader.Instance.GetString("date");
            descDate.Text = paymentDateTimeStr[0];
            
            lblTime.Text = ResourceLoader.Instance.GetString("time");
            descTime.Text = paymentDateTimeStr[1];

            // Hide payment fields when parking rate type is 2
            if (parkingRecordsDetailReturnValue.parkingRateType == 2)
            {
                DividerSecond.IsVisible = false;
                lblFee.IsVisible = false;
                descFee.IsVisible = false;
                lblPaidBy.IsVisible = false;
                descPaidBy.IsVisible = false;
                lblDate.IsVisible = false;
                descDate.IsVisible = false;
                lblTime.IsVisible = false;
                descTime.IsVisible = false;
            }

        }

        private void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            // The header's left button pops this page, and the returned task is discarded.
            _ = Navigation.PopAsync();
        }
    }
}
