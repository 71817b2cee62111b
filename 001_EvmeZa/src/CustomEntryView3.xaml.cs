/*
 * Shows a one-line text entry that stays hidden until the control is tapped or the entry holds
 * text, with a divider line whose colour marks focus. A tap runs Stack_Tapped, which reveals
 * GridContent and then focuses EntryText. The IsEntryFocused, AlwaysDisplayEntry and Text setters
 * all route into UpdateStack, the one place that sets the divider colour and the entry's
 * visibility. Bindable properties hold the text, label, alert and focus colour, and their CLR
 * setters also raise _PropertyChanged. IsNumeric and IsPassword write straight to EntryText, so
 * they depend on InitializeComponent having already run.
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
    public partial class CustomEntryView3 : Grid, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only from the CLR setters below, with the property name passed both as sender and
        /// in the event args.
        /// </summary>
        public event PropertyChangedEventHandler _PropertyChanged;

        /// <summary>
        /// The null-conditional invoke makes this do nothing when no handler has subscribed.
        /// </summary>
        public void RaiseEventChange(string propertyName)
        {
            _PropertyChanged?.Invoke(propertyName, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// UpdateStack paints Divider with this colour only while the control is focused.
        /// </summary>
        public static readonly BindableProperty FocusedColorProperty =
            BindableProperty.Create(propertyName: nameof(FocusedColor),
                returnType: typeof(Color),
                declaringType: typeof(CustomEntryView2),
                defaultValue: ColorExt.EditorFocusedColor);

        public Color FocusedColor
        {
            set
            {
                SetValue(FocusedColorProperty, value);
            }
            get
            {
                return (Color)GetValue(FocusedColorProperty);
            }
        }

        /// <summary>
        /// The change callback runs on every value change, including changes made by bindings, and
        /// places EntryText through UpdateEntryHat.
        /// </summary>
        public static readonly BindableProperty _EntryHat =
            BindableProperty.Create(propertyName: nameof(EntryHat),
                returnType: typeof(string),
                  declaringType: typeof(CustomEntryView2),
                  defaultValue: null,
                  propertyChanged: (bindable, oldValue, newValue) =>
                  {
                      (bindable as CustomEntryView3).UpdateEntryHat();
                  });
        public string EntryHat
        {
            set
            {
                SetValue(_EntryHat, value);
                RaiseEventChange(nameof(EntryHat));
            }
            get
            {
                return (string)GetValue(_EntryHat);
            }
        }

        public static readonly BindableProperty LabelTextProperty =
            BindableProperty.Create(propertyName: nameof(LabelText),
                returnType: typeof(string),
                declaringType: typeof(CustomEntryView2), defaultValue: null);
        public string LabelText
        {
            set
            {
                SetValue(LabelTextProperty, value);
                RaiseEventChange(nameof(LabelText));
            }
            get
            {
                return (string)GetValue(LabelTextProperty);
            }
        }

        public static readonly BindableProperty TextProperty =
         BindableProperty.Create(propertyName: nameof(Text),
             returnType: typeof(string),
             declaringType: typeof(CustomEntryView2), defaultValue: null);
        /// <summary>
        /// Bindings write TextProperty directly, so the extra steps in this setter run only when
        /// Text is assigned in code.
        /// </summary>
        public string Text
        {
            set
            {
                SetValue(TextProperty, value);

                // When the value is non-empty and the entry area is hidden, UpdateStack re-runs
                // with the current focus. If the control is unfocused, visibility then depends on
                // EntryText.Text and AlwaysDisplayEntry, not on this value.
                if (!string.IsNullOrEmpty(value) && GridContent.IsVisible == false)
                {
                    UpdateStack(IsEntryFocused);
                }

                RaiseEventChange(nameof(Text));
            }
            get
            {
                return (string)GetValue(TextProperty);
            }
        }

        public static readonly BindableProperty AlertTextProperty =
            BindableProperty.Create(propertyName: nameof(AlertText),
                returnType: typeof(string),
                declaringType: typeof(CustomEntryView2), defaultValue: null);
        public string AlertText
        {
            set
            {
                SetValue(AlertTextProperty, value);
                RaiseEventChange(nameof(AlertText));
            }
            get
            {
                return (string)GetValue(AlertTextProperty);
            }
        }

        public static readonly BindableProperty IsShowAlertProperty =
            BindableProperty.Create(propertyName: nameof(IsShowAlert),
                returnType: typeof(bool),
                declaringType: typeof(CustomEntryView2), defaultValue: false);
        public bool IsShowAlert
        {
            set
            {
                SetValue(IsShowAlertProperty, value);
                RaiseEventChange(nameof(IsShowAlert));
            }
            get
            {
                return (bool)GetValue(IsShowAlertProperty);
            }
        }

        /// <summary>
        /// Assigning this re-checks visibility at once, using the stored focus flag.
        /// </summary>
        bool _AlwaysDisplayEntry;
        public bool AlwaysDisplayEntry
        {
            set
            {
                _AlwaysDisplayEntry = value;
                UpdateStack(_isFocused);
            }
            get
            {
                return _AlwaysDisplayEntry;
            }
        }

        bool _isNumeric;
        public bool IsNumeric
        {
            set
            {
                _isNumeric = value;

                // A true value adds a NumericEntryBehavior each time it is assigned. A false value
                // clears every behavior on EntryText.
                if (value)
                {
                    EntryText.Behaviors.Add(new NumericEntryBehavior());
                }
                else
                {
                    EntryText.Behaviors.Clear();
                }

            }
            get
            {
                return _isNumeric;
            }
        }


        bool _isFocused;
        /// <summary>
        /// Stack_Tapped reads this flag but never sets it, so it holds only what callers assign.
        /// </summary>
        public bool IsEntryFocused
        {
            set
            {
                _isFocused = value;
                UpdateStack(value);
            }
            get
            {
                return _isFocused;
            }
        }

        bool _isPassword;
        public bool IsPassword
        {
            set
            {
                _isPassword = value;
                // This writes through to EntryText, so it needs InitializeComponent to have run
                // first.
                EntryText.IsPassword = value;
            }
            get
            {
                return _isPassword;
            }
        }

        public CustomEntryView3()
        {
            // This creates EntryText, GridContent and Divider, which the setters dereference.
            InitializeComponent();
        }

        public void Stack_Tapped(object sender, EventArgs e)
        {
            // A tap does nothing while the control is already marked focused.
            if (IsEntryFocused)
                return;

            // The work is posted to the main thread: the entry area is shown first, and Focus is
            // called only after the 100 ms delay.
            Device.BeginInvokeOnMainThread(async () =>
            {

                GridContent.IsVisible = true;

                await Task.Delay(100);

                EntryText.Focus();
            });
        }

        void UpdateStack(bool focused)
        {

            // When focused, the divider takes FocusedColor and the entry area is shown whatever
            // the text.
            if (focused)
            {
                Divider.BackgroundColor = FocusedColor;
                GridContent.IsVisible = true;

            }
            else
            {
                // When unfocused, the divider resets to the default colour. The area stays visible
                // only if EntryText has text or AlwaysDisplayEntry is true; for example, empty
                // text with false hides it.
                Divider.BackgroundColor = ColorExt.EditorDefaultColor;

                GridContent.IsVisible = !string.IsNullOrEmpty(EntryText.Text) || AlwaysDisplayEntry;
            }

        }

        /// <summary>
        /// Moves EntryText to column 1 with a span of 1. The value of EntryHat itself is never
        /// read.
        /// </summary>
        void UpdateEntryHat()
        {
            Grid.SetColumnSpan(EntryText, 1);
            Grid.SetColumn(EntryText, 1);
        }
    }
}
