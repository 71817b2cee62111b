/*
 * Builds a floating-caption text field: a caption label, an entry with an optional prefix inside
 * GridContent, an underline, and a warning label beneath. The constructor loads the XAML layout,
 * then SetupControl wires the focus events and binds the child views to this control's own
 * bindable properties. Focus changes, Text, AlwaysDisplayEntry and taps all lead to UpdateStack,
 * which sets the colours, the caption size and whether the entry row shows. Alerts are driven by
 * IsShowAlert and AlertText, which ShowAlertText and HideAlertText set.
 */
namespace EvmeZa;

using System;
using System.Threading.Tasks;
using System.ComponentModel;
using EvmeZa.Constant;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CustomEntryView2 : Grid, INotifyPropertyChanged
{
    #region Public delegate

    public event PropertyChangedEventHandler _PropertyChanged;

    /// <summary>
    /// Raises _PropertyChanged, a separate event from the PropertyChanged that BindableObject
    /// already provides, and passes the property name itself as the sender.
    /// </summary>
    public void RaiseEventChange(string propertyName)
    {
        _PropertyChanged?.Invoke(propertyName, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

    #region Bindale properties

    /// <summary>
    /// UpdateStack reads this each time focus turns on and applies it to the caption and the
    /// underline.
    /// </summary>
    public static readonly BindableProperty FocusedColorProperty =
        BindableProperty.Create(nameof(FocusedColor), typeof(Color), typeof(CustomEntryView2),
            ColorExt.EditorFocusedColor,
            BindingMode.OneWay);

    public Color FocusedColor
    {
        get => (Color)GetValue(FocusedColorProperty);
        set => SetValue(FocusedColorProperty, value);
    }

    public static readonly BindableProperty _EntryHat =
                BindableProperty.Create("EntryHat", typeof(string), typeof(CustomEntryView2), null, BindingMode.OneWay, null, (bindable, oldValue, newValue) => (bindable as CustomEntryView2).UpdateEntryHat());

    /// <summary>
    /// Shows the prefix only for a non-empty EntryHat, then moves the entry into column 1 so that
    /// column 0 (sized Auto) holds the prefix. A null or empty value hides the label and leaves the
    /// entry's column unchanged.
    /// </summary>
    private void UpdateEntryHat()
    {
        lblEntryHat.IsVisible = !string.IsNullOrEmpty(EntryHat);
        lblEntryHat.Text = EntryHat;

        if (lblEntryHat.IsVisible)
        {
            Grid.SetColumnSpan(EntryText, 1);
            Grid.SetColumn(EntryText, 1);
        }
    }

    public string EntryHat
    {
        get
        {
            return (string)GetValue(_EntryHat);
        }
        set
        {
            SetValue(_EntryHat, value);
            RaiseEventChange("EntryHat");
        }
    }

    public static readonly BindableProperty LabelTextProperty =
        BindableProperty.Create(nameof(LabelText), typeof(string), typeof(CustomEntryView2), default(string),
            BindingMode.OneWay);

    public string LabelText
    {
        get => (string?)GetValue(LabelTextProperty);
        set
        {
            SetValue(LabelTextProperty, value);
            RaiseEventChange("LabelText");
        }
    }

    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(CustomEntryView2), default(string),
            BindingMode.TwoWay, null, (bindable, oldValue, newValue) =>
            {
                var view = (CustomEntryView2)bindable;
                if (!string.IsNullOrEmpty((string)newValue) && !view.GridContent.IsVisible)
                {
                    view.UpdateStack(view.IsEntryFocused);
                }
            });

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set
        {
            SetValue(TextProperty, value);

            // Acts only when non-empty text arrives while the entry row is hidden, for example a
            // value assigned while unfocused. Through the TwoWay binding EntryText.Text already
            // holds the value, so UpdateStack(false) shows GridContent and sets the caption to 11.
            if (!string.IsNullOrEmpty(value) && !GridContent.IsVisible)
            {
                UpdateStack(IsEntryFocused);
            }

            RaiseEventChange("Text");
        }
    }

    public static readonly BindableProperty AlertTextProperty =
        BindableProperty.Create(nameof(AlertText), typeof(string), typeof(CustomEntryView2), default(string),
            BindingMode.OneWay);

    public string AlertText
    {
        get => (string)GetValue(AlertTextProperty);
        set
        {
            SetValue(AlertTextProperty, value);
            RaiseEventChange("AlertText");
        }
    }

    public static readonly BindableProperty IsShowAlertProperty =
         BindableProperty.Create("IsShowAlert", typeof(bool), typeof(CustomEntryView2), false,
             BindingMode.OneWay);

    public bool IsShowAlert
    {
        get => (bool)GetValue(IsShowAlertProperty);
        set
        {
            SetValue(IsShowAlertProperty, value);
            RaiseEventChange("IsShowAlert");
        }
    }

    /// <summary>
    /// When true, the entry row stays visible even while unfocused and empty. The setter reapplies
    /// the layout at once with the current focus state.
    /// </summary>
    private bool _AlwaysDisplayEntry = false;
    public bool AlwaysDisplayEntry
    {
        get
        {
            return _AlwaysDisplayEntry;
        }
        set
        {
            _AlwaysDisplayEntry = value;
            UpdateStack(_isFocused);
        }
    }

    private bool _isNumeric = false;
    public bool IsNumeric
    {
        get
        {
            return _isNumeric;
        }
        set
        {
            _isNumeric = value;

            // Each true assignment adds a NumericEntryBehavior. False clears every behavior on the
            // entry, not only the numeric one.
            if (value)
            {
                EntryText.Behaviors.Add(new NumericEntryBehavior());
            }
            else
            {
                EntryText.Behaviors.Clear();
            }
        }
    }

    private bool _isFocused = false;
    /// <summary>
    /// Set by the entry's Focused and Unfocused handlers, and every assignment reapplies the layout
    /// through UpdateStack.
    /// </summary>
    public bool IsEntryFocused
    {
        get
        {
            return _isFocused;
        }
        set
        {
            _isFocused = value;
            UpdateStack(value);
        }
    }

    private bool _isPassword = false;
    public bool IsPassword
    {
        get
        {
            return _isPassword;
        }
        set
        {
            _isPassword = value;
            EntryText.IsPassword = value;
        }
    }

    #endregion

    #region Constructor

    public CustomEntryView2()
    {
        InitializeComponent();
        SetupControl();
    }

    #endregion

    #region Setup Control

    private void SetupControl()
    {
        EntryText.Focused += EntryText_Focused;
        EntryText.Unfocused += this.EntryText_Unfocused;

        // Each child's BindingContext is this control, so the paths name the bindable properties
        // above. The entry binding is TwoWay, so typed text flows back into Text.
        lblEntryText.SetBinding(Label.TextProperty, "LabelText");
        lblEntryText.BindingContext = this;

        EntryText.SetBinding(Entry.TextProperty, "Text", BindingMode.TwoWay);
        EntryText.BindingContext = this;

        lblAlert.SetBinding(Label.IsVisibleProperty, "IsShowAlert", BindingMode.OneWay);
        lblAlert.SetBinding(Label.TextProperty, "AlertText", BindingMode.OneWay);
        lblAlert.BindingContext = this;
    }

    private void EntryText_Unfocused(object sender, FocusEventArgs e)
    {
        IsEntryFocused = false;
    }

    private void EntryText_Focused(object sender, FocusEventArgs e)
    {
        IsEntryFocused = true;
    }

    public void Stack_Tapped(object sender, EventArgs e)
    {
        if (IsEntryFocused)
        {
            return;
        }

        Device.BeginInvokeOnMainThread(async () =>
        {
            // The entry sits inside GridContent, which is hidden while the field is empty and
            // unfocused. The grid is shown first and given 100 ms before Focus is requested.
            GridContent.IsVisible = true;
            await Task.Delay(100);

            EntryText.Focus();
        });
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Focused gives the accent colour, visible content and a caption of 11. Unfocused gives the
    /// default colour, and the content stays only with text or AlwaysDisplayEntry: empty text with
    /// the flag false hides it and restores the caption to 13.
    /// </summary>
    private void UpdateStack(bool focused)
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
            GridContent.IsVisible = !string.IsNullOrEmpty(EntryText.Text) || AlwaysDisplayEntry;
            lblEntryText.FontSize = GridContent.IsVisible ? 11 : 13;
        }
    }

    #endregion

    #region Public Method
    public void ShowAlertText(string? msg)
    {
        // lblAlert's IsVisible and Text are bound to these two properties, so setting them shows
        // the message.
        IsShowAlert = true;
        AlertText = msg;
    }

    public void HideAlertText()
    {
        // lblAlert.IsVisible mirrors IsShowAlert through its binding, so the reset runs only while
        // an alert is showing.
        if (lblAlert.IsVisible)
        {
            IsShowAlert = false;
            AlertText = null;
        }
    }
    #endregion
}
