/*
 * Shows a flat list of SPassLocationObj as sections: items with IsHeader set get a bold title row
 * with a toggle image and a separator above it, and the rest get a wrapped text row with a Buy
 * button. Both templates are created once in the constructor and shared by every item of their
 * kind. The Buy button binds its command to the item's BtnBuyCommand and passes the item itself as
 * the parameter, so the command receives the row that was tapped. The header's expand icon comes
 * entirely from the item's ImgToggleExpand, and the selector keeps no expand state of its own.
 */
using Xamarin.Forms;

using EvmeZa.Object;
using EvmeZa.Constant;
using EvmeZa.SystemService;

namespace EvmeZa.General
{
    public class PurchasePassDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HeaderTemplate { get; }
        public DataTemplate ContentTemplate { get; }

        public PurchasePassDataTemplateSelector()
        {
            HeaderTemplate = getHeaderTemplate();
            ContentTemplate = getContentTemplate();
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A direct cast, so any item that is not an SPassLocationObj throws, and a null item
            // fails when IsHeader is read.
            SPassLocationObj location = (SPassLocationObj)item;
            // IsHeader false gives ContentTemplate and true gives HeaderTemplate.
            if (!location.IsHeader)
            {
                return ContentTemplate;
            }
            return HeaderTemplate;
        }

        private DataTemplate getHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                Image imgToggleExpand = new Image()
                {
                    WidthRequest = 25,
                    HeightRequest = 25,
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                // The icon shows whatever image the item exposes, so changing expanded or
                // collapsed state means changing ImgToggleExpand on the item.
                imgToggleExpand.SetBinding(Image.SourceProperty, "ImgToggleExpand");

                Label hearderTitle = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = TTFontSize.FONT_SIZE_17,
                    FontAttributes = FontAttributes.Bold
                };
                hearderTitle.SetBinding(Label.TextProperty, "TitleText");

                // Because the title uses StartAndExpand, it takes the spare width and pushes the
                // toggle image to the right end of the row.
                StackLayout stackTitle = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Children = { hearderTitle, imgToggleExpand },
                    Padding = new Thickness(20, 10, 20, 10)
                };

                // The separator is 1 unit high on iOS and 0.3 on other platforms.
                double seperatorSize = CommonService.IsIOS ? 1 : 0.3;
                BoxView BoxTopLine = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = seperatorSize,
                    BackgroundColor = ColorExt.footerDividerColor
                };

                Grid grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    Padding = 0,
                    RowDefinitions =
                    {
                        new RowDefinition{Height = GridLength.Auto},
                        new RowDefinition{Height = GridLength.Auto},
                    },
                    Children =
                    {
                        {  BoxTopLine },
                        {  stackTitle }
                    }
                };
                // Row 0 holds the line and row 1 the title, so each header draws its separator
                // above itself, marking the start of a new section.
                Grid.SetRow(BoxTopLine, 0);
                Grid.SetRow(stackTitle, 1);

                // A plain ViewCell, so unlike content rows it does not set HideSelectionStyle.
                return new ViewCell { View = grid };
            });

        }

        private DataTemplate getContentTemplate()
        {
            return new DataTemplate(() =>
            {
                Label lblContent = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(20, 3, 20, 10),
                    FontSize = TTFontSize.FONT_SIZE_14,
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                // Content rows show the same TitleText property as headers, here as wrapped body
                // text.
                lblContent.SetBinding(Label.TextProperty, "TitleText");

                // The caption is looked up once when the cell is created and is not bound, so it
                // does not follow later changes to the resource.
                ButtonBorder btnBuy = new ButtonBorder
                {
                    Text = ResourceLoader.Instance.GetString("buy"),
                    BackgroundColor = ColorExt.AppApprovedColor,
                    TextColor = Color.White,
                    FontSize = TTFontSize.FONT_SIZE_13,
                    Padding = new Thickness(20, 3, 20, 3),
                    HeightRequest = 28,
                    CornerRadius = 14,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 1, 20, 10),
                };
                btnBuy.SetBinding(Button.CommandProperty, "BtnBuyCommand");
                // "." binds the parameter to the BindingContext itself, so BtnBuyCommand receives
                // this row's SPassLocationObj.
                btnBuy.SetBinding(Button.CommandParameterProperty, ".");

                // The star column gives the label all the width the auto-sized button leaves, so
                // long text wraps instead of pushing the button off the row.
                Grid gridItem = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    Children = { lblContent, btnBuy }
                };
                Grid.SetColumn(lblContent, 0);
                Grid.SetColumn(btnBuy, 1);

                // HideSelectionStyle is set on CustomViewCell for content rows only; header rows
                // use a plain ViewCell.
                return new CustomViewCell { View = gridItem, HideSelectionStyle = true };
            });
        }
    }
}
