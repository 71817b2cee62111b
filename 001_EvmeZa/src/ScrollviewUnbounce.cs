/*
 * A ScrollView that the platform shows without overscroll bounce.
 */
using Xamarin.Forms;

namespace EvmeZa
{
    public class ScrollviewUnbounce : ScrollView
    {
    }
}
