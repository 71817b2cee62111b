/*
 * Shows a popup whose message comes from a localized string, with the pass expiry date placed
 * where that string has "{0}" and coloured differently from the rest of the text. The constructor
 * stores the date, then builds the label text. The close button removes the popup.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvmeZa.SystemService;
using EvmeZa.Model;
using EvmeZa.Constant;
using EvmeZa.General;

namespace EvmeZa.UI.Popup.TerminateSeasonPass
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TerminateSeasonPassDetails
    {
        private DateTime? PassExpiryDate;

        public TerminateSeasonPassDetails(DateTime? expiryDate)
        {
            PassExpiryDate = expiryDate;
            InitializeComponent();
            // Runs after InitializeComponent because it assigns to lblContent, and after the field
            // is set because it reads the date.
            dateSetup();
        }

        async void CloseButton_Clicked(System.Object sender, System.EventArgs e)
        {
            // Passing false pops the popup without animation.
            await PopupNavigation.Instance.PopAsync(false);
        }


        void dateSetup()
        {
            // With no date, the date span is empty, so only the surrounding text shows.
            string expirydate = PassExpiryDate != null ? TTDateTime.getFullDate(PassExpiryDate.ToString(), false) : "";

            string originalLBLContent = ResourceLoader.Instance.GetString("msg_terminatepass_submitted");

            // For example, "Ends {0}." splits into "Ends " and ".". With no placeholder there is
            // one piece, so the date follows the whole message.
            string[] pText = originalLBLContent.Split(new string[] { "{0}" }, StringSplitOptions.None);

            FormattedString fs = new FormattedString();

            Span contentFirst = new Span { Text = pText[0], TextColor = ColorExt.textDescColor };
            fs.Spans.Add(contentFirst);

            Span dateSpan = new Span { Text = expirydate, TextColor = ColorExt.HeaderStartColor };
            fs.Spans.Add(dateSpan);

            if (pText.Length > 1)
            {
                Span contentSecond = new Span { Text = pText[1], TextColor = ColorExt.textDescColor };
                fs.Spans.Add(contentSecond);
            }

            lblContent.FormattedText = fs;


        }
    }
}
