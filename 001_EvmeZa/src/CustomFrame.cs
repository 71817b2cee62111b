/*
 * A Frame whose four corners can be rounded separately; the platform renderer reads
 * CornerRadius and raises the frame with a shadow.
 */
using Xamarin.Forms;

namespace EvmeZa
{
    public class CustomFrame : Frame
    {
        public static new readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(CustomFrame), new CornerRadius(0));
        public new CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
    }
}
