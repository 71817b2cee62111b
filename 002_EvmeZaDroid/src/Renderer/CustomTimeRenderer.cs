/*
 * Android renderer for CustomTimePicker that builds its own 12-hour dialog, TimePickerDialg. That
 * dialog reports each wheel change through a callback into the renderer's hr and min fields. When
 * the dialog shows, its positive button is relabelled Done and given a handler that writes hr and
 * min into the element and raises the done handler. Cancelling raises the cancel handler instead.
 * The fields start from the opening time, so pressing Done with no change keeps that time.
 */
using System;
using Android.App;
using Android.Content;
using EvmeZa;
using EvmeZa.Droid.Renderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomTimePicker), typeof(CustomTimePickerRenderer))]
namespace EvmeZa.Droid.Renderer
{
    public class CustomTimePickerRenderer : TimePickerRenderer
    {
        Context context;
        int hr;
        int min;

        public CustomTimePickerRenderer(Context context) : base(context)
        {
            this.context = context;
        }

        protected override TimePickerDialog CreateTimePickerDialog(int hours, int minutes)
        {
            if (Element == null) return base.CreateTimePickerDialog(hours, minutes);

            hr = hours;
            min = minutes;
            // No TimeSet handler is passed, so the chosen time reaches the element only through
            // the Done button's click handler.
            TimePickerDialog dialog = new TimePickerDialg(context, null, hours, minutes, false, OnTimeSelected);

            dialog.ShowEvent += Dialog_ShowEvent;
            dialog.CancelEvent += Dialog_CancelEvent;

            return dialog;
        }

        private void Dialog_CancelEvent(object sender, EventArgs e)
        {
            CustomTimePicker customPicker = (CustomTimePicker)this.Element;
            customPicker.TriggerCancelHandler();
            Element.Unfocus();
        }

        private void Dialog_ShowEvent(object sender, EventArgs e)
        {
            var d = (TimePickerDialog)sender;
            var b = d.GetButton((int)DialogButtonType.Positive);
            b.Text = "Done";
            b.Click += (s, l) =>
            {
                CustomTimePicker customPicker = (CustomTimePicker)this.Element;
                // Setting midnight first makes the element see a change even when the same time is
                // picked again, such as 09:30 picked over 09:30.
                Element.Time = DateTime.MinValue.TimeOfDay;
                Element.Time = new TimeSpan(hr, min, 0);
                customPicker.TriggerDoneHandler();
                Element.Unfocus();
            };
        }

        /// <summary>
        /// Called by TimePickerDialg on every wheel change, so hr and min hold the last time shown.
        /// </summary>
        void OnTimeSelected(int hour, int minute)
        {
            hr = hour;
            min = minute;
        }

        protected override void Dispose(bool disposing)
        {
            context = null;
            base.Dispose(disposing);
        }
    }


    public class TimePickerDialg : TimePickerDialog
    {
        private System.Action<int, int> OnTimeSelected;

        public TimePickerDialg(Context context, EventHandler<TimeSetEventArgs> OnTimeSet, int hourOfDay, int minute, bool is24HourView, Action<int, int> onTimeSelected)
            : base(context, OnTimeSet, hourOfDay, minute, is24HourView)
        {
            OnTimeSelected = onTimeSelected;
        }

        public override void OnTimeChanged(Android.Widget.TimePicker view, int hourOfDay, int minute)
        {
            base.OnTimeChanged(view, hourOfDay, minute);
            // Passes the hour, 0 to 23, and the minute to the renderer's callback after the base
            // dialog has handled the change.
            OnTimeSelected?.Invoke(hourOfDay, minute);
        }

        protected override void Dispose(bool disposing)
        {
            OnTimeSelected = null;
            base.Dispose(disposing);
        }
    }
}
