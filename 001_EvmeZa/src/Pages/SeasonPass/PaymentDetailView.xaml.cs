/*
 * Fills a season-pass payment breakdown. Each row gets a quantity label, a unit price from the
 * pass details and a total from the payment details, with every amount shown to two decimals after
 * a currency prefix. The card, miscellaneous and discount rows are shown only when their total is
 * above zero. The tax lines follow the same rule, inside a block that is skipped when applyTax is
 * 3. The named labels and grids come from InitializeComponent in the constructor, so they exist
 * only after construction.
 */
using System.Text;

using Xamarin.Forms;
using EvmeZa.Object;
using EvmeZa.SystemService;

namespace EvmeZa.Pages.SeasonPass
{
    public partial class PaymentDetailView : StackLayout
    {
        public PaymentDetailView()
        {
            InitializeComponent();
        }

        /* Public Methods ---------------------------------------------------- */
      

        public void UpdateQuantity(int quantity)
        {

        }

        /// <summary>
        /// Call this after construction. Each call rewrites every visible label, so calling it
        /// again with new data refreshes the view. The else branches only set IsVisible, so a
        /// hidden row keeps its old text. Example: quantity 3 and deposit 50 show "3 x" and "MYR
        /// 50.00". The deposit total comes from paymentDetails.totalDeposit as given and is not
        /// computed here.
        /// </summary>
        public void InitPaymentDetailView(int quantity, PassDetails seasonPassDetails, PassPaymentDetails paymentDetails, string currencySymbol = "MYR") {

			//Text
            lblDepositCount.Text = string.Format("{0} x", quantity);
            lblContractCount.Text = string.Format("{0} x", quantity);
            lblAdminCount.Text = string.Format("{0} x", quantity);
            lblCardCount.Text = string.Format("{0} x", quantity);
            lblMiscCount.Text = string.Format("{0} x", quantity);
            lblDiscountCount.Text = string.Format("{0} x", quantity);

            // The format "{0:0.00}" rounds to two decimals using the current culture's separator,
            // so 12.5 becomes "12.50". The symbol defaults to MYR.
            lblPDeposit.Text = currencySymbol + " " + string.Format("{0:0.00}", seasonPassDetails.deposit);
            lblTotalDepositFee.Text = currencySymbol + " " + string.Format("{0:0.00}", paymentDetails.totalDeposit);
            lblPContractFee.Text = currencySymbol + " " + string.Format("{0:0.00}", seasonPassDetails.advancedContractFee);
            lblTotalContractFee.Text = currencySymbol + " " + string.Format("{0:0.00}", paymentDetails.totalContractFee);

            lblPAdminFee.Text = currencySymbol + " " + string.Format("{0:0.00}", seasonPassDetails.adminFee);
            lblTotalAdminFee.Text = currencySymbol + " " + string.Format("{0:0.00}", paymentDetails.totalAdminFee);

            // A total of zero or below hides the whole card grid, and the unit price is then not
            // written.
            if (paymentDetails.totalSeasonCardFee > 0) {
                lblPCardFee.Text = currencySymbol + " " + string.Format("{0:0.00}", seasonPassDetails.seasonCardFee);
                lblTotalCardFee.Text = currencySymbol + " " + string.Format("{0:0.00}", paymentDetails.totalSeasonCardFee);
                GridCardTotal.IsVisible = true;
            }
            else
            {
                GridCardTotal.IsVisible = false;
            }

			if (paymentDetails.totalMiscellaneousFee > 0)
			{
				lblPMiscFee.Text = currencySymbol + " " + string.Format("{0:0.00}", seasonPassDetails.advancedMiscellaneousFee);
				lblTotalMiscFee.Text = currencySymbol + " " + string.Format("{0:0.00}", paymentDetails.totalMiscellaneousFee);
			        GridMiscTotal.IsVisible = true;
			}
			else
			{
				GridMiscTotal.IsVisible = false;
			}

			if (paymentDetails.totalDiscount > 0)
			{
				lblPDiscountFee.Text = currencySymbol + " " + string.Format("{0:0.00}", seasonPassDetails.discount);
                lblTotalDiscountFee.Text = currencySymbol + " " + string.Format("{0:0.00}", paymentDetails.totalDiscount);
				GridDiscountTotal.IsVisible = true;
			}
			else
			{
				GridDiscountTotal.IsVisible = false;
			}

			//Tax
            if(paymentDetails.applyTax != 3){
                
			if (paymentDetails.totalTax > 0)
			{
				// Every tax line uses the same taxPercentage. For example, 6 gives "+6% " followed
				// by the localized "tax" string.
				lblContractFeeTax.Text = string.Format("+{0}% {1}", paymentDetails.taxPercentage, ResourceLoader.Instance.GetString("tax"));
				lblTotalContractFeeTax.Text = currencySymbol + " " + string.Format("{0:0.00}", paymentDetails.totalTax);
				
				lblContractFeeTax.IsVisible = true;
				lblTotalContractFeeTax.IsVisible = true;
			}
			else
			{
				lblContractFeeTax.IsVisible = false;
                lblTotalContractFeeTax.IsVisible = false;
			}

			// Each tax line's visibility depends only on its own tax total, not on whether the
			// matching fee row is shown.
			if (paymentDetails.totalAdminTaxFee > 0)
			{
				lblAdminFeeTax.Text = string.Format("+{0}% {1}", paymentDetails.taxPercentage, ResourceLoader.Instance.GetString("tax"));
				lblTotalAdminFeeTax.Text = currencySymbol + " " + string.Format("{0:0.00}", paymentDetails.totalAdminTaxFee);
					  
                lblAdminFeeTax.IsVisible = true;
                lblTotalAdminFeeTax.IsVisible = true;
            }
			else
			{
				lblAdminFeeTax.IsVisible = false;
                lblTotalAdminFeeTax.IsVisible = false;
			}

			if (paymentDetails.totalMiscellaneousTaxFee > 0)
			{
				lblMiscTax.Text = string.Format("+{0}% {1}", paymentDetails.taxPercentage, ResourceLoader.Instance.GetString("tax"));
				lblTotalMiscFeeTax.Text = currencySymbol + " " + string.Format("{0:0.00}", paymentDetails.totalMiscellaneousTaxFee);
				
				lblMiscTax.IsVisible = true;
                lblTotalMiscFeeTax.IsVisible = true;
            }
			else
			{
				lblMiscTax.IsVisible = false;
                lblTotalMiscFeeTax.IsVisible = false;
			}

			if (paymentDetails.totalDiscountTax > 0)
			{
				lblDiscTax.Text = string.Format("+{0}% {1}", paymentDetails.taxPercentage, ResourceLoader.Instance.GetString("tax"));
				lblTotalDiscFeeTax.Text = currencySymbol + " " + string.Format("{0:0.00}", paymentDetails.totalDiscountTax);
				
				lblDiscTax.IsVisible = true;
                lblTotalDiscFeeTax.IsVisible = true;

            }
			else
			{
				lblDiscTax.IsVisible = false;
                lblTotalDiscFeeTax.IsVisible = false;
			}
                          
            }

		}

    }
}
