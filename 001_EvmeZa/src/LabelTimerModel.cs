/*
 * Counts down whole seconds with a System.Timers.Timer and publishes the remaining time as
 * LabelText in mm:ss form. StartTimer stops any running timer, then sets the count and the text
 * before starting a new timer. Each elapsed interval calls Tick, which lowers the count and
 * updates the text. Once the count drops below zero, Tick stops the timer and raises OnTimerOut
 * through a weak event manager, so that event does not keep its subscribers alive.
 */
using System;
using System.ComponentModel;
using System.Timers;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;


namespace EvmeZa
{
	public class LabelTimerModel : BindableObject, INotifyPropertyChanged
	{
		/// <summary>
		/// Backing store for the <see cref="LabelText"/> bindable property.
		/// </summary>
		public static readonly BindableProperty LabelTextProperty =
			BindableProperty.Create(nameof(LabelText), typeof(string), typeof(LabelTimerModel), "15:00");

		private readonly DelegateWeakEventManager OnTimerOutWeakEvent = new DelegateWeakEventManager();
		public event EventHandler OnTimerOut
		{
			add { OnTimerOutWeakEvent.AddEventHandler(value); }
			remove { OnTimerOutWeakEvent.RemoveEventHandler(value); }
		}

		private Timer timer;

		private int RemainTime;
		public void RaiseEventChange(string propertyName)
		{
			_PropertyChanged?.Invoke(propertyName, new PropertyChangedEventArgs(propertyName));
		}
		public event PropertyChangedEventHandler _PropertyChanged;

		public string LabelText
		{
			get { return (string)GetValue(LabelTextProperty); }
			set
			{
				SetValue(LabelTextProperty, value);
				RaiseEventChange(nameof(LabelText));
			}
		}
		public bool IsRunning { get { return (timer != null && timer.Enabled); } }

		public void StartTimer(int period, double interval)
		{
			this.StopTimer();
			RemainTime = period;
			TimeSpan time = TimeSpan.FromSeconds(RemainTime);
			string str = time.ToString(@"mm\:ss");
			LabelText = str;
			timer = new Timer(interval * 1000);
			Timer current = timer;
			timer.Elapsed += (sender, e) => Device.BeginInvokeOnMainThread(() => { if (timer == current) this.Tick(); });
			timer.Enabled = true;
			timer.Start();
		}

		public void StopTimer()
		{
			if (timer != null)
			{
				timer.Stop();
				timer = null;
			}
		}

		/// <summary>
		/// Example: StartTimer(3, 1) shows 00:03, then ticks show 00:02, 00:01 and 00:00. The
		/// fourth tick takes the count to -1, stops the timer and raises OnTimerOut, about four
		/// seconds after the start.
		/// </summary>
		private void Tick()
		{
			RemainTime--;
			if (RemainTime >= 0)
			{
				TimeSpan time = TimeSpan.FromSeconds(RemainTime);
				string str = time.ToString(@"mm\:ss");
				LabelText = str;
			}
			if (RemainTime < 0)
			{
				this.StopTimer();
                OnTimerOutWeakEvent.RaiseEvent(null, EventArgs.Empty, nameof(OnTimerOut));
			}
		}
	}
}
