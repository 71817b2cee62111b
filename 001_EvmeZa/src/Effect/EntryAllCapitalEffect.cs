/*
 * Declares a routing effect that Xamarin.Forms resolves to the platform effect registered under
 * this group-qualified name.
 */
using Xamarin.Forms;

namespace EvmeZa.Effect
{
    public class EntryAllCapitalEffect : RoutingEffect
    {
        public EntryAllCapitalEffect() : base("WelbeRix.EntryAllCapitalEffect")
        {
        }
    }
}
