/*
 * A StackLayout painted with a left-to-right gradient from StartColor to EndColor; by default the
 * header blues, so white text reads on it. Setting both to one colour paints it plain.
 */
using EvmeZa.Constant;
using Xamarin.Forms;

namespace EvmeZa
{
    /// <summary>
    /// Each colour property and the constructor call UpdateBackground, which builds a new brush
    /// from the current StartColor and EndColor. The constructor's call is needed because a
    /// bindable property's propertyChanged callback does not run for its default value. Without it,
    /// a stack whose colours are never set would have no gradient. Later, each change to either
    /// colour repaints the background at once.
    /// </summary>
    public class GradientColorStack : StackLayout
    {
        /// <summary>
        /// propertyChanged runs only when the new value differs from the old one, so setting the
        /// same colour again does not rebuild the brush.
        /// </summary>
        public static readonly BindableProperty StartColorProperty =
            BindableProperty.Create(nameof(StartColor), typeof(Color), typeof(GradientColorStack), ColorExt.HeaderStartColor,
                propertyChanged: (bindable, oldValue, newValue) => ((GradientColorStack)bindable).UpdateBackground());
        public Color StartColor
        {
            get { return (Color)GetValue(StartColorProperty); }
            set { SetValue(StartColorProperty, value); }
        }

        public static readonly BindableProperty EndColorProperty =
            BindableProperty.Create(nameof(EndColor), typeof(Color), typeof(GradientColorStack), ColorExt.HeaderEndColor,
                propertyChanged: (bindable, oldValue, newValue) => ((GradientColorStack)bindable).UpdateBackground());
        public Color EndColor
        {
            get { return (Color)GetValue(EndColorProperty); }
            set { SetValue(EndColorProperty, value); }
        }

        public GradientColorStack()
        {
            UpdateBackground();
        }

        /// <summary>
        /// Brush points are relative to the layout's bounds, so (0,0) to (1,0) stays a horizontal
        /// full-width gradient at any size; the whole Background is replaced rather than its stops
        /// edited.
        /// </summary>
        void UpdateBackground()
        {
            Background = new LinearGradientBrush(
                new GradientStopCollection
                {
                    new GradientStop(StartColor, 0f),
                    new GradientStop(EndColor, 1f)
                },
                new Point(0, 0),
                new Point(1, 0));
        }
    }
}
