/*
 * Fetches the user's managed passes, groups them into category sections and flattens those
 * sections into one list of header rows and pass rows for display. RefreshMyPass sends the request
 * on a background task and passes the parsed data to ProcessMyPassData on the main thread.
 * ProcessMyPassData groups the passes, merges the groups into the existing category list and then
 * calls UpdateDisplayListing. PassTapped and ToggleEditMode work on that same category list, and
 * container must be set before IsShowEmpty or RefreshMyPass is used.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Newtonsoft.Json;


using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.SystemService;

using TTAlertType = EvmeZa.TTAlertType;
using TTAlertBox_Dialog = EvmeZa.TTAlertBox_Dialog;

namespace EvmeZa.Pages.MyPass
{
    public class MyPassPageVM : ObservableObject
    {
        private List<MyPassData> myPassFullList = new List<MyPassData>();
        /// <summary>
        /// Categories in display order. This list is the source for the flattened display list and
        /// for edit-mode toggling, and later refreshes update it in place.
        /// </summary>
        private List<MyPassCategoryModel> myPassModelList = new List<MyPassCategoryModel>();
        private ObservableRangeCollection<MyPassData> _myPassDisplayList = new ObservableRangeCollection<MyPassData>();
        public bool IsEditMode { get; private set; }

        /// <summary>
        /// The owning page assigns these. PassTapped invokes its three delegates with a
        /// null-conditional call, so a tap does nothing if the matching delegate is unset.
        /// </summary>
        public Action<MyPassData> showEditPassReasonDialog;
        public Action<MyPassData> navigateToEditPass;
        public Action<MyPassData> navigateToPassDetail;
        public Action<bool> setRefreshing;
        public SeasonPassContainerPage container = null;

        public ObservableRangeCollection<MyPassData> MyPassDisplayList
        {
            get => _myPassDisplayList;
            set => SetProperty(ref _myPassDisplayList, value);
        }

        private bool _IsEmptyViewRefreshing;

        public bool IsEmptyViewRefreshing
        {
            get => _IsEmptyViewRefreshing;
            set => SetProperty(ref _IsEmptyViewRefreshing, value);
        }

        private bool _IsShowEmpty;

        public bool IsShowEmpty
        {
            get => _IsShowEmpty;
            set
            { 
                SetProperty(ref _IsShowEmpty, value);
                // The header's right button becomes an add button when there is nothing to list
                // and an edit button otherwise. This line dereferences container.
                container.HeaderBar.RightButtonType = value ? HeaderButtonEnum.AddBtn: HeaderButtonEnum.EditBtn;
            }
        }

        public Command RefreshMyPassCommand => new Command(RefreshMyPass);

        public void RefreshMyPass()
        {
            IsEmptyViewRefreshing = false;
            container.vm.IsRefreshing = true;

            Task.Run(async () => {
                // The refresh indicator is cleared as soon as the background task starts, before
                // the request has returned.
                container.vm.IsRefreshing = false;

                var response = await TTHttp.Instance.GET(TTHttpURL.urlGetManagePassListing, true);
                // Success with Code 0 carries the pass list, and Code 1 means no passes. Any other
                // outcome leaves the current list as it is and shows no message.
                if (response.IsSuccess && response.Code == 0)
                {
                    try
                    {
                        IEnumerable<MyPassData> data = JsonConvert.DeserializeObject<IEnumerable<MyPassData>>(response.JsonData.ToString());
                        // Processing runs on the main thread because it changes the bound
                        // collection and the header bar.
                        await Device.InvokeOnMainThreadAsync(() => ProcessMyPassData(data));

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        // Awaiting the main-thread call rethrows its exceptions, so errors raised
                        // during processing land here as well as parse failures.
                        ShowFailRetriveDataMsg();

                    }
                }
                else if (response.Code == 1)
                {
                    IsShowEmpty = true;
                }
                
            });
        }

        public void ToggleEditMode()
        {
            IsEditMode = !IsEditMode;
            foreach (var category in myPassModelList)
            {
                category.ToggleEditMode(IsEditMode);
            }
        }

        private void ProcessMyPassData(IEnumerable<MyPassData> data)
        {
            // For an empty response the method returns early, leaving the category list and the
            // display list as they were.
            IsShowEmpty = data.Count() == 0;

            if(IsShowEmpty)
            {
                return;
            }

            myPassFullList = new List<MyPassData>(data);
            var sortDataList = new List<MyPassData>(data);

            List<MyPassData> publicPass = new List<MyPassData>();
            List<MyPassData> indiPass = new List<MyPassData>();
            List<MyPassCategoryModel> myPassGroup = new List<MyPassCategoryModel>();

            // Passes with a null userGroupId go to the public section and individual passes go to
            // their own section. All other passes are grouped by userGroupId in first-seen order,
            // and each group takes its name from its first pass.
            foreach (var item in sortDataList)
            {
                item.ProcessStatus();
                if (item.userGroupId == null)
                {
                    publicPass.Add(item);
                }
                else if (item.IsIndividualPass)
                {
                    indiPass.Add(item);
                }
                else
                {
                    var group = myPassGroup.FirstOrDefault(x => x.userGroupId ==  item.userGroupId);
                    if(group == null)
                    {
                        MyPassCategoryModel category = new MyPassCategoryModel(item.userGroupName, item.userGroupId);
                        category.MyPassList.Add(item);
                        myPassGroup.Add(category);
                    }
                    else
                    {
                        group.MyPassList.Add(item);
                    }

                }

            }
            // The ids -111 and -222 mark the individual and public sections. They are added after
            // the named groups, so a first load reads: named groups, individual, public.
            if (indiPass.Count > 0)
            {
                myPassGroup.Add(new MyPassCategoryModel(ResourceLoader.Instance.GetString("individual_pass"), -111) { MyPassList = new List<MyPassData>(indiPass) });
            }
            if (publicPass.Count > 0)
            {
                myPassGroup.Add(new MyPassCategoryModel(ResourceLoader.Instance.GetString("public_pass"), -222) { MyPassList = new List<MyPassData>(publicPass) });
            }

            // Existing category objects are reused and only their MyPassList is replaced.
            if (myPassModelList.Count > 0)
            {
                // handled by vaiable to save time Linq command
                var head = myPassModelList.FirstOrDefault(x => x.userGroupId == -111);
                var tail = myPassModelList.FirstOrDefault(x => x.userGroupId == -222);

                foreach (var group in myPassGroup)
                {
                    if (group.userGroupId ==  -111)
                    {
                        // If there is no individual section yet, it goes just before the last
                        // entry when a public section exists. This assumes the public section is
                        // last. For example, [A, Public] becomes [A, Individual, Public].
                        if (head != null)
                            head.MyPassList = group.MyPassList;
                        else if (tail != null)
                            myPassModelList.Insert(myPassModelList.Count - 1, group);
                        else
                            myPassModelList.Insert(myPassModelList.Count, group);
                    }
                    else if (group.userGroupId == -222)
                    {
                        if (tail != null)
                            tail.MyPassList = group.MyPassList;
                        else
                            myPassModelList.Insert(myPassModelList.Count, group);
                    }
                    else
                    {
                        var findGroup = myPassModelList.FirstOrDefault(x => x.userGroupId ==  group.userGroupId);
                        if (findGroup != null)
                        {
                            findGroup.MyPassList = group.MyPassList;
                        }
                        else
                        {
                            // Unknown named groups are inserted at index 0, so new groups B then C
                            // end up as [C, B, ...].
                            myPassModelList.Insert(0, group);
                        }
                    }
                }
                // Removes every category, including either sentinel section, that is absent from
                // the new response.
                myPassModelList.RemoveAll(x => !myPassGroup.Any(g => g.userGroupId == x.userGroupId));
            }
            else
            {
                myPassModelList = new List<MyPassCategoryModel>(myPassGroup);
            }

            UpdateDisplayListing();
        }

        public void PassTapped(object param)
        {
            MyPassData data = param as MyPassData;
            if (data != null)
            {
                if(data.isHeader)
                {
                    // First throws if no category's userGroupId matches the header's.
                    var group = myPassModelList.First(x => x.userGroupId == data.userGroupId);
                    group.HeaderData.IsExpanded = !group.HeaderData.IsExpanded;

                    UpdateDisplayListing();
                }
                else
                {
                    // In edit mode, a pass that allows editing opens the edit screen. Any other
                    // pass shows the reason dialog.
                    if (IsEditMode)
                    { 
                        if (data.isAllowEdit)
                            navigateToEditPass?.Invoke(data);
                        else
                            showEditPassReasonDialog?.Invoke(data);
                        
                    }
                    else {
                        navigateToPassDetail?.Invoke(data);
                        
                    }
                }
            }
        }

        /// <summary>
        /// Builds the flat list by adding each category's header, followed by its passes only when
        /// the header is expanded. For example, A expanded with two passes and B collapsed gives: A
        /// header, pass, pass, B header.
        /// </summary>
        private void UpdateDisplayListing()
        {
            var sortDataList = new List<MyPassData>();

            foreach (var category in myPassModelList)
            {
                sortDataList.Add(category.HeaderData);

                if (category.HeaderData.IsExpanded)
                {
                    sortDataList.AddRange(category.MyPassList);
                }
            }

            MyPassDisplayList.Clear();
            // Adds the whole batch with a single Add notification rather than one notification per
            // item.
            MyPassDisplayList.AddRange(sortDataList, NotifyCollectionChangedAction.Add);

        }

        private void ShowFailRetriveDataMsg()
        {
            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"),
                                        ResourceLoader.Instance.GetString("msg_failed_obtaindata"),
                                        TTAlertType.Alert);
        }
    }
}
