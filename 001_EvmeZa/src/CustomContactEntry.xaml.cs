/*
 * A phone number field with a country code in front of it. The code shows the key of
 * SelectedItem (for example "+60"); tapping it opens a picker over ItemSource, listed by country
 * name. FullText is the code followed by the typed number. Like CustomEntryView, the field shows
 * TitleText large while it is empty and unfocused, and opens the input row, with a small title,
 * when tapped, focused, filled or when AlwaysShowEntry is set.
 */
using System;
using System.Collections.Generic;
using EvmeZa.Constant;
using EvmeZa.Object;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomContactEntry : StackLayout
    {
        public static readonly BindableProperty PickerTitleProperty =
            BindableProperty.Create(nameof(PickerTitle), typeof(string), typeof(CustomContactEntry), null,
                propertyChanged: (bindable, oldValue, newValue) => ((CustomContactEntry)bindable).PickerCountry.Title = (string)newValue);
        public string PickerTitle
        {
            get { return (string)GetValue(PickerTitleProperty); }
            set { SetValue(PickerTitleProperty, value); }
        }

        public static readonly BindableProperty TitleTextProperty =
            BindableProperty.Create(nameof(TitleText), typeof(string), typeof(CustomContactEntry), null,
                propertyChanged: (bindable, oldValue, newValue) => ((CustomContactEntry)bindable).lblTitle.Text = (string)newValue);
        public string TitleText
        {
            get { return (string)GetValue(TitleTextProperty); }
            set { SetValue(TitleTextProperty, value); }
        }

        bool _alwaysShowEntry;
        public bool AlwaysShowEntry
        {
            get => _alwaysShowEntry;
            set
            {
                _alwaysShowEntry = value;
                UpdateStack();
            }
        }

        public string Text
        {
            get => EntryContent.Text;
            set
            {
                EntryContent.Text = value;
                UpdateStack();
            }
        }

        public string FullText => SelectedItem?.itemKey + Text;

        List<Item> _itemSource;
        public List<Item> ItemSource
        {
            get => _itemSource;
            set
            {
                _itemSource = value;
                PickerCountry.ItemsSource = value;
                SelectInPicker();
            }
        }

        Item _selectedItem;
        public Item SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                lblPickerContent.Text = value?.itemKey;
                SelectInPicker();
            }
        }

        public CustomContactEntry()
        {
            InitializeComponent();
            EntryContent.Focused += (s, e) => UpdateStack();
            EntryContent.Unfocused += (s, e) => UpdateStack();
            EntryContent.TextChanged += (s, e) =>
            {
                if (!GridContent.IsVisible)
                    UpdateStack();
            };
        }

        void SelectInPicker()
        {
            // The chosen item may be an equal copy rather than a list entry, so it is found by key.
            int index = -1;
            if (ItemSource != null && SelectedItem != null)
                index = ItemSource.FindIndex(x => x.itemKey == SelectedItem.itemKey);
            if (PickerCountry.SelectedIndex != index)
                PickerCountry.SelectedIndex = index;
        }

        void PickerCountry_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picked = PickerCountry.SelectedItem as Item;
            if (picked != null && picked.itemKey != SelectedItem?.itemKey)
                SelectedItem = picked;
        }

        void PickerContent_Tapped(object sender, EventArgs e)
        {
            PickerCountry.Focus();
        }

        void Stack_Tapped(object sender, EventArgs e)
        {
            if (EntryContent.IsFocused)
                return;
            GridContent.IsVisible = true;
            FillBox.IsVisible = false;
            Device.BeginInvokeOnMainThread(() => EntryContent.Focus());
        }

        void UpdateStack()
        {
            bool focused = EntryContent.IsFocused;
            GridContent.IsVisible = focused || AlwaysShowEntry || !string.IsNullOrEmpty(EntryContent.Text);
            FillBox.IsVisible = !GridContent.IsVisible;
            lblTitle.FontSize = GridContent.IsVisible ? 11 : 13;
            lblTitle.TextColor = focused ? ColorExt.EditorFocusedColor : ColorExt.EditorDefaultColor;
            Divider.BackgroundColor = focused ? ColorExt.EditorFocusedColor : ColorExt.EditorDefaultColor;
        }
    }
}
