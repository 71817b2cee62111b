// Written by make-designer.sh from the resources beside it; do not edit.
namespace EvmeZa.Droid
{
	public partial class Resource
	{
		public partial class Attr
		{
		}
		public partial class Color
		{
			public const int push_color = 2131034112;
		}
		public partial class Drawable
		{
			public const int gray_pin = 2131165590;
			public const int header_gradient = 2131165184;
			public const int icn_fcm = 2131165185;
			public const int red_pin = 2131165591;
		}
		public partial class Id
		{
			public const int btList = 2131296276;
			public const int gateName = 2131296272;
			public const int lblBuildingID = 2131296256;
			public const int lblBuildingName = 2131296257;
			public const int lblDescription = 2131296275;
			public const int lblTitle = 2131296274;
			public const int lytTitle = 2131296273;
			public const int widgetEmptyView = 2131296265;
			public const int widgetEmptyViewTextView = 2131296266;
			public const int widgetIconImg = 2131296258;
			public const int widgetLayout = 2131296271;
			public const int widgetLoadingLayout = 2131296269;
			public const int widgetLoadingTextView = 2131296270;
			public const int widgetMessageLayout = 2131296267;
			public const int widgetMessageTextView = 2131296268;
			public const int widgetRefreshBtn = 2131296261;
			public const int widgetSPGateListView = 2131296264;
			public const int widgetSetupBtn = 2131296260;
			public const int widgetTitleBuildingLayout = 2131296262;
			public const int widgetTitleBuildingTextView = 2131296263;
			public const int widgetTitleTextView = 2131296259;
		}
		public partial class Layout
		{
			public const int SPSelectListCell = 2130903040;
			public const int unlockwidget_layout = 2130903041;
			public const int widget_gate_button = 2130903042;
			public const int WidgetBuildingListLayout = 2130903043;
		}
		public partial class Mipmap
		{
			public const int ic_launcher = 2130837504;
		}
		public partial class String
		{
			public const int widget_description = 2131099650;
			public const int widget_refresh = 2131099649;
			public const int widget_setup = 2131099648;
		}
		public partial class Style
		{
			public const int Theme_App_Starting = 2131230720;
		}
		public partial class Xml
		{
			public const int file_paths = 2130968576;
			public const int unlockwidget_provider = 2130968577;
		}
	}
}
