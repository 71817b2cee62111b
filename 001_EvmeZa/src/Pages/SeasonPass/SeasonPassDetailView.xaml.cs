/*
 * Fills a season pass detail grid from a pass's fees and optional tiered contract charges.
 * InitSeasonPassDetailView formats each amount as the currency symbol plus a two-decimal value,
 * such as "MYR 12.50", collects the fee cells that apply, and lays them out two per row. When
 * charge tiers are given, SetupContractFeeRate builds a separate tier grid with one row per tier
 * in place of the flat contract fee.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using EvmeZa.Model;
using EvmeZa.Constant;
using EvmeZa.Object;
using EvmeZa.SystemService;

namespace EvmeZa.Pages.SeasonPass
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SeasonPassDetailView : Grid
    {
        
        public SeasonPassDetailView()
        {
            InitializeComponent();

        }

        /// <summary>
        /// A null passDetail returns at once and leaves every label and cell as it was.
        /// </summary>
        public void InitSeasonPassDetailView(PassDetails passDetail, List<ChargeTier> chargeTiers, String currencySymbol = "MYR")
        {
            if (passDetail == null) return;
            // These three cells are always laid out; optional cells are appended after them, so
            // the order of the Add calls decides each cell's position.
            List<Grid> gridFeeList = new List<Grid>
            {
                GridContractCycle,
                GridAdminFee,
                GridDepositFee
            };
              
            lblContractCycleVal.Text = SeasonPassModel.GetContractCycleString(passDetail.contractCycle);
            lblAdminFeeVal.Text = currencySymbol + " " + string.Format("{0:0.00}", passDetail.adminFee);
            lblPassDepositVal.Text = currencySymbol + " " + string.Format("{0:0.00}", passDetail.deposit);
            // Fees of zero or less are neither added to the layout nor made visible here.
            if (passDetail.seasonCardFee > 0)
            {
                lblCardFeeVal.Text = currencySymbol +" "+ string.Format("{0:0.00}", passDetail.seasonCardFee);
                gridFeeList.Add(GridCardFee);
            }
            if (passDetail.miscellaneousFee > 0 )
            {
                lblMiscellaneousFeeVal.Text = currencySymbol +" "+ string.Format("{0:0.00}", passDetail.miscellaneousFee);
                gridFeeList.Add(GridMiscellaneousFee);
            }

            // The flat contract fee is shown only when no tier list is passed; a tier list, even
            // an empty one, replaces it.
            if (chargeTiers == null)
            {
                lblContractFeeVal.Text = currencySymbol +" "+ string.Format("{0:0.00}", passDetail.contractFee);
                gridFeeList.Add(GridContractFee);
            }
           

            for (int i = 0; i < gridFeeList.Count; i++)
            {
                // Cells fill two columns row by row: with six cells, index 4 gives row 4/2 = 2 and
                // column 4%2 = 0.
                int rowIndex = i / 2;
                int colIndex = i % 2;

                Grid.SetColumn(gridFeeList[i], colIndex);
                Grid.SetRow(gridFeeList[i], rowIndex);
                gridFeeList[i].IsVisible = true;

            }

            if (chargeTiers != null)
            {
                SetupContractFeeRate(chargeTiers, currencySymbol);
            }

        }

        private void SetupContractFeeRate(List<ChargeTier> chargeTiers, String currencySymbol)
        {
            // Clearing drops the rows from any earlier call so tiers don't stack up, then re-adds
            // the header label across columns 0 and 1 in row 0.
            GridTierContractFee.Children.Clear();
            GridTierContractFee.Children.Add(lblTierContractFee, 0, 2, 0, 1);

            int bot = 5;

            for (int i = 0; i < chargeTiers.Count; i++)
            {
                // Every row gets a bottom margin of 5 except the last, which gets 0.
                if (i == chargeTiers.Count - 1) bot = 0;
                
                CustomLabel priceLabel = new CustomLabel
                {
                    Text = currencySymbol +" "+ string.Format("{0:0.00}", chargeTiers[i].price),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(0, 0, 10, bot)
                };

                CustomLabel quantityLabel = new CustomLabel
                {
                    Text = "(" + chargeTiers[i].quantityStart + " - " + chargeTiers[i].quantityEnd + " "+ EvmeZa.SystemService.ResourceLoader.Instance.GetString("seasonpass")+")",
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 0, 0, bot)
                };

                // Tier rows start at row 1, below the header, so tier i sits in row i + 1.
                GridTierContractFee.Children.Add(priceLabel, 0, i + 1);
                GridTierContractFee.Children.Add(quantityLabel, 1, i + 1);
            }

            // The tier grid is appended to this view and shown only while it is still hidden, so
            // later calls don't add it a second time.
            if(!GridTierContractFee.IsVisible)
            {
                Children.AddVertical(GridTierContractFee);
                GridTierContractFee.IsVisible = true;
            }
        }

    }
}
