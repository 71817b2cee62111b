/*
 * Code-behind for a compiled XAML view bound to PenaltyPaidObj; construction loads its layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages.Penalty
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PenaltyPaidCellTemplate : ContentView
    {
        public PenaltyPaidCellTemplate()
        {
            // Without this call the labels and bindings are never created.
            InitializeComponent();
        }
    }
}
