/*
 * Android renderer for every TabbedPage that reaches into the AppCompat layout to restyle the
 * bottom tab bar. It expects the first child to be a RelativeLayout whose second child is the
 * BottomNavigationView. On each layout pass the icon tint is cleared so icons keep their own
 * colors. When an element is attached, every tab's small and large labels get TabbarTextColor.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using Google.Android.Material.BottomNavigation;
using EvmeZa.Constant;
using EvmeZa.Droid.Renderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using static EvmeZa.Constant.ColorExt;
using Google.Android.Material.Internal;

[assembly: ExportRenderer(typeof(TabbedPage), typeof(TabPageRenderer))]
namespace EvmeZa.Droid.Renderer
{
    public class TabPageRenderer : TabbedPageRenderer
    {
        public TabPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            Android.Widget.RelativeLayout root = GetChildAt(0) as Android.Widget.RelativeLayout;

            // Runs on every layout pass. A null tint list shows the icons in their own drawn
            // colors instead of one tinted color.
            if (root.GetChildAt(1) is BottomNavigationView bnv)
            {
                bnv.ItemIconTintList = null;
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                Android.Widget.RelativeLayout root = GetChildAt(0) as Android.Widget.RelativeLayout;

                BottomNavigationView bottomNavigationView = root.GetChildAt(1) as BottomNavigationView;
                // The menu view, with one item view per tab, is the navigation view's first child.
                BottomNavigationMenuView bottomMenuView = bottomNavigationView.GetChildAt(0) as BottomNavigationMenuView;

                for (int i = 0; i < bottomMenuView.ChildCount; i++)
                {
                    if (bottomMenuView.GetChildAt(i) is BottomNavigationItemView)
                    {
                        CustomizeTabItem(bottomMenuView.GetChildAt(i) as BottomNavigationItemView);
                    }
                }
            }
        }

        private void CustomizeTabItem(BottomNavigationItemView bottomNavigationItemView)
        {
            // Child 1 of an item view is expected to be a BaselineLayout holding the small label
            // at 0 and the large label at 1. Both get the same color, so the text looks the same
            // in both label states.
            Android.Views.View smallLabel = bottomNavigationItemView.GetChildAt(1);
            TextView smallText = (TextView)(smallLabel as BaselineLayout).GetChildAt(0);
            TextView largeText = (TextView)(smallLabel as BaselineLayout).GetChildAt(1);

            Android.Graphics.Color textColor = TabbarTextColor.ToAndroid();
            smallText.SetTextColor(textColor);
            largeText.SetTextColor(textColor);
        }
    }
}
