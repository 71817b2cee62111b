/*
 * Builds the scan page: the constructor fills the no-result label with localized text and binds
 * the page to the shared StaticValue.ScanRootPage object. It then feeds that object's
 * EntranceExitList to the gate collection view, whose code-built template shows each entry as an
 * image above a centered, wrapping name label.
 */
using EvmeZa.Constant;
using EvmeZa.Constant.Language;
using EvmeZa.Constant.SqliteRepository;
using EvmeZa.DependencyInterface;
using EvmeZa.Object;
using EvmeZa.Pages.ParkingInOut;
using EvmeZa.Pages.Popup;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanRootPage : ContentPage
    {
        public ScanRootPage()
        {
            InitializeComponent();
            
            // Swaps the placeholder tag in the label's existing text for the localized message;
            // text without the tag is left as it is.
            lblNoResult.Text = lblNoResult.Text.Replace(Tags.description_placeholder.Tag(), LanguageExtension.Localize("ScanRootPage_NoResult"));
            BindingContext = StaticValue.ScanRootPage;

            // The page's bindings and this list read from the same static object.
            cvGateButton.ItemsSource = StaticValue.ScanRootPage.EntranceExitList;
            // The factory runs once per rendered item, and each grid binds to that item.
            cvGateButton.ItemTemplate = new DataTemplate(() =>
            {
                // The first row is fixed at 120 to fit the 120-unit image, and the Auto row grows
                // to fit the wrapped name.
                var grid = new Grid()
                {
                    Padding = new Thickness(10),
                    BackgroundColor = Color.White,
                    RowDefinitions =
                        {
                            new RowDefinition { Height = new GridLength(120, GridUnitType.Absolute)},
                            new RowDefinition { Height = new GridLength(0, GridUnitType.Auto)}
                        }
                };
                Image image = new Image()
                {
                    HeightRequest = 120,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = 120
                };
                image.SetBinding(Image.SourceProperty, nameof(EntranceExitObj.ImgSource));
                grid.Children.Add(image);
                Grid.SetRow(image, 0);

                CustomLabel lblName = new CustomLabel()
                {
                    TextColor = ColorExt.textColor66,
                    FontSize = 14,
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // This string path reaches into the item's nested device object, so the compiler
                // does not check it, unlike the nameof binding above.
                lblName.SetBinding(Label.TextProperty, "device.name");
                grid.Children.Add(lblName);
                Grid.SetRow(lblName, 1);
                return grid;
            });
        }
    }       
}
