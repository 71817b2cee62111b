/*
 * Android renderer for CustomDatePicker that gives the date dialog DONE and CANCEL buttons and
 * forwards each to the picker's done or cancel handler. DONE copies the chosen date into the
 * element before raising done. CANCEL and dismissing the dialog both raise cancel.
 */
using System;
using Android.App;
using Android.Content;
using EvmeZa;
using EvmeZa.Droid.Renderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomDatePicker), typeof(CustomDatePickerRenderer))]
namespace EvmeZa.Droid.Renderer
{
    public class CustomDatePickerRenderer : DatePickerRenderer
    {
        public CustomDatePickerRenderer(Context context) : base(context)
        {
        }

        protected override DatePickerDialog CreateDatePickerDialog(int year, int month, int day)
        {
            if (Element == null) return base.CreateDatePickerDialog(year, month, day);

            var customPicker = (CustomDatePicker)this.Element;
            var dialog = base.CreateDatePickerDialog(year, month, day);

            dialog.SetButton("DONE", (s, e) =>
            {
                // When the picked date equals the current one, setting MinValue first forces a
                // real change, so the Date property still reports a change. Picking today while
                // today is already set is one such case.
                if (Element.Date.Equals(dialog.DatePicker.DateTime))
                {
                    Element.Date = DateTime.MinValue;
                    Element.Date = dialog.DatePicker.DateTime;
                }
                else
                {
                    Element.Date = dialog.DatePicker.DateTime;
                }

                customPicker.TriggerDoneHandler();
                Element.Unfocus();
            });
            dialog.SetButton2("CANCEL", (s, e) =>
            {
                customPicker.TriggerCancelHandler();
            });
            dialog.CancelEvent += (s, e) =>
            {
                customPicker.TriggerCancelHandler();
            };

            return dialog;
        }
    }
}
