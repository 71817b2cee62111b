/*
 * The controls of the company group bill page, which ParkingBillGroupDetailPage.Layout lays out in
 * code (its XAML is missing), and the page the rate rows (RateRowTemplate, in
 * ParkingBillGroupDetailPage.RateRow) report their height to.
 */
using Xamarin.Forms;

namespace EvmeZa.Pages
{
    public partial class ParkingBillGroupDetailPage : ContentPage
    {
        ParkingBillGroupDetailPage pBillGroupDetailPage;
        CustomGridMain GridMain;
        HeaderBarView HeaderBar;
        StackLayout StackContentView, layFooter;
        Grid GridInDetail, GridOfflinePaymentDetail;
        CustomLabel lblCompanyName, lblAddress, lblDescription, descDescription, lblExpireOn, descExpireOn, lblAmount, descAmount,
            lblSST, descSST, lblTotal, descTotal, lblPaymentStatus, descPaymentStatus, lblRejectedReason, descRejectedReason;
        DashLineView Divider2;
        CustomListView lvCompanyGroupPass;
        FlexLayout flButton;
        ButtonBorder InvoiceBtn, PayNowBtn;

        private sealed partial class RateRowTemplate
        {
            internal ParkingBillGroupDetailPage root;
        }
    }
}
