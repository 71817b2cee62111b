/*
 * Chooses, for each bound Item, one of two list-cell layouts: an icon followed by the name when
 * imageSource is non-blank, otherwise the name alone. Both DataTemplates are built once in the
 * constructor, and OnSelectTemplate only hands back one of those shared instances. Each template's
 * lambda runs when a cell is created and binds name, fontAttributes, bgColor and isItemClickable
 * from the Item. The cast in OnSelectTemplate requires every item in the list to be an Item.
 */
using Xamarin.Forms;

using EvmeZa.Object;
using EvmeZa.Constant;

namespace EvmeZa.General
{
    public class CommonItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate IconTemplate { get; }
        public DataTemplate TextTemplate { get; }

        /// <summary>
        /// Side length of the square icon, read each time the icon template's lambda builds a cell.
        /// </summary>
        int iconHeight = 20;
        public CommonItemTemplateSelector()
        {
            // Built once here, so every item that picks a given layout shares the same template
            // instance.
            IconTemplate = getIconTemplate();
            TextTemplate = getTextTemplate();
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A direct cast, so an item of another type throws InvalidCastException, and a null
            // item fails with NullReferenceException on the next line.
            Item commonObj = (Item)item;

            // For example, null, "" or "  " falls through to TextTemplate, while any non-blank
            // path selects IconTemplate.
            if (!string.IsNullOrWhiteSpace(commonObj.imageSource))
            {
                return IconTemplate;
            }
            return TextTemplate;
        }

        private DataTemplate getIconTemplate()
        {
            return new DataTemplate(() => {
                CustomLabel gridItemName = new CustomLabel()
                {
                    NumberOfLines = 1,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = ColorExt.titleTextColor
                };
                // These string paths resolve against the cell's BindingContext, which is the Item
                // the selector was given.
                gridItemName.SetBinding(Label.TextProperty, "name");
                gridItemName.SetBinding(Label.FontAttributesProperty, "fontAttributes");

                Image gridItemImage = new Image()
                {
                    HeightRequest = iconHeight,
                    WidthRequest = iconHeight,
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit
                };
                gridItemImage.SetBinding(Image.SourceProperty, "imageSource");

                 // bgColor is bound on this outer grid rather than on the stack, so the colour
                 // covers the whole cell while the image and name stay centred.
                 Grid gridItemLayout = new Grid();
                gridItemLayout.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Center,
                    Children = { gridItemImage, gridItemName }
                });

                gridItemLayout.SetBinding(Grid.BackgroundColorProperty, "bgColor");

                CustomViewCell cell = new CustomViewCell()
                {
                    View = gridItemLayout,
                    SelectedBackgroundColor = ColorExt.lvDefaultColor
                };
                // When isItemClickable is false the cell is disabled, so the row is shown but
                // cannot be tapped.
                cell.SetBinding(Cell.IsEnabledProperty, "isItemClickable");

                return cell;
            });
        }

        private DataTemplate getTextTemplate()
        {
            return new DataTemplate(() => {
                // Unlike the icon layout, this uses a plain Label limited by MaxLines, with its
                // text centred.
                Label gridItemLblName = new Label()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = ColorExt.titleTextColor,
                    MaxLines = 1,
                    HorizontalTextAlignment = TextAlignment.Center,
                };
                gridItemLblName.SetBinding(Label.TextProperty, "name");
                gridItemLblName.SetBinding(Label.FontAttributesProperty, "fontAttributes");

                Grid gridItemLayout = new Grid();
                gridItemLayout.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Center,
                    Children = { gridItemLblName }
                });

                gridItemLayout.SetBinding(Grid.BackgroundColorProperty, "bgColor");

                CustomViewCell cell = new CustomViewCell()
                {
                    View = gridItemLayout,
                    SelectedBackgroundColor = ColorExt.lvDefaultColor
                };
                cell.SetBinding(Cell.IsEnabledProperty, "isItemClickable");

                return cell;
            });
        }
    }
}
