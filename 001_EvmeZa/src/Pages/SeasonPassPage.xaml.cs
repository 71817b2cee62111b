/*
 * Shows the user's season passes inside a SeasonPassContainerPage, binding the list to the shared
 * SeasonPassModel singleton and reloading it whenever the view appears, is pulled to refresh, or a
 * status filter is picked. UpdateParkingAccessList is the central path: it runs on a background
 * task, sets the container's refreshing flag, records the filter, awaits GetApprovalList with the
 * status as an int, then switches to the main thread to show either the empty view or the list.
 * The filter state is held in filterStatus and mirrored into the bindable NotFiltering and
 * FilterStatusText properties by UpdateStatusFilter. The add and more buttons push their pages
 * only when one of that type is not already on the navigation stack.
 */
using Plugin.BLE;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;

namespace EvmeZa.Pages
{
    public partial class SeasonPassPage : ContentView
    {
        CancellationTokenSource cts;

        /// <summary>
        /// Status last applied to the list. It starts at All, so a first load with All leaves the
        /// label unchanged. The filter dialog also reads it to preselect its row.
        /// </summary>
        PassApprovalStatus filterStatus = PassApprovalStatus.All;
        /// <summary>
        /// True only while the filter is All; it raises PropertyChanged so bound views can react to
        /// filtering.
        /// </summary>
        public bool NotFiltering {
            get { return _NotFiltering; }
            set
            {
                _NotFiltering = value;
                OnPropertyChanged("NotFiltering");
            }
        }
        /// <summary>
        /// Localized label for the current filter, raised through PropertyChanged for binding.
        /// </summary>
        public string FilterStatusText
        {
            get { return _filterStatusText; }
            set
            {
                _filterStatusText = value;
                OnPropertyChanged("FilterStatusText");
            }
        }


        bool _NotFiltering = true;

        /// <summary>
        /// Field initializers run before the constructor, so ResourceLoader.Instance must already
        /// be usable when this view is created.
        /// </summary>
        string _filterStatusText = ResourceLoader.Instance.GetString("status");
        SeasonPassContainerPage container;
        /// <summary>
        /// The container is stored first because later handlers use its header bar, its navigation
        /// and its view model.
        /// </summary>
        public SeasonPassPage(SeasonPassContainerPage containerPage)
        {
            container = containerPage;
            InitializeComponent();

            SetupControl();
        }

        /// <summary>
        /// Called by the container when this view is shown; reloading with All also clears any
        /// filter chosen earlier.
        /// </summary>
        public void OnAppearingFunc()
        {
            container.HeaderBar.RightButtonType = HeaderButtonEnum.AddIcon;
            UpdateParkingAccessList(PassApprovalStatus.All);
        }

        void SetupControl()
        {
            // The shared model is reset before the bindings below attach to it.
            SeasonPassModel.Instance.Reset();
            // The content stack is visible only while SeasonPassList is non-null and non-empty, as
            // decided by the converter.
            StackContentView.SetBinding(IsVisibleProperty, new Binding("SeasonPassList", converter: new ListIsNotNullOrEmptyConverter(), source: SeasonPassModel.Instance));
            lvSeasonPass.SetBinding(ListView.ItemsSourceProperty, "SeasonPassList");
            lvSeasonPass.BindingContext = SeasonPassModel.Instance;

            // The built-in spinner is stopped at once because loading progress is shown through
            // container.vm.IsRefreshing instead.
            StackEmptyView.Command = new Command(() => 
            {
                StackEmptyView.IsRefreshing = false;
                UpdateParkingAccessList(PassApprovalStatus.All);
            });

            gridBtnMore.IsVisible = true;   
        }

        /// <summary>
        /// Opens the detail page for the tapped pass. Clearing SelectedItem lets the same row be
        /// tapped again.
        /// </summary>
        private void lvSeasonPass_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            SeasonPassObj item = (SeasonPassObj)e.Item;
            container.Navigation.PushAsync(new SeasonPassDetailPage(item, null));
            lvSeasonPass.SelectedItem = null;
        }

        /// <summary>
        /// Runs on the thread pool, so callers return at once. Passing false for IsShowLoading
        /// reloads without showing the container's spinner.
        /// </summary>
        public void UpdateParkingAccessList(PassApprovalStatus status = PassApprovalStatus.All, bool IsShowLoading = true)
        {
            Task.Run(async () =>
            {
                try
                {
                    container.vm.IsRefreshing = IsShowLoading;
                    // The filter is recorded before the fetch, so the label already matches the
                    // request while it loads.
                    UpdateStatusFilter(status);
                    // ConfigureAwait(false) keeps the continuation off the UI thread, which is why
                    // the UI updates below go through BeginInvokeOnMainThread.
                    await SeasonPassModel.Instance.GetApprovalList((int)status).ConfigureAwait(false);
                }
                catch (Exception ex)
                {

                    Console.WriteLine(ex.Message);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // In live settings the user sees a generic localized failure message;
                        // otherwise the raw exception text is shown.
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), General.SettingInfo.isLive ? ResourceLoader.Instance.GetString("msg_failed_obtaindata") : ex.Message, TTAlertType.Alert);
                    });
                }
                finally
                {
                    // This runs in finally, so the spinner is cleared after both success and
                    // failure.
                    container.vm.IsRefreshing = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        //trigger update UI
                        StackEmptyView.IsVisible = SeasonPassModel.Instance.SeasonPassList.Count == 0;                                      
                        // The list is rebound only when it has items. For example, a filter that
                        // returns zero passes shows the empty view and leaves ItemsSource as it
                        // was.
                        if (SeasonPassModel.Instance.SeasonPassList.Count != 0)
                        {
                            StackContentView.SetBinding(IsVisibleProperty, new Binding("SeasonPassList", converter: new ListIsNotNullOrEmptyConverter(), source: SeasonPassModel.Instance));
                            lvSeasonPass.ItemsSource = SeasonPassModel.Instance.SeasonPassList;
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Returns early when the status is unchanged, so choosing Active twice updates the label
        /// only once.
        /// </summary>
        void UpdateStatusFilter(PassApprovalStatus status)
        {
            if (status == filterStatus)
                return;

            NotFiltering = status == PassApprovalStatus.All;
            filterStatus = status;
            // If a status has no case here, filterStatus and NotFiltering still change, but the
            // label keeps its previous text.
            switch (status)
            {
                case PassApprovalStatus.All:
                    FilterStatusText = ResourceLoader.Instance.GetString("status");
                    break;
                case PassApprovalStatus.Inactive:
                    FilterStatusText = ResourceLoader.Instance.GetString("inactive");
                    break;
                case PassApprovalStatus.Active:
                    FilterStatusText = ResourceLoader.Instance.GetString("active");
                    break;
                case PassApprovalStatus.PendingApprove:
                    FilterStatusText = ResourceLoader.Instance.GetString("pending_approve");
                    break;
                case PassApprovalStatus.Rejected:
                    FilterStatusText = ResourceLoader.Instance.GetString("rejected");
                    break;
                case PassApprovalStatus.PendingChangeCard:
                    FilterStatusText = ResourceLoader.Instance.GetString("pending_change_card");
                    break;
                case PassApprovalStatus.PendingTerminate:
                    FilterStatusText = ResourceLoader.Instance.GetString("pending_terminate");
                    break;
                case PassApprovalStatus.PartialTerminated:
                    FilterStatusText = ResourceLoader.Instance.GetString("partial_terminate");
                    break;
                case PassApprovalStatus.PendingPayment:
                    FilterStatusText = ResourceLoader.Instance.GetString("pending_payment");
                    break;
                case PassApprovalStatus.Expired:
                    FilterStatusText = ResourceLoader.Instance.GetString("expired");
                    break;
                case PassApprovalStatus.PartialExpired:
                    FilterStatusText = ResourceLoader.Instance.GetString("partial_expired");
                    break;
            }
        }

        /// <summary>
        /// The whole stack is checked, so repeated taps never push a second
        /// ParkingOperatorCompanyPage.
        /// </summary>
        public void OnRightHeaderBtnTapped()
        {
            if (!container.Navigation.NavigationStack.Any(x => x.GetType() == typeof(ParkingOperatorCompanyPage)))
            {
                container.Navigation.PushAsync(new ParkingOperatorCompanyPage());
            }
        }

        /// <summary>
        /// Pull-to-refresh on the list itself: the list's spinner is stopped and the container's
        /// spinner is used, as for the empty view.
        /// </summary>
        private void applicationList_Refreshing(object sender, EventArgs e)
        {
            lvSeasonPass.IsRefreshing = false;
            UpdateParkingAccessList(PassApprovalStatus.All);

        }

        /// <summary>
        /// Builds a status-picker dialog from the model's filter items and reloads the list with
        /// the picked status.
        /// </summary>
        private void FilterView_Tapped(object sender, EventArgs e)
        {
            TTAlertBox_Dialog FilterDialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("status"), null, false, true, TTAlertType.Alert);
            FilterDialog.AlertContent.Padding = new Thickness(0, 10, 0, 0);
            
            //Content
            var content = new StackLayout()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,

                IsClippedToBounds = true,
                Spacing = 0,
                Padding = new Thickness(20, 0, 20, 10),
            };
            var items = SeasonPassModel.Instance.GetFilterType();
            var filterType = new CustomListView
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,

                SeparatorVisibility = SeparatorVisibility.None,

                //add footer to remove listview cut off issue when rowheight>40
                RowHeight = 40,
                Bounce = false,//avoid the bouncy effect when pulling/scrolling.
                VerticalScrollBarVisibility = false,
            };
            filterType.Footer = new BoxView { HeightRequest = 0 };
            filterType.ItemsSource = items;
            filterType.ItemTemplate = General.TTViewCell.getTextTemplate(TextAlignment.Center, "name", true);
            // Preselects the row whose intKey equals the current filter; if no item matches, Find
            // yields null and no row is selected.
            filterType.SelectedItem = (Item)items.Find((Item item) => item.intKey == (int)filterStatus);
            
            filterType.ItemTapped += (s, ev) =>
            {
                // The dialog closes before reloading. The second UpdateStatusFilter call inside
                // UpdateParkingAccessList returns early, because filterStatus already holds the
                // picked status.
                FilterDialog.Dismiss();
                var item = (Item)ev.Item;
                UpdateStatusFilter((PassApprovalStatus)item.intKey);
                UpdateParkingAccessList(filterStatus);
            };
            content.Children.Add(new BoxView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                BackgroundColor = ColorExt.footerDividerColor
            });
            content.Children.Add(filterType);
            // The divider and the list are wrapped in a padded stack and shown as the dialog's
            // custom body.
            FilterDialog.AddCustomView(content);
            FilterDialog.Show(false);
        }

        /// <summary>
        /// Same guarded push as the header's right button.
        /// </summary>
        void BtnAddSeasonPass_Clicked(System.Object sender, System.EventArgs e)
        {
            if (!container.Navigation.NavigationStack.Any(x => x.GetType() == typeof(ParkingOperatorCompanyPage)))
            {
                container.Navigation.PushAsync(new ParkingOperatorCompanyPage());
            }
        }

        /// <summary>
        /// Awaited so this async void handler completes only after the push; the page is skipped
        /// when a MoreOptionPage is already on the stack.
        /// </summary>
        async void More_Clicked(object sender, System.EventArgs e)
        {
            if (!Navigation.NavigationStack.Any(x => x is MoreOptionPage))
            {
                await container.Navigation.PushAsync(new MoreOptionPage());
            }
        }
    }
}
