/*
 * The views of SeasonPassDetailPage, as its XAML would declare them. The page has no XAML: its
 * InitializeComponent (SeasonPassDetailPage.Layout.cs) builds these in code.
 */
using EvmeZa.Pages.SeasonPass;
using Xamarin.Forms;

namespace EvmeZa.Pages
{
    public partial class SeasonPassDetailPage
    {
        /// <summary>
        /// These fields have no access modifier, so they are private to the page class and shared
        /// by all of its partial parts. As reference fields, they start null.
        /// </summary>
        SeasonPassDetailPage seasonPassDetailPage;
        CustomGridMain GridMain;
        HeaderBarView HeaderBar;
        ScrollviewUnbounce svContent;
        Grid GridContent;
        Grid GridStatus;
        CustomLabel lblStatus;
        Grid GridRejectedDetail;
        CustomLabel lblRejectedReason;
        CustomLabel lblRejectedOn;
        Grid GridRequestDetail;
        CustomLabel lblApprovalType;
        CustomLabel lblRequestOn;
        Grid GridApprovalDetail;
        CustomLabel lblSeasonPassName;
        CustomLabel lblEffectiveSince;
        CustomLabel lblEffectiveSinceVal;
        Grid GridPassDetail;
        SeasonPassDetailView SPassDetailView;
        EffectiveDateView EffectDateView;
        Grid GridParkingDetail;
        ParkingDetailView ParkinDetailView;
        Grid GridPaymentDetail;
        CustomLabel lblPaymentDetail;
        PaymentDetailView paymentDetailView;
        CustomLabel lblTotalFee;
        /// <summary>
        /// The six ButtonBorder fields below are the page's action buttons. Their visibility and
        /// placement are set wherever the layout code builds GridButtonStack.
        /// </summary>
        Grid GridButtonStack;
        ButtonBorder BtnPayNow;
        ButtonBorder BtnInvoice;
        ButtonBorder BtnManagePass;
        ButtonBorder BtnReportLostPass;
        ButtonBorder BtnTerminatePass;
        ButtonBorder BtnCancelPass;
        /// <summary>
        /// Unlike the other text fields here, this one is a plain Xamarin.Forms Label rather than a
        /// CustomLabel.
        /// </summary>
        Label LblContactParkingOffice;
    }
}
