/*
 * Shows the user's parking receipts held in the shared TransactionReceiptModel singleton, and lets
 * each receipt start an e-invoice request or open a validated e-invoice PDF. getParkingReceiptList
 * fetches through the singleton on a background task, then switches between the list and the empty
 * view on the main thread. It runs on every appearance, on pull-to-refresh, and when the offline
 * overlay's retry finds a connection. Row buttons reach ReqInvoice through the model's
 * OnRequestInvoiceClicked callback, which SetupControl assigns in the constructor.
 * GridMain.IsLoading is shared by the fetch and the PDF download to show the loader.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static EvmeZa.Constant.Constants;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransactionReceiptPage : ContentPage
    {
        public TransactionReceiptPage()
        {
            InitializeComponent();
            // Sets up GridMain's loader before any later code toggles GridMain.IsLoading.
            GridMain.InitLoader();
            SetupControl();
            SetupText();

            if (App.IsOfflineMode)
            {
                GridOfflineMode.IsVisible = true;
            }

            // Needs a UserName of at least two characters. For example, "60123" gives "60" and
            // keeps the XAML title, while any other two-character prefix switches the title to the
            // casual_parking string.
            string unitNo = string.Format("{0}{1}", SettingInfo.UserName[0], SettingInfo.UserName[1]);
            if (unitNo != "60")
            {
                HeaderBar.Title = ResourceLoader.Instance.GetString("casual_parking");
            }
        }

		#region Event

		protected override void OnAppearing()
        {

            base.OnAppearing();

            if (!CommonService.isRequestingPermission)
            {
                // Offline only shows the overlay and skips fetching. Online hides the overlay and
                // refetches, so the list reloads each time the page appears, whatever the
                // permission flag says.
                if (App.IsOfflineMode)
                {
                    GridOfflineMode.IsVisible = true;
                }
                else
                {
                    GridOfflineMode.IsVisible = false;
                    getParkingReceiptList();
                }
               
            }
            else
            {
                if (App.IsOfflineMode)
                {
                    GridOfflineMode.IsVisible = true;
                }
                else
                {
                    GridOfflineMode.IsVisible = false;
                    getParkingReceiptList();
                }
            }

        }

        private void SetupControl()
        {
            HeaderBar.OnTitleTapped += HeaderBar_OnTitleTapped;
            // The singleton is reset in each new page's constructor before the bindings below
            // attach to it.
            TransactionReceiptModel.Instance.Reset();

            // The converter makes the empty view visible when pReceiptData is null or has no
            // items; getParkingReceiptList also sets this visibility directly after each fetch.
            StackEmptyView.SetBinding(VisualElement.IsVisibleProperty, new Binding
            {
                Path = nameof(TransactionReceiptModel.Instance.pReceiptData),
                Converter = new Xamarin.CommunityToolkit.Converters.ListIsNullOrEmptyConverter(),
                Source = TransactionReceiptModel.Instance
            });
            // The ItemsSource binding is by path only, so it resolves against the BindingContext
            // set on the next line.
            lvTransactionReceipt.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(TransactionReceiptModel.Instance.pReceiptData));
            lvTransactionReceipt.BindingContext = TransactionReceiptModel.Instance;
            // Pulling on the empty view stops its refresh indicator and hides it at once; the
            // loader overlay then shows progress while the list is refetched.
            StackEmptyView.Command = new Command(() =>
            {
                StackEmptyView.IsRefreshing = false;
                StackEmptyView.IsVisible = false;

               getParkingReceiptList();
            });

            // The model calls this for the tapped receipt, which routes the row's invoice button
            // into ReqInvoice.
            TransactionReceiptModel.Instance.OnRequestInvoiceClicked = (obj) => { ReqInvoice(obj); };
        }

        private void SetupText()
        {
            // The indexer path reads the message from ResourceLoader.Instance by its key.
            lblNoTransactionFoundDesc.SetBinding(Label.TextProperty, new Binding()
            {
                Path = "[fenlalor_receipt_record_empty_msg]",
                Mode = BindingMode.Default,
                Source = ResourceLoader.Instance
            });
        }

        private void HeaderBar_OnTitleTapped(object sender, EventArgs e)
        {
            stackDesc.IsExpand = !stackDesc.IsExpand;
        }

        void getParkingReceiptList()
        {
            // Runs fire-and-forget, and any exception from the fetch is caught inside the task, so
            // the caller never awaits or sees failures.
            Task.Run(async () =>
            {
                try
                {
                    GridMain.IsLoading = true;

                    bool isSuccessGetReceiptLst = await TransactionReceiptModel.Instance.GetParkingReceiptList(); ;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The info button appears only when the fetch succeeded and at least one
                        // receipt has e-invoicing enabled. Nothing here switches it back to
                        // another type.
                        if(isSuccessGetReceiptLst && TransactionReceiptModel.Instance.pReceiptData.Count > 0)
                        {
                            if(TransactionReceiptModel.Instance.pReceiptData.Any(item => item.isEInvoiceEnabled))
                            {
                                HeaderBar.RightButtonType = HeaderButtonEnum.InfoIcon;
                            }
                        }

                        // Runs even when the fetch returns false, so visibility follows whatever
                        // pReceiptData holds afterwards.
                        GridContentView.IsVisible = TransactionReceiptModel.Instance.pReceiptData.Count != 0;
                        StackEmptyView.IsVisible = TransactionReceiptModel.Instance.pReceiptData.Count == 0;
                    });

                    GridMain.IsLoading = false;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Live builds show a generic localized failure message; other builds show
                        // the raw exception message.
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), SettingInfo.isLive ? ResourceLoader.Instance.GetString("msg_failed_obtaindata") : ex.Message, TTAlertType.Alert);
                    });
                    GridMain.IsLoading = false;
                }
            });
        }

        void SearchBtn_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SearchParkingTransactionPage());
        }

        /// <summary>
        /// Builds a legend popup that pairs each e-invoice state label with the icon used for it,
        /// in the fixed order request, requested, validated, invalid, cancelled.
        /// </summary>
        void HeaderBar_OnRightBtnTapped(object sender, EventArgs e)
        {
            var infoRequest = CreateInfoContent(ResourceLoader.Instance.GetString("request"), ImageExt.Icon_RequestInv);
            var infoRequested = CreateInfoContent(ResourceLoader.Instance.GetString("requested"), ImageExt.Icon_SubmittedInv);
            var infoValidated = CreateInfoContent(ResourceLoader.Instance.GetString("validated"), ImageExt.Icon_DownloadInv);
            var infoInvalid = CreateInfoContent(ResourceLoader.Instance.GetString("invalid"), ImageExt.Icon_InvalidInv);
            var infoCancelled = CreateInfoContent(ResourceLoader.Instance.GetString("cancelled"), ImageExt.Icon_CancelledInv);

            List<ContentView> views = new List<ContentView>();
            views.Add(infoRequest);
            views.Add(infoRequested);
            views.Add(infoValidated);
            views.Add(infoInvalid);
            views.Add(infoCancelled);

            CustomViewPopup customViewPopup = new CustomViewPopup(ResourceLoader.Instance.GetString("information"), views, true);
            customViewPopup.Show();
        }

        /// <summary>
        /// Lays out one legend row: a 20x20 icon followed by a 15-point label, side by side with
        /// 15-unit horizontal margins.
        /// </summary>
        private ContentView CreateInfoContent(string textDisplay, ImageSource source)
        {
            ContentView view = new ContentView();
            StackLayout sl = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(15, 0, 15, 0),
                Spacing = 3,
                Children =
                {
                    new Xamarin.Forms.Image()
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        HeightRequest = 20,
                        WidthRequest = 20,
                        Margin = 5,
                        Source = source
                    },
                    new Label()
                    {
                        VerticalOptions = LayoutOptions.Center,
                        FontSize = 15,
                        TextColor = ColorExt.normalTextColor,
                        Text = textDisplay,
                    }
                },
            };

            view.Content = sl;
            return view;
        }

        private async void lvOnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
        }

        /// <summary>
        /// Clears the list's own refresh spinner at once, because GridMain's loader shows fetch
        /// progress instead.
        /// </summary>
        private void transactionList_Refreshing(object sender, EventArgs e)
        {
            lvTransactionReceipt.IsRefreshing = false;
            getParkingReceiptList();
        }

        private void LvReceipt_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var record = (ParkingReceiptObj)e.Item;
            // Clearing the selection stops the tapped row from staying highlighted.
            lvTransactionReceipt.SelectedItem = null;
        }

        private async void ReqInvoice(ParkingReceiptObj record)
        {
            // Ignores receipts without e-invoicing, those already invalid, cancelled or requested,
            // and statuses 6, 7 and 8. A tap on such a row does nothing.
            if (!record.isEInvoiceEnabled || record.isEInvoiceRequestInvalid || record.isEInvoiceRequestCancelled 
                || record.isEInvoiceRequested || record.eInvoiceStatus == 6 || record.eInvoiceStatus == 7 || record.eInvoiceStatus == 8)
                return;

            if (record.isValidatedEInvoiceRequest)
            {
                sPermissionStatus storagePermissionStatus = CommonService.GetAppPermission(AppPermission.Storage);

                // Storage permission is requested only on Android when it is not yet granted. If
                // the user denies it, nothing opens. The callback marshals to the main thread
                // before touching the UI.
                if (storagePermissionStatus != sPermissionStatus.Granted && CommonService.IsAndroid)
                {
                    CommonService.RequestAppPermission(AppPermission.Storage, (isAllowed) =>
                    {
                        if (isAllowed)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                OpenEInvoiceDoc(record);
                            });
                        }
                    });
                }
                else
                    OpenEInvoiceDoc(record);
            }
            else
            {
                // Only status 1 with isAllowRequestEInvoice leads to the request form. The stack
                // check stops repeated taps from pushing a second EInvoiceInfoPage.
                if (record.eInvoiceStatus == 1 && record.isAllowRequestEInvoice)
                {
                    if(!Navigation.NavigationStack.Any(x => x.GetType() == typeof(EInvoiceInfoPage)))
                    {
                        var eInvoiceInfoPage = new EInvoiceInfoPage(record.id, record.receiptType);
                        Navigation.PushAsync(eInvoiceInfoPage);
                    }
                }
            }
        }

        private async void OpenEInvoiceDoc(ParkingReceiptObj record)
        {
            GridMain.IsLoading = true;
            // Fetches the document bytes by documentId. A null result just hides the loader, with
            // no message.
            var result = await EInvoiceInfoModel.Instance.GetEInvoiceDocument(record.documentId);

            if (result != null)
            {
                // For example, documentId 42 gives "FENLALOR_eInvoice_42.pdf". WriteAllBytes
                // replaces any existing file with that name.
                string filename = "FENLALOR_eInvoice_" + record.documentId + ".pdf";
                string fileLocation = CommonService.systemInfo.GetDownloadPath("", false);
                string filePath = System.IO.Path.Combine(fileLocation, filename);

                System.IO.File.WriteAllBytes(filePath, result);

                // Get content Path
                var contentpath = CommonService.systemInfo.GetFileLocation(filename, Constants.PDF, false, "");

                GridMain.IsLoading = false;

                // The viewer is opened on the main thread, after the loader has been hidden.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await CommonService.systemInfo.openAttachment(filename, Constants.PDF, contentpath);
                });
            }
            else
            {
                GridMain.IsLoading = false;
            }
        }

        void WifiBtn_Clicked(object sender, EventArgs e)
        {
            // Without connectivity the overlay stays up and no fetch is made.
            bool result = CommonService.CheckConnectivity();
            if (result)
            {
                GridOfflineMode.IsVisible = false;
                getParkingReceiptList();
            }
        }

        #endregion

    }
}
