/*
 * Code-behind that loads the refresh placeholder's icon and localized message from markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using EvmeZa.Constant;
using EvmeZa.SystemService;

namespace EvmeZa
{
    public partial class EmptyView : RefreshView
    {
        public EmptyView()
        {
            InitializeComponent();
        }
    }
}
