/*
 * An ImageButton that can be shown disabled: IsSetDisabled dims it and lets taps pass through,
 * as ButtonBorder does.
 */
using Xamarin.Forms;

namespace EvmeZa
{
    public class CustomImageButton : ImageButton
    {
        public static readonly BindableProperty IsSetDisabledProperty =
            BindableProperty.Create(nameof(IsSetDisabled), typeof(bool), typeof(CustomImageButton), false,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var button = (CustomImageButton)bindable;
                    button.InputTransparent = (bool)newValue;
                    button.Opacity = (bool)newValue ? ButtonBorder.DisabledOpacity : 1d;
                });
        public bool IsSetDisabled
        {
            get { return (bool)GetValue(IsSetDisabledProperty); }
            set { SetValue(IsSetDisabledProperty, value); }
        }
    }
}
