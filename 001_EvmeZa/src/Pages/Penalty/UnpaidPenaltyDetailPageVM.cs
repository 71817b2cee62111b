/*
 * Holds the penalty shown on the detail page and forwards Pay Now taps to
 * handlePaymentFromDetailAction, which its owner supplies.
 */
using System;
using System.Threading.Tasks;
using EvmeZa.Object;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace EvmeZa.Pages.Penalty
{
    public class UnpaidPenaltyDetailPageVM : ObservableObject
    {
        bool IsBusy;
        private PenaltyUnpaidObj _PenaltyDetail;
        public PenaltyUnpaidObj PenaltyDetail
        {
            get { return _PenaltyDetail; }
            set { SetProperty(ref _PenaltyDetail, value); }
        }
        #region Action
        /// <summary>
        /// Receives PenaltyDetail when Pay Now is tapped; no payment starts when it is unset.
        /// </summary>
        public Action<PenaltyUnpaidObj> handlePaymentFromDetailAction;
        #endregion
        public Command PayNowBtnCommand
        {
            get
            {
                return new Command(PayNowClicked); ;
            }
        }

        /// <summary>
        /// A tap is ignored while IsBusy is set; the flag clears one second later on a worker task,
        /// so repeat taps in that second are dropped.
        /// </summary>
        private void PayNowClicked()
        {
            if(IsBusy)
            {
                return;
            }
            IsBusy = true;
            handlePaymentFromDetailAction?.Invoke(PenaltyDetail);

            //To prevent unexpected multiple click
            _ = Task.Run(async () =>
            {
                await Task.Delay(1000);
                IsBusy = false;
            });
        }
    }
}
