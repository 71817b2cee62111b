/*
 * Shows a popup page listing notifications from the shared NotificationModel, loading them in
 * pages of 50 that are keyed by viewOffset and fetching the next page when the last row scrolls
 * into view. Opening a row marks it viewed on the server and opens its detail page. Delete goes
 * through a long-press context menu on Android or a cell context action on iOS. Network calls run
 * on background tasks, and UI changes are sent back to the main thread. The isContextMenuMode flag
 * changes how taps and the back button behave until the menu is hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;

namespace EvmeZa.Pages
{
    public partial class NotificationPage
    {
        /// <summary>
        /// Paging offset sent to loadNotifications: 0 for the first page, then 50, 100 and so on as
        /// each full page scrolls to its end.
        /// </summary>
        int viewOffset = 0;
        /// <summary>
        /// Set by the first header back tap so repeated taps pop only once; nothing in this class
        /// resets it.
        /// </summary>
        bool isBackTapped = false;
        /// <summary>
        /// Only the first appearance waits before loading; later appearances load at once.
        /// </summary>
        bool isFirstLoad = true;
        /// <summary>
        /// True while the context menu is shown; taps and the back button check it.
        /// </summary>
        bool isContextMenuMode = false;
        /// <summary>
        /// Item chosen by a long press, kept so ContextMenu_Delete knows what to delete.
        /// </summary>
        NotificationObjv2 SelectedMenuItem;

        /// <summary>
        /// Opens the page unless a NotificationPage is already on the popup stack, so repeated
        /// calls never stack duplicate copies.
        /// </summary>
        public static async void ShowNotificationPage(bool IsAnimate = true)
        {
            var existPages = PopupNavigation.Instance.PopupStack.Any(x => x is NotificationPage);
            if (existPages == false)
            {
                await PopupNavigation.Instance.PushAsync(new NotificationPage(), IsAnimate);
            }
        }

        public NotificationPage()
		{
			InitializeComponent();
            GridMain.InitLoader();
            SetupControl();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            HandleNotificationPageAppearing();
        }

        private void HandleNotificationPageAppearing()
        {
            // Marks notifications as viewed on the shared model each time the page appears.
            NotificationModel.Instance.IsNotificationViewed = true;
            NotificationModel.Instance.IsNotificationTapped = false;

            // Runs on a background task that nothing awaits, so an exception is only written to
            // the console. The 250 ms delay on the first appearance is skipped on later ones.
            Task.Run(async () =>
            {
                try
                {
                    if (isFirstLoad)
                    {
                        isFirstLoad = false;
                        await Task.Delay(250);
                    }
                    LoadNotificationData();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
                return;
            });
        }

        /// <summary>
        /// While the context menu is open, back closes the menu and clears the selection. Returning
        /// true consumes the press, so the popup stays open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (isContextMenuMode == true)
            {
                HideContextMenu();
                SelectedMenuItem = null;
                lvNotifcation.SelectedItem = null;
                return true;
            }

            return base.OnBackButtonPressed();
        }

        private void SetupControl()
        {
            // Clears the shared model before the template is set and before any load happens.
            NotificationModel.Instance.ClearNotification();

            // The empty view's refresh stops its spinner at once and reloads in the background.
            // Unlike the list's pull-to-refresh, it keeps the current viewOffset.
            StackEmptyView.Command = new Command(() =>
            {
                StackEmptyView.IsRefreshing = false;
                Task.Run(() =>
                {
                    LoadNotificationData();
                });
            });
            lvNotifcation.ItemTemplate = getNotificationViewCell();
        }

        /// <summary>
        /// Pops the topmost popup at most once per page instance, guarded by isBackTapped.
        /// </summary>
        private async void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            if (!isBackTapped)
            {
                isBackTapped = true;
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAsync();
                }
            }
        }

        /// <summary>
        /// Pull-to-refresh hides the list spinner at once, because the GridMain loader shows
        /// progress instead. It then goes back to offset 0 and reloads the first page.
        /// </summary>
        private void lvNotifcation_Refreshing(object sender, EventArgs e)
        {
            lvNotifcation.IsRefreshing = false;
            viewOffset = 0;
            LoadNotificationData();
        }

        /// <summary>
        /// In offline mode the list is nulled and the empty view is shown without a request.
        /// Otherwise the loader is raised, the page at viewOffset is loaded, and the empty view
        /// follows whether the list has any items. ConfigureAwait(false) lets the code after the
        /// await run off the UI thread, and callers may also run this from Task.Run. That is why
        /// every UI change is wrapped in BeginInvokeOnMainThread.
        /// </summary>
        private async void LoadNotificationData()
        {
            if (App.IsOfflineMode == true)
            {
                NotificationModel.Instance.NotificationList = null;
                pageModel.IsShowEmptyView = true;
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => GridMain.IsLoading = true);
                await NotificationModel.Instance.loadNotifications(viewOffset).ConfigureAwait(false);
                bool isEmpty = !NotificationModel.Instance.NotificationList.Any();
                Device.BeginInvokeOnMainThread(() =>
                {
                    pageModel.IsShowEmptyView = isEmpty;
                    GridMain.IsLoading = false;
                });
            }
        }

        /// <summary>
        /// Fetches the next page only when the list holds at least 50 items and the row that just
        /// appeared is the last one. For example, with 50 items, row 50 appearing moves viewOffset
        /// from 0 to 50. The list stays disabled until that load finishes, which blocks repeat
        /// triggers while the footer spinner is visible.
        /// </summary>
        private async void lvOnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (lvNotifcation.IsEnabled == true)
            {
                if (NotificationModel.Instance.NotificationList.Count > 49)
                {
                    NotificationObjv2 NoticationItem = (NotificationObjv2)e.Item;
                    NotificationObjv2 lastItem = NotificationModel.Instance.NotificationList.LastOrDefault();

                    if (NoticationItem == lastItem)
                    {
                        lvLocationLoadingFooter.IsVisible = true;
                        layFooter.HeightRequest = 50;
                        lvNotifcation.IsEnabled = false;
                        viewOffset += 50;

                        var result = await NotificationModel.Instance.loadNotifications(viewOffset);

                        Device.BeginInvokeOnMainThread(() =>{
                            lvLocationLoadingFooter.IsVisible = false;
                            layFooter.HeightRequest = 1;
                            lvNotifcation.IsEnabled = true;
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Handler for the iOS cell action; its CommandParameter is bound to the cell's
        /// notification.
        /// </summary>
        public void OnDelete(object sender, EventArgs e)
        {
            MenuItem selectedItem = (MenuItem)sender;
            NotificationObjv2 item = (NotificationObjv2)selectedItem.CommandParameter;
            HandleDeleteNotification(item);
        }

        /// <summary>
        /// Sends the single id as a JSON list in a background DELETE. The item is removed locally
        /// only when the call succeeds and Code is 0. If that empties the list, a reload runs so
        /// the empty view state is refreshed. SelectedMenuItem is cleared whether or not the delete
        /// worked.
        /// </summary>
        private void HandleDeleteNotification(NotificationObjv2 item)
        {
            Task.Run(async () =>
            {
                var list = new List<int>() { item.notificationId };
                string jsonParam = CommonService.SerializeDict(list);
                HttpResponseObj deleteResponse = await TTHttp.Instance.Delete(TTHttpURL.urlNotificationDelete, jsonParam, isCheckToken: true).ConfigureAwait(false);
                if (deleteResponse.IsSuccess && deleteResponse.Code == 0)
                {
                    NotificationModel.Instance.NotificationList.Remove(item);
                    if (NotificationModel.Instance.NotificationList.Count < 1)
                    {
                        LoadNotificationData();
                    }
                }
                else
                {
                    Console.WriteLine("Failed to delete notification, Code is " + deleteResponse.Code);
                }
                this.SelectedMenuItem = null;
                return;
            });
        }

        /// <summary>
        /// Reports one id as viewed in a fire-and-forget PUT. A failure is only logged; the caller
        /// has already set the local viewDate.
        /// </summary>
        public void updateViewedNotification(int notificationId)
        {
            Task.Run(async () =>
            {
                var list = new List<int>() { notificationId };
                string jsonParam = CommonService.SerializeDict(list);
                HttpResponseObj response = await TTHttp.Instance.PUT(TTHttpURL.urlNotifcationUpdateViewed, isCheckToken:true, body: jsonParam).ConfigureAwait(false);
                if (!response.IsSuccess || response.Code != 0)
                {
                    Console.WriteLine("Failed to update viewed Notification, Code is " + response.Code);
                }
                return;
            });
        }

        /// <summary>
        /// Builds each row from a Grid with three auto-height rows (title, content, date) and two
        /// columns (a star column and a 30-unit column). The grid is wrapped together with an
        /// overlay that covers the same cell.
        /// </summary>
        public DataTemplate getNotificationViewCell()
        {
            return new DataTemplate(() =>
            {
                Grid dataTemplateGrid = new Grid()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(20, 10, 20, 10),
                    RowSpacing = 5,
                    RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto },
                        },
                    ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = GridLength.Star },
                            new ColumnDefinition { Width = 30 },
                        }
                };

                CustomLabel cellTitle = new CustomLabel() { LineBreakMode = LineBreakMode.TailTruncation, FontAttributes = FontAttributes.Bold, FontSize = 15, TextColor = ColorExt.titleTextColor };
                cellTitle.SetBinding(Label.TextProperty, "Title");

                CustomLabel cellContent = new CustomLabel() { LineBreakMode = LineBreakMode.TailTruncation, FontSize = 14, TextColor = ColorExt.titleTextColor, HorizontalTextAlignment = TextAlignment.Start };
                cellContent.SetBinding(Label.TextProperty, "Content");

                CustomLabel cellDate = new CustomLabel() { LineBreakMode = LineBreakMode.TailTruncation, FontSize = 13, TextColor = ColorExt.normalTextColor, HorizontalTextAlignment = TextAlignment.Start };
                cellDate.SetBinding(Label.TextProperty, "NotificationDate");

                Image cellArrow = new Image()
                {
                    Source = ImageExt.Icon_Arrow_Right,
                    Aspect = Aspect.AspectFit,
                    Margin = new Thickness(10, 0, 0, 0),
                    HeightRequest = 20,
                    WidthRequest = 20,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };
                // The arrow spans all three rows of the right column. It is shown according to
                // notificationType, through a converter set with MinValue 1 and MaxValue 6.
                cellArrow.SetBinding(IsVisibleProperty, new Binding
                {
                    Path = "notificationType",
                    Converter = new IntIsInRangeConveter
                    {
                        MaxValue = 6,
                        MinValue = 1
                    }
                });

                dataTemplateGrid.Children.Add(cellTitle, 0, 0);
                dataTemplateGrid.Children.Add(cellContent, 0, 1);
                dataTemplateGrid.Children.Add(cellDate, 0, 2);
                dataTemplateGrid.Children.Add(cellArrow, 1, 2, 0, 3);

                // A translucent white overlay is shown when viewDate is non-empty, so viewed rows
                // look faded. InputTransparent lets taps reach the grid beneath it.
                BoxView viewDateBox = new BoxView()
                {
                    InputTransparent = true,
                    BackgroundColor = Color.FromHex("#99FFFFFF")
                };
                viewDateBox.SetBinding(IsVisibleProperty, "viewDate", converter: new Xamarin.CommunityToolkit.Converters.IsNotNullOrEmptyConverter());


                Grid dataTemplateWrapperGrid = new Grid()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    ColumnSpacing = 0,
                    RowSpacing = 5
                };
                dataTemplateWrapperGrid.Children.Add(dataTemplateGrid, 0, 0);
                dataTemplateWrapperGrid.Children.Add(viewDateBox, 0, 0);

                ViewCell viewCell = new ViewCell()
                {
                    View = dataTemplateWrapperGrid
                };

                // On Android, tap and long press come from a gesture attached to the inner grid.
                // Its CommandParameter is bound to the row's notification.
                if (CommonService.IsAndroid == true)
                {
                    if (dataTemplateGrid.GestureRecognizers.Any(x => x.GetType() == typeof(CustomGridGesture)) == false)
                    {
                        CustomGridGesture selectItemGesture = new CustomGridGesture();
                        selectItemGesture.SetBinding(CustomGridGesture.CommandParameterProperty, ".");
                        selectItemGesture.LongPress += ItemGrid_LongPress;
                        selectItemGesture.Tapped += ItemGrid_Tapped;
                        dataTemplateGrid.GestureRecognizers.Add(selectItemGesture);
                    }
                }

                // On iOS, deletion is offered as a cell context action instead of the custom
                // long-press menu.
                if(CommonService.IsIOS == true)
                {
                    MenuItem DeleteAction = new MenuItem
                    {
                        Text = ResourceLoader.Instance.GetString("delete")
                    };
                    DeleteAction.SetBinding(MenuItem.CommandParameterProperty, ".");
                    DeleteAction.Clicked += OnDelete;
                    viewCell.ContextActions.Add(DeleteAction);
                }

                return viewCell;
            });
        }

        /// <summary>
        /// Android tap path; it ends in the same HandleItemTap as the ListView ItemTapped event.
        /// </summary>
        private void ItemGrid_Tapped(object sender, EventArgs e)
        {
            CustomGridGesture itemGrid = (CustomGridGesture)sender;
            HandleItemTap((NotificationObjv2)itemGrid.CommandParameter);
        }

        /// <summary>
        /// Selects the pressed row and remembers it for ContextMenu_Delete, then opens the context
        /// menu.
        /// </summary>
        private void ItemGrid_LongPress(object sender, EventArgs e)
        {
            CustomGridGesture itemGrid = (CustomGridGesture)sender;
            NotificationObjv2 item = (NotificationObjv2)itemGrid.CommandParameter;
            lvNotifcation.SelectedItem = item;
            this.SelectedMenuItem = item;
            ShowContextMenu();
        }

        /// <summary>
        /// The selection is cleared after handling so the same row can be tapped again.
        /// </summary>
        private void lvNotifcation_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            NotificationObjv2 item = (NotificationObjv2)e.Item;
            HandleItemTap(item);
            lvNotifcation.SelectedItem = null;
        }

        /// <summary>
        /// While the menu is open, a tap only closes it. Otherwise the first opening of an unviewed
        /// item stamps viewDate with the local time and reports it to the server once. Every
        /// opening then shows the detail page.
        /// </summary>
        private void HandleItemTap(NotificationObjv2 item)
        {
            if (isContextMenuMode == true)
            {
                lvNotifcation.SelectedItem = null;
                HideContextMenu();
            }
            else
            {
                if (String.IsNullOrEmpty(item.viewDate))
                {
                    item.viewDate = DateTime.Now.ToString();
                    updateViewedNotification(item.notificationId);
                }
                NotificationModel.Instance.ShowDetailPage(item);
            }
        }

        /// <summary>
        /// Leaving the menu clears both the remembered item and the list selection.
        /// </summary>
        private void ContextMenu_Back(object sender, EventArgs e)
        {
            HideContextMenu();
            this.SelectedMenuItem = null;
            lvNotifcation.SelectedItem = null;
            isContextMenuMode = false;
        }

        /// <summary>
        /// Deletes the item stored by the long press; HandleDeleteNotification clears
        /// SelectedMenuItem when its request ends.
        /// </summary>
        private void ContextMenu_Delete(object sender, EventArgs e)
        {
            HideContextMenu();
            HandleDeleteNotification(this.SelectedMenuItem);
        }

        /// <summary>
        /// Pull-to-refresh is turned off while the menu is open, so a reload cannot start under it.
        /// </summary>
        private void ShowContextMenu()
        {
            pageModel.IsContextMenuVisible = true;
            pageModel.IsPullToRefreshEnable = false;
            isContextMenuMode = true;
        }

        /// <summary>
        /// Undoes ShowContextMenu, turning pull-to-refresh back on and leaving context menu mode.
        /// </summary>
        private void HideContextMenu()
        {
            pageModel.IsContextMenuVisible = false;
            pageModel.IsPullToRefreshEnable = true;
            isContextMenuMode = false;
        }
    }
}
