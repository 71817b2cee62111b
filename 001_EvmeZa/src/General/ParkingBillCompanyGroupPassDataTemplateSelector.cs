/*
 * Chooses one of two row layouts for a list of bill group pass items: items whose IsHeader is true
 * get the header cell, and all others get the content cell. Both templates are built once in the
 * constructor and the same two instances are returned on every selection. Each template's factory
 * lambda then builds a fresh view tree for every cell the list creates. Header rows bind
 * TitleText, Quantity and IsExpand from the item, and content rows bind id, issueDate, expiryDate
 * and Amount.
 */
using System;

using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;

using static EvmeZa.Constant.ColorExt;
using static EvmeZa.Object.Vehicles;

namespace EvmeZa.General
{
    public class ParkingBillCompanyGroupPassDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Getter-only, so it is assigned only by the constructor and stays the same instance for
        /// the life of the selector.
        /// </summary>
        public DataTemplate HeaderTemplate { get; }
        public DataTemplate ContentTemplate { get; }

        /// <summary>
        /// Building both templates here rather than inside OnSelectTemplate means the list only
        /// ever sees two template instances, however many rows it shows.
        /// </summary>
        public ParkingBillCompanyGroupPassDataTemplateSelector()
        {
            HeaderTemplate = getHeaderTemplate();
            ContentTemplate = getContentTemplate();

        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A hard cast: an item of any other type throws InvalidCastException, and a null item
            // fails when IsHeader is read.
            var listItem = (Object.rBillGroupPassItem)item;

            if (listItem.IsHeader)
                return HeaderTemplate;

            return ContentTemplate;
        }

        DataTemplate getHeaderTemplate()
        {
            // This lambda runs once per header cell created, so no view below is shared between
            // rows.
            return new DataTemplate(() =>
            {
                var viewCell = new ViewCell();

                var arrowIcon = new Image()
                {
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 25,
                    WidthRequest = 25,
                    Margin = 0
                };

                // The arrow swaps icons with the item's IsExpand flag: true shows the collapse
                // icon and false shows the expand icon.
                arrowIcon.SetBinding(Image.SourceProperty, "IsExpand", converter: new BoolToObjectConverter
                {
                    TrueObject = Constant.ImageExt.Icon_Grey_Collapse,
                    FalseObject = Constant.ImageExt.Icon_Grey_Expand
                });

                var propertyNameLabel = new Label
                {
                    TextColor = black33,
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 17,
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontAttributes = FontAttributes.Bold
                };
                // Left column shows the group title from the item's TitleText.
                propertyNameLabel.SetBinding(Label.TextProperty, "TitleText");

                var propertyValueLabel = new Label
                {
                    TextColor = black33,
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 17,
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontAttributes = FontAttributes.Bold
                };
                // Middle column shows the item's Quantity next to the title.
                propertyValueLabel.SetBinding(Label.TextProperty, "Quantity");

                // Three columns in one auto-height row: the title and the arrow size to their
                // content, and the star column in between takes the remaining width.
                var container = new Grid
                {
                    BackgroundColor = filterRowColor,
                    Padding = new Thickness(20, 10, 20, 10),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    ColumnDefinitions = {
                        new ColumnDefinition{ Width = GridLength.Auto},
                        new ColumnDefinition{ Width = GridLength.Star},
                        new ColumnDefinition{ Width = GridLength.Auto},
                    },
                    RowDefinitions =
                    {
                        new RowDefinition{ Height = GridLength.Auto}
                    },
                    Children =
                    {
                        {propertyNameLabel},
                        {propertyValueLabel},
                        {arrowIcon},
                    }
                };

                // Pins the title, quantity and arrow to columns 0, 1 and 2 of row 0.
                container.Children.Add(propertyNameLabel, 0, 0);
                container.Children.Add(propertyValueLabel, 1, 0);
                container.Children.Add(arrowIcon, 2, 0);

                // A hairline above each header, 1 unit high on iOS and 0.3 on other platforms.
                var divider = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = CommonService.IsIOS ? 1 : 0.3,
                    BackgroundColor = footerDividerColor,
                };

                // Zero spacing and padding keep the divider flush against the top edge of the
                // header grid.
                var stackLayout = new StackLayout()
                {
                    Padding = 0,
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { divider, container }
                };

                viewCell.View = stackLayout;

                return viewCell;

            });

        }

        DataTemplate getContentTemplate()
        {
            // Builds the detail row for a pass; this lambda runs once per content cell created.
            return new DataTemplate(() =>
            {
                // Bold span that carries only the bound value, so the label text and separator
                // before it stay lighter and unbolded.
                var seasonPassSpanLabel = new Span
                {
                    TextColor = black33,
                    FontAttributes = FontAttributes.Bold
                };
                // The binding source is the row item, so this reads the item's id property.
                seasonPassSpanLabel.SetBinding(Span.TextProperty, new Binding() { Path = "id" });

                // The label's formatted text is the localized season_pass_id string, then " : ",
                // then the bound id. For an id of P1 it renders as that string followed by " :
                // P1".
                var passNoLabel = new Label
                {
                    Margin = new Thickness(20, 0, 20, 0),
                    TextColor = normalTextColor,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = 13,
                    LineBreakMode = LineBreakMode.WordWrap,
                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            new Span{TextColor = textColor66, Text = SystemService.ResourceLoader.Instance.GetString("season_pass_id") },
                            new Span { TextColor = textColor66, Text = " : " },
                            seasonPassSpanLabel
                        }
                    }
                };

                var issueOnSpanLabel = new Span
                {
                    TextColor = black33,
                    FontAttributes = FontAttributes.Bold
                };
                // Shows the item's issueDate as it converts to text, with no format string
                // applied.
                issueOnSpanLabel.SetBinding(Span.TextProperty, new Binding() { Path = "issueDate" });

                // Same three-span pattern as the pass number: localized issued_on text, separator,
                // bold value.
                var issueOnLabel = new Label
                {
                    Margin = new Thickness(20, 0, 20, 0),
                    TextColor = normalTextColor,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = 13,
                    LineBreakMode = LineBreakMode.WordWrap,
                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            new Span{TextColor = textColor66, Text = SystemService.ResourceLoader.Instance.GetString("issued_on") },
                            new Span { TextColor = textColor66, Text = " : " },
                            issueOnSpanLabel
                        }
                    }
                };


                var expireOnSpanLabel = new Span
                {
                    TextColor = black33,
                    FontAttributes = FontAttributes.Bold
                };
                // Shows the item's expiryDate, again with no format string.
                expireOnSpanLabel.SetBinding(Span.TextProperty, new Binding() { Path = "expiryDate" });

                // Same three-span pattern, using the localized expire_on text.
                var expireOnLabel = new Label
                {
                    Margin = new Thickness(20, 0, 20, 0),
                    TextColor = normalTextColor,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = 13,
                    LineBreakMode = LineBreakMode.WordWrap,
                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            new Span{TextColor = textColor66, Text = SystemService.ResourceLoader.Instance.GetString("expire_on") },
                            new Span { TextColor = textColor66, Text = " : " },
                            expireOnSpanLabel
                        }
                    }
                };

                // Holds a single bold span with no text of its own, so the row shows only the
                // bound Amount.
                var amountLabel = new Label
                {
                    Margin = new Thickness(20, 0, 20, 0),
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.End,
                    VerticalTextAlignment = TextAlignment.End,
                    FontSize = 13,
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontAttributes = FontAttributes.Bold,
                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            new Span
                            {
                                FontAttributes = FontAttributes.Bold
                            }
                        }
                    }
                };
                // The span cannot be bound inside the object initializer, so it is reached
                // afterwards through Spans[0] and bound to Amount.
                amountLabel.FormattedText.Spans[0].SetBinding(Span.TextProperty, new Binding() { Path = "Amount" });

                // Top divider separating this row from the one above, using the same per-platform
                // height as the header divider.
                var dividerLine1 = new BoxView
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = CommonService.IsIOS ? 1 : 0.3,
                    BackgroundColor = footerDividerColor
                };

                //Finalize Result
                var mainContainerGrid = new Grid
                {
                    Padding = new Thickness(0, 0, 0, 10),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                    VerticalOptions = LayoutOptions.Start,
                    RowDefinitions = {
                        new RowDefinition { Height = 10 },
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = GridLength.Auto },
                    },
                };

                mainContainerGrid.Children.Add(passNoLabel, 0, 1);
                mainContainerGrid.Children.Add(issueOnLabel, 0, 2);
                mainContainerGrid.Children.Add(expireOnLabel, 0, 3);
                mainContainerGrid.Children.Add(amountLabel, 0, 4);
                // The divider is added last but still sits in row 0, because the row index, not
                // the order of addition, decides its position.
                mainContainerGrid.Children.Add(dividerLine1, 0, 0);

                // The finished grid is wrapped in the custom cell with HideSelectionStyle turned
                // on.
                var result = new CustomViewCell
                {
                    View = mainContainerGrid,
                    HideSelectionStyle = true
                };

                return result;
            });
        }
    }
}
