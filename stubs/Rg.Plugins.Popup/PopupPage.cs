// Stand-in for the Rg.Plugins.Popup package (not served here): a page shown over the current page.
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty HasSystemPaddingProperty =
            BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty SystemPaddingSidesProperty =
            BindableProperty.Create(nameof(SystemPaddingSides), typeof(PaddingSide), typeof(PopupPage), PaddingSide.All);

        public static readonly BindableProperty IsAnimationEnabledProperty =
            BindableProperty.Create(nameof(IsAnimationEnabled), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage));

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        public bool HasSystemPadding
        {
            get => (bool)GetValue(HasSystemPaddingProperty);
            set => SetValue(HasSystemPaddingProperty, value);
        }

        public PaddingSide SystemPaddingSides
        {
            get => (PaddingSide)GetValue(SystemPaddingSidesProperty);
            set => SetValue(SystemPaddingSidesProperty, value);
        }

        public bool IsAnimationEnabled
        {
            get => (bool)GetValue(IsAnimationEnabledProperty);
            set => SetValue(IsAnimationEnabledProperty, value);
        }

        public IPopupAnimation Animation
        {
            get => (IPopupAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        /// <summary>
        /// Called by the host when the user taps outside the popup's content. Returns whether the
        /// page asked to close; the page is then removed if it is still on the popup stack.
        /// </summary>
        public bool SendBackgroundClick()
        {
            if (!OnBackgroundClicked())
                return false;
            PopupNavigation.Instance.RemovePageAsync(this);
            return true;
        }

        /// <summary>Returning true closes the popup; by default it closes when CloseWhenBackgroundIsClicked is set.</summary>
        protected virtual bool OnBackgroundClicked()
        {
            return CloseWhenBackgroundIsClicked;
        }

        /// <summary>Returning false lets the back press close the popup (see Popup.SendBackPressed).</summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }
    }
}
