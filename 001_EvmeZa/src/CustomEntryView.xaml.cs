/*
 * Shows a caption, an input row and a divider, and switches between a collapsed look (large
 * caption, hidden input row, spacer box) and an open look (small highlighted caption, visible
 * input row) through UpdateStack. Focus events from the inner entry set IsEntryFocused, which
 * calls UpdateStack. Tapping the layout reveals the row and then focuses the entry. Text and
 * LabelText are bindable properties bound to the inner entry and caption, with the control as
 * their source, so Text flows both ways. A prefix label and a warning line under the divider are
 * toggled by their own methods.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using EvmeZa.Constant;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomEntryView : StackLayout, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler _PropertyChanged;

        public void RaiseEventChange(string propertyName)
        {
            // Listeners receive the property name as both sender and argument.
            _PropertyChanged?.Invoke(propertyName, new PropertyChangedEventArgs(propertyName));
        }

        //Add dependency properties

        public static readonly BindableProperty FocusedColorProperty =
            BindableProperty.Create(nameof(FocusedColor), typeof(Xamarin.Forms.Color), typeof(CustomEntryView), ColorExt.EditorFocusedColor);
        public Xamarin.Forms.Color FocusedColor
        {
            get { return (Xamarin.Forms.Color)GetValue(FocusedColorProperty); }
            set { SetValue(FocusedColorProperty, value); }
        }
        public static readonly BindableProperty _EntryHat =
            BindableProperty.Create("EntryHat", typeof(string), typeof(CustomEntryView), null);

        public string EntryHat
        {
            get { return (string)GetValue(_EntryHat); }
            // The prefix layout is refreshed only when the value is assigned through this setter;
            // a binding or a direct SetValue on _EntryHat does not call UpdateEntryHat.
            set { SetValue(_EntryHat, value);
                UpdateEntryHat(); }
        }

        public static readonly BindableProperty LabelTextProperty =
            BindableProperty.Create("LabelText", typeof(string), typeof(CustomEntryView), null);

        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set
            {
                SetValue(LabelTextProperty, value);
                RaiseEventChange(nameof(LabelText));
            }
        }
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(CustomEntryView), null,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var view = (CustomEntryView)bindable;
                    if (!string.IsNullOrEmpty((string)newValue) && !view.GridContent.IsVisible)
                        view.UpdateStack(view.IsEntryFocused);
                });

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                // SetValue comes first so the bound entry already holds the new text when
                // UpdateStack reads EntryText.Text.
                SetValue(TextProperty, value);

                // Text set in code while the row is collapsed opens it, so a prefilled value is
                // never hidden; empty or null text leaves the current look as it is.
                if (!string.IsNullOrEmpty(value))
                    if (!GridContent.IsVisible)
                        UpdateStack(IsEntryFocused);
                RaiseEventChange(nameof(Text));
            }
        }
        bool _AlwaysDisplayEntry = false;
        public bool AlwaysDisplayEntry
        {
            get => _AlwaysDisplayEntry;
            set
            {
                _AlwaysDisplayEntry = value;
                // Re-applies the layout with the current focus, so an empty, unfocused field opens
                // or collapses at once.
                UpdateStack(_isFocused);
            }
        }
        bool _isNumeric = false;
        public bool IsNumeric
        {
            get => _isNumeric;
            set
            {
                _isNumeric = value;
                // Passing false removes every behavior on the entry, not only the numeric one.
                if (value)
                    EntryText.Behaviors.Add(new NumericEntryBehavior());
                else
                    EntryText.Behaviors.Clear();
            }
        }
        bool _isFocused = false;
        public bool IsEntryFocused
        {
            get => _isFocused;
            set
            {
                _isFocused = value;
                UpdateStack(value);
            }
        }
        bool _isPassword = false;
        public bool IsPassword
        {
            get => _isPassword;
            set
            {
                _isPassword = value;
                EntryText.IsPassword = value;
            }
        }
        public CustomEntryView()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the named elements are not assigned before
            // it runs.
            SetupControl();
        }

        void SetupControl()
        {
            EntryText.Focused += EntryText_Focused;
            EntryText.Unfocused += EntryText_Unfocused;
            lblEntryText.SetBinding(Label.TextProperty, "LabelText");
            // Giving these children an explicit BindingContext stops them inheriting the page's
            // context, so they always bind to this control.
            lblEntryText.BindingContext = this;
            EntryText.SetBinding(Entry.TextProperty, "Text", BindingMode.TwoWay);
            EntryText.BindingContext = this;
        }

        void EntryText_Unfocused(object sender, FocusEventArgs e)
        {
            IsEntryFocused = false;
        }

        void EntryText_Focused(object sender, FocusEventArgs e)
        {
            IsEntryFocused = true;
        }
        //Open entry
        public void Stack_Tapped(object sender, EventArgs e)
        {
            // A tap on a field that already has focus is ignored.
            if (IsEntryFocused)
                return;
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The row is shown before Focus is called so the entry is on screen when it
                // receives focus.
                GridContent.IsVisible = true;

                //Add Delay to the calling layout finish the layout cycle
                await Task.Delay(100);
                EntryText.Focus();
            });
        }

        /// <summary>
        /// Focused always opens the row with an 11-point caption. When unfocused with empty text
        /// and AlwaysDisplayEntry false, the row hides, the caption returns to 13 points and
        /// FillBox keeps the height. Unfocused with text "12", the row stays open at 11 points.
        /// </summary>
        void UpdateStack(bool focused)
        {
            if (focused)
            {
                lblEntryText.TextColor = FocusedColor;
                Divider.BackgroundColor = FocusedColor;
                GridContent.IsVisible = true;
                lblEntryText.FontSize = 11;
            }
            else
            {
                lblEntryText.TextColor = ColorExt.EditorDefaultColor;
                Divider.BackgroundColor = ColorExt.EditorDefaultColor;
                GridContent.IsVisible = (!string.IsNullOrEmpty(EntryText.Text) || AlwaysDisplayEntry);
                lblEntryText.FontSize = (!GridContent.IsVisible ? 13 : 11);
            }

            //Hide Content when stack not focused and text is empty
            FillBox.IsVisible = (!GridContent.IsVisible);
        }

        private void UpdateEntryHat()
        {
            lblEntryHat.IsVisible= !string.IsNullOrEmpty(EntryHat);
            lblEntryHat.Text = EntryHat;
            if (lblEntryHat.IsVisible)
            {
                // A visible prefix takes column 0 and the entry moves to column 1 with span 1;
                // hiding the prefix later leaves the entry there.
                Grid.SetColumnSpan(EntryText, 1);
                Grid.SetColumn(EntryText, 1);
            }
        }
        public void ShowAlertText(string msg)
        {
            // The message replaces any earlier one.
            lblAlert.IsVisible = true;
            lblAlert.Text = msg;
        }

        public void HideAlertText()
        {
            // Text is cleared only when the line was showing.
            if(lblAlert.IsVisible)
            {
                lblAlert.IsVisible = false;
                lblAlert.Text = null;
            }
        }
    }
}
