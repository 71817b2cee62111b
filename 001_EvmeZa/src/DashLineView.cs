/*
 * A thin divider line in LineColor. The line is one unit high and sits at the top of the space
 * left inside Padding, so "Padding 0,4,0,0" with "HeightRequest 5" draws it at the bottom.
 */
using EvmeZa.Constant;
using Xamarin.Forms;

namespace EvmeZa
{
    public class DashLineView : ContentView
    {
        public static readonly BindableProperty LineColorProperty =
            BindableProperty.Create(nameof(LineColor), typeof(Color), typeof(DashLineView), ColorExt.dividerColor);
        public Color LineColor
        {
            get { return (Color)GetValue(LineColorProperty); }
            set { SetValue(LineColorProperty, value); }
        }

        public DashLineView()
        {
            var line = new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            line.SetBinding(BoxView.ColorProperty, new Binding(nameof(LineColor), source: this));
            Content = line;
        }
    }
}
