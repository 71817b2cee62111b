/*
 * The bills page's layout, built in code: its XAML is missing. Moved here, with the mends this
 * version needs, from the piece written for another version of the app (ParkingBillPage.OtherVersion,
 * whose rest stays out of the build): the tabs, the paid and unpaid lists with their empty views, the
 * export and renew buttons and the offline view. The unpaid row is LoadDataTemplate
 * (ParkingBillPage.UnpaidRow); the paid row, with its e-invoice button, is BillItemTemplate
 * (ParkingBillPage.PaidRow).
 */
using System;
using Xamarin.Forms;
using EvmeZa.Constant;
using EvmeZa.Model;
using EvmeZa.SystemService;

namespace EvmeZa.Pages
{
    public partial class ParkingBillPage : ContentPage
    {

        /// <summary>
        /// GridMain has three rows: the header and the tabs size to their content, and the star row
        /// holds the paid and unpaid grids in the same cell. The offline grid spans rows 1 and 2
        /// over both.
        /// </summary>
        private CustomGridMain GridMain;
        private HeaderBarView HeaderBar;
        private Grid BillTabLayout;
        private StackLayout UnpaidTab;
        private Label UnpaidText;
        private BoxView UnpaidIndicator;
        private Label PaidText;
        private BoxView PaidIndicator;
        private Grid StackContentViewPaid;
        private Grid selectAllLayout;
        /// <summary>
        /// cbSelectAll starts disabled, so taps on it land on the transparent overlay in the same
        /// cell, which calls SelectAll_Tapped like the rest of selectAllLayout.
        /// </summary>
        private CheckBox cbSelectAll;
        private BoxView SelectAllDivider;
        private CustomListView lvParkingBillPaid;
        /// <summary>
        /// ExportBtn shares row 1 with the paid list and, aligned to End, sits over the list's
        /// bottom edge.
        /// </summary>
        private ButtonBorder ExportBtn;
        /// <summary>
        /// Both empty views start hidden and share a cell with their list content, so showing one
        /// covers that list.
        /// </summary>
        private RefreshView StackPaidEmptyView;
        private Grid StackContentViewUnpaid;
        private CustomListView lvParkingBillUnpaid;
        private ButtonBorder RenewBtn;
        private RefreshView StackUnpaidEmptyView;
        private Grid GridOfflineMode;
        private Xamarin.Forms.Image ImgBackground;
        private Button WifiBtn;

        /// <summary>
        /// Tab switching needs no code here: the tabs, indicators and content grids bind to
        /// ParkingBillModel.Instance.IsCurrentTabUnpaid. True shows the unpaid side, and false
        /// shows the paid side through the inverted converters.
        /// </summary>
        private void InitializeComponent()
        {
            var boolToFontAttributeConverter = new BoolToFontAttributeConverter();
            var invertedBoolToFontAttributeConverter = new InvertedBoolToFontAttributeConverter();
            var invertedBoolConverter = new Xamarin.CommunityToolkit.Converters.InvertedBoolConverter();

            NavigationPage.SetHasNavigationBar(this, false);
            Resources.Add("DisabledIfNullConverterKey", new DisabledIfNullConverter());
            Resources.Add("BoolToFontAttributeConverter", boolToFontAttributeConverter);
            Resources.Add("InvertedBoolToFontAttributeConverter", invertedBoolToFontAttributeConverter);
            Resources.Add("IsNotNullOrEmptyConverter", new Xamarin.CommunityToolkit.Converters.IsNotNullOrEmptyConverter());
            Resources.Add("InvertedBoolConverter", invertedBoolConverter);

            GridMain = new CustomGridMain
            {
                StyleId = "GridMain",
                BackgroundColor = Color.White,
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            GridMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Header
            HeaderBar = new HeaderBarView
            {
                StyleId = "HeaderBar",
                LeftButtonType = HeaderButtonEnum.BackIcon,
                RightButton1Type = HeaderButtonEnum.None,
                RightButtonType = HeaderButtonEnum.None
            };
            HeaderBar.SetBinding(HeaderBarView.TitleProperty, new Binding("[bills]", source: ResourceLoader.Instance));
            Grid.SetRow(HeaderBar, 0);
            HeaderBar.OnLeftBtnTapped += HeaderBar_OnLeftBtnTapped;
            HeaderBar.OnRightBtn1Tapped += HeaderBar_OnRightBtn1Tapped;
            HeaderBar.OnRightBtnTapped += HeaderBar_OnRightBtnTapped;
            GridMain.Children.Add(HeaderBar);

            // Tabs
            BillTabLayout = new Grid
            {
                StyleId = "BillTabLayout",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = true,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(BillTabLayout, 1);
            BillTabLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            BillTabLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            UnpaidTab = new StackLayout
            {
                StyleId = "UnpaidTab",
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Vertical
            };
            Grid.SetColumn(UnpaidTab, 0);
            var unpaidTabTap = new TapGestureRecognizer();
            unpaidTabTap.Tapped += UnpaidTapCommand;
            UnpaidTab.GestureRecognizers.Add(unpaidTabTap);

            UnpaidText = new Label
            {
                StyleId = "UnpaidText",
                Padding = new Thickness(10, 20, 10, 10),
                FontSize = 15,
                TextColor = ColorExt.titleTextColor
            };
            UnpaidText.SetBinding(Label.FontAttributesProperty, new Binding("IsCurrentTabUnpaid", converter: boolToFontAttributeConverter, source: ParkingBillModel.Instance));
            UnpaidText.SetBinding(Label.TextProperty, new Binding("[unpaid]", source: ResourceLoader.Instance));
            UnpaidTab.Children.Add(UnpaidText);

            UnpaidIndicator = new BoxView
            {
                StyleId = "UnpaidIndicator",
                HeightRequest = 1,
                Color = Color.Orange
            };
            UnpaidIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCurrentTabUnpaid", source: ParkingBillModel.Instance));
            UnpaidTab.Children.Add(UnpaidIndicator);
            BillTabLayout.Children.Add(UnpaidTab);

            var paidTab = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical
            };
            Grid.SetColumn(paidTab, 1);
            var paidTabTap = new TapGestureRecognizer();
            paidTabTap.Tapped += PaidTapCommand;
            paidTab.GestureRecognizers.Add(paidTabTap);

            PaidText = new Label
            {
                StyleId = "PaidText",
                Padding = new Thickness(10, 20, 10, 10),
                FontSize = 15,
                TextColor = ColorExt.titleTextColor
            };
            PaidText.SetBinding(Label.FontAttributesProperty, new Binding("IsCurrentTabUnpaid", converter: invertedBoolToFontAttributeConverter, source: ParkingBillModel.Instance));
            PaidText.SetBinding(Label.TextProperty, new Binding("[paid]", source: ResourceLoader.Instance));
            paidTab.Children.Add(PaidText);

            PaidIndicator = new BoxView
            {
                StyleId = "PaidIndicator",
                HeightRequest = 1,
                Color = Color.Orange
            };
            PaidIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCurrentTabUnpaid", converter: invertedBoolConverter, source: ParkingBillModel.Instance));
            paidTab.Children.Add(PaidIndicator);
            BillTabLayout.Children.Add(paidTab);
            GridMain.Children.Add(BillTabLayout);

            // Paid bills
            StackContentViewPaid = new Grid
            {
                StyleId = "StackContentViewPaid",
                Margin = new Thickness(0),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(StackContentViewPaid, 2);
            StackContentViewPaid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCurrentTabUnpaid", converter: invertedBoolConverter, source: ParkingBillModel.Instance));

            var paidContent = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            paidContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            paidContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            paidContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            selectAllLayout = new Grid
            {
                StyleId = "selectAllLayout",
                BackgroundColor = Color.White,
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(selectAllLayout, 0);
            selectAllLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            selectAllLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            selectAllLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            selectAllLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var selectAllLayoutTap = new TapGestureRecognizer();
            selectAllLayoutTap.Tapped += SelectAll_Tapped;
            selectAllLayout.GestureRecognizers.Add(selectAllLayoutTap);

            cbSelectAll = new CheckBox
            {
                StyleId = "cbSelectAll",
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                IsEnabled = false,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 30,
                Color = ColorExt.HeaderStartColor
            };
            Grid.SetRow(cbSelectAll, 0);
            Grid.SetColumn(cbSelectAll, 0);
            selectAllLayout.Children.Add(cbSelectAll);

            var selectAllOverlay = new BoxView
            {
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(selectAllOverlay, 0);
            Grid.SetColumn(selectAllOverlay, 0);
            var selectAllOverlayTap = new TapGestureRecognizer();
            selectAllOverlayTap.Tapped += SelectAll_Tapped;
            selectAllOverlay.GestureRecognizers.Add(selectAllOverlayTap);
            selectAllLayout.Children.Add(selectAllOverlay);

            var selectAllLabel = new Label
            {
                Padding = new Thickness(10, 0, 0, 0),
                FontSize = 15,
                TextColor = ColorExt.titleTextColor,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(selectAllLabel, 0);
            Grid.SetColumn(selectAllLabel, 1);
            selectAllLabel.SetBinding(Label.TextProperty, new Binding("[select_all]", source: ResourceLoader.Instance));
            selectAllLayout.Children.Add(selectAllLabel);

            SelectAllDivider = new BoxView
            {
                StyleId = "SelectAllDivider",
                Margin = new Thickness(0),
                BackgroundColor = ColorExt.dividerColor,
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetRow(SelectAllDivider, 1);
            Grid.SetColumnSpan(SelectAllDivider, 2);
            selectAllLayout.Children.Add(SelectAllDivider);
            paidContent.Children.Add(selectAllLayout);

            lvParkingBillPaid = new CustomListView(ListViewCachingStrategy.RecycleElement)
            {
                StyleId = "lvParkingBillPaid",
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                RefreshControlColor = ColorExt.HeaderStartColor,
                SelectionMode = ListViewSelectionMode.None,
                SeparatorColor = ColorExt.dividerColor
            };
            Grid.SetRow(lvParkingBillPaid, 1);
            lvParkingBillPaid.ItemAppearing += PaidLvOnItemAppearing;
            lvParkingBillPaid.SetBinding(ListView.ItemsSourceProperty, new Binding("billPaidObjects", source: ParkingBillModel.Instance));
            lvParkingBillPaid.Refreshing += billList_Refreshing;
            
            lvParkingBillPaid.ItemTemplate = new DataTemplate(new BillItemTemplate { root = this }.LoadDataTemplate);
            lvParkingBillPaid.Footer = new BoxView
            {
                BackgroundColor = ColorExt.footerDividerColor,
                HeightRequest = (double)Application.Current.Resources["listviewFooterDivider"],
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            paidContent.Children.Add(lvParkingBillPaid);

            ExportBtn = new ButtonBorder
            {
                StyleId = "ExportBtn",
                Margin = new Thickness(0, 0, 0, 20),
                Padding = new Thickness(20, 0, 20, 0),
                BackgroundColor = ColorExt.EditorDefaultColor,
                CornerRadius = 20,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(ExportBtn, 1);
            ExportBtn.Clicked += ExportBtn_Clicked;
            ExportBtn.SetBinding(Button.TextProperty, new Binding("[export]", source: ResourceLoader.Instance));
            paidContent.Children.Add(ExportBtn);
            StackContentViewPaid.Children.Add(paidContent);

            StackPaidEmptyView = new RefreshView
            {
                StyleId = "StackPaidEmptyView",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                RefreshColor = ColorExt.HeaderStartColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = CreateEmptyBillView()
            };
            StackContentViewPaid.Children.Add(StackPaidEmptyView);
            GridMain.Children.Add(StackContentViewPaid);

            // Unpaid bills
            StackContentViewUnpaid = new Grid
            {
                StyleId = "StackContentViewUnpaid",
                Margin = new Thickness(0),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(StackContentViewUnpaid, 2);
            StackContentViewUnpaid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCurrentTabUnpaid", source: ParkingBillModel.Instance));

            var unpaidContent = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            unpaidContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            lvParkingBillUnpaid = new CustomListView(ListViewCachingStrategy.RecycleElement)
            {
                StyleId = "lvParkingBillUnpaid",
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                RefreshControlColor = ColorExt.HeaderStartColor,
                SeparatorColor = ColorExt.dividerColor
            };
            Grid.SetRow(lvParkingBillUnpaid, 1);
            lvParkingBillUnpaid.SetBinding(ListView.ItemsSourceProperty, new Binding("billUnpaidObjects", source: ParkingBillModel.Instance));
            lvParkingBillUnpaid.Refreshing += billList_Refreshing;
            
            lvParkingBillUnpaid.ItemTemplate = new DataTemplate(LoadDataTemplate);
            lvParkingBillUnpaid.Footer = new BoxView
            {
                BackgroundColor = ColorExt.footerDividerColor,
                HeightRequest = (double)Application.Current.Resources["listviewFooterDivider"],
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            unpaidContent.Children.Add(lvParkingBillUnpaid);

            RenewBtn = new ButtonBorder
            {
                StyleId = "RenewBtn",
                Margin = new Thickness(0, 0, 0, 20),
                Padding = new Thickness(20, 0, 20, 0),
                BackgroundColor = ColorExt.EditorDefaultColor,
                CornerRadius = 20,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(RenewBtn, 1);
            RenewBtn.Clicked += RenewBtn_Clicked;
            RenewBtn.SetBinding(Button.TextProperty, new Binding("[renew]", source: ResourceLoader.Instance));
            unpaidContent.Children.Add(RenewBtn);
            StackContentViewUnpaid.Children.Add(unpaidContent);

            StackUnpaidEmptyView = new RefreshView
            {
                StyleId = "StackUnpaidEmptyView",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                RefreshColor = ColorExt.HeaderStartColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = CreateEmptyBillView()
            };
            StackContentViewUnpaid.Children.Add(StackUnpaidEmptyView);
            GridMain.Children.Add(StackContentViewUnpaid);

            // Offline mode
            GridOfflineMode = new Grid
            {
                StyleId = "GridOfflineMode",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(GridOfflineMode, 1);
            Grid.SetRowSpan(GridOfflineMode, 2);
            GridOfflineMode.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridOfflineMode.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            ImgBackground = new Xamarin.Forms.Image
            {
                StyleId = "ImgBackground",
                Aspect = Aspect.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Source = ImageExt.Bg_Network,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(ImgBackground, 1);
            GridOfflineMode.Children.Add(ImgBackground);

            var offlineLayout = new StackLayout
            {
                Padding = new Thickness(40, 40),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 15,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(offlineLayout, 1);

            offlineLayout.Children.Add(new Xamarin.Forms.Image
            {
                HeightRequest = 200,
                HorizontalOptions = LayoutOptions.Center,
                Source = ImageExt.Icon_Network_Wifi,
                VerticalOptions = LayoutOptions.Center
            });

            var networkErrorLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            networkErrorLabel.SetBinding(Label.TextProperty, new Binding("[network_error]", source: ResourceLoader.Instance));
            offlineLayout.Children.Add(networkErrorLabel);

            var networkErrorMessageLabel = new Label
            {
                FontSize = 13,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            networkErrorMessageLabel.SetBinding(Label.TextProperty, new Binding("[msg_network_error]", source: ResourceLoader.Instance));
            offlineLayout.Children.Add(networkErrorMessageLabel);

            WifiBtn = new Button
            {
                StyleId = "WifiBtn",
                BackgroundColor = ColorExt.AlertButton_Orange,
                CornerRadius = 20,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = ColorExt.ButtonBG_White,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 120
            };
            WifiBtn.Clicked += WifiBtn_Clicked;
            WifiBtn.SetBinding(Button.TextProperty, new Binding("[tryagain]", source: ResourceLoader.Instance));
            offlineLayout.Children.Add(WifiBtn);
            GridOfflineMode.Children.Add(offlineLayout);
            GridMain.Children.Add(GridOfflineMode);

            Content = GridMain;
        }

        /// <summary>
        /// Returns a new view on each call, because a Xamarin.Forms view can have only one parent
        /// and each of the two empty RefreshViews needs its own.
        /// </summary>
        private ScrollView CreateEmptyBillView()
        {
            var emptyLayout = new StackLayout
            {
                Padding = new Thickness(20),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 10,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            emptyLayout.Children.Add(new Xamarin.Forms.Image
            {
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.Center,
                Source = ImageExt.Icon_Grey_Noresult,
                VerticalOptions = LayoutOptions.Center
            });

            var emptyMessage = new CustomLabel
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = ColorExt.normalTextColor,
                VerticalOptions = LayoutOptions.Start
            };
            emptyMessage.SetBinding(Label.TextProperty, new Binding("[bill_emptymsg]", source: ResourceLoader.Instance));
            emptyLayout.Children.Add(emptyMessage);

            // The result becomes a RefreshView's Content, so it is wrapped in a ScrollView, the
            // scrollable content that a pull to refresh acts on.
            return new ScrollView
            {
                BackgroundColor = Color.White,
                Content = emptyLayout
            };
        }
    }
}
