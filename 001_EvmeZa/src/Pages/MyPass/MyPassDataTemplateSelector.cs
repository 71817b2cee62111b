/*
 * Chooses a Xamarin.Forms cell template per list item: items flagged isHeader get
 * HeaderCellTemplate, and every other item gets ContentCellTemplate.
 */
using EvmeZa.Object;
using Xamarin.Forms;

namespace EvmeZa.Pages.MyPass
{
    public class MyPassDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HeaderCellTemplate { get; set; }

        public DataTemplate ContentCellTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Every item must be a non-null MyPassData; any other type makes this cast throw.
            var myPassData = (MyPassData)item;
            if (myPassData.isHeader)
            {
                return HeaderCellTemplate;
            }
            return ContentCellTemplate;
        }
    }
}
