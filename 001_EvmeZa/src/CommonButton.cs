/*
 * The full-width action button of forms (confirm, submit, next). It behaves as a ButtonBorder,
 * including IsSetDisabled and DisableAnimation.
 */
namespace EvmeZa
{
    public class CommonButton : ButtonBorder
    {
    }
}
