/*
 * A ViewCell whose selection look the platform takes from HideSelectionStyle (no highlight when
 * tapped) and SelectedBackgroundColor (the highlight colour otherwise).
 */
using Xamarin.Forms;

namespace EvmeZa
{
    public class CustomViewCell : ViewCell
    {
        public static readonly BindableProperty HideSelectionStyleProperty =
            BindableProperty.Create(nameof(HideSelectionStyle), typeof(bool), typeof(CustomViewCell), false);
        public bool HideSelectionStyle
        {
            get { return (bool)GetValue(HideSelectionStyleProperty); }
            set { SetValue(HideSelectionStyleProperty, value); }
        }

        public static readonly BindableProperty SelectedBackgroundColorProperty =
            BindableProperty.Create(nameof(SelectedBackgroundColor), typeof(Color), typeof(CustomViewCell), Color.Default);
        public Color SelectedBackgroundColor
        {
            get { return (Color)GetValue(SelectedBackgroundColorProperty); }
            set { SetValue(SelectedBackgroundColorProperty, value); }
        }
    }
}
