/*
 * Keeps a page's bottom clear of the navigation bar: the platform effect adds the bottom
 * safe-area inset to a layout's Padding.
 */
using Xamarin.Forms;

namespace EvmeZa
{
    public class ISafeAreaBottomEffect : RoutingEffect
    {
        public ISafeAreaBottomEffect() : base("WelbeRix.SafeAreaBottomEffect")
        {
        }
    }
}
