/*
 * Code-behind for a list cell whose layout and MyPassData bindings come from its compiled XAML.
 */
using EvmeZa.Object;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages.MyPass
{
[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyPassContentCellTemplate : ViewCell
    {
        public MyPassContentCellTemplate()
        {
            // Builds the cell's controls from the XAML; without this call the cell renders empty.
            InitializeComponent();
        }
    }
}
