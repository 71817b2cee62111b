/*
 * A gesture for list rows that tells a tap from a long press. The platform calls onTapped or
 * onLongPressed, which raise Tapped or LongPress with this gesture as sender, so handlers read
 * the row's item from CommandParameter.
 */
using System;
using Xamarin.Forms;

namespace EvmeZa
{
    public class CustomGridGesture : GestureRecognizer
    {
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(CustomGridGesture), null);
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public event EventHandler Tapped;
        public event EventHandler LongPress;

        public void onTapped()
        {
            Tapped?.Invoke(this, EventArgs.Empty);
        }

        public void onLongPressed()
        {
            LongPress?.Invoke(this, EventArgs.Empty);
        }
    }
}
