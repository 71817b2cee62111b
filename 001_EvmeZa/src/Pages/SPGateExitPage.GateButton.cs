/*
 * Builds the view for one gate item on the exit page: a padded white grid with an image above a
 * centred, wrapping caption. Both views take their content from bindings to the item.
 */
using EvmeZa.Constant;
using EvmeZa.Object;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    public partial class SPGateExitPage : ContentPage
    {
        /// <summary>
        /// Static and shared, but the factory runs for each displayed item, so no two items share a
        /// grid.
        /// </summary>
        private static readonly DataTemplate GateButtonItemTemplate = new DataTemplate(CreateGateButtonItem);

        private static Grid CreateGateButtonItem()
        {
            var grid = new Grid
            {
                Padding = new Thickness(10),
                BackgroundColor = Color.White
            };
            // The first row is fixed at 120 to match the image's size request, and the Auto row
            // grows with the wrapped caption.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(120) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var image = new Image
            {
                HeightRequest = 120,
                WidthRequest = 120,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(image, 0);
            image.SetBinding(Image.SourceProperty, nameof(EntranceExitObj.ImgSource));
            grid.Children.Add(image);

            var label = new CustomLabel
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = ColorExt.textColor66
            };
            Grid.SetRow(label, 1);
            // A dotted string path into the item's device member, not checked by nameof like the
            // image binding.
            label.SetBinding(Label.TextProperty, "device.name");
            grid.Children.Add(label);

            return grid;
        }
    }
}
