/*
 * The app's radio button look: a ring in the brand blue with a dot inside while the button is
 * checked. The option's text is a separate label beside it, so the template shows no content.
 */
using EvmeZa.Constant;
using Xamarin.Forms;

namespace EvmeZa
{
    public class TTRadioButtonTemplate : ControlTemplate
    {
        public TTRadioButtonTemplate() : base(CreateView)
        {
        }

        static object CreateView()
        {
            var ring = new Frame
            {
                WidthRequest = 20,
                HeightRequest = 20,
                CornerRadius = 10,
                Padding = 0,
                HasShadow = false,
                BorderColor = ColorExt.HeaderStartColor,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            var dot = new BoxView
            {
                WidthRequest = 10,
                HeightRequest = 10,
                CornerRadius = 5,
                Color = ColorExt.HeaderStartColor,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            dot.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(nameof(RadioButton.IsChecked), source: RelativeBindingSource.TemplatedParent));

            ring.Content = dot;
            return ring;
        }
    }
}
