/*
 * Builds a DataTemplate for a single-line text cell whose text comes from a binding path the
 * caller supplies, aligned as the caller asks, with an optional 1-unit divider drawn along the
 * bottom. Each call returns a new template, and its lambda captures the three arguments, so every
 * cell it creates shares them.
 */
using EvmeZa.Constant;

using Xamarin.Forms;

namespace EvmeZa.General
{
    public static class TTViewCell
    {
        /// <summary>
        /// BindPath is a property path on each list item. For example,
        /// getTextTemplate(TextAlignment.Start, "name") shows each item's name left-aligned and,
        /// with useDivider left false, returns a cell whose View is the label itself.
        /// </summary>
        public static DataTemplate getTextTemplate(TextAlignment AlignText, string BindPath, bool useDivider = false)
        {
            return new DataTemplate(() =>
            {
                // The 10-unit left and right margins keep the text off the cell edges whichever
                // alignment is chosen.
                CustomLabel gridTitleBind = new CustomLabel()
                {
                    NumberOfLines = 1,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = ColorExt.titleTextColor,
                    HorizontalTextAlignment = AlignText,
                    Margin = new Thickness(10, 0, 10, 0),
                };
                gridTitleBind.SetBinding(Label.TextProperty, BindPath);

                if (useDivider)
                {
                    // With no rows or columns defined, every child of this grid shares the single
                    // cell, so the label and the divider overlap, and VerticalOptions End pins the
                    // divider to the bottom edge.
                    Grid viewGrid = new Grid
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Padding = 0,
                    };

                    StackLayout dividerLayout = new StackLayout
                    {
                        Padding = 0,
                        HeightRequest = 1,
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.White,
                        Spacing = 0,
                        Orientation = StackOrientation.Horizontal,
                    };

                    viewGrid.Children.Add(gridTitleBind);
                    viewGrid.Children.Add(new BoxView
                    {
                        VerticalOptions = LayoutOptions.End,
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = ColorExt.footerDividerColor,
                    });

                    // This cell and the no-divider cell below use the same selected background
                    // colour.
                    CustomViewCell cell = new CustomViewCell()
                    {
                        View = viewGrid,
                        SelectedBackgroundColor = ColorExt.lvDefaultColor
                    };

                    return cell;
                }
                else
                {
                    CustomViewCell cell = new CustomViewCell()
                    {
                        View = gridTitleBind,
                        SelectedBackgroundColor = ColorExt.lvDefaultColor
                    };

                    return cell;
                }
            });
        }
    }
}
