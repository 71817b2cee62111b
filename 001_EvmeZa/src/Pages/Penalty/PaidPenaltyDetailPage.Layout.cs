/*
 * Builds the paid-penalty detail screen in code, binding labels to the view model and localized
 * strings.
 */
using EvmeZa.Constant;
using EvmeZa.SystemService;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;

namespace EvmeZa.Pages.Penalty
{
    public partial class PaidPenaltyDetailPage : ContentPage
    {
        PaidPenaltyDetailPageVM vm;
        CustomGridMain GridMain;
        HeaderBarView HeaderBar;

        /// <summary>
        /// The export button shares row 2 with the details and sits at its bottom through End
        /// alignment.
        /// </summary>
        private void InitializeComponent()
        {
            var viewModel = new PaidPenaltyDetailPageVM();
            var gridMain = new CustomGridMain();
            var headerBar = new HeaderBarView();
            var resourceLoader = ResourceLoader.Instance;

            vm = viewModel;
            GridMain = gridMain;
            HeaderBar = headerBar;
            NavigationPage.SetHasNavigationBar(this, false);
            this.BindingContext = viewModel;

            // Resources
            var isNotNullOrEmptyConverter = new IsNotNullOrEmptyConverter();
            Resources.Add("IsNotNullOrEmptyConverter", isNotNullOrEmptyConverter);

            var gridMainStyle = new Style(typeof(Grid));
            gridMainStyle.Setters.Add(new Setter { Property = Grid.RowSpacingProperty, Value = 0d });
            gridMainStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White });
            gridMainStyle.Setters.Add(new Setter { Property = Grid.ColumnSpacingProperty, Value = 0d });
            gridMainStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            gridMainStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            Resources.Add("GridMainStyle", gridMainStyle);

            var headerContainerStyle = new Style(typeof(StackLayout));
            headerContainerStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0d) });
            headerContainerStyle.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(20d, 0d) });
            headerContainerStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            headerContainerStyle.Setters.Add(new Setter { Property = StackLayout.SpacingProperty, Value = 10d });
            headerContainerStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Start });
            Resources.Add("HeaderContainerStyle", headerContainerStyle);

            var labelBuildingNameStyle = new Style(typeof(Label));
            labelBuildingNameStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            labelBuildingNameStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 20d });
            labelBuildingNameStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            labelBuildingNameStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = ColorExt.HeaderStartColor });
            labelBuildingNameStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0d, 10d, 0d, 0d) });
            Resources.Add("LabelBuildingNameStyle", labelBuildingNameStyle);

            var parkingLotInfoFrameStyle = new Style(typeof(Frame));
            parkingLotInfoFrameStyle.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(10d) });
            parkingLotInfoFrameStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = ColorExt.filterRowColor });
            parkingLotInfoFrameStyle.Setters.Add(new Setter { Property = Frame.CornerRadiusProperty, Value = 10f });
            parkingLotInfoFrameStyle.Setters.Add(new Setter { Property = Frame.HasShadowProperty, Value = false });
            parkingLotInfoFrameStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            parkingLotInfoFrameStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            Resources.Add("ParkingLotInfoFrameStyle", parkingLotInfoFrameStyle);

            var parkingLotInfoStackStyle = new Style(typeof(StackLayout));
            parkingLotInfoStackStyle.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(0d) });
            parkingLotInfoStackStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            parkingLotInfoStackStyle.Setters.Add(new Setter { Property = StackLayout.SpacingProperty, Value = 5d });
            parkingLotInfoStackStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            Resources.Add("ParkingLotInfoStackStyle", parkingLotInfoStackStyle);

            var labelParkingManagementStyle = new Style(typeof(CustomLabel));
            labelParkingManagementStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            labelParkingManagementStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 15d });
            labelParkingManagementStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            labelParkingManagementStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            labelParkingManagementStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            labelParkingManagementStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            Resources.Add("LabelParkingManagementStyle", labelParkingManagementStyle);

            var labelCompanyAddressStyle = new Style(typeof(CustomLabel));
            labelCompanyAddressStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 15d });
            labelCompanyAddressStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            labelCompanyAddressStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            labelCompanyAddressStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            labelCompanyAddressStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            Resources.Add("LabelCompanyAddressStyle", labelCompanyAddressStyle);

            var labelDescriptionStyle = new Style(typeof(CustomLabel));
            labelDescriptionStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            labelDescriptionStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            labelDescriptionStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = ColorExt.normalTextColor });
            labelDescriptionStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            Resources.Add("LabelDescriptionStyle", labelDescriptionStyle);

            var labelValueStyle = new Style(typeof(CustomLabel));
            labelValueStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            labelValueStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            labelValueStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 15d });
            labelValueStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            labelValueStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            Resources.Add("LabelValueStyle", labelValueStyle);

            var dashLineStyle = new Style(typeof(DashLineView));
            dashLineStyle.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(0d) });
            dashLineStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 1d });
            dashLineStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            dashLineStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            Resources.Add("DashLineStyle", dashLineStyle);

            var btnStyle = new Style(typeof(ButtonBorder));
            btnStyle.Setters.Add(new Setter { Property = Button.PaddingProperty, Value = new Thickness(20d, 0d) });
            btnStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(20d, 20d) });
            btnStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = ColorExt.HeaderStartColor });
            btnStyle.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 20 });
            btnStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 40d });
            btnStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center });
            btnStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.White });
            btnStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.End });
            Resources.Add("BtnStyle", btnStyle);

            // Main grid
            gridMain.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Star }
            };
            gridMain.Style = gridMainStyle;

            // Header bar
            headerBar.SetBinding(HeaderBarView.TitleProperty, new Binding("[penalty]", source: resourceLoader));
            Grid.SetRow(headerBar, 0);
            headerBar.LeftButtonType = HeaderButtonEnum.BackIcon;
            headerBar.OnLeftBtnTapped += HeaderBar_OnLeftBtnTapped;
            headerBar.RightButtonType = HeaderButtonEnum.None;
            gridMain.Children.Add(headerBar);

            // Header container with operator info
            var headerContainer = new StackLayout();
            Grid.SetRow(headerContainer, 1);
            headerContainer.Style = headerContainerStyle;

            var titleLabel = new CustomLabel();
            titleLabel.Style = labelBuildingNameStyle;
            titleLabel.SetBinding(Label.TextProperty, new Binding("[nested_parking_violation]", source: resourceLoader));
            headerContainer.Children.Add(titleLabel);

            var operatorFrame = new Frame();
            operatorFrame.Style = parkingLotInfoFrameStyle;

            var operatorStack = new StackLayout();
            operatorStack.Style = parkingLotInfoStackStyle;

            var companyNameLabel = new CustomLabel();
            companyNameLabel.Style = labelParkingManagementStyle;
            companyNameLabel.SetBinding(Label.TextProperty, new Binding("PenaltyDetail.operatorCompanyName"));
            operatorStack.Children.Add(companyNameLabel);

            var companyAddressLabel = new CustomLabel();
            companyAddressLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("PenaltyDetail.operatorCompanyAddress", converter: isNotNullOrEmptyConverter));
            companyAddressLabel.Style = labelCompanyAddressStyle;
            companyAddressLabel.SetBinding(Label.TextProperty, new Binding("PenaltyDetail.operatorCompanyAddress"));
            operatorStack.Children.Add(companyAddressLabel);

            operatorFrame.Content = operatorStack;
            headerContainer.Children.Add(operatorFrame);
            gridMain.Children.Add(headerContainer);

            // Detail grid
            var detailGrid = new Grid();
            Grid.SetRow(detailGrid, 2);
            detailGrid.Margin = new Thickness(20d, 15d, 20d, 0d);
            detailGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) }
            };
            var detailRows = new RowDefinitionCollection();
            for (int i = 0; i < 8; i++)
            {
                detailRows.Add(new RowDefinition { Height = GridLength.Auto });
            }
            detailGrid.RowDefinitions = detailRows;
            detailGrid.RowSpacing = 10d;
            detailGrid.VerticalOptions = LayoutOptions.StartAndExpand;

            void AddLabel(int row, int column, Style style, BindingBase textBinding)
            {
                var label = new CustomLabel();
                Grid.SetRow(label, row);
                Grid.SetColumn(label, column);
                label.Style = style;
                label.SetBinding(Label.TextProperty, textBinding);
                detailGrid.Children.Add(label);
            }

            void AddDashLine(int row)
            {
                var dashLine = new DashLineView();
                Grid.SetRow(dashLine, row);
                Grid.SetColumnSpan(dashLine, 2);
                dashLine.Style = dashLineStyle;
                detailGrid.Children.Add(dashLine);
            }

            AddLabel(0, 0, labelDescriptionStyle, new Binding("[bill_to]", source: resourceLoader));
            AddLabel(0, 1, labelValueStyle, new Binding("PenaltyDetail.billTo"));
            AddDashLine(1);
            AddLabel(2, 0, labelDescriptionStyle, new Binding("[description]", source: resourceLoader));
            AddLabel(2, 1, labelValueStyle, new Binding("PenaltyDetail.DisplayDescription"));
            AddLabel(3, 0, labelDescriptionStyle, new Binding("[penalty_amount]", source: resourceLoader));
            AddLabel(3, 1, labelValueStyle, new Binding("PenaltyDetail.DisplayPenalty"));
            AddDashLine(4);
            AddLabel(5, 0, labelDescriptionStyle, new Binding("[paid_by]", source: resourceLoader));
            AddLabel(5, 1, labelValueStyle, new Binding("PenaltyDetail.payBy") { TargetNullValue = "-" });
            AddLabel(6, 0, labelDescriptionStyle, new Binding("[date]", source: resourceLoader));
            AddLabel(6, 1, labelValueStyle, new Binding("PenaltyDetail.DisplayPaymentDate"));
            AddLabel(7, 0, labelDescriptionStyle, new Binding("[time]", source: resourceLoader));
            AddLabel(7, 1, labelValueStyle, new Binding("PenaltyDetail.DisplayPaymentTime"));

            gridMain.Children.Add(detailGrid);

            // Export receipt button
            var exportButton = new ButtonBorder();
            Grid.SetRow(exportButton, 2);
            exportButton.SetBinding(Button.CommandProperty, new Binding("ExportReceiptBtnCommand"));
            exportButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("PenaltyDetail.isShowReceipt"));
            exportButton.Style = btnStyle;
            exportButton.SetBinding(Button.TextProperty, new Binding("[export]", source: resourceLoader));
            gridMain.Children.Add(exportButton);

            Content = gridMain;
        }
    }
}
