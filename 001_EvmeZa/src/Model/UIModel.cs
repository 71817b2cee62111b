/*
 * Provides view models for two shared UI parts. BtnOTPModel drives a one-time-code button:
 * IsEnable and the countdown decide whether it is drawn transparent, and IsOTPSent picks between
 * the ready and waiting captions. StartTimer counts a period down on a System.Timers.Timer, adds a
 * mm:ss suffix to the caption on each tick and sends a "TimerStopped" message through
 * MessagingCenter when it reaches zero. HeaderBarModel holds the icons and visibility for a
 * header's left slot and its two right slots. It turns each enabled flag into input transparency
 * and opacity.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using System.Timers;
using EvmeZa.SystemService;
namespace EvmeZa.Model
{
    public class BtnOTPModel : BindableObject, INotifyPropertyChanged
    {

        /// <summary>
        /// This event is separate from BindableObject's own PropertyChanged. RaiseEventChange
        /// passes the property name both as the sender and in the event args.
        /// </summary>
        public event PropertyChangedEventHandler _PropertyChanged;
        public void RaiseEventChange(String propertyName)
        {
            if (this._PropertyChanged != null)
                _PropertyChanged(propertyName, new PropertyChangedEventArgs(propertyName));
        }
        public String LabelText
        {
            get { return (String)GetValue(LabelTextProperty); }
            set
            {
                SetValue(LabelTextProperty, value);
                RaiseEventChange("LabelText");
            }
        }
        /// <summary>
        /// Shows the resource text until UpdateLabelText first runs.
        /// </summary>
        public static readonly BindableProperty LabelTextProperty =
      BindableProperty.Create("LabelText", typeof(string), typeof(BtnOTPModel), ResourceLoader.Instance.GetString("send_activation_code"), BindingMode.Default);
        public bool Transparent
        {
            get { return (bool)GetValue(TransparentProperty); }
            set
            {
                SetValue(TransparentProperty, value);
                RaiseEventChange("Transparent");
            }
        }
        /// <summary>
        /// Starts as true, so the button looks inactive until IsEnable is set to true while no
        /// countdown is running.
        /// </summary>
        public static readonly BindableProperty TransparentProperty =
      BindableProperty.Create("Transparent", typeof(bool), typeof(BtnOTPModel), true, BindingMode.Default);

        private bool _isEnable = false;
        /// <summary>
        /// Every set re-evaluates Transparent, even when the value does not change.
        /// </summary>
        public bool IsEnable
        {
            get
            {
                return _isEnable;
            }
            set
            {
                _isEnable = value;
                UpdateBtn();
            }
        }
        String ReadyString = String.Empty;
        String WaitingString = "";
        /// <summary>
        /// readyString is shown before a code is sent, and waitingString once IsOTPSent is true.
        /// </summary>
        public BtnOTPModel(String readyString, String waitingString)
        {
            ReadyString = readyString;
            WaitingString = waitingString;
        }

        private void UpdateBtn()
        {
            // The button is active only when it is enabled and no time remains. For example,
            // IsEnable true with RemainTime 30 stays transparent.
            var isEnabled = IsEnable && RemainTime <= 0;
            Transparent = isEnabled ? false : true;
        }

        private bool _isOTPSent = false;
        public bool IsOTPSent
        {
            get
            {
                return _isOTPSent;
            }
            set
            {
                _isOTPSent = value;
                UpdateLabelText();
            }
        }
        private void UpdateLabelText()
        {
            // Example: RemainTime 75 gives "<waiting> (01:15)". At 0 no suffix is added.
            String newLabelText = IsOTPSent ? WaitingString : ReadyString;
            if (RemainTime > 0)
            {
                // add Time left
                TimeSpan t = TimeSpan.FromSeconds(this.RemainTime);
                String timeleft = String.Format("{0:D2}:{1:D2}", t.Minutes, t.Seconds);
                newLabelText = newLabelText + " (" + timeleft + ")";

            }
            LabelText = newLabelText;
        }

        System.Timers.Timer timer = null;
        int RemainTime = 0;

        /// <summary>
        /// period is the number of ticks and interval the seconds between them, so period 60 with
        /// interval 1 counts down one minute. The label always reads RemainTime as seconds,
        /// whatever the interval. With the flag set, the UTC start time is stored in Preferences
        /// under the key shown.
        /// </summary>
        public void StartTimer(int period, double interval, bool isNeedSaveRequestOTPDateTime = false)
        {
            StopTimer();
            RemainTime = period;
            timer = new System.Timers.Timer(interval * 1000);
            timer.Elapsed += (sender, e) => { if (sender == timer) Tick(); };
            timer.Enabled = true;
            if(isNeedSaveRequestOTPDateTime){ Xamarin.Essentials.Preferences.Set("SIGNUP_OTP_REQUESTED_DATE_TIME", DateTime.UtcNow);}
            timer.Start();
            UpdateBtn();
            UpdateLabelText();
        }
        /// <summary>
        /// Unlike StopTimer, this also clears IsOTPSent and refreshes the transparency and the
        /// caption, which brings the button back to its ready state.
        /// </summary>
        public void ResetTimer()
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
                timer = null;
            }
            RemainTime = 0;
            IsOTPSent = false;
            UpdateBtn();
            UpdateLabelText();
        }
        /// <summary>
        /// Only stops the timer and zeroes the count. The caption, IsOTPSent and Transparent stay
        /// as they were until something else updates them.
        /// </summary>
        public void StopTimer()
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
                timer = null;
            }
            RemainTime = 0;
        }
        /// <summary>
        /// Runs from the timer's Elapsed event, which System.Timers.Timer raises on a thread-pool
        /// thread.
        /// </summary>
        private void Tick()
        {
            RemainTime--;
            // The caption is refreshed before the zero check, so the final tick already shows no
            // suffix.
            UpdateLabelText();
            if (RemainTime <= 0)
            {
                RemainTime = 0;
                var current = timer;
                current?.Stop();
                current?.Dispose();
                UpdateBtn();
                timer = null;
                // Listeners subscribed to "TimerStopped" learn here that the countdown has ended
                // and the button may be active again.
                MessagingCenter.Send<BtnOTPModel>(this, "TimerStopped");
            }
        }
    }

    public class HeaderBarModel : Xamarin.CommunityToolkit.ObjectModel.ObservableObject
    {

        public HeaderBarModel() { }

        private string _LeftIcon;
        public string LeftIcon
        {
            get => _LeftIcon;
            set => SetProperty(ref _LeftIcon, value);
        }
        private bool _LeftIconVisible;
        public bool LeftIconVisible
        { 
            get => _LeftIconVisible;
            set => SetProperty(ref _LeftIconVisible, value);
        }

        private string _RightIcon;
        public string RightIcon
        {
            get => _RightIcon;
            set => SetProperty(ref _RightIcon, value);
        }
        private bool _RightIconVisible;
        public bool RightIconVisible
        {
            get => _RightIconVisible;
            set => SetProperty(ref _RightIconVisible, value);
        }
        private string _RightIcon2;
        public string RightIcon2
        {
            get => _RightIcon2;
            set => SetProperty(ref _RightIcon2, value);
        }
        private bool _RightIconVisible2;
        public bool RightIconVisible2
        {
            get => _RightIconVisible2;
            set => SetProperty(ref _RightIconVisible2, value);
        }

        private bool _IsLeftBtnEnabled = true;
        public bool IsLeftBtnEnabled
        {
            get => _IsLeftBtnEnabled;
            // The view follows IsLeftBtnInputTransparent and LeftBtnOpacity, not this flag. When
            // disabled, the button ignores touches and is drawn at 40% opacity.
            set
            {
                _IsLeftBtnEnabled = value;
                if(value)
                {
                    IsLeftBtnInputTransparent = false;
                    LeftBtnOpacity = 1;
                }
                else
                {
                    IsLeftBtnInputTransparent = true;
                    LeftBtnOpacity = 0.4;
                }
            }
        }
        private bool _IsLeftBtnInputTransparent;
        public bool IsLeftBtnInputTransparent
        {
            get => _IsLeftBtnInputTransparent;
            set => SetProperty(ref _IsLeftBtnInputTransparent, value);
        }
        private Double _LeftBtnOpacity = 1.0;
        public Double LeftBtnOpacity
        {
            get => _LeftBtnOpacity;
            set => SetProperty(ref _LeftBtnOpacity, value);
        }

        private bool _IsRightBtnEnabled = true;
        public bool IsRightBtnEnabled
        {
            get => _IsRightBtnEnabled;
            // Mirrors IsLeftBtnEnabled for the right button, using the same 1 and 0.4 opacities.
            set
            {
                _IsRightBtnEnabled = value;
                if(value)
                {
                    IsRightBtnInputTransparent = false;
                    RightBtnOpacity = 1;
                }
                else
                {
                    IsRightBtnInputTransparent = true;
                    RightBtnOpacity = 0.4;
                }
            }
        }
        private bool _IsRightBtnInputTransparent;
        public bool IsRightBtnInputTransparent
        {
            get => _IsRightBtnInputTransparent;
            set => SetProperty(ref _IsRightBtnInputTransparent, value);
        }
        private Double _RightBtnOpacity = 1.0;
        public Double RightBtnOpacity
        {
            get => _RightBtnOpacity;
            set => SetProperty(ref _RightBtnOpacity, value);
        }
    }
    
}
