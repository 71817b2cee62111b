/*
 * Shows season pass details for a bill. The constructor stores the bill, builds the XAML view,
 * then fills captions from localized strings and values from the bill. The close button dismisses
 * the popup.
 */
using System;
using System.Net.Http;
using EvmeZa.Constant;
using Rg.Plugins.Popup.Services;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.UI.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PassRenewalInfoPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Must not be null, because SetupUI reads it without a check.
        /// </summary>
        private pBill billData;

        public PassRenewalInfoPopup(pBill data)
        {
            billData = data;

            InitializeComponent();

            // Runs after InitializeComponent, which creates the labels it fills.
            SetupUI();
        }

        private void SetupUI()
        {
            lblSeasonPass.Text = ResourceLoader.Instance.GetString("season_pass_details");

            // Without renewal data, the detail labels keep their XAML defaults.
            if(billData.seasonPassRenew != null)
            {
                lblPassID.Text = ResourceLoader.Instance.GetString("season_pass_id");
                lblPassIDVal.Text = string.Format("{0}", billData.id);

                lblPassType.Text = ResourceLoader.Instance.GetString("type");
                // A missing approval type or cycle falls back to the default value.
                lblPassTypeVal.Text = SeasonPassModel.GetApprovalTypeString(billData.approvalType.GetValueOrDefault());

                lblContractCycle.Text = ResourceLoader.Instance.GetString("contract_cycle");
                lblContractCycleVal.Text = SeasonPassModel.GetSeasonPassString(billData.contractCycle.GetValueOrDefault());

                lblUsedBy.Text = ResourceLoader.Instance.GetString("used_by");
                // Shows "-" when no user is recorded.
                lblUsedByVal.Text = billData.seasonPassRenew.usedBy == null ? "-" : billData.seasonPassRenew.usedBy.name;
            }
        }

        private void CloseButton_Clicked(object sender, EventArgs e)
        {
            // Passing false closes the popup without animation.
            PopupNavigation.Instance.PopAsync(false);
        }
    }
}
