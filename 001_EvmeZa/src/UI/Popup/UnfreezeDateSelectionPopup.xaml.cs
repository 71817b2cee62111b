/*
 * Shows a popup page where the user picks an unfreeze date that cannot fall before today, and
 * closes itself through the shared popup navigation stack.
 */
using System;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.UI.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnfreezeDateSelectionPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public UnfreezeDateSelectionPopup()
        {
            InitializeComponent();
            // This must run after InitializeComponent, because PickerUnfreezeDate only exists once
            // the XAML has loaded.
            SetupUI();
        }

        private void SetupUI()
        {
            // The current time goes through the API date string and is parsed back, so the minimum
            // date keeps whatever that format keeps.
            PickerUnfreezeDate.datePicker.MinimumDate = Convert.ToDateTime(TTDateTime.ConvertToAPIDateStr(DateTime.Now));
        }

        private void CloseButton_Clicked(object sender, EventArgs e)
        {
            // This removes the topmost popup without animation, and the task is not awaited.
            PopupNavigation.Instance.PopAsync(false);
        }

        private void PickerUnfreezeDate_onSelectionChanged(object sender, DateEventArg e)
        {

        }

        private void SubmitTapped(object sender, EventArgs e)
        {

        }
    }
}
