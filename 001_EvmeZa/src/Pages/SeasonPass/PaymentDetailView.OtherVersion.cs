/*
 * Builds a payment breakdown panel for a season pass from a Setting object, with rows for deposit,
 * contract, admin, card, miscellaneous and discount fees. The constructor first builds every row
 * in code, then CalculateTotal writes the formatted RM amounts and tax lines into the row labels.
 * SetUILanguage then replaces the text of several of those labels with localized strings from the
 * shared ResourceLoader. All three steps share the label fields, so InitializeComponent must run
 * before either of the other two.
 */
using EvmeZa.Constant;
using EvmeZa.SystemService;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages.SeasonPass
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentDetailView : StackLayout
    {
        /// <summary>
        /// The localized-string source used by SetUILanguage, and the fee amounts and tax rates
        /// read by CalculateTotal.
        /// </summary>
        ResourceLoader resourceLoader;
        Setting setting;

        /// <summary>
        /// Each fee row has a Grid and its labels. The contract, admin, misc and discount rows also
        /// have tax labels, which start hidden. The deposit and card rows have none.
        /// </summary>
        Grid GridDepositTotal;
        CustomLabel lblDepositCount;
        CustomLabel lblPDeposit;
        CustomLabel lblTotalDepositFee;
        Grid GridContractTotal;
        CustomLabel lblContractCount;
        CustomLabel lblPContractFee;
        CustomLabel lblContractFeeTax;
        CustomLabel lblTotalContractFee;
        CustomLabel lblTotalContractFeeTax;
        Grid GridAdminTotal;
        CustomLabel lblAdminCount;
        CustomLabel lblPAdminFee;
        CustomLabel lblAdminFeeTax;
        CustomLabel lblTotalAdminFee;
        CustomLabel lblTotalAdminFeeTax;
        Grid GridCardTotal;
        CustomLabel lblCardCount;
        CustomLabel lblPCardFee;
        CustomLabel lblTotalCardFee;
        Grid GridMiscTotal;
        CustomLabel lblMiscCount;
        CustomLabel lblPMiscFee;
        CustomLabel lblMiscTax;
        CustomLabel lblTotalMiscFee;
        CustomLabel lblTotalMiscFeeTax;
        Grid GridDiscountTotal;
        CustomLabel lblDiscountCount;
        CustomLabel lblPDiscountFee;
        CustomLabel lblDiscTax;
        CustomLabel lblTotalDiscountFee;
        CustomLabel lblTotalDiscFeeTax;

        /// <summary>
        /// The order matters: labels must exist before CalculateTotal writes them. SetUILanguage
        /// runs last, so for every label it sets, the localized text is what remains.
        /// </summary>
        public PaymentDetailView(Setting setting)
        {
            this.setting = setting;
            resourceLoader = ResourceLoader.Instance;
            InitializeComponent();
            CalculateTotal();
            SetUILanguage();

        }

        /// <summary>
        /// Registers six label styles under string keys and also applies them directly through the
        /// local variables. It then adds the six rows in display order. Each row puts a count label
        /// in column 0, a title and amount stack in column 1, and a total, or a total and tax
        /// stack, in column 2.
        /// </summary>
        void InitializeComponent()
        {
            var advanceCycleLabelStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Label.FontSizeProperty, Value = 15d },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start },
                    new Setter { Property = Label.TextColorProperty, Value = ColorExt.HeaderStartColor },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.End }
                }
            };
            var passCountLabelStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(7d, 0d) },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Label.FontSizeProperty, Value = 14d },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start },
                    new Setter { Property = Label.MaxLinesProperty, Value = 1 },
                    new Setter { Property = Label.TextColorProperty, Value = ColorExt.HeaderStartColor },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.End }
                }
            };
            var passTitleLabelStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = 11d },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start },
                    new Setter { Property = Label.TextColorProperty, Value = ColorExt.normalTextColor },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Start },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center }
                }
            };
            var passDescLabelStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Label.FontSizeProperty, Value = 13d },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start },
                    new Setter { Property = Label.TextColorProperty, Value = ColorExt.black33 },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center }
                }
            };
            var passTaxLabelStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = 11d },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start },
                    new Setter { Property = Label.TextColorProperty, Value = ColorExt.black33 },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center }
                }
            };
            var passTotalLabelStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = 14d },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start },
                    new Setter { Property = Label.TextColorProperty, Value = ColorExt.black33 },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.End },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.End }
                }
            };

            Resources = new ResourceDictionary
            {
                { "AdvanceCycleLabelStyle", advanceCycleLabelStyle },
                { "PassCountLabelStyle", passCountLabelStyle },
                { "PassTitleLabelStyle", passTitleLabelStyle },
                { "PassDescLabelStyle", passDescLabelStyle },
                { "PassTaxLabelStyle", passTaxLabelStyle },
                { "PassTotalLabelStyle", passTotalLabelStyle }
            };
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Spacing = 8d;

            // Deposit
            GridDepositTotal = CreateFeeGrid();
            lblDepositCount = new CustomLabel { Style = passCountLabelStyle };
            GridDepositTotal.Children.Add(lblDepositCount, 0, 0);
            var depositInfo = CreateColumnStack(LayoutOptions.StartAndExpand);
            depositInfo.Children.Add(CreateTitleLabel(passTitleLabelStyle, "deposit"));
            lblPDeposit = new CustomLabel { Style = passDescLabelStyle };
            depositInfo.Children.Add(lblPDeposit);
            GridDepositTotal.Children.Add(depositInfo, 1, 0);
            lblTotalDepositFee = new CustomLabel { Style = passTotalLabelStyle, VerticalOptions = LayoutOptions.Center };
            GridDepositTotal.Children.Add(lblTotalDepositFee, 2, 0);
            Children.Add(GridDepositTotal);

            // Contract
            GridContractTotal = CreateFeeGrid();
            lblContractCount = new CustomLabel { Style = passCountLabelStyle };
            GridContractTotal.Children.Add(lblContractCount, 0, 0);
            var contractInfo = CreateColumnStack(LayoutOptions.StartAndExpand);
            contractInfo.Children.Add(CreateTitleLabel(passTitleLabelStyle, "contract_fee"));
            lblPContractFee = new CustomLabel { Style = passDescLabelStyle };
            contractInfo.Children.Add(lblPContractFee);
            lblContractFeeTax = new CustomLabel { IsVisible = false, Style = passTitleLabelStyle };
            contractInfo.Children.Add(lblContractFeeTax);
            GridContractTotal.Children.Add(contractInfo, 1, 0);
            var contractTotals = CreateColumnStack(LayoutOptions.End);
            lblTotalContractFee = new CustomLabel { Style = passTotalLabelStyle };
            contractTotals.Children.Add(lblTotalContractFee);
            lblTotalContractFeeTax = new CustomLabel { IsVisible = false, Style = passTotalLabelStyle };
            contractTotals.Children.Add(lblTotalContractFeeTax);
            GridContractTotal.Children.Add(contractTotals, 2, 0);
            Children.Add(GridContractTotal);

            // Admin
            GridAdminTotal = CreateFeeGrid();
            lblAdminCount = new CustomLabel { Style = passCountLabelStyle };
            GridAdminTotal.Children.Add(lblAdminCount, 0, 0);
            var adminInfo = CreateColumnStack(LayoutOptions.StartAndExpand);
            adminInfo.Children.Add(CreateTitleLabel(passTitleLabelStyle, "admin_fee"));
            lblPAdminFee = new CustomLabel { Style = passDescLabelStyle };
            adminInfo.Children.Add(lblPAdminFee);
            lblAdminFeeTax = new CustomLabel { IsVisible = false, Style = passTitleLabelStyle };
            adminInfo.Children.Add(lblAdminFeeTax);
            GridAdminTotal.Children.Add(adminInfo, 1, 0);
            var adminTotals = CreateColumnStack(LayoutOptions.End);
            lblTotalAdminFee = new CustomLabel { Style = passTotalLabelStyle };
            adminTotals.Children.Add(lblTotalAdminFee);
            lblTotalAdminFeeTax = new CustomLabel { IsVisible = false, Style = passTotalLabelStyle };
            adminTotals.Children.Add(lblTotalAdminFeeTax);
            GridAdminTotal.Children.Add(adminTotals, 2, 0);
            Children.Add(GridAdminTotal);

            // Card
            GridCardTotal = CreateFeeGrid();
            lblCardCount = new CustomLabel { Style = passCountLabelStyle };
            GridCardTotal.Children.Add(lblCardCount, 0, 0);
            var cardInfo = CreateColumnStack(LayoutOptions.StartAndExpand);
            cardInfo.Children.Add(CreateTitleLabel(passTitleLabelStyle, "season_card_fee"));
            lblPCardFee = new CustomLabel { Style = passDescLabelStyle };
            cardInfo.Children.Add(lblPCardFee);
            GridCardTotal.Children.Add(cardInfo, 1, 0);
            lblTotalCardFee = new CustomLabel { Style = passTotalLabelStyle, VerticalOptions = LayoutOptions.Center };
            GridCardTotal.Children.Add(lblTotalCardFee, 2, 0);
            Children.Add(GridCardTotal);

            // Product Misc Fee
            GridMiscTotal = CreateFeeGrid();
            lblMiscCount = new CustomLabel { Style = passCountLabelStyle };
            GridMiscTotal.Children.Add(lblMiscCount, 0, 0);
            var miscInfo = CreateColumnStack(LayoutOptions.StartAndExpand);
            miscInfo.Children.Add(CreateTitleLabel(passTitleLabelStyle, "miscellaneous_fee"));
            lblPMiscFee = new CustomLabel { Style = passDescLabelStyle };
            miscInfo.Children.Add(lblPMiscFee);
            lblMiscTax = new CustomLabel { IsVisible = false, Style = passTitleLabelStyle };
            miscInfo.Children.Add(lblMiscTax);
            GridMiscTotal.Children.Add(miscInfo, 1, 0);
            var miscTotals = CreateColumnStack(LayoutOptions.End);
            lblTotalMiscFee = new CustomLabel { Style = passTotalLabelStyle };
            miscTotals.Children.Add(lblTotalMiscFee);
            lblTotalMiscFeeTax = new CustomLabel { IsVisible = false, Style = passTotalLabelStyle };
            miscTotals.Children.Add(lblTotalMiscFeeTax);
            GridMiscTotal.Children.Add(miscTotals, 2, 0);
            Children.Add(GridMiscTotal);

            // Discount
            GridDiscountTotal = CreateFeeGrid();
            lblDiscountCount = new CustomLabel { Style = passCountLabelStyle };
            GridDiscountTotal.Children.Add(lblDiscountCount, 0, 0);
            var discountInfo = CreateColumnStack(LayoutOptions.StartAndExpand);
            discountInfo.Children.Add(CreateTitleLabel(passTitleLabelStyle, "discount"));
            lblPDiscountFee = new CustomLabel { Style = passDescLabelStyle };
            discountInfo.Children.Add(lblPDiscountFee);
            lblDiscTax = new CustomLabel { IsVisible = false, Style = passTitleLabelStyle };
            discountInfo.Children.Add(lblDiscTax);
            GridDiscountTotal.Children.Add(discountInfo, 1, 0);
            var discountTotals = CreateColumnStack(LayoutOptions.End);
            lblTotalDiscountFee = new CustomLabel { Style = passTotalLabelStyle };
            discountTotals.Children.Add(lblTotalDiscountFee);
            lblTotalDiscFeeTax = new CustomLabel { IsVisible = false, Style = passTotalLabelStyle };
            discountTotals.Children.Add(lblTotalDiscFeeTax);
            GridDiscountTotal.Children.Add(discountTotals, 2, 0);
            Children.Add(GridDiscountTotal);
        }

        /// <summary>
        /// Three columns: the two Auto columns size to the count and total labels, and the Star
        /// column in the middle takes the remaining width.
        /// </summary>
        static Grid CreateFeeGrid()
        {
            return new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
        }

        /// <summary>
        /// Zero spacing keeps a title, an amount and an optional tax line stacked tightly inside
        /// one grid cell.
        /// </summary>
        static StackLayout CreateColumnStack(LayoutOptions horizontalOptions)
        {
            return new StackLayout
            {
                HorizontalOptions = horizontalOptions,
                Spacing = 0d,
                VerticalOptions = LayoutOptions.Center
            };
        }

        /// <summary>
        /// The title text is bound through the ResourceLoader indexer with the given key, instead
        /// of being looked up once as SetUILanguage does.
        /// </summary>
        static CustomLabel CreateTitleLabel(Style style, string resourceKey)
        {
            var label = new CustomLabel { Style = style };
            label.SetBinding(Label.TextProperty, new Binding($"[{resourceKey}]", source: ResourceLoader.Instance));
            return label;
        }

        /// <summary>
        /// Every fee except the deposit is rounded to two places away from zero before formatting,
        /// so a value of 2.125 shows as 2.13 rather than 2.12. Each tax is the rounded fee times
        /// the stored rate divided by 100, rounded again.
        /// </summary>
        void CalculateTotal()
        {
            // Deposit
            var depositFee = string.Format("RM {0:n}", setting.deposit);
            // This is the only count label given literal, non-localized text. Some rows never get
            // count text here.
            lblDepositCount.Text = $"Deposit Fee:";
            // The deposit is formatted with the "n" specifier without rounding, so the number of
            // decimals follows the current culture rather than a fixed two.
            lblPDeposit.Text = depositFee;
            lblTotalDepositFee.Text = depositFee;

            // Contract   
            var contractFee = Math.Round(setting.contract_fee, 2, MidpointRounding.AwayFromZero);
            var contractFeeString = string.Format("RM {0:n2}", contractFee);
            lblPContractFee.Text = contractFeeString;
            lblTotalContractFee.Text = contractFeeString;
            // Contract tax
            var contractTax = Math.Round(contractFee * (setting.contract_tax / 100), 2, MidpointRounding.AwayFromZero);
            // The tax is computed from the already rounded contract fee, so the two roundings can
            // compound.
            var contractTaxString = String.Format("RM {0:n2}", contractTax);
            // The same tax amount appears twice: once under the fee with a row-specific ColorExt
            // prefix, and once in the totals column with the shared taxRateFail prefix.
            lblContractFeeTax.Text = $"{ColorExt.contractTaxRateFail} {contractTaxString}";
            lblContractFeeTax.TextColor = ColorExt.NegativeRed;
            lblTotalContractFeeTax.Text = $"{ColorExt.taxRateFail} {contractTaxString}";
            lblTotalContractFeeTax.TextColor = ColorExt.NegativeRed;

            // Admin
            var adminFee = Math.Round(setting.admin_fee, 2, MidpointRounding.AwayFromZero);
            var adminFeeString = string.Format("RM {0:n2}", adminFee);
            lblPAdminFee.Text = adminFeeString;
            lblTotalAdminFee.Text = adminFeeString;
            // Admin tax
            var adminFeeTax = Math.Round(adminFee * (setting.admin_tax / 100), 2, MidpointRounding.AwayFromZero);
            var adminTaxString = String.Format("RM {0:n2}", adminFeeTax);
            lblAdminFeeTax.Text = $"{ColorExt.taxAdmFail} {adminTaxString}";
            lblAdminFeeTax.TextColor = ColorExt.NegativeRed;
            lblTotalAdminFeeTax.Text = $"{ColorExt.taxRateFail} {adminTaxString}";
            lblTotalAdminFeeTax.TextColor = ColorExt.NegativeRed;

            // Card
            var cardFee = Math.Round(setting.season_card_fee, 2, MidpointRounding.AwayFromZero);
            var cardDepFeeString = string.Format("RM {0:n2}", cardFee);
            // The card row takes its count text from ColorExt rather than from the resource
            // loader.
            lblCardCount.Text = $"{ColorExt.cardCountLabel}";
            lblPCardFee.Text = cardDepFeeString;
            lblTotalCardFee.Text = cardDepFeeString;

            // Product Misc Fee
            var miscFees = Math.Round(setting.miscellaneous_fee, 2, MidpointRounding.AwayFromZero);
            var miscFeesString = string.Format("RM {0:n2}", miscFees);
            lblPMiscFee.Text = miscFeesString;
            lblTotalMiscFee.Text = miscFeesString;
            // Product Misc Fee tax
            var miscFeeTax = Math.Round(miscFees * (setting.misc_tax / 100), 2, MidpointRounding.AwayFromZero);
            var miscTotalTaxString = string.Format("RM {0:n2}", miscFeeTax);
            lblMiscTax.Text = $"{ColorExt.taxMiscFail} {miscTotalTaxString}";
            lblMiscTax.TextColor = ColorExt.NegativeRed;
            lblTotalMiscFeeTax.Text = $"{ColorExt.taxRateFail} {miscTotalTaxString}";
            lblTotalMiscFeeTax.TextColor = ColorExt.NegativeRed;

            // Discount
            var discountFee = Math.Round(setting.discount, 2, MidpointRounding.AwayFromZero);
            var discountFeeString = string.Format("RM {0:n2}", discountFee);
            lblPDiscountFee.Text = discountFeeString;
            lblTotalDiscountFee.Text = discountFeeString;
            // Discount tax
            var discountFeeTax = Math.Round(discountFee * (setting.discount_tax / 100), 2, MidpointRounding.AwayFromZero);
            var discTotalTaxString = String.Format("RM {0:n2}", discountFeeTax);
            lblDiscTax.Text = $"{ColorExt.taxDiscFail} {discTotalTaxString}";
            lblDiscTax.TextColor = ColorExt.NegativeRed;
            lblTotalDiscFeeTax.Text = $"{ColorExt.taxRateFail} {discTotalTaxString}";
            lblTotalDiscFeeTax.TextColor = ColorExt.NegativeRed;
        }

        /// <summary>
        /// Each lookup goes through GetResource with a LocalizationResourceKey. Labels not touched
        /// here keep the text CalculateTotal gave them.
        /// </summary>
        void SetUILanguage()
        {
            // Deposit Label
            lblPDeposit.Text = $"{resourceLoader.GetResource(LocalizationResourceKey.tr_deposit_month)}";

            // Contract Label
            lblContractFeeTax.Text = $"{resourceLoader.GetResource(LocalizationResourceKey.tr_sst_month)}";
            // The totals-column tax labels of all four taxed rows share the tr_sst_title string.
            lblTotalContractFeeTax.Text = $"{resourceLoader.GetResource(LocalizationResourceKey.tr_sst_title)}";

            // Admin Label
            lblAdminFeeTax.Text = $"{resourceLoader.GetResource(LocalizationResourceKey.tr_sst_admin)}";
            lblTotalAdminFeeTax.Text = $"{resourceLoader.GetResource(LocalizationResourceKey.tr_sst_title)}";

            // Product Misc Fee Label
            lblMiscCount.Text = $"{resourceLoader.GetResource(LocalizationResourceKey.tr_misc)}";
            lblMiscTax.Text = $"{resourceLoader.GetResource(LocalizationResourceKey.tr_sst_misc)}";
            lblTotalMiscFeeTax.Text = $"{resourceLoader.GetResource(LocalizationResourceKey.tr_sst_title)}";

            // Discount Label
            lblDiscTax.Text = $"{resourceLoader.GetResource(LocalizationResourceKey.tr_sst_disc)}";
            lblTotalDiscFeeTax.Text = $"{resourceLoader.GetResource(LocalizationResourceKey.tr_sst_title)}";

        }
    }
}
