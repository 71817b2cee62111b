/*
 * The bill detail page's layout, built in code: its XAML is missing and neither piece lays it out.
 * A header, the bill's lines (description with its info icon, bill to, due date, payment date,
 * time and method, fees, tax, total, offline payment status), the e-invoice request row of a paid
 * bill, and the invoice and pay buttons of an unpaid one. The page's code fills and shows them.
 */
using System;
using Xamarin.Forms;
using EvmeZa.Constant;
using EvmeZa.SystemService;

namespace EvmeZa.Pages
{
    public partial class ParkingBillDetail : ContentPage
    {
        /// <summary>
        /// These views are built by InitializeComponent. The page's code later fills their text and
        /// switches their visibility.
        /// </summary>
        CustomGridMain GridMain;
        HeaderBarView HeaderBar;
        Grid GridExpiredOn, GridPaymentDetail;
        BoxView DividerSecond;
        StackLayout StackButton;
        CustomLabel descDescription, descBillTo, descExpireOn, descDate, descTime, descPaidBy;
        CustomLabel lblContractFee, descContractFee, lblMiscFee, descMiscFee, lblAmount, descAmount, lblSST, descSST, lblTotal, descTotal;
        CustomLabel lblPaymentStatus, descPaymentStatus, lblRejectedReason, descRejectedReason, lblAlertDueDate, lblRequestedEInvoice;
        ButtonBorder BtnRequestEInvoice, InvoiceBtn, PayNowBtn;

        /// <summary>
        /// Binds to the ResourceLoader indexer entry for the key. For example, "bills" gives the
        /// path "[bills]".
        /// </summary>
        static Binding Text(string key) => new Binding("[" + key + "]", source: ResourceLoader.Instance);

        /// <summary>
        /// Value labels are end-aligned in the title colour, and captions are start-aligned in the
        /// normal colour.
        /// </summary>
        static CustomLabel NewLabel(bool isValue = false) => new CustomLabel
        {
            FontSize = 14,
            TextColor = isValue ? ColorExt.titleTextColor : ColorExt.normalTextColor,
            HorizontalTextAlignment = isValue ? TextAlignment.End : TextAlignment.Start
        };

        static ButtonBorder NewButton(string key, EventHandler clicked)
        {
            // Every bill button shares this rounded, centred style. Only the text key and the
            // click handler differ.
            var button = new ButtonBorder
            {
                Padding = new Thickness(20, 0),
                CornerRadius = 20,
                HeightRequest = 40,
                BackgroundColor = ColorExt.EditorFocusedColor,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            button.SetBinding(Button.TextProperty, Text(key));
            button.Clicked += clicked;
            return button;
        }

        /// <summary>
        /// A grid of label and value rows; each pair given is added as the next row.
        /// </summary>
        static Grid Rows(params (View label, View value)[] rows)
        {
            // Two equal star columns put the caption in the left half and the value in the right
            // half of each row.
            var grid = new Grid { ColumnSpacing = 10, RowSpacing = 8, Padding = new Thickness(25, 10) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // Pair i becomes row i, with an Auto height, the label in column 0 and the value in
            // column 1. For example, three pairs give rows 0 to 2.
            for (int i = 0; i < rows.Length; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.Children.Add(rows[i].label, 0, i);
                grid.Children.Add(rows[i].value, 1, i);
            }
            return grid;
        }

        static CustomLabel Caption(string key)
        {
            var label = NewLabel();
            label.SetBinding(Label.TextProperty, Text(key));
            return label;
        }

        /// <summary>
        /// Reads billData for the amount, tax and total text, so billData must be set before this
        /// runs. Contract fee, miscellaneous fee, expiry, payment detail, status, reason, e-invoice
        /// and button rows all start hidden.
        /// </summary>
        private void InitializeComponent()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            GridMain = new CustomGridMain { BackgroundColor = Color.White, RowSpacing = 0 };
            GridMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            HeaderBar = new HeaderBarView { LeftButtonType = HeaderButtonEnum.BackIcon };
            HeaderBar.SetBinding(HeaderBarView.TitleProperty, Text("bills"));
            HeaderBar.OnLeftBtnTapped += HeaderBar_OnLeftBtnTapped;
            GridMain.Children.Add(HeaderBar, 0, 0);

            var content = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 20) };

            descDescription = NewLabel(true);
            descDescription.HorizontalTextAlignment = TextAlignment.Start;
            descDescription.FontAttributes = FontAttributes.Bold;
            var info = new Image { Source = ImageExt.Icon_Info, HeightRequest = 20, WidthRequest = 20, VerticalOptions = LayoutOptions.Center };
            var infoTap = new TapGestureRecognizer();
            infoTap.Tapped += DescInfo_Tapped;
            info.GestureRecognizers.Add(infoTap);
            var descriptionRow = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(25, 10), Children = { descDescription, info } };
            var descriptionTap = new TapGestureRecognizer();
            descriptionTap.Tapped += DescInfo_Tapped;
            descriptionRow.GestureRecognizers.Add(descriptionTap);
            content.Children.Add(descriptionRow);

            descBillTo = NewLabel(true);
            content.Children.Add(Rows((Caption("bill_to"), descBillTo)));

            descExpireOn = NewLabel(true);
            GridExpiredOn = Rows((Caption("pay_before"), descExpireOn));
            GridExpiredOn.IsVisible = false;
            content.Children.Add(GridExpiredOn);

            descDate = NewLabel(true);
            descTime = NewLabel(true);
            descPaidBy = NewLabel(true);
            GridPaymentDetail = Rows((Caption("date"), descDate), (Caption("time"), descTime), (Caption("payment_method"), descPaidBy));
            GridPaymentDetail.IsVisible = false;
            content.Children.Add(GridPaymentDetail);

            content.Children.Add(new BoxView { HeightRequest = 1, Color = ColorExt.dividerColor, Margin = new Thickness(25, 5) });

            lblContractFee = Caption("contract_fee");
            descContractFee = NewLabel(true);
            lblMiscFee = Caption("miscellaneous_fee");
            descMiscFee = NewLabel(true);
            lblContractFee.IsVisible = descContractFee.IsVisible = lblMiscFee.IsVisible = descMiscFee.IsVisible = false;
            lblAmount = Caption("amount");
            descAmount = NewLabel(true);
            lblSST = Caption("tax");
            descSST = NewLabel(true);
            lblTotal = Caption("total");
            lblTotal.FontAttributes = FontAttributes.Bold;
            descTotal = NewLabel(true);
            descTotal.FontAttributes = FontAttributes.Bold;
            descAmount.Text = billData.currencySymbol + " " + string.Format("{0:0.00}", billData.subTotal);
            descSST.Text = billData.currencySymbol + " " + string.Format("{0:0.00}", billData.taxAmount);
            descTotal.Text = billData.currencySymbol + " " + string.Format("{0:0.00}", billData.total);
            content.Children.Add(Rows((lblContractFee, descContractFee), (lblMiscFee, descMiscFee), (lblAmount, descAmount), (lblSST, descSST), (lblTotal, descTotal)));

            DividerSecond = new BoxView { HeightRequest = 1, Color = ColorExt.dividerColor, Margin = new Thickness(25, 5) };
            content.Children.Add(DividerSecond);

            lblPaymentStatus = Caption("status");
            descPaymentStatus = NewLabel(true);
            lblRejectedReason = Caption("reason");
            descRejectedReason = NewLabel(true);
            lblPaymentStatus.IsVisible = descPaymentStatus.IsVisible = false;
            lblRejectedReason.IsVisible = descRejectedReason.IsVisible = false;
            content.Children.Add(Rows((lblPaymentStatus, descPaymentStatus), (lblRejectedReason, descRejectedReason)));

            BtnRequestEInvoice = NewButton("request_EInvoice", RequestBtn_Clicked);
            BtnRequestEInvoice.IsVisible = false;
            lblAlertDueDate = new CustomLabel { FontSize = 13, TextColor = ColorExt.AlertRed, Margin = new Thickness(25, 5), IsVisible = false };
            lblRequestedEInvoice = new CustomLabel { FontSize = 13, TextColor = ColorExt.normalTextColor, Margin = new Thickness(25, 5), IsVisible = false };
            content.Children.Add(BtnRequestEInvoice);
            content.Children.Add(lblAlertDueDate);
            content.Children.Add(lblRequestedEInvoice);

            InvoiceBtn = NewButton("invoice", InvoiceBtn_Clicked);
            PayNowBtn = NewButton("pay_now", PayNowBtn_Clicked);
            StackButton = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(25, 20, 25, 0),
                IsVisible = false,
                Children = { InvoiceBtn, PayNowBtn }
            };
            content.Children.Add(StackButton);

            GridMain.Children.Add(new ScrollView { Content = content }, 0, 1);
            Content = GridMain;
        }
    }
}
