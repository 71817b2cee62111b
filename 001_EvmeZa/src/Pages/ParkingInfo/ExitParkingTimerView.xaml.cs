/*
 * Drives a countdown shown by a view whose two labels bind to Description and Timer.
 * StartCountDown stores the callback and the starting seconds, then a one-second
 * System.Timers.Timer lowers the count on each tick and rewrites Timer as minutes:seconds. At zero
 * the callback runs and StopTimer detaches the timer and drops both it and the callback.
 */
using System;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages.ParkingInfo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExitParkingTimerView : ContentView
    {
        public ExitParkingTimerView()
        {
            InitializeComponent();
        }
    }

    public class ExitParkingTimerVM : ObservableObject
    {
        string _Description;
        public string Description
        {
            get => _Description;
            set
            {
                _Description = value;
                OnPropertyChanged(nameof(Description));
            }
        }
        string _Timer;
        public string Timer
        {
            get => _Timer;
            set
            {
                _Timer = value;
                OnPropertyChanged(nameof(Timer));
            }

        }

        private System.Timers.Timer timer;
        Action OnTimerOut;
        int RemainSeconds;

        private void StartTimer(int seconds)
        {
            timer = new System.Timers.Timer(1000);
            timer.Elapsed += Timer_Elapsed;
            timer.Enabled = true;
            timer.Start();
        }

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The display is first set on the first tick, one second after the start; starting
            // from 90, that tick leaves 89 and shows 01:29.
            RemainSeconds--;
            var ts = TimeSpan.FromSeconds(RemainSeconds);
            Timer = ts.ToString("mm\\:ss");

            // The check comes after the update, so 00:00 is shown before the callback runs, and
            // clearing OnTimerOut in StopTimer keeps it from firing again.
            if (RemainSeconds <= 0)
            {
                var callback = OnTimerOut;
                StopTimer();
                callback?.Invoke();
            }
        }

        /// <summary>
        /// With no timer left, a further call only clears the callback.
        /// </summary>
        public void StopTimer()
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Enabled = false;
                timer.Elapsed -= Timer_Elapsed;
                timer = null;
            }
            OnTimerOut = null;
        }

        public void StartCountDown(int seconds, Action timeOutCallback)
        {
            StopTimer();
            OnTimerOut = timeOutCallback;
            RemainSeconds = seconds;
            StartTimer(seconds);
        }

    }
}
