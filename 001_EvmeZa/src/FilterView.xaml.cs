/*
 * Shows one or two tappable filter labels in a grid, switching between a single full-width filter
 * and a left/right pair. Whenever either text changes, SetupUI rebuilds the layout. Taps on each
 * side are re-raised as the view's own events.
 */
using System;
using EvmeZa.Constant;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;

namespace EvmeZa
{
    public partial class FilterView : Grid
    {
        /// <summary>
        /// Each change to this value, whether through a binding or the FilterText setter, reruns
        /// SetupUI.
        /// </summary>
        public static readonly BindableProperty _FilterTextProperty =
           BindableProperty.Create(propertyName: "FilterText",
               returnType: typeof(object),
               declaringType: typeof(FilterView),
               defaultValue: default(object), defaultBindingMode: BindingMode.TwoWay,
               propertyChanged: (bindable, oldValue, newValue) => ((FilterView)bindable).SetupUI());

        public static readonly BindableProperty _Filter2TextProperty =
           BindableProperty.Create(propertyName: "Filter2Text",
               returnType: typeof(object),
               declaringType: typeof(FilterView),
               defaultValue: default(object), defaultBindingMode: BindingMode.TwoWay,
               propertyChanged: (bindable, oldValue, newValue) => ((FilterView)bindable).SetupUI());


        public string FilterText
        {
            get { return (string)GetValue(_FilterTextProperty); }
            set { SetValue(_FilterTextProperty, value);
                SetupUI();
            }
        }

        public string Filter2Text
        {
            get { return (string)GetValue(_Filter2TextProperty); }
            set { SetValue(_Filter2TextProperty, value);
                SetupUI();
            }
        }

        public event EventHandler onFilterTapped;
        public event EventHandler onFilter2Tapped;

        public FilterView()
        {
            InitializeComponent();
        }

        private void SetupUI()
        {
            // The layout work is queued on the main thread, so a text change raised from any
            // thread updates the controls there; the queued code reads both texts when it runs,
            // not when it was queued.
            Device.BeginInvokeOnMainThread(() =>
            {

                // A null or empty second text gives single mode: for example, Filter2Text "" makes
                // the left filter span 3 columns and hides the divider and the right filter.
                if (string.IsNullOrEmpty(Filter2Text))
                {
                    lblFilterLeft.Text = FilterText;
                    StackFilterLeft.SetValue(Grid.ColumnSpanProperty, 3);
                    DividerBox.IsVisible = false;
                    StackFilterRight.IsVisible = false;

                    return;
                }

                lblFilterRight.Text = Filter2Text;
                lblFilterLeft.Text = FilterText;
                // Resets the span to 1, undoing the three-column span set when the second text was
                // empty.
                StackFilterLeft.SetValue(Grid.ColumnSpanProperty, 1);
                DividerBox.IsVisible = true;
                StackFilterRight.IsVisible = true;

            });
        }

        
        #region UIEvent

        /// <summary>
        /// Taps are re-raised with this view as sender and empty args, so subscribers do not
        /// receive the original gesture sender.
        /// </summary>
        void FilterLeft_Tapped(object sender, System.EventArgs e)
        {
            onFilterTapped?.Invoke(this, EventArgs.Empty);
        }

        void FilterRight_Tapped(object sender, System.EventArgs e)
        {
            onFilter2Tapped?.Invoke(this, EventArgs.Empty);
        }
        #endregion

    }
}
