/*
 * Shows the fee details of a group season-pass bill. The constructor stores the rate, currency
 * symbol and tax percent, then runs PrepareData, then the XAML setup, then SetupData. PrepareData
 * merges renewal records that share an id into one row per pass and formats its dates. SetupData
 * fills the contract and miscellaneous fee labels from the first raw record, not from the merged
 * rows, so the XAML must be built before it runs.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvmeZa.Constant;
using EvmeZa.Object;
using System.Collections.Generic;
using EvmeZa.General;
using EvmeZa.SystemService;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParkingBillGroupPassDetailPage : ContentPage
    {
        public rBillUserGroupRate CompanyUserGroupRate { get; private set; }
        public List<rBillRenewSeasonPass> renewSeasonPassesList { get; set; }
        public string CurrencySymbol { get; private set; }
        public double TaxPercent { get; private set; }

        /// <summary>
        /// The tax percent defaults to 0, which hides the tax part of both fee labels.
        /// </summary>
        public ParkingBillGroupPassDetailPage(rBillUserGroupRate companyUserGroupRate, string currencySymbol, double taxPercent = 0)
        {
            CompanyUserGroupRate = companyUserGroupRate;
            CurrencySymbol = currencySymbol;
            TaxPercent = taxPercent;
            // Runs before InitializeComponent so the merged list and its date strings are complete
            // before the XAML is loaded.
            PrepareData();
            InitializeComponent();
            // Must follow InitializeComponent, because it writes to labels that the XAML creates.
            SetupData();
        }

        public void PrepareData()
        {
            try
            {
                // Each group holds every renewal cycle of one pass id.
                var grouping = CompanyUserGroupRate.renewSeasonPasses.GroupBy(u => u.id).Select(grp => grp.ToList()).ToList();
                var renewSeasonPasses = new List<rBillRenewSeasonPass>();
                foreach (var item in grouping)
                {
                    var rBillRenewSeason = new rBillRenewSeasonPass() { id = item.FirstOrDefault().id };
                    // The earliest cycle by issue date supplies the dates, card number and vehicle
                    // numbers, and a blank value becomes "-".
                    var first = item.OrderBy(x => x.issueDate).FirstOrDefault();
                    rBillRenewSeason.issueDate = first.issueDate;
                    rBillRenewSeason.expiryDate = first.expiryDate;
                    rBillRenewSeason.accessCardNumber = string.IsNullOrEmpty(first.accessCardNumber) ? "-" : first.accessCardNumber;
                    rBillRenewSeason.vehicleNos = string.IsNullOrEmpty(first.vehicleNos) ? "-" : first.vehicleNos;
                    // Fees add up across cycles: three cycles costing 50.00 each give a cost of
                    // 150.00 and a cycleToPay of 3.
                    rBillRenewSeason.tax = item.Sum(x => x.tax);
                    rBillRenewSeason.cost = item.Sum(x => x.cost);
                    rBillRenewSeason.miscellaneousFee = item.Sum(x => x.miscellaneousFee);
                    rBillRenewSeason.miscellaneousTaxFee = item.Sum(x => x.miscellaneousTaxFee);
                    rBillRenewSeason.cycleToPay = item.Count;
                    renewSeasonPasses.Add(rBillRenewSeason);
                }
                this.renewSeasonPassesList = renewSeasonPasses;
            }
            catch (Exception)
            {
                System.Console.WriteLine($"ParkingBillGroupPassDetailPage PrepareData , Failed to group data");
                // If grouping throws, the raw records are shown ungrouped, and so they still get
                // date strings below.
                this.renewSeasonPassesList = CompanyUserGroupRate.renewSeasonPasses;
            }
            foreach(var item in this.renewSeasonPassesList)
            {
                item.issueDateStr = TTDateTime.getFullDate(item.issueDate.ToString(),false);
                item.expiryDateStr = TTDateTime.getFullDate(item.expiryDate.ToString(),false);
            }
        }

        void SetupData()
        {
            if (CompanyUserGroupRate.renewSeasonPasses.Count > 0)
            {
                rBillRenewSeasonPass firstItem = CompanyUserGroupRate.renewSeasonPasses[0];
                // Tax is shown only if both the page percent and the record's tax are positive:
                // with 6%, cost 100 and tax 6, the value reads "$ 100.00 + $ 6.00".
                if (TaxPercent > 0 && firstItem.tax > 0)
                {
                    lblContractFee.Text = $"{ResourceLoader.Instance.GetString("contract_fee")} ({TaxPercent}%{ResourceLoader.Instance.GetString("tax")})";
                    lblContractFeeVal.Text = CurrencySymbol + " " + string.Format("{0:0.00}", firstItem.cost) + " + " + CurrencySymbol + " " + string.Format("{0:0.00}", firstItem.tax);
                }
                else
                {
                    lblContractFee.Text = ResourceLoader.Instance.GetString("contract_fee") ?? "";
                    lblContractFeeVal.Text = CurrencySymbol + " " + string.Format("{0:0.00}", firstItem.cost);
                }

                if (TaxPercent > 0 && firstItem.miscellaneousTaxFee > 0)
                {
                    lblMiscFee.Text = $"{ResourceLoader.Instance.GetString("miscellaneous_fee")}({TaxPercent}%{ResourceLoader.Instance.GetString("tax")})";
                    lblMiscFeeVal.Text = CurrencySymbol + " " + string.Format("{0:0.00}", firstItem.miscellaneousFee) + " + " + CurrencySymbol + " " + string.Format("{0:0.00}", firstItem.miscellaneousTaxFee);
                }
                else if (firstItem.miscellaneousFee > 0)
                {
                    lblMiscFee.Text = ResourceLoader.Instance.GetString("miscellaneous_fee") ?? "";
                    lblMiscFeeVal.Text = CurrencySymbol + " " + string.Format("{0:0.00}", firstItem.miscellaneousFee);
                }
                else
                {
                    // The miscellaneous row is hidden when the record has neither a miscellaneous
                    // fee nor a taxed one.
                    GridMiscFee.IsVisible = false;
                }
            }
        }

        private void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            // Pops only when a page of this type is in the navigation stack.
            if (Navigation.NavigationStack.Any(x => x.GetType() == typeof(ParkingBillGroupPassDetailPage)))
            {
                Navigation.PopAsync();
            }
        }
    }
}
