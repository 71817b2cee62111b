/*
 * The app's palette, text sizes and a few fixed payment labels, read from XAML through x:Static
 * and from code through ColorExt.X or "using static". One blue runs through headers, buttons,
 * focused fields and tabs; greys carry text, dividers and backgrounds; red marks errors and
 * rejections, orange marks alert buttons and updates.
 */
using Xamarin.Forms;

namespace EvmeZa.Constant
{
    public static class ColorExt
    {
        // Brand blue and the lighter blue that header gradients end on.
        public static readonly Color HeaderStartColor = Color.FromHex("#1565C0");
        public static readonly Color HeaderEndColor = Color.FromHex("#42A5F5");
        public static readonly Color StatusBarColor = Color.FromHex("#0D47A1");
        public static readonly Color EditorFocusedColor = Color.FromHex("#1565C0");
        public static readonly Color sideMenu_Color = Color.FromHex("#1565C0");
        public static readonly Color blue_0063F6 = Color.FromHex("#0063F6");
        public static readonly Color blue_4089FA = Color.FromHex("#4089FA");

        // Text.
        public static readonly Color titleTextColor = Color.FromHex("#212121");
        public static readonly Color textTitleColor = Color.FromHex("#212121");
        public static readonly Color SelectedTextColor = Color.FromHex("#212121");
        public static readonly Color black33 = Color.FromHex("#333333");
        public static readonly Color normalTextColor = Color.FromHex("#424242");
        public static readonly Color textColor66 = Color.FromHex("#666666");
        public static readonly Color textDescColor = Color.FromHex("#757575");
        public static readonly Color textColor99 = Color.FromHex("#999999");
        public static readonly Color EditorDefaultColor = Color.FromHex("#9E9E9E");
        public static readonly Color ButtonText_Black = Color.FromHex("#000000");

        // Whites and light greys for backgrounds, fields and dividers.
        public static readonly Color white = Color.FromHex("#FFFFFF");
        public static readonly Color ButtonBG_White = Color.FromHex("#FFFFFF");
        public static readonly Color DefaultBackgroundColor = Color.FromHex("#F7F7F7");
        public static readonly Color FieldColorF7 = Color.FromHex("#F7F7F7");
        public static readonly Color whiteF2 = Color.FromHex("#F2F2F2");
        public static readonly Color filterRowColor = Color.FromHex("#F2F2F2");
        public static readonly Color lightGrayBackground = Color.FromHex("#EEEEEE");
        public static readonly Color lvDefaultColor = Color.FromHex("#EEEEEE");
        public static readonly Color ImgBackgroundColor = Color.FromHex("#F5F5F5");
        public static readonly Color ImgBorderColor = Color.FromHex("#E0E0E0");
        public static readonly Color dividerColor = Color.FromHex("#DDDDDD");
        public static readonly Color footerDividerColor = Color.FromHex("#E0E0E0");
        public static readonly Color yellow_FFEDCA = Color.FromHex("#FFEDCA");

        // Alerts and states.
        public static readonly Color AlertRed = Color.FromHex("#E53935");
        public static readonly Color NegativeRed = Color.FromHex("#E53935");
        public static readonly Color AppRejectedColor = Color.FromHex("#E53935");
        public static readonly Color AppApprovedColor = Color.FromHex("#2E7D32");
        public static readonly Color AlertButton_Orange = Color.FromHex("#F57C00");
        public static readonly Color setting_appUpdate_orange = Color.FromHex("#F57C00");
        public static readonly Color AlertButton_Gray = Color.FromHex("#9E9E9E");

        // Landing page, tab bar and scanner overlay.
        public static readonly Color LandingPageLoginButtonColor = Color.FromHex("#FFFFFF");
        public static readonly Color LandingPageLoginButtonTextColor = Color.FromHex("#1565C0");
        public static readonly Color TabbarBackGroundColor = Color.FromHex("#FFFFFF");
        public static readonly Color TabbarTextColor = Color.FromHex("#1565C0");
        public static readonly Color TabbarUnSelectedColor = Color.FromHex("#9E9E9E");
        public static readonly Color ScannerBackgroundColor = Color.FromHex("#99000000");

        // Font sizes.
        public static readonly double f15 = 15;
        public static readonly double f17 = 17;
        public static readonly double f20 = 20;
    }
}
