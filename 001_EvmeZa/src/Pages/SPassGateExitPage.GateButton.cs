/*
 * Builds the look of each item in the gate button collection in code: the constructor sets a
 * template whose factory makes a white grid with an image row of fixed 120 height over a name row
 * sized to its text, both bound to the item.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using EvmeZa.Object;
using EvmeZa.Constant;


namespace EvmeZa.Pages
{
    public partial class SPassGateExitPage : ContentPage
    {
        public SPassGateExitPage()
        {
            InitializeComponent();
            // A DataTemplate built from a factory calls CreateGateButtonItem for each item it
            // realizes, so no two items share controls.
            cvGateButton.ItemTemplate = new DataTemplate(CreateGateButtonItem);
        }

        private View CreateGateButtonItem()
        {
            var grid = new Grid
            {
                Padding = new Thickness(10),
                BackgroundColor = Color.White
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(120) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var gateImage = new Image
            {
                HeightRequest = 120,
                WidthRequest = 120,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Because this path uses nameof, renaming EntranceExitObj.ImgSource updates it too,
            // unlike the string path below.
            gateImage.SetBinding(Image.SourceProperty, nameof(EntranceExitObj.ImgSource));
            Grid.SetRow(gateImage, 0);
            grid.Children.Add(gateImage);

            var gateName = new CustomLabel
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = ColorExt.textColor66
            };
            // Nested path: reads name from the item's device property, and no rename of those
            // members updates this string.
            gateName.SetBinding(Label.TextProperty, "device.name");
            Grid.SetRow(gateName, 1);
            grid.Children.Add(gateName);

            return grid;
        }
    }
}
