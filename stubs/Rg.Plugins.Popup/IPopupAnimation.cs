// Stand-in for the Rg.Plugins.Popup package (not served here): the animation a popup shows and hides with.
namespace Rg.Plugins.Popup.Interfaces.Animations
{
    // The app only switches animations off (Animation = null); nothing is animated here.
    public interface IPopupAnimation
    {
    }
}
