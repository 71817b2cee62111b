/*
 * Ties two expander sections of the page to their own models, so each section's tap command,
 * expanded state, visibility and background colour follow that model. Each binding uses the page
 * itself as its source, with a dotted path into the model.
 */
using Xamarin.Forms;
using Xamarin.CommunityToolkit.UI.Views;

namespace EvmeZa.Pages
{
    public partial class PurchaseSeasonPassPage : ContentPage
    {
        private void ApplyExpanderBindings()
        {
            // Setting source to the page means these bindings ignore the page's BindingContext.
            parkingSiteView.SetBinding(Expander.CommandProperty, new Binding("parkingSiteModel.ExpandedCommand", source: this));
            parkingSiteView.SetBinding(Expander.IsExpandedProperty, new Binding("parkingSiteModel.IsExpand", source: this));
            parkingSiteView.SetBinding(VisualElement.IsVisibleProperty, new Binding("parkingSiteModel.IsVisible", source: this));
            parkingSiteView.SetBinding(VisualElement.BackgroundColorProperty, new Binding("parkingSiteModel.ContentColor", source: this));

            // Same four bindings for the second section.
            publicPassView.SetBinding(Expander.CommandProperty, new Binding("publicPassModel.ExpandedCommand", source: this));
            publicPassView.SetBinding(Expander.IsExpandedProperty, new Binding("publicPassModel.IsExpand", source: this));
            publicPassView.SetBinding(VisualElement.IsVisibleProperty, new Binding("publicPassModel.IsVisible", source: this));
            publicPassView.SetBinding(VisualElement.BackgroundColorProperty, new Binding("publicPassModel.ContentColor", source: this));
        }
    }
}
