/*
 * View model for a list of paid penalties. RefreshPaidPenalty posts to the paid-penalty endpoint
 * on a background task and deserializes the JSON payload into PaidPenalties. A response with code
 * 1 sets IsPaidEmpty instead. SetLoading, if the view assigns it, is called with true before the
 * request and false after it. A parse failure shows an error alert.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using EvmeZa.General;
using EvmeZa.Object;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace EvmeZa.Pages.Penalty
{
    public class PenaltyPaidListingVM : ObservableObject
    {
        private bool _IsPaidEmpty;
        private bool _IsPaidRefreshing;
        private bool _IsPayNowVisible;

        public bool IsPaidEmpty { get => _IsPaidEmpty; set => SetProperty(ref _IsPaidEmpty, value); }
        public bool IsPaidRefreshing { get => _IsPaidRefreshing; set => SetProperty(ref _IsPaidRefreshing, value); }

        public bool IsPayNowVisible { get => _IsPayNowVisible; set => SetProperty(ref _IsPayNowVisible, value); }
        public ObservableRangeCollection<PenaltyPaidObj> _PaidPenalties;
        public ObservableRangeCollection<PenaltyPaidObj> PaidPenalties { get => _PaidPenalties; set => SetProperty(ref _PaidPenalties, value); }

        /// <summary>
        /// Each read of this property builds a new Command bound to RefreshPaidPenalty.
        /// </summary>
        public Command RefreshPaidCommand { get => new Command(RefreshPaidPenalty); }

        public Action<bool> SetLoading;

        public void RefreshPaidPenalty()
        {
            // Cleared before the request starts, so the refresh flag drops at once and progress is
            // shown only through SetLoading.
            IsPaidRefreshing = false;
            System.Threading.Tasks.Task.Run(async () =>
            {
                if (SetLoading != null) SetLoading(true);
                HttpResponseObj obj = await TTHttp.Instance.POST(Constant.TTHttpURL.urlPaidPenalty, true, null);
                // Only a success with code 0 fills the list. Code 1 marks it empty, and any other
                // result leaves the list and IsPaidEmpty unchanged with no message.
                if (obj.IsSuccess && obj.Code == 0)
                {
                    try
                    {
                        var paidPenalties = JsonConvert.DeserializeObject<IEnumerable<PenaltyPaidObj>>(obj.JsonData.ToString());
                        ProcessPaidData(paidPenalties);
                        IsPaidEmpty = false;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        ShowFailRetriveDataMsg();
                    }
                }
                else if (obj.Code == 1)
                {
                    IsPaidEmpty = true;
                }
                // Reached after the success, empty and parse-failure branches, so the loading
                // indicator is cleared in each of them.
                if (SetLoading != null) SetLoading(false);
            });
        }

        void ProcessPaidData(IEnumerable<PenaltyPaidObj> data)
        {
            // Replaces the whole collection rather than adding to it, so SetProperty raises a
            // change notification for PaidPenalties.
            PaidPenalties = new ObservableRangeCollection<PenaltyPaidObj>(data);
        }

        void ShowFailRetriveDataMsg()
        {
            TTAlertBox_Dialog.ShowMsgDialog(SystemService.ResourceLoader.Instance.GetString("error"), SystemService.ResourceLoader.Instance.GetString("msg_failed_obtaindata"), TTAlertType.Alert);
        }
    }
}
