/*
 * Code-behind whose constructor only loads the compiled layout, binding its labels and checkbox to
 * a PenaltyUnpaidObj.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvmeZa.Constant;
using EvmeZa.Object;
using EvmeZa.SystemService;

namespace EvmeZa.Pages.Penalty
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PenaltyUnpaidCellTemplate : ContentView
    {
        public PenaltyUnpaidCellTemplate()
        {
            // The checkbox ignores taps, so it only mirrors IsSelected.
            InitializeComponent();
        }
    }
}
