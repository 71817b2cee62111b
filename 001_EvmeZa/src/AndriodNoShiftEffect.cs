/*
 * Makes the Android bottom tab bar always show every tab's label, instead of shifting and
 * hiding the labels of unselected tabs.
 */
using Xamarin.Forms;

namespace EvmeZa
{
    public class AndriodNoShiftEffect : RoutingEffect
    {
        public AndriodNoShiftEffect() : base("WelbeRix.NoShiftEffect")
        {
        }
    }
}
