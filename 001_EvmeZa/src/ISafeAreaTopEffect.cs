/*
 * Keeps a header clear of the status bar and display cut-outs: the platform effect adds the top
 * safe-area inset to a layout's Padding (or an image button's Margin).
 */
using Xamarin.Forms;

namespace EvmeZa
{
    public class ISafeAreaTopEffect : RoutingEffect
    {
        public ISafeAreaTopEffect() : base("WelbeRix.SafeAreaTopEffect")
        {
        }
    }
}
