/*
 * The base of the main tabbed pages. IsInputTransparent makes the whole page ignore touches
 * while a page inside it is loading. MAIN_TABBED_PAGE is the subscriber key the tabbed pages use
 * with MessagingCenter, so a new main page replaces the subscription of the one before it.
 */
using Xamarin.Forms;

namespace EvmeZa
{
    public class CustomTabbedPage : TabbedPage
    {
        public static readonly BindableProperty IsInputTransparentProperty =
            BindableProperty.Create(nameof(IsInputTransparent), typeof(bool), typeof(CustomTabbedPage), false,
                propertyChanged: (bindable, oldValue, newValue) => ((CustomTabbedPage)bindable).InputTransparent = (bool)newValue);
        public bool IsInputTransparent
        {
            get { return (bool)GetValue(IsInputTransparentProperty); }
            set { SetValue(IsInputTransparentProperty, value); }
        }

        public string MAIN_TABBED_PAGE => "MainTabbedPage";

        /// <summary>
        /// Whether the user holds a season-pass gate usable now; the tab pages open the entry tab for it.
        /// </summary>
        protected bool isUsableGate;
    }
}
