/*
 * Rounds a view's corners: setting the attached CornerRadius above zero adds the platform effect
 * that clips the view to a rounded outline of that radius, and setting it back to zero removes it.
 */
using System.Linq;
using Xamarin.Forms;

namespace EvmeZa.Effect
{
    public static class RoundCornersEffect
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.CreateAttached("CornerRadius", typeof(int), typeof(RoundCornersEffect), 0,
                propertyChanged: OnCornerRadiusChanged);

        public static int GetCornerRadius(BindableObject view)
        {
            return (int)view.GetValue(CornerRadiusProperty);
        }

        public static void SetCornerRadius(BindableObject view, int value)
        {
            view.SetValue(CornerRadiusProperty, value);
        }

        static void OnCornerRadiusChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is Element element))
                return;

            var effect = element.Effects.OfType<RoundCornersRoutingEffect>().FirstOrDefault();
            if ((int)newValue > 0 && effect == null)
                element.Effects.Add(new RoundCornersRoutingEffect());
            else if ((int)newValue <= 0 && effect != null)
                element.Effects.Remove(effect);
        }

        class RoundCornersRoutingEffect : RoutingEffect
        {
            public RoundCornersRoutingEffect() : base("WelbeRix.RoundCornersEffect")
            {
            }
        }
    }
}
