/*
 * Popup page from compiled XAML that raises its loader view off the bottom edge by a
 * platform-dependent margin.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TTLoaderView : PopupPage
    {
        public TTLoaderView()
        {
            // Creates loaderView from the XAML, so it must run before the margin is set.
            InitializeComponent();

            loaderView.Margin = new Thickness(0, 0, 0, CommonService.IsAndroid ? 80 : 70);
        }
    }
}
