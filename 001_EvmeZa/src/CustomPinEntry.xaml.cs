/*
 * Collects a six-digit PIN typed into six single-character boxes and keeps the two-way bindable
 * Pin equal to their joined text. Each box's TextChanged handler rebuilds Pin. When a box is
 * emptied, its handler moves focus back one box. When a box receives more than one character, its
 * handler copies the newly added part into the next box and focuses that box, so typing flows left
 * to right. The last box unfocuses itself and raises PinCompleted once it holds a digit, and while
 * Pin is empty any focused later box hands focus back to the first.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using EvmeZa.Constant;
using System.Threading.Tasks;

namespace EvmeZa
{
    public partial class CustomPinEntry : StackLayout
    {
        public string Pin
        {
            get { return (string)GetValue(PinProperty); }
            set { SetValue(PinProperty, value); }
        }

        /// <summary>
        /// The default is null, but SetupControl sets Pin to an empty string right after
        /// InitializeComponent.
        /// </summary>
        public static BindableProperty PinProperty = BindableProperty.Create(
            propertyName: "Pin",
            returnType: typeof(string),
            declaringType: typeof(CustomPinEntry),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Raised only by Entry6's handler, after UpdatePin, so subscribers can read the complete
        /// Pin.
        /// </summary>
        public event EventHandler PinCompleted;

        public CustomPinEntry()
        {
            InitializeComponent();
            this.SetupControl();
        }

        /// <summary>
        /// Entry1 gets no Focused handler; since Entry_Focused focuses Entry1, wiring it there
        /// would make Entry1 keep refocusing itself while Pin is empty.
        /// </summary>
        private void SetupControl()
        {
            this.Pin = string.Empty;

            this.Entry1.TextChanged += Entry1_TextChanged;
            this.Entry2.TextChanged += Entry2_TextChanged;
            this.Entry3.TextChanged += Entry3_TextChanged;
            this.Entry4.TextChanged += Entry4_TextChanged;
            this.Entry5.TextChanged += Entry5_TextChanged;
            this.Entry6.TextChanged += Entry6_TextChanged;

            this.Entry2.Focused += Entry_Focused;
            this.Entry3.Focused += Entry_Focused;
            this.Entry4.Focused += Entry_Focused;
            this.Entry5.Focused += Entry_Focused;
            this.Entry6.Focused += Entry_Focused;
        }

        /// <summary>
        /// Makes entry start at the first box: while Pin is empty, focusing any of boxes 2–6 waits
        /// 50 ms and then moves focus to Entry1.
        /// </summary>
        async void Entry_Focused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(this.Pin))
            {
                await Task.Delay(50);
                this.Entry1.Focus();
            }
        }

        async void Entry6_TextChanged(object sender, TextChangedEventArgs e)
        {
            // After the 300 ms wait, the change is ignored if focus has left Entry6 in the
            // meantime.
            await Task.Delay(300);

            if (!this.Entry6.IsFocused)
                return;

            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                this.UpdatePin();
                this.Entry5.Focus();
            }
            else if (this.Entry6.Text.Length > 0)
            {
                // Unfocusing first means later text changes in Entry6 fail the focus check, so
                // PinCompleted is not raised again for them.
                this.Entry6.Unfocus();

                this.UpdatePin();
                this.PinCompleted?.Invoke(this, EventArgs.Empty);
            }
        }

        void Entry5_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Changes made while the box is unfocused are ignored, so text set from code does not
            // trigger the focus moves.
            if (!this.Entry5.IsFocused)
                return;

            this.UpdatePin();
            if (string.IsNullOrEmpty(e.NewTextValue))
                this.Entry4.Focus();
            else if (e.NewTextValue.Length > 1)
            {
                this.Entry6.Focus();
                // With an old value of "4" and a new value of "49", Substring(1) puts "9" into
                // Entry6; with no old value, the whole new text is passed on.
                this.Entry6.Text = e.NewTextValue.Substring(string.IsNullOrEmpty(e.OldTextValue) ? 0 : e.OldTextValue.Length);
            }
        }

        void Entry4_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!this.Entry4.IsFocused)
                return;

            this.UpdatePin();
            if (string.IsNullOrEmpty(e.NewTextValue))
                this.Entry3.Focus();
            else if (e.NewTextValue.Length > 1)
            {
                this.Entry5.Focus();
                this.Entry5.Text = e.NewTextValue.Substring(string.IsNullOrEmpty(e.OldTextValue) ? 0 : e.OldTextValue.Length);
            }
        }

        void Entry3_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!this.Entry3.IsFocused)
                return;

            this.UpdatePin();
            if (string.IsNullOrEmpty(e.NewTextValue))
                this.Entry2.Focus();
            else if (e.NewTextValue.Length > 1)
            {
                this.Entry4.Focus();
                this.Entry4.Text = e.NewTextValue.Substring(string.IsNullOrEmpty(e.OldTextValue) ? 0 : e.OldTextValue.Length);
            }
        }

        void Entry2_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!this.Entry2.IsFocused)
                return;

            this.UpdatePin();
            // The length check comes before the empty check here, which is the reverse of boxes
            // 3–5; an emptied box still sends focus back to Entry1.
            if (e.NewTextValue.Length > 1)
            {
                this.Entry3.Focus();
                this.Entry3.Text = e.NewTextValue.Substring(string.IsNullOrEmpty(e.OldTextValue) ? 0 : e.OldTextValue.Length);
            }
            else if (string.IsNullOrEmpty(e.NewTextValue))
                this.Entry1.Focus();
        }

        /// <summary>
        /// This is the first box, so an emptied box has no earlier box to move focus to.
        /// </summary>
        void Entry1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!this.Entry1.IsFocused)
                return;

            this.UpdatePin();
            if (e.NewTextValue?.Length > 1)
            {
                this.Entry2.Focus();
                this.Entry2.Text = e.NewTextValue.Substring(string.IsNullOrEmpty(e.OldTextValue) ? 0 : e.OldTextValue.Length);
            }
        }

        void UpdatePin()
        {
            // C# concatenation treats a null Text as empty, so unfilled boxes add nothing to Pin.
            this.Pin = this.Entry1.Text + this.Entry2.Text + this.Entry3.Text + this.Entry4.Text + this.Entry5.Text + this.Entry6.Text;
        }

        /// <summary>
        /// Pass true (the default) to disable all six boxes, or false to enable them again.
        /// </summary>
        public void DisableField(bool isLock = true)
        {
            this.Entry1.IsEnabled = !isLock;
            this.Entry2.IsEnabled = !isLock;
            this.Entry3.IsEnabled = !isLock;
            this.Entry4.IsEnabled = !isLock;
            this.Entry5.IsEnabled = !isLock;
            this.Entry6.IsEnabled = !isLock;
        }

        public void ResetPin()
        {
            this.Entry1.Text = "";
            this.Entry2.Text = "";
            this.Entry3.Text = "";
            this.Entry4.Text = "";
            this.Entry5.Text = "";
            this.Entry6.Text = "";
            // Pin is set directly because the TextChanged handlers skip boxes that are not
            // focused, so clearing them does not always rebuild Pin.
            this.Pin = "";
        }
    }
}
