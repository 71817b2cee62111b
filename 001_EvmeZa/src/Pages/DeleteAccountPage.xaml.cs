/*
 * Lets a signed-in user type a reason and email an account deletion request, then leaves the page.
 * The text handler keeps the counter and the send button's disabled state in step with the editor,
 * and the send handler checks connectivity, mails, then pops.
 */
using System;
using System.Linq;
using EvmeZa.General;
using EvmeZa.SystemService;
using EvmeZa.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvmeZa.Constant;

namespace EvmeZa.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeleteAccountPage : ContentPage
	{

		public DeleteAccountPage()
		{
			InitializeComponent();
            GridMain.InitLoader();

            //Label
            this.lblMsgDeleteAcc3.SetBinding(Label.TextProperty, new Binding("[fenlalor_msg_account_deletion_3]", source: ResourceLoader.Instance));
        }

        #region "Event"
        void EntDescription_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool isEmpty = string.IsNullOrEmpty(this.EntDescription.Text);
            // Counts characters, not words: "abc" shows "3/250".
            string wordCount = isEmpty ? "0" : string.Format("{0}", this.EntDescription.Text.Length);
            this.lblWordCount.Text = wordCount + "/250";
            // Whitespace-only text still enables sending, though the trimmed body sent may then be
            // empty.
            this.BtnSend.IsSetDisabled = isEmpty;
        }

        async void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            // Popping only while this page is on the stack keeps a repeated tap from popping a
            // different page.
            if (Navigation.NavigationStack.Contains(this))
            {
                await Navigation.PopAsync();
            }
        }

        async void BtnSend_Clicked(object sender, System.EventArgs e)
        {
            // When offline, an alert is shown and nothing is sent.
            if (!CommonService.IsOnline)
            {
                TTAlertBox_Dialog.ShowMsgDialog(
                ResourceLoader.Instance.GetString("request_timeout"),
                ResourceLoader.Instance.GetString("request_timeout_msg"),
                TTAlertType.Alert);
                return;
            }

            if (Navigation.NavigationStack.Contains(this))
            {
                var tdr = new MailUtils("FENLALOR - Account Deletion request from " + SettingInfo.UserName, this.EntDescription.Text?.Trim(), null);
                await tdr.SendAccountDeletionMail();
                // Runs only after the mail task completes, so a throwing send leaves the page
                // open.
                await Navigation.PopAsync();
            }
        }
        #endregion
    }
}
