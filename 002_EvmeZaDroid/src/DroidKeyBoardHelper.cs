/*
 * Registered as the Xamarin.Forms dependency for IKeyboardHelper. HideKeyboard does nothing when
 * Xamarin.Essentials has no current activity. Otherwise it hides the soft keyboard for the focused
 * view's window, or for the decor view when nothing has focus, and clears that view's focus.
 */
using Android.Views.InputMethods;
using EvmeZa.SystemService;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(EvmeZa.Droid.DroidKeyboardHelper))]
namespace EvmeZa.Droid
{
    public class DroidKeyboardHelper : IKeyboardHelper
    {
        public DroidKeyboardHelper()
        {
        }

        public void HideKeyboard()
        {
            var activity = Platform.CurrentActivity;
            if (activity == null)
                return;
            var inputMethodManager = (InputMethodManager)activity.GetSystemService(Android.Content.Context.InputMethodService);
            var view = activity.CurrentFocus ?? activity.Window.DecorView;
            if (view != null)
            {
                inputMethodManager.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
                view.ClearFocus();
            }
        }
    }
}
