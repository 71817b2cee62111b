/*
 * Shows a popup that splits a bill's nested parking charge into a drive-in section and a drive-out
 * section. The constructor stores the bill, loads the XAML controls, then fills the labels from
 * localized strings and the bill's values. A section with no data is hidden along with a shared
 * divider. The close button pops the popup without animation.
 */
using System;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.UI.Popup
{   
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NsParkingInfoPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Set once by the constructor and read by SetupUI, which needs it and its nestedParking to
        /// be non-null.
        /// </summary>
        pBill billData;

        public NsParkingInfoPopup(pBill data)
        {
            this.billData = data;

            // Must run before SetupUI, because the labels it fills do not exist until the XAML is
            // loaded.
            InitializeComponent();
            SetupUI();
        }

        void SetupUI()
        {
            //drive-in
            if (billData.nestedParking.driveIn != null)
            {
                // The duration is in seconds, so 5400 becomes "01:30". The hh format shows only
                // the hours part, so 90000 seconds (25 hours) shows as "01:00".
                TimeSpan t = TimeSpan.FromSeconds(billData.nestedParking.driveIn.driveIn_Duration);
                string timeBypassIn = t.ToString(@"hh\:mm");

                lblDriveIn.Text = ResourceLoader.Instance.GetString("drive_in");
                lblBypassIn.Text = ResourceLoader.Instance.GetString("bypass_duration");
                lblBypassInVal.Text = timeBypassIn;
                lblInTotal.Text = ResourceLoader.Instance.GetString("fee");
                lblInTotalVal.Text = string.Format("{0} {1}", billData.currencySymbol, billData.nestedParking.driveIn.driveIn_Amount);

                lblInDate.Text = ResourceLoader.Instance.GetString("date_in");
                // Convert.ToDateTime parses the entry time with the current culture before it is
                // reformatted.
                lblInDateVal.Text = Convert.ToDateTime(billData.nestedParking.driveIn.driveIn_EntryTime).ToString(TTDateTime.getDateFormat());

                lblInTime.Text = ResourceLoader.Instance.GetString("time_in");
                lblInTimeVal.Text = TTDateTime.getFullTime(billData.nestedParking.driveIn.driveIn_EntryTime, false);
            }
            else
            {
                StackDriveIn.IsVisible = false;
                // The same divider is hidden when either section is missing.
                DividerSecond.IsVisible = false;
            }
            
            if (billData.nestedParking.driveOut != null)
            {
                //drive-out
                TimeSpan t1 = TimeSpan.FromSeconds(billData.nestedParking.driveOut.driveOut_Duration);
                // Same seconds-to-hh:mm conversion as drive-in, with the same loss of whole days.
                string timeBypassOut = t1.ToString(@"hh\:mm");

                lblDriveOut.Text = ResourceLoader.Instance.GetString("drive_out");
                lblBypassOut.Text = ResourceLoader.Instance.GetString("bypass_duration");
                lblBypassOutVal.Text = timeBypassOut;
                lblOutTotal.Text = ResourceLoader.Instance.GetString("fee");
                lblOutTotalVal.Text = string.Format("{0} {1}", billData.currencySymbol, billData.nestedParking.driveOut.driveOut_Amount);

                lblOutDate.Text = ResourceLoader.Instance.GetString("date_out");
                lblOutDateVal.Text = Convert.ToDateTime(billData.nestedParking.driveOut.driveOut_ExitTime).ToString(TTDateTime.getDateFormat());

                lblOutTime.Text = ResourceLoader.Instance.GetString("time_out");
                lblOutTimeVal.Text = TTDateTime.getFullTime(billData.nestedParking.driveOut.driveOut_ExitTime, false);
            }
            else
            {
                StackDriveOut.IsVisible = false;
                DividerSecond.IsVisible = false;
            }
        }

        private void CloseButton_Clicked(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(false);
        }
    }
}
