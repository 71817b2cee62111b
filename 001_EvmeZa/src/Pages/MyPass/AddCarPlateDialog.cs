/*
 * Shows a popup where the user types a car plate, or picks one from an optional vehicle list, and
 * then confirms it. The list appears only when vehicles are supplied, and choosing one copies its
 * registration number into the entry. Confirming passes the cleaned-up plate to the callback given
 * at construction and closes the popup.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;

namespace EvmeZa.Pages.MyPass
{
    public partial class AddCarPlateDialog : PopupPage
    {
        public List<VehicleData> CarPlateData { get; set; }
        private Action<string> OnCarPlateAdded;
        public AddCarPlateDialog(Action<string> onCarPlateAdded, List<VehicleData> carPlateData = null)
        {
            OnCarPlateAdded = onCarPlateAdded;
            CarPlateData = carPlateData;
            InitializeComponent();
            if (CarPlateData != null && CarPlateData.Count > 0)
            {
                vehicleListLabel.IsVisible = true;
                ListViewFrame.IsVisible = true;
                PopupListView.ItemsSource = CarPlateData;
                PopupListView.ItemTemplate = TTViewCell.getTextTemplate(TextAlignment.Center, "registrationNumber");
                PopupListView.ItemSelected += PopupListView_ItemSelected;
                // Each row is given 30 units of height. For example, 5 vehicles give 150, while 20
                // give 600, which the next line caps at 360.
                int listHeight = carPlateData != null ? 30 * carPlateData.Count : 0;
                PopupListView.HeightRequest = listHeight > 360 ? 360 : listHeight;
            }
        }

        private void PopupListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            VehicleData data = e.SelectedItem as VehicleData;
            if (data != null)
            {
                carPlateEntry.Text = data.registrationNumber;
            }
        }

        private async void btnAdd_Clicked(object sender, EventArgs e)
        {
            // Ignores further taps while the popup closes, so the callback cannot fire twice from
            // one dialog.
            btnAdd.InputTransparent = true;
            // Trims the text, removes inner spaces and upper-cases it, so " ab 123 " becomes
            // "AB123". An empty entry sends null.
            OnCarPlateAdded?.Invoke(carPlateEntry.Text?.Trim().Replace(" ", string.Empty).ToUpperInvariant());
            await PopupNavigation.Instance.PopAsync();
            btnAdd.InputTransparent = false;
        }

        private void carPlateEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps Add disabled while the entry is empty or holds only whitespace.
            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue.Trim()))
            {
                btnAdd.IsSetDisabled = false;
            }
            else
            {
                btnAdd.IsSetDisabled = true;
            }
        }
        private async void CloseButton_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
