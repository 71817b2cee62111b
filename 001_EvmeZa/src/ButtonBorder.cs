/*
 * The app's button. IsSetDisabled greys it out and lets taps pass through it (InputTransparent),
 * so a disabled button raises no Clicked from a tap; pages that also call their click handler
 * from code check InputTransparent first. IsRounded keeps the corners at half the height.
 * IsSingleLine and DisableAnimation are hints for the platform: keep the caption on one line, and
 * skip the press animation.
 */
using Xamarin.Forms;

namespace EvmeZa
{
    public class ButtonBorder : Button
    {
        public const double DisabledOpacity = 0.4;

        public static readonly BindableProperty IsSetDisabledProperty =
            BindableProperty.Create(nameof(IsSetDisabled), typeof(bool), typeof(ButtonBorder), false,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var button = (ButtonBorder)bindable;
                    button.InputTransparent = (bool)newValue;
                    button.Opacity = (bool)newValue ? DisabledOpacity : 1d;
                });
        public bool IsSetDisabled
        {
            get { return (bool)GetValue(IsSetDisabledProperty); }
            set { SetValue(IsSetDisabledProperty, value); }
        }

        public static readonly BindableProperty DisableAnimationProperty =
            BindableProperty.Create(nameof(DisableAnimation), typeof(bool), typeof(ButtonBorder), false);
        public bool DisableAnimation
        {
            get { return (bool)GetValue(DisableAnimationProperty); }
            set { SetValue(DisableAnimationProperty, value); }
        }

        public static readonly BindableProperty IsSingleLineProperty =
            BindableProperty.Create(nameof(IsSingleLine), typeof(bool), typeof(ButtonBorder), true);
        public bool IsSingleLine
        {
            get { return (bool)GetValue(IsSingleLineProperty); }
            set { SetValue(IsSingleLineProperty, value); }
        }

        bool _isRounded;
        public bool IsRounded
        {
            get => _isRounded;
            set
            {
                _isRounded = value;
                UpdateRoundCorner();
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            UpdateRoundCorner();
        }

        void UpdateRoundCorner()
        {
            if (IsRounded && Height > 0)
                CornerRadius = (int)(Height / 2);
        }
    }
}
