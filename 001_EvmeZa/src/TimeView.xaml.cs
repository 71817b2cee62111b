/*
 * Makes a tappable time field: a tap opens a hidden time picker preset to the current Value, and
 * its Done event stores the chosen time in Value, formats it into valueStr, refreshes the labels
 * and raises onSelectionChanged. The tap recognizer is detached while the picker is open and
 * reattached when the picker loses focus. Until a time is picked, the content label shows the
 * title text; after that it shows the formatted time, and the small title above it becomes
 * visible.
 */
namespace EvmeZa {
  using System;
  using EvmeZa.Constant;
  using EvmeZa.General;
  using EvmeZa.Object;
  using Xamarin.Forms;
  using Xamarin.Forms.Xaml;

  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class TimeView : StackLayout {

    public static readonly BindableProperty _value = BindableProperty.Create("Value", typeof(DateTime), typeof(TimeView), SettingInfo.currentDateTime, BindingMode.TwoWay);
    public static readonly BindableProperty _TitleText = BindableProperty.Create("TitleText", typeof(string), typeof(TimeView), null, BindingMode.TwoWay);
    public static readonly BindableProperty _timeformat = BindableProperty.Create("TimeFormat", typeof(TimeFormats), typeof(TimeView), TimeFormats.Hr12, BindingMode.TwoWay);
    public DateTime Value {
      get=> (DateTime)GetValue(_value);
      set {
        SetValue(_value, value);
        // Any assignment marks the field as set, even one that repeats the default, so
        // SetLabelText shows valueStr from then on instead of the title.
        this.isValueSet = true;
        this.valueStr = value.ToString(_format, TTDateTime.ci);
        this.SetLabelText();
      }
    }

    public string TitleText {
      get=> (string)GetValue(_TitleText);
      set {
        SetValue(_TitleText, value);
        this.SetLabelText();
      }
    }

    public TimeFormats TimeFormat {
      get=> (TimeFormats)GetValue(_timeformat);
      set {
        SetValue(_timeformat, value);
        // Keeps the format string used for valueStr in step with the enum, so only picks made
        // after this change use the new format.
        this._format = TTDateTime.getTimeFormat((int) value);
        this.SetLabelText();
      }
    }

    public event EventHandler<TimeEventArg> onSelectionChanged;

    public bool IsEditing {
      get => this._isEditing;
      set {
        this._isEditing = value;
        this.ImgDropDown.Source = (value == true) ? imgArrowUp : imgArrowDown;
      }
    }

    TapGestureRecognizer onTap = new TapGestureRecognizer();
    string _format = TTDateTime.getTimeFormat();
    bool isValueSet = false;
    TimeSpan timeSelected;
    bool _isEditing;

    string imgArrowDown = ImageExt.Icon_Grey_ArwDown;
    string imgArrowUp = ImageExt.Icon_Grey_ArwUp;

    public string valueStr = null;

    public TimeView() {
      this.InitializeComponent();
      this.SetupControl();
      this.SetLabelText();
    }

    void SetupControl() {
      timePicker.Format = TTDateTime.getTimeFormat();
      timePicker.Unfocused += TimePicker_Unfocused;
      timePicker.onDoneClicked += TimePicker_onDoneClicked;

      this.onTap.Tapped += OnTap_Tapped;
      this.GridContent.GestureRecognizers.Add(onTap);
    }

    void TimePicker_onDoneClicked(object sender, EventArgs e) {
      timeSelected = this.timePicker.Time;
      this.updateValue();
    }

    void OnTap_Tapped(object sender, EventArgs e) {
      this.IsEditing = true;
      this.timePicker.Time = Value.TimeOfDay;
      // Detached while the picker is open so that more taps do not restart editing;
      // TimePicker_Unfocused attaches it again.
      this.GridContent.GestureRecognizers.Remove(onTap);
      // Focus is queued on the main thread, so it runs after this tap handler has returned.
      Device.BeginInvokeOnMainThread(()=> {
        this.timePicker.Focus();
      });
    }

    void TimePicker_Unfocused(object sender, FocusEventArgs e) {
      this.IsEditing = false;
      this.GridContent.GestureRecognizers.Add(onTap);
    }

    
    void updateValue() {
      Value = default(DateTime) + this.timeSelected;
      valueStr = Value.ToString(_format, TTDateTime.ci);
      SetLabelText();
      onSelectionChanged?.Invoke(this, new TimeEventArg(Value.TimeOfDay, valueStr));
    }

    void SetLabelText() {
      // Until a value is set, the labels keep their layout colours, with the upper title
      // transparent. These colours are never reset once a value has been set.
      lblContent.Text = (isValueSet == true) ? valueStr : TitleText;
      lblPickerTitle.Text = TitleText;
      if (isValueSet) {
        lblPickerTitle.TextColor = ColorExt.EditorDefaultColor;
        lblContent.TextColor = ColorExt.titleTextColor;
      }
    }

    public void ShowAlertText(string msg) {
      this.lblAlert.Text = msg;
      this.lblAlert.IsVisible = true;
    }

    public void HideAlertText() {
      this.lblAlert.Text = null;
      this.lblAlert.IsVisible = false;
    }
  }
}
