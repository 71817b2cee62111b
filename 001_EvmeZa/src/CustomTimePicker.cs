/*
 * A TimePicker whose dialog has explicit Done and Cancel buttons. The platform renderer calls
 * TriggerDoneHandler after Done has set Time, even when the same time is picked again, and
 * TriggerCancelHandler when the dialog is dismissed, so views can act on a confirmed pick.
 */
using System;
using Xamarin.Forms;

namespace EvmeZa
{
    public class CustomTimePicker : TimePicker
    {
        public event EventHandler onDoneClicked;
        public event EventHandler onCancelClicked;

        public void TriggerDoneHandler()
        {
            onDoneClicked?.Invoke(this, EventArgs.Empty);
        }

        public void TriggerCancelHandler()
        {
            onCancelClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
