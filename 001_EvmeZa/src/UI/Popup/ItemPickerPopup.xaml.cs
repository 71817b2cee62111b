/*
 * Shows a popup with a centered list of Items and can preselect and scroll to one of them. A
 * tapped row's index is reported through a one-time callback, and then the popup closes. The
 * caller builds the popup, sets ItemSelectedAction and calls Show, which pushes the popup without
 * animation.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Collections.Generic;
using System.Linq;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using EvmeZa.UI;

namespace EvmeZa.UI.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemPickerPopup : PopupPage
    {
        CustomListView lvPicker;
        public System.Action<int> ItemSelectedAction = null;

        public ItemPickerPopup(string title, List<Item> Items, Item selectedItem = null)
        {
            // The list is built before InitializeComponent but is added to StacklvPicker only
            // after InitializeComponent has created the XAML elements.
            lvPicker = new CustomListView
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowHeight = 40,
                Bounce = false,
                VerticalScrollBarVisibility = false,
                SeparatorVisibility = SeparatorVisibility.None,
                Footer = new BoxView {
                    HeightRequest = 0
                },
                ItemTemplate = TTViewCell.getTextTemplate(TextAlignment.Center, "name"),
            };

            InitializeComponent();

            Animation = null;
            HasSystemPadding = true;
            StacklvPicker.HeightRequest = 160;
            StacklvPicker.Children.Add(lvPicker);
            lblTitle.Text = title;
            lvPicker.ItemsSource = Items;
            lvPicker.ItemTapped += lvPicker_ItemTapped;

            if (selectedItem != null)
            {
                // A match on itemKey is tried first, and intKey is used only when itemKey is
                // empty. An intKey of 0 or less preselects nothing, and if nothing matches,
                // SelectedItem becomes null.
                if (!string.IsNullOrEmpty(selectedItem.itemKey)) //item key
                {
                    lvPicker.SelectedItem = Items.FirstOrDefault(x => x.itemKey.Equals(selectedItem.itemKey));
                    lvPicker.ScrollTo(lvPicker.SelectedItem,ScrollToPosition.Center,false);
                }
                else
                {
                    if (selectedItem.intKey > 0) //int key
                    {
                        lvPicker.SelectedItem = Items.FirstOrDefault(x => x.intKey.Equals(selectedItem.intKey));
                        lvPicker.ScrollTo(lvPicker.SelectedItem, ScrollToPosition.Center, false);
                    }
                }
            }
            
        }

        async void lvPicker_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }
            
            Item data = e.Item as Item;

            // Taps on rows that can't be clicked are ignored, and the popup stays open.
            if (!data.isItemClickable)
            {
                return;
            }
            
            // The value passed is the row's position in Items, not a key: tapping the third row
            // passes 2.
            ItemSelectedAction?.Invoke(e.ItemIndex); // if item picker got event trigger, invoke event.

            //clear action once got event
            ItemSelectedAction = null;
            
            // This pops whichever popup is on top of the stack, and the count check keeps it from
            // popping an empty stack.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
                await PopupNavigation.Instance.PopAsync(false);
        }

        public void Show()
        {
            // The push is not awaited, so Show returns before the popup appears.
            PopupNavigation.Instance.PushAsync(this, false);
        }
    }
}
