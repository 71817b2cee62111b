/*
 * Shows a mm:ss countdown by binding its own Text to a private LabelTimerModel, which holds the
 * remaining seconds and ticks once a second. When the model runs out, this label raises its own
 * OnTimerOut.
 */
using System;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace EvmeZa
{
	public class CustomTimerLabel : Label
	{
		LabelTimerModel timerModel;
		private readonly DelegateWeakEventManager OnTimerOutWeakEvent = new DelegateWeakEventManager();
        public event EventHandler OnTimerOut
        {
            add { OnTimerOutWeakEvent.AddEventHandler(value); }
            remove { OnTimerOutWeakEvent.RemoveEventHandler(value); }
        }
		public bool IsRunning { get { return timerModel.IsRunning; } }
		public CustomTimerLabel()
		{
			timerModel = new LabelTimerModel();
			// Text follows the model's LabelText, so it shows the default "15:00" until a
			// countdown starts.
			this.SetBinding(Label.TextProperty, "LabelText");
			this.BindingContext = timerModel;
			timerModel.OnTimerOut += TimerModel_OnTimerOut;


		}

		private void TimerModel_OnTimerOut(object sender, EventArgs e)
		{
            OnTimerOutWeakEvent.RaiseEvent(null, EventArgs.Empty, nameof(OnTimerOut));
        }

		public void StartCountDown(int sec)
		{
			timerModel.StartTimer(sec, 1);
		}

		public void StopCountDown()
		{
			timerModel.StopTimer();
		}
	}
}
