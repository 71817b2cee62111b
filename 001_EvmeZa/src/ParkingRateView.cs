/*
 * A car park's rate table shown over the page: the image at the given address, fitted to the
 * screen, with a close button. ShowImageFromURL opens it and returns once it is shown.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using EvmeZa.Constant;
using EvmeZa.SystemService;
using Xamarin.Forms;

namespace EvmeZa
{
    /// <summary>
    /// Being a PopupPage, this view is shown through Rg.Plugins.Popup's PopupNavigation, not the
    /// app's page navigation stack.
    /// </summary>
    public class ParkingRateView : PopupPage
    {
        /// <summary>
        /// Can be called from any thread because the push runs on the main thread. A null or
        /// relative url makes new Uri throw inside that call, which faults the returned task.
        /// </summary>
        public static Task ShowImageFromURL(string url)
        {
            return Device.InvokeOnMainThreadAsync(() => PopupNavigation.Instance.PushAsync(new ParkingRateView(url)));
        }

        /// <summary>
        /// The constructor is private, so ShowImageFromURL is the only way to create and show the
        /// view.
        /// </summary>
        ParkingRateView(string url)
        {
            // AspectFit scales the whole image into the space above the button without cropping
            // it.
            var image = new Image
            {
                Source = ImageSource.FromUri(new Uri(url)),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            var closeButton = new Button
            {
                Text = ResourceLoader.Instance.GetString("done"),
                TextColor = ColorExt.white,
                BackgroundColor = ColorExt.HeaderStartColor,
                CornerRadius = 20,
            };
            // RemovePageAsync(this) closes this exact popup, so any other popups stay open.
            closeButton.Clicked += async (sender, e) => await PopupNavigation.Instance.RemovePageAsync(this);

            Content = new Frame
            {
                Margin = new Thickness(20, 60),
                Padding = 10,
                CornerRadius = 10,
                HasShadow = false,
                BackgroundColor = Color.White,
                Content = new StackLayout
                {
                    Spacing = 10,
                    Children = { image, closeButton },
                },
            };
        }
    }
}
