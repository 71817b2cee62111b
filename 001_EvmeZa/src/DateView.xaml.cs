/*
 * The date-only twin of DateTimeView: a row that shows TitleText until a date is chosen and then
 * the date, over an invisible date picker. A tap opens the picker at Value; Done sets Value,
 * refreshes the labels and raises onSelectionChanged. The tap recognizer is removed while the
 * picker is open and added back when it loses focus. The picker is public so pages can set its
 * MinimumDate. Dates show as day/month/year.
 */
using System;
using System.Globalization;
using EvmeZa.Constant;
using EvmeZa.Object;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateView : StackLayout
    {
        public const string DateFormat = "dd/MM/yyyy";

        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(DateTime), typeof(DateView), DateTime.Today, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((DateView)bindable).OnValueChanged());

        public static readonly BindableProperty TitleTextProperty =
            BindableProperty.Create(nameof(TitleText), typeof(string), typeof(DateView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((DateView)bindable).SetLabelText());

        public event EventHandler<DateEventArg> onSelectionChanged;

        public DateTime Value
        {
            get { return (DateTime)GetValue(ValueProperty); }
            set
            {
                // Marks a value as chosen even when it equals the current one, which raises no
                // property change.
                isValueSet = true;
                SetValue(ValueProperty, value);
                SetLabelText();
            }
        }

        public string TitleText
        {
            get { return (string)GetValue(TitleTextProperty); }
            set { SetValue(TitleTextProperty, value); }
        }

        private readonly TapGestureRecognizer onTap = new TapGestureRecognizer();
        private bool isValueSet = false;

        public DateView()
        {
            InitializeComponent();
            datePicker.Format = DateFormat;
            datePicker.Unfocused += DatePicker_Unfocused;
            datePicker.onDoneClicked += DatePicker_onDoneClicked;
            onTap.Tapped += OnTap_Tapped;
            GridContent.GestureRecognizers.Add(onTap);
            SetLabelText();
        }

        void OnValueChanged()
        {
            isValueSet = true;
            SetLabelText();
        }

        private void OnTap_Tapped(object sender, EventArgs e)
        {
            datePicker.Date = Value.Date;
            GridContent.GestureRecognizers.Remove(onTap);
            Device.BeginInvokeOnMainThread(() => datePicker.Focus());
        }

        private void DatePicker_Unfocused(object sender, FocusEventArgs e)
        {
            if (!GridContent.GestureRecognizers.Contains(onTap))
                GridContent.GestureRecognizers.Add(onTap);
        }

        private void DatePicker_onDoneClicked(object sender, EventArgs e)
        {
            Value = datePicker.Date;
            onSelectionChanged?.Invoke(this, new DateEventArg(Value, Value.ToString(DateFormat, CultureInfo.InvariantCulture)));
        }

        void SetLabelText()
        {
            // Until a value is set, the row shows the title in grey and the caption above stays
            // transparent; afterwards the caption shows the title and the row the date.
            lblContent.Text = isValueSet ? Value.ToString(DateFormat, CultureInfo.InvariantCulture) : TitleText;
            lblPickerTitle.Text = TitleText;
            if (isValueSet)
            {
                lblPickerTitle.TextColor = ColorExt.EditorDefaultColor;
                lblContent.TextColor = ColorExt.titleTextColor;
            }
        }
    }
}
