/*
 * Displays the supplied lot/gate entries in a popup list and passes whichever entry the user taps
 * to the callback given at construction.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using EvmeZa.Constant;
using EvmeZa.Object;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.UI.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BtnPageLotPicker : PopupPage
    {
        List<SPassLotGateData> LotGateDatas;
        Action<SPassLotGateData> OnSelected;

        public BtnPageLotPicker(List<SPassLotGateData> lotGateDatas,
                              Action<SPassLotGateData> onSelected)
        {
            LotGateDatas = lotGateDatas;
            OnSelected = onSelected;

            // Must run before the ItemsSource assignment, because it creates PopupListView.
            InitializeComponent();

            // Binds the caller's list instance itself.
            PopupListView.ItemsSource = LotGateDatas;
        }

        void PopupListView_ItemTapped(System.Object sender, ItemTappedEventArgs e)
        {
            // The cast holds because every row comes from the SPassLotGateData list.
            SPassLotGateData selectedItem = (SPassLotGateData)e.Item;
            // With a null callback, taps do nothing.
            OnSelected?.Invoke(selectedItem);
        }
    }
}
