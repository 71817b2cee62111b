/*
 * Builds the season pass detail screen in code; its scrolling content grid starts hidden.
 */
using EvmeZa.Constant;
using EvmeZa.Pages.SeasonPass;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    public partial class SeasonPassDetailPage : ContentPage
    {
        public SeasonPassDetailPage()
	    {
            InitializeComponent();
	    }

        /// <summary>
        /// Four buttons share row 0, column 0 of GridButtonStack, so they overlap when several are
        /// visible.
        /// </summary>
        private void InitializeComponent()
        {
            seasonPassDetailPage = this;
            NavigationPage.SetHasNavigationBar(this, false);

            GridMain = new CustomGridMain
            {
                BackgroundColor = Color.White,
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            GridMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Header
            HeaderBar = new HeaderBarView
            {
                LeftButtonType = HeaderButtonEnum.BackIcon
            };
            HeaderBar.SetBinding(HeaderBarView.TitleProperty, new Binding("[seasonpass]", source: ResourceLoader.Instance));
            Grid.SetRow(HeaderBar, 0);
            HeaderBar.OnLeftBtnTapped += HeaderBar_OnLeftBtnTapped;
            GridMain.Children.Add(HeaderBar);

            // Scrollable content
            svContent = new ScrollviewUnbounce
            {
                Padding = new Thickness(0, 0, 0, 20),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            Grid.SetRow(svContent, 1);

            GridContent = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            GridContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            for (int i = 0; i < 8; i++)
            {
                GridContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            // Status
            GridStatus = new Grid
            {
                Padding = new Thickness(20, 0, 20, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(GridStatus, 0);
            lblStatus = new CustomLabel
            {
                FontSize = 15,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = ColorExt.white,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            GridStatus.Children.Add(lblStatus);
            GridContent.Children.Add(GridStatus);

            // Rejected detail
            GridRejectedDetail = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(GridRejectedDetail, 1);
            GridRejectedDetail.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
            GridRejectedDetail.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var rejectedHeader = new StackLayout
            {
                Padding = new Thickness(20, 5, 20, 5),
                BackgroundColor = ColorExt.StatusBarColor,
                HeightRequest = 45
            };
            Grid.SetRow(rejectedHeader, 0);
            var rejectedTitle = new CustomLabel
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = ColorExt.black33,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            rejectedTitle.SetBinding(Label.TextProperty, new Binding("[reason]", source: ResourceLoader.Instance));
            rejectedHeader.Children.Add(rejectedTitle);
            GridRejectedDetail.Children.Add(rejectedHeader);

            var rejectedBody = new StackLayout
            {
                Padding = new Thickness(20, 10, 20, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 5,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(rejectedBody, 1);
            lblRejectedReason = new CustomLabel
            {
                FontSize = 13,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            rejectedBody.Children.Add(lblRejectedReason);
            lblRejectedOn = new CustomLabel
            {
                FontSize = 13,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = ColorExt.normalTextColor,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            rejectedBody.Children.Add(lblRejectedOn);
            GridRejectedDetail.Children.Add(rejectedBody);
            GridContent.Children.Add(GridRejectedDetail);

            // Request detail
            GridRequestDetail = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(GridRequestDetail, 2);
            GridRequestDetail.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
            GridRequestDetail.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var requestHeader = new StackLayout
            {
                Padding = new Thickness(20, 5, 20, 5),
                BackgroundColor = ColorExt.StatusBarColor,
                HeightRequest = 45
            };
            Grid.SetRow(requestHeader, 0);
            var requestTitle = new CustomLabel
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = ColorExt.black33,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            requestTitle.SetBinding(Label.TextProperty, new Binding("[request_detail]", source: ResourceLoader.Instance));
            requestHeader.Children.Add(requestTitle);
            GridRequestDetail.Children.Add(requestHeader);

            var requestBody = new StackLayout
            {
                Padding = new Thickness(20, 10, 20, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 5,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(requestBody, 1);
            lblApprovalType = new CustomLabel
            {
                FontSize = 13,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            requestBody.Children.Add(lblApprovalType);
            lblRequestOn = new CustomLabel
            {
                FontSize = 13,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = ColorExt.normalTextColor,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            requestBody.Children.Add(lblRequestOn);
            GridRequestDetail.Children.Add(requestBody);
            GridContent.Children.Add(GridRequestDetail);

            // Approval detail
            GridApprovalDetail = new Grid
            {
                Margin = new Thickness(0, 0, 0, 15),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(GridApprovalDetail, 3);
            GridApprovalDetail.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
            GridApprovalDetail.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridApprovalDetail.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });

            var approvalHeader = new StackLayout
            {
                Padding = new Thickness(20, 5, 20, 5),
                BackgroundColor = ColorExt.StatusBarColor,
                HeightRequest = 45
            };
            Grid.SetRow(approvalHeader, 0);
            var approvalTitle = new CustomLabel
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = ColorExt.black33,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            approvalTitle.SetBinding(Label.TextProperty, new Binding("[approval_details]", source: ResourceLoader.Instance));
            approvalHeader.Children.Add(approvalTitle);
            GridApprovalDetail.Children.Add(approvalHeader);

            lblSeasonPassName = new CustomLabel
            {
                Margin = new Thickness(20, 10, 20, 10),
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = ColorExt.HeaderStartColor,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(lblSeasonPassName, 1);
            GridApprovalDetail.Children.Add(lblSeasonPassName);

            var effectiveGrid = new Grid
            {
                Margin = new Thickness(20, 0, 20, 0),
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(effectiveGrid, 2);
            effectiveGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });
            effectiveGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            lblEffectiveSince = new CustomLabel
            {
                FontSize = 11,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = ColorExt.normalTextColor,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(lblEffectiveSince, 0);
            lblEffectiveSince.SetBinding(Label.TextProperty, new Binding("[effective_since]", source: ResourceLoader.AllCapsInstance));
            effectiveGrid.Children.Add(lblEffectiveSince);

            lblEffectiveSinceVal = new CustomLabel
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 13,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(lblEffectiveSinceVal, 1);
            effectiveGrid.Children.Add(lblEffectiveSinceVal);
            GridApprovalDetail.Children.Add(effectiveGrid);
            GridContent.Children.Add(GridApprovalDetail);

            // Season pass detail
            GridPassDetail = new Grid
            {
                Margin = new Thickness(20, 0, 20, 15),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                RowSpacing = 10,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(GridPassDetail, 4);
            GridPassDetail.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
            GridPassDetail.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridPassDetail.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var passHeader = new Grid { HeightRequest = 45 };
            Grid.SetRow(passHeader, 0);
            Grid.SetColumn(passHeader, 0);
            var passTitle = new CustomLabel
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = ColorExt.black33,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            passTitle.SetBinding(Label.TextProperty, new Binding("[season_pass_details]", source: ResourceLoader.Instance));
            passHeader.Children.Add(passTitle);
            passHeader.Children.Add(new BoxView
            {
                BackgroundColor = ColorExt.dividerColor,
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            });
            GridPassDetail.Children.Add(passHeader);

            SPassDetailView = new SeasonPassDetailView();
            Grid.SetRow(SPassDetailView, 1);
            GridPassDetail.Children.Add(SPassDetailView);

            EffectDateView = new EffectiveDateView();
            Grid.SetRow(EffectDateView, 2);
            GridPassDetail.Children.Add(EffectDateView);
            GridContent.Children.Add(GridPassDetail);

            // Parking detail
            GridParkingDetail = new Grid
            {
                Margin = new Thickness(20, 0, 20, 15),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                RowSpacing = 10,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(GridParkingDetail, 5);
            GridParkingDetail.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
            GridParkingDetail.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var parkingHeader = new Grid { HeightRequest = 45 };
            Grid.SetRow(parkingHeader, 0);
            Grid.SetColumn(parkingHeader, 0);
            var parkingTitle = new CustomLabel
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = ColorExt.black33,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            parkingTitle.SetBinding(Label.TextProperty, new Binding("[parking_details]", source: ResourceLoader.Instance));
            parkingHeader.Children.Add(parkingTitle);
            parkingHeader.Children.Add(new BoxView
            {
                BackgroundColor = ColorExt.dividerColor,
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            });
            GridParkingDetail.Children.Add(parkingHeader);

            ParkinDetailView = new ParkingDetailView();
            Grid.SetRow(ParkinDetailView, 1);
            GridParkingDetail.Children.Add(ParkinDetailView);
            GridContent.Children.Add(GridParkingDetail);

            // Payment detail
            GridPaymentDetail = new Grid
            {
                Margin = new Thickness(20, 0, 20, 15),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                RowSpacing = 10,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(GridPaymentDetail, 6);
            GridPaymentDetail.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
            GridPaymentDetail.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridPaymentDetail.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridPaymentDetail.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            GridPaymentDetail.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var paymentHeader = new Grid { HeightRequest = 45 };
            Grid.SetRow(paymentHeader, 0);
            Grid.SetColumn(paymentHeader, 0);
            Grid.SetColumnSpan(paymentHeader, 2);
            lblPaymentDetail = new CustomLabel
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = ColorExt.black33,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            lblPaymentDetail.SetBinding(Label.TextProperty, new Binding("[purchase_details]", source: ResourceLoader.Instance));
            paymentHeader.Children.Add(lblPaymentDetail);
            paymentHeader.Children.Add(new BoxView
            {
                BackgroundColor = ColorExt.dividerColor,
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            });
            GridPaymentDetail.Children.Add(paymentHeader);

            paymentDetailView = new PaymentDetailView();
            Grid.SetRow(paymentDetailView, 1);
            Grid.SetColumn(paymentDetailView, 1);
            GridPaymentDetail.Children.Add(paymentDetailView);

            var totalGrid = new Grid
            {
                Margin = new Thickness(0, 10),
                ColumnSpacing = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 10,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(totalGrid, 2);
            Grid.SetColumn(totalGrid, 1);
            totalGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            totalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            totalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var totalTitle = new CustomLabel
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = ColorExt.normalTextColor,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(totalTitle, 0);
            totalTitle.SetBinding(Label.TextProperty, new Binding("[total_receipt]", source: ResourceLoader.Instance));
            totalGrid.Children.Add(totalTitle);

            lblTotalFee = new CustomLabel
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = ColorExt.HeaderStartColor,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(lblTotalFee, 1);
            totalGrid.Children.Add(lblTotalFee);
            GridPaymentDetail.Children.Add(totalGrid);
            GridContent.Children.Add(GridPaymentDetail);

            // Buttons
            GridButtonStack = new Grid
            {
                Padding = new Thickness(20, 20, 20, 10),
                ColumnSpacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(GridButtonStack, 7);
            GridButtonStack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridButtonStack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridButtonStack.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            GridButtonStack.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            BtnPayNow = new ButtonBorder
            {
                Margin = new Thickness(10),
                Padding = new Thickness(10, 5, 10, 5),
                BackgroundColor = ColorExt.HeaderStartColor,
                CornerRadius = 23,
                FontSize = 13,
                HeightRequest = 46,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 110
            };
            Grid.SetRow(BtnPayNow, 0);
            Grid.SetColumn(BtnPayNow, 1);
            BtnPayNow.SetValue(ButtonBorder.IsSingleLineProperty, false);
            BtnPayNow.Clicked += BtnPayNow_Clicked;
            GridButtonStack.Children.Add(BtnPayNow);

            BtnInvoice = new ButtonBorder
            {
                Margin = new Thickness(10),
                Padding = new Thickness(10, 5, 10, 5),
                BackgroundColor = ColorExt.AlertButton_Gray,
                CornerRadius = 23,
                FontSize = 13,
                HeightRequest = 46,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 110
            };
            Grid.SetRow(BtnInvoice, 0);
            Grid.SetColumn(BtnInvoice, 0);
            BtnInvoice.SetValue(ButtonBorder.IsSingleLineProperty, false);
            BtnInvoice.Clicked += BtnInvoice_Clicked;
            GridButtonStack.Children.Add(BtnInvoice);

            BtnManagePass = new ButtonBorder
            {
                Margin = new Thickness(10),
                Padding = new Thickness(10, 5, 10, 5),
                BackgroundColor = ColorExt.HeaderStartColor,
                CornerRadius = 23,
                FontSize = 13,
                HeightRequest = 46,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 110
            };
            Grid.SetRow(BtnManagePass, 0);
            Grid.SetColumn(BtnManagePass, 0);
            BtnManagePass.SetValue(ButtonBorder.IsSingleLineProperty, false);
            BtnManagePass.Clicked += BtnManagePass_Clicked;
            GridButtonStack.Children.Add(BtnManagePass);

            BtnReportLostPass = new ButtonBorder
            {
                Margin = new Thickness(10),
                Padding = new Thickness(10, 5, 10, 5),
                BackgroundColor = ColorExt.AppRejectedColor,
                CornerRadius = 23,
                FontSize = 13,
                HeightRequest = 46,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 110
            };
            Grid.SetRow(BtnReportLostPass, 0);
            Grid.SetColumn(BtnReportLostPass, 0);
            BtnReportLostPass.SetValue(ButtonBorder.IsSingleLineProperty, false);
            BtnReportLostPass.Clicked += BtnReportLostPass_Clicked;
            GridButtonStack.Children.Add(BtnReportLostPass);

            BtnTerminatePass = new ButtonBorder
            {
                Margin = new Thickness(10),
                Padding = new Thickness(10, 5, 10, 5),
                BackgroundColor = ColorExt.AppRejectedColor,
                CornerRadius = 23,
                FontSize = 13,
                HeightRequest = 46,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 110
            };
            Grid.SetRow(BtnTerminatePass, 0);
            Grid.SetColumn(BtnTerminatePass, 0);
            BtnTerminatePass.SetValue(ButtonBorder.IsSingleLineProperty, false);
            BtnTerminatePass.Clicked += BtnTerminatePass_Clicked;
            GridButtonStack.Children.Add(BtnTerminatePass);

            BtnCancelPass = new ButtonBorder
            {
                Margin = new Thickness(10),
                Padding = new Thickness(15, 5, 15, 5),
                BackgroundColor = ColorExt.AppRejectedColor,
                CornerRadius = 23,
                FontSize = 13,
                HeightRequest = 46,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(BtnCancelPass, 1);
            Grid.SetColumn(BtnCancelPass, 0);
            Grid.SetColumnSpan(BtnCancelPass, 2);
            BtnCancelPass.SetValue(ButtonBorder.IsSingleLineProperty, false);
            BtnCancelPass.Clicked += BtnCancelPass_Clicked;
            GridButtonStack.Children.Add(BtnCancelPass);
            GridContent.Children.Add(GridButtonStack);

            // Contact parking office link
            LblContactParkingOffice = new Label
            {
                HeightRequest = 45,
                IsVisible = false,
                Margin = new Thickness(3),
                FontSize = 14,
                FontAttributes = FontAttributes.Italic,
                TextDecorations = TextDecorations.Underline,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = ColorExt.EditorFocusedColor,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(LblContactParkingOffice, 8);
            LblContactParkingOffice.SetBinding(Label.TextProperty, new Binding("[contact_parking_office]", source: ResourceLoader.Instance));
            var contactTap = new TapGestureRecognizer();
            contactTap.Tapped += LblContactParkingOffice_Clicked;
            LblContactParkingOffice.GestureRecognizers.Add(contactTap);
            GridContent.Children.Add(LblContactParkingOffice);

            svContent.Content = GridContent;
            GridMain.Children.Add(svContent);
            Content = GridMain;
        }
    }
}
