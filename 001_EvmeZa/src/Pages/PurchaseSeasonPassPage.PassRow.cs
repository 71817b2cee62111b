/*
 * Builds the row template for a list of location season passes. Each row is a cell whose grid
 * shows the bound item's name on the left and a buy button on the right. The button hands its own
 * row item to BtnBuy_Clicked as its CommandParameter, so the handler can tell which pass was
 * picked. The button caption comes from ResourceLoader.
 */
using EvmeZa.Constant;
using EvmeZa.Object;
using EvmeZa.Pages.SeasonPass;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    public partial class PurchaseSeasonPassPage : ContentPage
    {
        private DataTemplate CreateLocationPassTemplate()
        {
            // The factory runs once for each cell created, so every row gets its own grid and
            // label, and its own button with its own Clicked subscription.
            return new DataTemplate(() =>
            {
                var cell = new CustomViewCell();
                cell.SetValue(CustomViewCell.HideSelectionStyleProperty, true);

                var grid = new Grid
                {
                    Padding = new Thickness(5, 0, 5, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
                // The two star columns split the width 3:1. For example, a 400-wide grid less 10
                // of padding gives the name about 292.5 and the button 97.5.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var nameLabel = new CustomLabel
                {
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(nameLabel, 0);
                // The "name" path resolves against the row item that becomes the cell's
                // BindingContext.
                nameLabel.SetBinding(Label.TextProperty, "name");
                grid.Children.Add(nameLabel);

                var buyButton = new ButtonBorder
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(20, 3, 20, 3),
                    BackgroundColor = ColorExt.AppApprovedColor,
                    CornerRadius = 14,
                    FontSize = 13,
                    HeightRequest = 28,
                    HorizontalOptions = LayoutOptions.End,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(buyButton, 1);
                buyButton.Clicked += BtnBuy_Clicked;
                // The "." path binds the whole row item rather than one of its properties.
                buyButton.SetBinding(Button.CommandParameterProperty, ".");
                // This binding names its own source, so the "[buy]" indexer looks up a key on
                // ResourceLoader.Instance instead of on the row item.
                buyButton.SetBinding(Button.TextProperty, new Binding("[buy]", source: ResourceLoader.Instance));
                grid.Children.Add(buyButton);

                cell.View = grid;
                return cell;
            });
        }
    }
}
