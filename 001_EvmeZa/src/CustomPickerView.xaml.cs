/*
 * Keeps a chosen Item in step with a bindable key and item list, redraws the labels, and opens an
 * ItemPickerPopup on tap. A new SelectedItemKey, from a binding or from the popup, is looked up in
 * ItemSource by its property-changed callback. Assigning SelectedItem then repaints the caption
 * and value labels. A tap sets IsEditing, which shows the up arrow until the popup disappears.
 * ItemSource must be set before a key can resolve to an item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EvmeZa.Constant;
using EvmeZa.Object;
using EvmeZa.UI.Popup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomPickerView : StackLayout, INotifyPropertyChanged
    {
        /// <summary>
        /// Separate from the PropertyChanged event that the view already inherits; handlers receive
        /// the property name as the sender.
        /// </summary>
        public event PropertyChangedEventHandler _PropertyChanged;

        public void RaiseEventChange(string propertyName)
        {
            _PropertyChanged?.Invoke(propertyName, new PropertyChangedEventArgs(propertyName));
        }

        public event EventHandler<EventItem> OnItemSelected;

        #region BindableProperty
        public string PickerTitle
        {
            get { return (string)GetValue(PickerTitleProperty); }
            set
            {
                SetValue(PickerTitleProperty, value);
                // SetValue runs first so the bound lblPickerTitle already holds the new title when
                // UpdateLabel copies it as a placeholder.
                UpdateLabel();
                RaiseEventChange(nameof(PickerTitle));
            }
        }

        public string SelectedItemKey
        {
            get { return (string)GetValue(SelectedItemKeyProperty); }
            set
            {
                SetValue(SelectedItemKeyProperty, value);
                RaiseEventChange(nameof(SelectedItemKey));
            }
        }

        public List<Item> ItemSource
        {
            get { return (List<Item>)GetValue(ItemSourceProperty); }
            set
            {
                SetValue(ItemSourceProperty, value);
                // Only a direct assignment clears the selection here, and it does not repaint the
                // labels.
                _SelectedItem = null;
                RaiseEventChange(nameof(ItemSource));
            }
        }
        #endregion

        public bool IsDisplayItemKey { get; set; }
        public int SelectedItemIndex
        {
            get
            {
                // Gives -1 when nothing is selected or the item is not in the list.
                return ItemSource.IndexOf(SelectedItem);
            }
        }
        private Item _SelectedItem;
        public Item SelectedItem
        {
            get { return _SelectedItem; }
            set
            {
                _SelectedItem = value;
                UpdateLabel();
            }
        }

        public bool IsDisplayTitleOnField { get; set; } = true;

        private bool _isEditing;
        public bool IsEditing
        {
            get { return _isEditing; }
            set
            {
                _isEditing = value;
                // The arrow points up while the popup is open.
                ImgDropDown.Source = value ? imgArrowUp : imgArrowDown;
            }
        }

        public static readonly BindableProperty PickerTitleProperty =
            BindableProperty.Create(
                "PickerTitle",
                typeof(string),
                typeof(CustomPickerView),
                default(string),
                propertyChanged: (bindable, oldValue, newValue) => ((CustomPickerView)bindable).UpdateLabel(),
                validateValue: null,
                defaultBindingMode: BindingMode.TwoWay,
                coerceValue: null,
                defaultValueCreator: null);

        public static readonly BindableProperty SelectedItemKeyProperty =
           BindableProperty.Create(
               "SelectedItemKey",
               typeof(string),
               typeof(CustomPickerView),
               default(string),
               BindingMode.TwoWay,
               null,
               (bindable, oldValue, newValue) =>
               {
                   var view = (CustomPickerView)bindable;
                   // Runs on every key change, bound or assigned. For items with keys "A" and "B",
                   // the key "B" selects the second item.
                   view.UpdateSelectedItem((string)newValue);
               },
               null,
               null,
               null);

        public static readonly BindableProperty ItemSourceProperty =
            BindableProperty.Create(
                "ItemSource",
                typeof(List<Item>),
                typeof(CustomPickerView),
                defaultValue: null,
                propertyChanged: null,
                validateValue: null,
                defaultBindingMode: BindingMode.TwoWay,
                coerceValue: null,
                defaultValueCreator: null);

        string imgArrowDown = ImageExt.Icon_Grey_ArwDown;
        string imgArrowUp = ImageExt.Icon_Grey_ArwUp;

        public CustomPickerView()
        {
            InitializeComponent();

            SetupControl();
        }

        void SetupControl()
        {
            lblPickerTitle.BindingContext = this;
            // The caption binds to this view, so its text follows PickerTitle.
            lblPickerTitle.SetBinding(Label.TextProperty, nameof(PickerTitle));
        }

        void UpdateLabel()
        {
            if (SelectedItem == null)
            {
                lblPickerTitle.IsVisible = false;
                // With no selection, the title serves as a placeholder in the value line and the
                // caption stays hidden.
                lblContent.Text = lblPickerTitle.Text;
                lblContent.TextColor = ColorExt.EditorDefaultColor;
            }
            else
            {
                lblPickerTitle.IsVisible = IsDisplayTitleOnField ? true : false;
                // IsDisplayItemKey chooses whether the field shows the item's key or its name.
                lblContent.Text = IsDisplayItemKey ? SelectedItem.itemKey : SelectedItem.name;
                lblContent.TextColor = ColorExt.SelectedTextColor;
            }
            // FillBox keeps the caption's 20-unit height whenever the caption is hidden, so the
            // field does not change height.
            FillBox.IsVisible = !lblPickerTitle.IsVisible;
        }

        void UpdateSelectedItem(string newValue)
        {
            // Null or empty keys, and a missing list, leave the current selection as it is.
            if (!string.IsNullOrEmpty(newValue) && ItemSource != null)
            {
                // An unknown key yields null, so the field goes back to showing the placeholder.
                SelectedItem = ItemSource.FirstOrDefault(x => x.itemKey.Equals(newValue));
            }
        }

        void Stack_Tapped(object sender, EventArgs e)
        {
            ShowPickerPopup();
            IsEditing = true;
        }

        void ShowPickerPopup()
        {
            var pickerView = new ItemPickerPopup(PickerTitle, ItemSource, SelectedItem)
            {
                ItemSelectedAction = (index) =>
                {
                    // The popup's index points into this same ItemSource list.
                    SelectedItem = ItemSource[index];
                    // The key setter fires the callback, which looks up the same item again, and a
                    // TwoWay binding passes the key back to the source.
                    SelectedItemKey = ItemSource[index].itemKey;

                    // Subscribers get both the index and the chosen item.
                    OnItemSelected?.Invoke(this, new EventItem(index, SelectedItem));
                },
            };
            pickerView.Disappearing += (sender, e) =>
            {
                // Runs whether or not an item was picked, so closing the popup always restores the
                // down arrow.
                IsEditing = false;
            };
            pickerView.Show();
        }

        public void ShowAlertText(string msg)
        {
            lblAlert.Text = msg;
            lblAlert.IsVisible = true;
        }

        public void HideAlertText()
        {
            // Clearing the text and hiding the label removes the warning line from the layout.
            lblAlert.Text = null;
            lblAlert.IsVisible = false;
        }
    }
}
