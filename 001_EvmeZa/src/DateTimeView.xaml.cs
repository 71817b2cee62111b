/*
 * Lets the user pick a date and time by tapping a row that shows the title as a placeholder and
 * later the chosen value, with a dropdown arrow and an alert line below. A tap fills two invisible
 * pickers from Value and focuses the date picker, and Done on the date picker moves on to the time
 * picker. Each Done combines the last confirmed date and time into Value, refreshes the labels and
 * raises onSelectionChanged. The tap recognizer is removed while editing and added back when
 * either picker loses focus.
 */
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using System;
using Xamarin.Forms;

namespace EvmeZa
{
    public partial class DateTimeView : StackLayout
    {
        public static readonly BindableProperty _value =
            BindableProperty.Create("Value", typeof(DateTime), typeof(DateTimeView), SettingInfo.currentDateTime, BindingMode.TwoWay);

        public static readonly BindableProperty _TitleText =
            BindableProperty.Create("TitleText", typeof(string), typeof(DateTimeView), null, BindingMode.TwoWay);

        public event EventHandler<DateEventArg> onSelectionChanged;
        public DateTime Value
        {
            get { return (DateTime)GetValue(_value); }
            set
            {
                SetValue(_value, value);
                // Marks that a real value exists, so SetLabelText shows valueStr instead of the
                // title. Values written by a binding go straight through SetValue and do not pass
                // through this setter.
                isValueSet = true;
                SetLabelText();
            }
        }

        public string TitleText
        {
            get { return (string)GetValue(_TitleText); }
            set
            {
                SetValue(_TitleText, value);
                SetLabelText();
            }
        }
        private TapGestureRecognizer onTap = new TapGestureRecognizer();

        private string _format = TTDateTime.getDateFormat() + " " + TTDateTime.getTimeFormat(withSecond: false);
        private bool isValueSet = false;
        private DateTime dateSelected;
        /// <summary>
        /// dateSelected and timeSelected hold only what was last confirmed with Done; until then
        /// they keep their defaults, which for the time is zero.
        /// </summary>
        private TimeSpan timeSelected;
        public string valueStr;
        private bool _isEditing;
        public bool IsEditing
        {
            get => _isEditing;
            set
            {
                _isEditing = value;
                ImgDropDown.Source = value ? imgArrowUp : imgArrowDown;
            }
        }

        string imgArrowDown = ImageExt.Icon_Grey_ArwDown;
        string imgArrowUp = ImageExt.Icon_Grey_ArwUp;

        public DateTimeView()
        {
            InitializeComponent();
            SetupControl();
            SetLabelText();
        }

        void SetupControl()
        {
            datePicker.Format = TTDateTime.getDateFormat();
            timePicker.Format = TTDateTime.getTimeFormat(withSecond: false);

            datePicker.Unfocused += DatePicker_Unfocused;
            timePicker.Unfocused += DatePicker_Unfocused;
            datePicker.onDoneClicked += DatePicker_onDoneClicked;
            timePicker.onDoneClicked += TimePicker_onDoneClicked;

            onTap.Tapped += OnTap_Tapped;
            GridContent.GestureRecognizers.Add(onTap);

        }

        private void TimePicker_onDoneClicked(object sender, EventArgs e)
        {
            timeSelected = timePicker.Time;
            updateValue();
        }

        private void DatePicker_onDoneClicked(object sender, EventArgs e)
        {
            dateSelected = datePicker.Date;
            updateValue();
            timePicker.Focus();
        }

        private void OnTap_Tapped(object sender, System.EventArgs e)
        {
            IsEditing = true;
            datePicker.Date = Value.Date;
            timePicker.Time = Value.TimeOfDay;

            // Removing the recognizer stops further taps from restarting the edit, and
            // DatePicker_Unfocused adds it back. Focus is queued on the main thread so that it
            // runs after this tap has finished.
            GridContent.GestureRecognizers.Remove(onTap);
            Device.BeginInvokeOnMainThread(() =>
            {
                datePicker.Focus();
            });
            
        }



        private void DatePicker_Unfocused(object sender, FocusEventArgs e)
        {
            IsEditing = false;
            if (!GridContent.GestureRecognizers.Contains(onTap))
                GridContent.GestureRecognizers.Add(onTap);

        }

        void updateValue()
        {
            // Example: after Done on a date with no time confirmed yet, timeSelected is zero, so
            // Value is that date at midnight until Done is pressed on the time picker.
            Value = dateSelected + timeSelected;
            valueStr = (Value.ToString(_format, TTDateTime.ci));
            SetLabelText();

            onSelectionChanged?.Invoke(this, new DateEventArg(Value, valueStr));
        }

        void SetLabelText()
        {
            // Until a value is set, the content label shows the title and the title label above
            // keeps its transparent XAML colour. Once a value is set, both colours change and are
            // never changed back.
            lblContent.Text = isValueSet ? valueStr : TitleText;
            lblPickerTitle.Text = TitleText;
            if (isValueSet)
            {
                lblPickerTitle.TextColor = ColorExt.EditorDefaultColor;
                lblContent.TextColor = ColorExt.titleTextColor;
            }
        }

        public void ShowAlertText(string msg)
        {
            lblAlert.Text = msg;
            lblAlert.IsVisible = true;
        }

        public void HideAlertText()
        {
            lblAlert.Text = null;
            lblAlert.IsVisible = false;
        }
    }
}
