/*
 * Builds, in code, the template cell for one row of a list: a two-column grid with an edit-mode
 * check box on the left and a stack of up to seven labels on the right. Every value shown comes
 * from a binding on the row item, except the caption spans, whose text is bound by key to
 * ResourceLoader.Instance. Whether each optional label shows is decided by converters looked up in
 * the page's own Resources, so those entries must be in place before the template is built. In
 * edit mode, taps reach CheckBox_Tapped through a transparent overlay rather than through the
 * check box itself.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using EvmeZa.Constant;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    public partial class ParkingBillPage : ContentPage
    {
        
        /// <summary>
        /// Builds a new, independent cell on each call; cells share only the page's converter
        /// resources and the CheckBox_Tapped handler. The result is typed as object, though the
        /// instance is always the CustomViewCell created below.
        /// </summary>
        private object LoadDataTemplate()
        {
            var viewCell = new CustomViewCell()
            {
                HideSelectionStyle = true
            };

            // The check box only displays state: with InputTransparent set and IsEnabled false it
            // never toggles itself, so its tick changes only when isChecked on the row item
            // changes, and touches pass through to the overlay.
            var checkBox = new CheckBox
            {
                HorizontalOptions = LayoutOptions.Start,
                Color = ColorExt.HeaderStartColor,
                InputTransparent = true,
                IsEnabled = false,
                WidthRequest = 30
            };
            Grid.SetColumn(checkBox, 0);
            checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("isChecked"));
            checkBox.SetBinding(VisualElement.IsVisibleProperty, new Binding("isEditMode"));
            // Opacity is derived from isEnable through a converter resource; the
            // ResourceDictionary indexer throws if the key is missing, and if the entry is not an
            // IValueConverter the as cast yields null, so the binding runs with no converter.
            checkBox.SetBinding(VisualElement.OpacityProperty, new Binding("isEnable", converter: this.Resources["DisabledIfNullConverterKey"] as IValueConverter));

            var tapGesture = new TapGestureRecognizer();
            // The path "." binds to the whole row item, so the Tapped handler receives the tapped
            // item as the event's parameter rather than having to look it up.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            tapGesture.Tapped += CheckBox_Tapped;

            // The overlay shares column 0 with the check box and is added after it in Children, so
            // it is drawn on top and receives the tap that the check box ignores.
            var boxView = new BoxView
            {
                BackgroundColor = Color.Transparent,
                GestureRecognizers =
                {
                    tapGesture
                },
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 30
            };
            Grid.SetColumn(boxView, 0);
            // The overlay follows isEditMode just like the check box, so there is a tap target
            // only while the box is shown; with both hidden, the Auto column has nothing to size
            // to and the text takes the width.
            boxView.SetBinding(VisualElement.IsVisibleProperty, new Binding("isEditMode"));

            var headerLabel = new CustomLabel
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = ColorExt.titleTextColor
            };
            Grid.SetRow(headerLabel, 0);
            Grid.SetColumn(headerLabel, 0);
            // The header has no visibility binding, so row 0 is always present and shows whatever
            // strHeader holds.
            headerLabel.SetBinding(Label.TextProperty, new Binding("strHeader"));

            var passIdTitleSpan = new Span
            {
                FontSize = 13,
                TextColor = ColorExt.textColor66,
            };
            // The caption binds by indexer path to ResourceLoader.Instance instead of to the row
            // item, so its text follows that source; the value span next to it binds to id on the
            // item.
            passIdTitleSpan.SetBinding(Span.TextProperty, new Binding("[season_pass_id]", source: ResourceLoader.Instance));
            var passIdValueSpan = new Span
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 13,
                TextColor = ColorExt.black33
            };
            passIdValueSpan.SetBinding(Span.TextProperty, new Binding("id"));
            var passIdLabel = new CustomLabel
            {
                FontSize = 14,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = ColorExt.titleTextColor,
                FormattedText = new FormattedString()
                {
                    Spans =
                    {
                        passIdTitleSpan,
                        new Span
                        {
                            FontSize = 13,
                            Text = ": ",
                            TextColor = ColorExt.textColor66
                        },
                        passIdValueSpan
                    }
                }
            };
            Grid.SetRow(passIdLabel, 1);
            Grid.SetColumn(passIdLabel, 0);
            // The ID, card and plate labels all take their visibility from strPassDesc, not from
            // their own values, so the three appear or hide together. For example, with
            // strPassDesc empty none of them shows, even if id is set.
            passIdLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("strPassDesc", converter: this.Resources["IsNotNullOrEmptyConverter"] as IValueConverter));

            var cardTitleSpan = new Span
            {
                FontSize = 13,
                TextColor = ColorExt.textColor66,
            };
            // The caption uses the same indexer binding as the other captions, while
            // accessCardNumber supplies the value span.
            cardTitleSpan.SetBinding(Span.TextProperty, new Binding("[card_number]", source: ResourceLoader.Instance));
            var cardValueSpan = new Span
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 13,
                TextColor = ColorExt.black33
            };
            cardValueSpan.SetBinding(Span.TextProperty, new Binding("accessCardNumber"));
            var cardLabel = new CustomLabel
            {
                FontSize = 14,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = ColorExt.titleTextColor,
                FormattedText = new FormattedString()
                {
                    Spans =
                    {
                        cardTitleSpan,
                        new Span
                        {
                            FontSize = 13,
                            Text = ": ",
                            TextColor = ColorExt.textColor66
                        },
                        cardValueSpan
                    }
                }
            };
            Grid.SetRow(cardLabel, 2);
            Grid.SetColumn(cardLabel, 0);
            cardLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("strPassDesc", converter: this.Resources["IsNotNullOrEmptyConverter"] as IValueConverter));

            var plateTitleSpan = new Span
            {
                FontSize = 13,
                TextColor = ColorExt.textColor66,
            };
            plateTitleSpan.SetBinding(Span.TextProperty, new Binding("[car_plate_number]", source: ResourceLoader.Instance));
            var plateValueSpan = new Span
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 13,
                TextColor = ColorExt.black33
            };
            // The plate value binds to vehicleNos on the row item; like the ID and card rows, its
            // visibility is governed by strPassDesc, not by this value.
            plateValueSpan.SetBinding(Span.TextProperty, new Binding("vehicleNos"));
            var plateLabel = new CustomLabel
            {
                FontSize = 14,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = ColorExt.titleTextColor,
                FormattedText = new FormattedString()
                {
                    Spans =
                    {
                        plateTitleSpan,
                        new Span
                        {
                            FontSize = 13,
                            Text = ": ",
                            TextColor = ColorExt.textColor66
                        },
                        plateValueSpan
                    }
                }
            };
            Grid.SetRow(plateLabel, 3);
            Grid.SetColumn(plateLabel, 0);
            plateLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("strPassDesc", converter: this.Resources["IsNotNullOrEmptyConverter"] as IValueConverter));

            //used by
            var usedByTitleSpan = new Span
            {
                FontSize = 13,
                TextColor = ColorExt.textColor66,
            };
            usedByTitleSpan.SetBinding(Span.TextProperty, new Binding("[used_by]", source: ResourceLoader.Instance));
            var usedByValueSpan = new Span
            {
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
                TextColor = ColorExt.black33
            };
            usedByValueSpan.SetBinding(Span.TextProperty, new Binding("strUserDesc"));
            var usedByLabel = new CustomLabel
            {
                FontSize = 14,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = ColorExt.titleTextColor,
                FormattedText = new FormattedString()
                {
                    Spans =
                    {
                        usedByTitleSpan,
                        new Span
                        {
                            FontSize = 13,
                            Text = ": ",
                            TextColor = ColorExt.textColor66
                        },
                        usedByValueSpan
                    }
                }
            };
            Grid.SetRow(usedByLabel, 4);
            Grid.SetColumn(usedByLabel, 0);
            // Unlike the three rows above, the used-by row is shown or hidden by its own value,
            // strUserDesc.
            usedByLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("strUserDesc", converter: this.Resources["IsNotNullOrEmptyConverter"] as IValueConverter));

            var totalPassTitleSpan = new Span
            {
                FontSize = 13,
                TextColor = ColorExt.textColor66,
            };
            totalPassTitleSpan.SetBinding(Span.TextProperty, new Binding("[total_passes]", source: ResourceLoader.Instance));
            var totalPassValueSpan = new Span
            {
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
                TextColor = ColorExt.black33
            };
            totalPassValueSpan.SetBinding(Span.TextProperty, new Binding("strTotalPass"));
            var totalPassLabel = new CustomLabel
            {
                FontSize = 14,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = ColorExt.titleTextColor,
                FormattedText = new FormattedString()
                {
                    Spans =
                    {
                        totalPassTitleSpan,
                        new Span
                        {
                            FontSize = 13,
                            Text = ": ",
                            TextColor = ColorExt.textColor66
                        },
                        totalPassValueSpan
                    }
                }
            };
            Grid.SetRow(totalPassLabel, 4);
            Grid.SetColumn(totalPassLabel, 0);
            // The total-passes row is likewise gated by its own value, strTotalPass.
            totalPassLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("strTotalPass", converter: this.Resources["IsNotNullOrEmptyConverter"] as IValueConverter));

            //Description
            var descLabel = new CustomLabel
            {
                FontSize = 14,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = ColorExt.titleTextColor
            };
            Grid.SetRow(descLabel, 5);
            Grid.SetColumn(descLabel, 0);
            // The description has no visibility binding, so this label stays in the layout
            // whatever strDesc holds.
            descLabel.SetBinding(Label.TextProperty, new Binding("strDesc"));

            var dateLabel = new CustomLabel
            {
                FontAttributes = FontAttributes.Italic,
                FontSize = 14,
                LineBreakMode = LineBreakMode.WordWrap
            };
            Grid.SetRow(dateLabel, 6);
            Grid.SetColumn(dateLabel, 0);
            // The date label's visibility and text both bind to strDate, so an empty date takes no
            // space instead of leaving a blank italic line.
            dateLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("strDate", converter: this.Resources["IsNotNullOrEmptyConverter"] as IValueConverter));
            dateLabel.SetBinding(Label.TextProperty, new Binding("strDate"));
            // The date colour comes from descColor on the row item rather than from a fixed
            // colour, so each item decides how its date is tinted.
            dateLabel.SetBinding(Label.TextColorProperty, new Binding("descColor"));

            // The seven Auto rows size to their content, and hidden labels take no height, so the
            // cell's height depends on which fields the item carries. No ColumnDefinitions are
            // given, so the single implicit column is the column 0 the labels are set to.
            var contentGrid = new Grid
            {
                Padding = new Thickness(10),
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
                Children =
                {
                    headerLabel,
                    passIdLabel,
                    cardLabel,
                    plateLabel,
                    usedByLabel,
                    totalPassLabel,
                    descLabel,
                    dateLabel,
                }
            };
            // This places the text stack in the outer grid's Star column, which takes all the
            // width left after the check box column.
            Grid.SetColumn(contentGrid, 1);

            // The outer grid's Auto column 0 is sized by the 30-wide check box and overlay while
            // they are visible; Star column 1 holds the text. The padding applies on the left
            // only, 10 units.
            viewCell.View = new Grid()
            {
               
                Padding = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                ColumnDefinitions = {
                    new ColumnDefinition() {Width = GridLength.Auto },
                    new ColumnDefinition() {Width = GridLength.Star }
                },

                Children = {
                    checkBox,
                    boxView,
                    contentGrid
                }
            };

            // The cell is returned with its whole view tree attached; bindings resolve once the
            // list assigns a row item as its BindingContext.
            return viewCell;
        }
    }
}
