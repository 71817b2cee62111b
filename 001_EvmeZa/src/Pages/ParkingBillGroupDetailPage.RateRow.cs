/*
 * Builds the visual for one rate row in the parking bill group detail list. It returns a fresh
 * CustomViewCell each time it is called, and nothing is shared between cells. Each cell holds a
 * three-column grid under a one-unit divider. The left column shows the purchase quantity and a
 * pass icon, the middle column shows the rate name, contract cycle and total, and the right column
 * shows an arrow. Most bindings have no source, so they resolve against the cell's BindingContext
 * (the row item). The currency symbol and the localized caption are bound to fixed sources
 * instead.
 */
using System;

using Xamarin.Forms;

using EvmeZa.SystemService;

using EvmeZa.Constant;

namespace EvmeZa.Pages
{
    public partial class ParkingBillGroupDetailPage : ContentPage
    {
        private sealed partial class RateRowTemplate
        {
            internal object LoadDataTemplate()
            {
                // A new cell and view tree are created on every call, so no control instance is
                // shared between rows.
                CustomViewCell cell = new CustomViewCell();
                cell.SetValue(CustomViewCell.HideSelectionStyleProperty, true);

                Grid rowGrid = new Grid
                {
                    Padding = new Thickness(0d),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // The handler belongs to the enclosing page (root), so every row grid built here
                // reports its size changes to that one page instance.
                rowGrid.SizeChanged += root.Grid_SizeChanged;
                // Row 0 is fixed at one unit so it holds only the divider; row 1 sizes to its
                // content and carries all the visible row data.
                rowGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1d) });
                rowGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Column widths are auto (quantity and icon), star (details take the remaining
                // width) and a fixed 40 units (arrow).
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40d) });

                BoxView divider = new BoxView
                {
                    HeightRequest = 1d,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    Color = ColorExt.footerDividerColor
                };
                Grid.SetRow(divider, 0);
                // Spanning all three columns lets the divider run the full width of the row above
                // the content.
                Grid.SetColumnSpan(divider, 3);
                rowGrid.Children.Add(divider);

                StackLayout quantityLayout = new StackLayout
                {
                    Margin = new Thickness(20d, 0d, 0d, 0d),
                    Padding = new Thickness(0d),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 5d,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(quantityLayout, 1);
                Grid.SetColumn(quantityLayout, 0);

                CustomLabel quantityLabel = new CustomLabel
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14d,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = ColorExt.HeaderStartColor,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.End
                };
                Grid.SetRow(quantityLabel, 1);
                Grid.SetColumn(quantityLabel, 0);
                // If purchaseQuantity cannot be resolved on the row item, the label shows "0"
                // instead of staying empty.
                quantityLabel.SetBinding(Label.TextProperty, new Binding("purchaseQuantity") { FallbackValue = "0" });
                quantityLayout.Children.Add(quantityLabel);

                Image passIcon = new Image
                {
                    Margin = new Thickness(0d),
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 50d,
                    HorizontalOptions = LayoutOptions.End,
                    Source = ImageExt.Icon_Grey_SeasonPass,
                    WidthRequest = 50d
                };
                quantityLayout.Children.Add(passIcon);
                rowGrid.Children.Add(quantityLayout);

                // The detail grid sits in the star column and stacks name, contract cycle and
                // total in its own three rows.
                Grid detailGrid = new Grid
                {
                    Padding = new Thickness(10d),
                    ColumnSpacing = 0d,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0d,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(detailGrid, 1);
                Grid.SetColumn(detailGrid, 1);
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The name row sizes to its text, while the cycle and total rows are fixed at 19
                // and 22 units, so longer text in those two rows is not given extra height.
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(19d) });
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(22d) });

                CustomLabel nameLabel = new CustomLabel
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 15d,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2,
                    TextColor = ColorExt.HeaderStartColor,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, new Binding("rate.name"));
                detailGrid.Children.Add(nameLabel);

                CustomLabel cycleLabel = new CustomLabel
                {
                    FontSize = 14d,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = ColorExt.titleTextColor
                };
                Grid.SetRow(cycleLabel, 1);
                Grid.SetColumn(cycleLabel, 0);

                FormattedString cycleText = new FormattedString();
                Span cycleCaption = new Span
                {
                    FontSize = 13d,
                    TextColor = ColorExt.textColor66
                };
                // The caption comes from the ResourceLoader indexer with the key contract_cycle
                // rather than from the row item, so it follows that object's values and not the
                // row data.
                cycleCaption.SetBinding(Span.TextProperty, new Binding("[contract_cycle]", source: ResourceLoader.Instance));
                cycleText.Spans.Add(cycleCaption);
                Span cycleSeparator = new Span
                {
                    FontSize = 13d,
                    Text = ": ",
                    TextColor = ColorExt.textColor66
                };
                cycleText.Spans.Add(cycleSeparator);
                Span cycleValue = new Span
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 13d,
                    TextColor = ColorExt.black33
                };
                cycleValue.SetBinding(Span.TextProperty, new Binding("rate.contractCycleStr"));
                cycleText.Spans.Add(cycleValue);
                // The label text is the caption, then ": ", then the bold cycle value from
                // rate.contractCycleStr, for example "<caption>: <cycle>".
                cycleLabel.FormattedText = cycleText;
                detailGrid.Children.Add(cycleLabel);

                CustomLabel totalLabel = new CustomLabel
                {
                    FontSize = 14d,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = ColorExt.titleTextColor
                };
                Grid.SetRow(totalLabel, 2);
                Grid.SetColumn(totalLabel, 0);

                FormattedString totalText = new FormattedString();
                Span currencySpan = new Span();
                // The currency symbol is read from the page's CompanyGroupPass through root rather
                // than from the row, so every row shows the same symbol.
                currencySpan.SetBinding(Span.TextProperty, new Binding("CompanyGroupPass.companyGroupInfo.parkingOperatorCompany.currencySymbol", source: root));
                totalText.Spans.Add(currencySpan);
                Span totalSpan = new Span();
                // The format puts a leading space before the amount and always shows two decimals.
                // For example, a total of 12.5 renders as " 12.50", and 7 renders as " 7.00" after
                // the currency symbol.
                totalSpan.SetBinding(Span.TextProperty, new Binding("total", stringFormat: " {0:0.00}"));
                totalText.Spans.Add(totalSpan);
                totalLabel.FormattedText = totalText;
                detailGrid.Children.Add(totalLabel);
                rowGrid.Children.Add(detailGrid);

                Image arrowIcon = new Image
                {
                    Margin = new Thickness(10d, 0d, 10d, 0d),
                    Aspect = Aspect.Fill,
                    HeightRequest = 25d,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Source = ImageExt.Icon_Arrow_Right,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 20d
                };
                // The arrow sits in row 1 of the fixed 40-unit column. With its 10-unit margins on
                // each side, 20 units are left for its 20-unit width.
                Grid.SetRow(arrowIcon, 1);
                Grid.SetColumn(arrowIcon, 2);
                rowGrid.Children.Add(arrowIcon);

                // The row grid becomes the cell's whole view, and the cell is handed back to the
                // caller that builds each list row.
                cell.View = rowGrid;
                return cell;
            }
        }
    }
}
