/*
 * Builds the page's layout in code. A header bar sits over a scrolling stack showing the group,
 * company, pay-before date, bill amounts, offline payment status and rates list, with invoice and
 * pay-now buttons below. Bindings read CompanyGroupPass from this page or localized text from
 * ResourceLoader.
 */
using System;
using EvmeZa.Constant;
using EvmeZa.SystemService;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    public partial class ParkingBillGroupDetailPage : ContentPage
    {
        private void InitializeComponent()
        {
            pBillGroupDetailPage = this;

            IsNotNullOrEmptyConverter isNotNullOrEmptyConverter = new IsNotNullOrEmptyConverter();
            Resources.Add("IsNotNullOrEmptyConverter", isNotNullOrEmptyConverter);

            NavigationPage.SetHasNavigationBar(this, false);

            GridMain = new CustomGridMain();
            GridMain.Padding = new Thickness(0);
            GridMain.HorizontalOptions = LayoutOptions.FillAndExpand;
            GridMain.VerticalOptions = LayoutOptions.FillAndExpand;
            GridMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridMain.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            HeaderBar = new HeaderBarView();
            HeaderBar.SetBinding(HeaderBarView.TitleProperty, new Binding("[bills]", source: ResourceLoader.Instance));
            Grid.SetRow(HeaderBar, 0);
            HeaderBar.LeftButtonType = HeaderButtonEnum.BackIcon;
            HeaderBar.OnLeftBtnTapped += HeaderBar_OnLeftBtnTapped;
            GridMain.Children.Add(HeaderBar);

            ScrollviewUnbounce scrollView = new ScrollviewUnbounce();
            Grid.SetRow(scrollView, 1);
            scrollView.HorizontalOptions = LayoutOptions.FillAndExpand;
            scrollView.VerticalOptions = LayoutOptions.Start;

            StackContentView = new StackLayout();
            StackContentView.Padding = new Thickness(0);
            StackContentView.HorizontalOptions = LayoutOptions.FillAndExpand;
            StackContentView.Spacing = 0;
            StackContentView.VerticalOptions = LayoutOptions.Start;

            // Group name and operator company card
            StackLayout headerStack = new StackLayout();
            headerStack.Margin = new Thickness(15, 0, 15, 0);
            headerStack.Padding = new Thickness(10);
            headerStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            headerStack.Spacing = 7;
            headerStack.VerticalOptions = LayoutOptions.CenterAndExpand;

            CustomLabel groupNameLabel = new CustomLabel();
            groupNameLabel.FontAttributes = FontAttributes.Bold;
            groupNameLabel.FontSize = 20;
            groupNameLabel.HorizontalTextAlignment = TextAlignment.Start;
            groupNameLabel.SetBinding(Label.TextProperty, new Binding("CompanyGroupPass.companyGroupInfo.userGroupName", source: this));
            groupNameLabel.TextColor = ColorExt.HeaderStartColor;
            headerStack.Children.Add(groupNameLabel);

            Frame companyFrame = new Frame();
            companyFrame.Padding = new Thickness(10);
            companyFrame.BackgroundColor = ColorExt.filterRowColor;
            companyFrame.CornerRadius = 10f;
            companyFrame.HasShadow = false;
            companyFrame.HorizontalOptions = LayoutOptions.FillAndExpand;
            companyFrame.VerticalOptions = LayoutOptions.CenterAndExpand;

            StackLayout companyStack = new StackLayout();
            companyStack.Padding = new Thickness(0);
            companyStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            companyStack.Spacing = 5;
            companyStack.VerticalOptions = LayoutOptions.CenterAndExpand;

            lblCompanyName = new CustomLabel();
            lblCompanyName.FontAttributes = FontAttributes.Bold;
            lblCompanyName.FontSize = 15;
            lblCompanyName.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblCompanyName.HorizontalTextAlignment = TextAlignment.Start;
            lblCompanyName.SetBinding(Label.TextProperty, new Binding("CompanyGroupPass.companyGroupInfo.parkingOperatorCompany.name", source: this));
            lblCompanyName.TextColor = ColorExt.titleTextColor;
            companyStack.Children.Add(lblCompanyName);

            lblAddress = new CustomLabel();
            lblAddress.FontSize = 15;
            lblAddress.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblAddress.HorizontalTextAlignment = TextAlignment.Start;
            lblAddress.SetBinding(VisualElement.IsVisibleProperty, new Binding("CompanyGroupPass.companyGroupInfo.parkingOperatorCompany.address", converter: isNotNullOrEmptyConverter, source: this));
            lblAddress.SetBinding(Label.TextProperty, new Binding("CompanyGroupPass.companyGroupInfo.parkingOperatorCompany.address", source: this));
            companyStack.Children.Add(lblAddress);

            companyFrame.Content = companyStack;
            headerStack.Children.Add(companyFrame);
            StackContentView.Children.Add(headerStack);

            // Pay before
            GridInDetail = new Grid();
            GridInDetail.Padding = new Thickness(25, 10, 25, 5);
            GridInDetail.ColumnSpacing = 5;
            GridInDetail.RowSpacing = 5;
            GridInDetail.VerticalOptions = LayoutOptions.Start;
            GridInDetail.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridInDetail.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridInDetail.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            GridInDetail.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });

            lblExpireOn = new CustomLabel();
            Grid.SetRow(lblExpireOn, 1);
            Grid.SetColumn(lblExpireOn, 0);
            lblExpireOn.FontSize = 15;
            lblExpireOn.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblExpireOn.HorizontalTextAlignment = TextAlignment.Start;
            lblExpireOn.SetBinding(Label.TextProperty, new Binding("[pay_before]", source: ResourceLoader.Instance));
            lblExpireOn.TextColor = ColorExt.normalTextColor;
            GridInDetail.Children.Add(lblExpireOn);

            descExpireOn = new CustomLabel();
            Grid.SetRow(descExpireOn, 1);
            Grid.SetColumn(descExpireOn, 1);
            descExpireOn.FontAttributes = FontAttributes.Bold;
            descExpireOn.FontSize = 15;
            descExpireOn.HorizontalOptions = LayoutOptions.FillAndExpand;
            descExpireOn.HorizontalTextAlignment = TextAlignment.Start;
            descExpireOn.TextColor = ColorExt.titleTextColor;
            GridInDetail.Children.Add(descExpireOn);

            StackContentView.Children.Add(GridInDetail);

            Divider2 = new DashLineView();
            Divider2.Margin = new Thickness(25, 0, 25, 0);
            Divider2.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0, 5, 0, 0));
            Divider2.HeightRequest = 5;
            Divider2.HorizontalOptions = LayoutOptions.Fill;
            Divider2.IsVisible = true;
            Divider2.LineColor = ColorExt.dividerColor;
            Divider2.VerticalOptions = LayoutOptions.Center;
            StackContentView.Children.Add(Divider2);

            // Description, amount, tax and total
            Grid billGrid = new Grid();
            billGrid.Padding = new Thickness(25, 10, 25, 0);
            billGrid.ColumnSpacing = 5;
            billGrid.RowSpacing = 5;
            billGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            billGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            billGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            billGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            billGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            billGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });

            lblDescription = new CustomLabel();
            Grid.SetRow(lblDescription, 0);
            Grid.SetColumn(lblDescription, 0);
            lblDescription.FontSize = 15;
            lblDescription.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblDescription.HorizontalTextAlignment = TextAlignment.Start;
            lblDescription.SetBinding(Label.TextProperty, new Binding("[description]", source: ResourceLoader.Instance));
            lblDescription.TextColor = ColorExt.normalTextColor;
            billGrid.Children.Add(lblDescription);

            descDescription = new CustomLabel();
            Grid.SetRow(descDescription, 0);
            Grid.SetColumn(descDescription, 1);
            descDescription.Margin = new Thickness(0, 0, 30, 0);
            descDescription.FontAttributes = FontAttributes.Bold;
            descDescription.FontSize = 15;
            descDescription.HorizontalOptions = LayoutOptions.FillAndExpand;
            descDescription.HorizontalTextAlignment = TextAlignment.Start;
            descDescription.TextColor = ColorExt.titleTextColor;
            billGrid.Children.Add(descDescription);

            lblAmount = new CustomLabel();
            Grid.SetRow(lblAmount, 1);
            Grid.SetColumn(lblAmount, 0);
            lblAmount.FontSize = 15;
            lblAmount.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblAmount.HorizontalTextAlignment = TextAlignment.Start;
            lblAmount.SetBinding(Label.TextProperty, new Binding("[amount]", source: ResourceLoader.Instance));
            lblAmount.TextColor = ColorExt.normalTextColor;
            billGrid.Children.Add(lblAmount);

            descAmount = new CustomLabel();
            Grid.SetRow(descAmount, 1);
            Grid.SetColumn(descAmount, 1);
            descAmount.FontAttributes = FontAttributes.Bold;
            descAmount.FontSize = 15;
            descAmount.HorizontalOptions = LayoutOptions.FillAndExpand;
            descAmount.HorizontalTextAlignment = TextAlignment.Start;
            descAmount.TextColor = ColorExt.titleTextColor;
            descAmount.FormattedText = CreateCurrencyAmount("CompanyGroupPass.companyGroupInfo.subTotal");
            billGrid.Children.Add(descAmount);

            lblSST = new CustomLabel();
            Grid.SetRow(lblSST, 2);
            Grid.SetColumn(lblSST, 0);
            lblSST.FontSize = 15;
            lblSST.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblSST.HorizontalTextAlignment = TextAlignment.Start;
            lblSST.SetBinding(Label.TextProperty, new Binding("[tax]", source: ResourceLoader.Instance));
            lblSST.TextColor = ColorExt.normalTextColor;
            billGrid.Children.Add(lblSST);

            descSST = new CustomLabel();
            Grid.SetRow(descSST, 2);
            Grid.SetColumn(descSST, 1);
            descSST.FontAttributes = FontAttributes.Bold;
            descSST.FontSize = 15;
            descSST.HorizontalOptions = LayoutOptions.FillAndExpand;
            descSST.HorizontalTextAlignment = TextAlignment.Start;
            descSST.TextColor = ColorExt.titleTextColor;
            descSST.FormattedText = CreateCurrencyAmount("CompanyGroupPass.companyGroupInfo.tax");
            billGrid.Children.Add(descSST);

            lblTotal = new CustomLabel();
            Grid.SetRow(lblTotal, 3);
            Grid.SetColumn(lblTotal, 0);
            lblTotal.FontSize = 15;
            lblTotal.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblTotal.HorizontalTextAlignment = TextAlignment.Start;
            lblTotal.SetBinding(Label.TextProperty, new Binding("[total]", source: ResourceLoader.Instance));
            lblTotal.TextColor = ColorExt.normalTextColor;
            billGrid.Children.Add(lblTotal);

            descTotal = new CustomLabel();
            Grid.SetRow(descTotal, 3);
            Grid.SetColumn(descTotal, 1);
            descTotal.FontAttributes = FontAttributes.Bold;
            descTotal.FontSize = 15;
            descTotal.HorizontalOptions = LayoutOptions.FillAndExpand;
            descTotal.HorizontalTextAlignment = TextAlignment.Start;
            descTotal.TextColor = ColorExt.titleTextColor;
            descTotal.FormattedText = CreateCurrencyAmount("CompanyGroupPass.companyGroupInfo.total");
            billGrid.Children.Add(descTotal);

            StackContentView.Children.Add(billGrid);

            // Offline payment status
            GridOfflinePaymentDetail = new Grid();
            GridOfflinePaymentDetail.Padding = new Thickness(25, 5, 25, 0);
            GridOfflinePaymentDetail.ColumnSpacing = 5;
            GridOfflinePaymentDetail.SetBinding(VisualElement.IsVisibleProperty, new Binding("CompanyGroupPass.companyGroupInfo.HasOfflinePaymentRecord", source: this));
            GridOfflinePaymentDetail.RowSpacing = 5;
            GridOfflinePaymentDetail.VerticalOptions = LayoutOptions.Start;
            GridOfflinePaymentDetail.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridOfflinePaymentDetail.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridOfflinePaymentDetail.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            GridOfflinePaymentDetail.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });

            lblPaymentStatus = new CustomLabel();
            Grid.SetRow(lblPaymentStatus, 0);
            Grid.SetColumn(lblPaymentStatus, 0);
            lblPaymentStatus.FontSize = 15;
            lblPaymentStatus.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblPaymentStatus.HorizontalTextAlignment = TextAlignment.Start;
            lblPaymentStatus.SetBinding(Label.TextProperty, new Binding("[offline_payment]", source: ResourceLoader.Instance));
            lblPaymentStatus.TextColor = ColorExt.normalTextColor;
            GridOfflinePaymentDetail.Children.Add(lblPaymentStatus);

            descPaymentStatus = new CustomLabel();
            Grid.SetRow(descPaymentStatus, 0);
            Grid.SetColumn(descPaymentStatus, 1);
            descPaymentStatus.FontAttributes = FontAttributes.Bold;
            descPaymentStatus.FontSize = 15;
            descPaymentStatus.HorizontalOptions = LayoutOptions.FillAndExpand;
            descPaymentStatus.HorizontalTextAlignment = TextAlignment.Start;
            descPaymentStatus.TextColor = ColorExt.titleTextColor;
            GridOfflinePaymentDetail.Children.Add(descPaymentStatus);

            lblRejectedReason = new CustomLabel();
            Grid.SetRow(lblRejectedReason, 1);
            Grid.SetColumn(lblRejectedReason, 0);
            lblRejectedReason.FontSize = 15;
            lblRejectedReason.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblRejectedReason.HorizontalTextAlignment = TextAlignment.Start;
            lblRejectedReason.IsVisible = false;
            lblRejectedReason.SetBinding(Label.TextProperty, new Binding("[reason]", source: ResourceLoader.Instance));
            lblRejectedReason.TextColor = ColorExt.normalTextColor;
            GridOfflinePaymentDetail.Children.Add(lblRejectedReason);

            descRejectedReason = new CustomLabel();
            Grid.SetRow(descRejectedReason, 1);
            Grid.SetColumn(descRejectedReason, 1);
            descRejectedReason.FontAttributes = FontAttributes.Bold;
            descRejectedReason.FontSize = 15;
            descRejectedReason.HorizontalOptions = LayoutOptions.FillAndExpand;
            descRejectedReason.HorizontalTextAlignment = TextAlignment.Start;
            descRejectedReason.IsVisible = false;
            descRejectedReason.TextColor = ColorExt.titleTextColor;
            GridOfflinePaymentDetail.Children.Add(descRejectedReason);

            StackContentView.Children.Add(GridOfflinePaymentDetail);

            // Group rates
            StackLayout listContainer = new StackLayout();
            listContainer.Padding = new Thickness(0, 15, 0, 0);
            listContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            listContainer.VerticalOptions = LayoutOptions.Start;

            lvCompanyGroupPass = new CustomListView();
            Grid.SetRow(lvCompanyGroupPass, 0);
            lvCompanyGroupPass.SetValue(CustomListView.BounceProperty, false);
            lvCompanyGroupPass.HasUnevenRows = true;
            lvCompanyGroupPass.IsPullToRefreshEnabled = false;
            lvCompanyGroupPass.ItemTapped += lvCompanyGroupPass_ItemTapped;
            lvCompanyGroupPass.SetBinding(ListView.ItemsSourceProperty, new Binding("CompanyGroupPass.companyGroupInfo.userGroupRates", source: this));
            lvCompanyGroupPass.SelectionMode = ListViewSelectionMode.None;
            lvCompanyGroupPass.SeparatorVisibility = SeparatorVisibility.None;
            lvCompanyGroupPass.SetValue(CustomListView.VerticalScrollBarVisibilityProperty, false);

            RateRowTemplate templateLoader = new RateRowTemplate();
            templateLoader.root = this;
            lvCompanyGroupPass.ItemTemplate = new DataTemplate(templateLoader.LoadDataTemplate);

            layFooter = new StackLayout();
            layFooter.HeightRequest = 20;
            layFooter.HorizontalOptions = LayoutOptions.FillAndExpand;
            layFooter.Spacing = 0;

            BoxView footerDivider = new BoxView();
            footerDivider.HeightRequest = 1;
            footerDivider.HorizontalOptions = LayoutOptions.FillAndExpand;
            footerDivider.VerticalOptions = LayoutOptions.Start;
            footerDivider.Color = ColorExt.footerDividerColor;
            layFooter.Children.Add(footerDivider);

            lvCompanyGroupPass.Footer = layFooter;
            listContainer.Children.Add(lvCompanyGroupPass);
            StackContentView.Children.Add(listContainer);

            scrollView.Content = StackContentView;
            GridMain.Children.Add(scrollView);

            // Buttons
            flButton = new FlexLayout();
            flButton.JustifyContent = FlexJustify.SpaceEvenly;
            flButton.Direction = FlexDirection.Row;
            flButton.AlignItems = FlexAlignItems.End;
            flButton.AlignContent = FlexAlignContent.Center;
            Grid.SetRow(flButton, 1);
            flButton.VerticalOptions = LayoutOptions.End;
            flButton.Margin = new Thickness(0, 20, 0, 20);

            InvoiceBtn = new ButtonBorder();
            InvoiceBtn.Padding = new Thickness(20, 0, 20, 0);
            InvoiceBtn.BackgroundColor = ColorExt.HeaderStartColor;
            InvoiceBtn.Clicked += InvoiceBtn_Clicked;
            InvoiceBtn.CornerRadius = 20;
            InvoiceBtn.HeightRequest = 40;
            InvoiceBtn.HorizontalOptions = LayoutOptions.Center;
            InvoiceBtn.SetBinding(Button.TextProperty, new Binding("[invoice]", source: ResourceLoader.Instance));
            InvoiceBtn.TextColor = Color.White;
            flButton.Children.Add(InvoiceBtn);

            PayNowBtn = new ButtonBorder();
            PayNowBtn.Padding = new Thickness(20, 0, 20, 0);
            PayNowBtn.BackgroundColor = ColorExt.HeaderStartColor;
            PayNowBtn.Clicked += PayNowBtn_Clicked;
            PayNowBtn.CornerRadius = 20;
            PayNowBtn.HeightRequest = 40;
            PayNowBtn.HorizontalOptions = LayoutOptions.Center;
            PayNowBtn.SetBinding(Button.TextProperty, new Binding("[pay_now]", source: ResourceLoader.Instance));
            PayNowBtn.TextColor = Color.White;
            flButton.Children.Add(PayNowBtn);

            GridMain.Children.Add(flButton);

            Content = GridMain;
        }

        private FormattedString CreateCurrencyAmount(string amountPath)
        {
            Span currencySpan = new Span();
            currencySpan.SetBinding(Span.TextProperty, new Binding("CompanyGroupPass.companyGroupInfo.parkingOperatorCompany.currencySymbol", source: this));

            Span amountSpan = new Span();
            // The leading space in the format keeps the amount apart from the currency symbol, so
            // a value of 12.5 shows as " 12.50" after the symbol.
            amountSpan.SetBinding(Span.TextProperty, new Binding(amountPath, stringFormat: " {0:0.00}", source: this));

            FormattedString formattedString = new FormattedString();
            formattedString.Spans.Add(currencySpan);
            formattedString.Spans.Add(amountSpan);
            return formattedString;
        }
    }
}
