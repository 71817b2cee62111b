/*
 * Shows a localized notice naming the company and reports the user's choice through the
 * constructor callback: true for continue, false for enroll.
 */
using System;
using System.Text;
using EvmeZa.Constant;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.UI.Popup
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SPassAdminPopup : Rg.Plugins.Popup.Pages.PopupPage
	{
        /// <summary>
        /// Set only by the two choice buttons, so it stays false when the popup is just closed.
        /// </summary>
        public bool IsActionSelected = false;
        Action<bool> OnSelection;
		public SPassAdminPopup(string companyname,Action<bool> onSelection)
		{
			InitializeComponent ();
            // The company name fills the localized format string.
            lblDescription.Text = String.Format(ResourceLoader.Instance.GetString("err_not_companyadmin"),companyname);
            OnSelection = onSelection;
        }

        private void BtnContinue_Clicked(object sender, EventArgs e)
        {
            IsActionSelected = true;
            OnSelection?.Invoke(true);
        }

        private void BtnEnroll_Clicked(object sender, EventArgs e)
        {
            IsActionSelected = true;
            OnSelection?.Invoke(false);
        }

        private async void CloseButton_Clicked(object sender, EventArgs e)
        {
            // Pops without animation and never invokes the callback.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(false);
        }
    }
}
