/*
 * A ListView with switches for the platform's overscroll bounce and for its scroll bars. The
 * scroll bar switches are plain on/off (XAML writes "False") and set ListView's own
 * ScrollBarVisibility to Default or Never. ListView takes its caching strategy only in its
 * constructor; pages give it either there or, in XAML, as a CachingStrategy attribute, which
 * hands the value to ListView while the list is being built, before it has items or is shown.
 */
using System.Reflection;
using Xamarin.Forms;

namespace EvmeZa
{
    public class CustomListView : ListView
    {
        public static readonly BindableProperty BounceProperty =
            BindableProperty.Create(nameof(Bounce), typeof(bool), typeof(CustomListView), true);
        public bool Bounce
        {
            get { return (bool)GetValue(BounceProperty); }
            set { SetValue(BounceProperty, value); }
        }

        public static new readonly BindableProperty VerticalScrollBarVisibilityProperty =
            BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(bool), typeof(CustomListView), true,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((ListView)bindable).VerticalScrollBarVisibility = (bool)newValue ? ScrollBarVisibility.Default : ScrollBarVisibility.Never);
        public new bool VerticalScrollBarVisibility
        {
            get { return (bool)GetValue(VerticalScrollBarVisibilityProperty); }
            set { SetValue(VerticalScrollBarVisibilityProperty, value); }
        }

        public static new readonly BindableProperty HorizontalScrollBarVisibilityProperty =
            BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(bool), typeof(CustomListView), true,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((ListView)bindable).HorizontalScrollBarVisibility = (bool)newValue ? ScrollBarVisibility.Default : ScrollBarVisibility.Never);
        public new bool HorizontalScrollBarVisibility
        {
            get { return (bool)GetValue(HorizontalScrollBarVisibilityProperty); }
            set { SetValue(HorizontalScrollBarVisibilityProperty, value); }
        }

        static readonly PropertyInfo ListViewCachingStrategyProperty = typeof(ListView).GetProperty(nameof(ListView.CachingStrategy));

        public new ListViewCachingStrategy CachingStrategy
        {
            get => base.CachingStrategy;
            set => ListViewCachingStrategyProperty.SetValue(this, value);
        }

        public CustomListView()
        {
        }

        public CustomListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
        }
    }
}
