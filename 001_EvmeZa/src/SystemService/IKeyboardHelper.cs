/*
 * Platform contract with one method that hides the on-screen keyboard.
 */
namespace EvmeZa.SystemService
{
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}
