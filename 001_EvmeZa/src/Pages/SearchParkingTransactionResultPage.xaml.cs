/*
 * Shows the parking receipt search results page and handles e-invoice actions for each receipt.
 * Building the page reads the shared receipt search results to decide whether to show the header
 * info icon, and registers a callback on the shared receipt model so that tapping a receipt's
 * e-invoice action calls ReqInvoice. ReqInvoice either downloads and opens a validated invoice
 * PDF, asking for storage permission on Android first, or opens the invoice request page. The
 * right header button shows a popup legend of the invoice status icons.
 */
using Xamarin.Forms;
using EvmeZa.Model;
using EvmeZa.Object;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using System;
using System.Collections.Generic;
using Xamarin.CommunityToolkit.UI.Views;
using System.Linq;
using EvmeZa.SystemService;
using EvmeZa.Constant;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchParkingTransactionResultPage : ContentPage
    {
        public SearchParkingTransactionResultPage()
        {
            InitializeComponent();
            // InitializeComponent must run first because SetupControl uses the XAML-named
            // HeaderBar.
            SetupControl();
        }

        private void SetupControl()
        {
            HeaderBar.OnTitleTapped += HeaderBar_OnTitleTapped;

            // The info icon appears only when at least one result has e-invoicing enabled; with an
            // empty result list the header keeps its default button.
            if (TransactionReceiptModel.Instance.pReceiptSearchResult.Any(item => item.isEInvoiceEnabled))
            {
                HeaderBar.RightButtonType = HeaderButtonEnum.InfoIcon;
            }
            // Assigning, rather than adding, means the most recently built page replaces any
            // earlier handler on the shared model.
            TransactionReceiptModel.Instance.OnReqSearchResultEInvoiceClicked = obj =>
            {
                ReqInvoice(obj);
            };
        }

        void HeaderBar_OnTitleTapped(object sender, EventArgs e)
        {
            // Tapping the title toggles the description section between expanded and collapsed.
            stackDesc.IsExpand = !stackDesc.IsExpand;
        }

        void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        void HeaderBar_OnRightBtnTapped(object sender, EventArgs e)
        {
            // Builds five legend rows, one per invoice status, in the order they are added to the
            // popup below.
            var requestConten = CreateInfoContent(ResourceLoader.Instance.GetString("request"), ImageExt.Icon_RequestInv);
            var requestedContent = CreateInfoContent(ResourceLoader.Instance.GetString("requested"), ImageExt.Icon_SubmittedInv);
            var validatedContent = CreateInfoContent(ResourceLoader.Instance.GetString("validated"), ImageExt.Icon_DownloadInv);
            var invalidContent = CreateInfoContent(ResourceLoader.Instance.GetString("invalid"), ImageExt.Icon_InvalidInv);
            var cancelledContent = CreateInfoContent(ResourceLoader.Instance.GetString("cancelled"), ImageExt.Icon_CancelledInv);

            List<ContentView> listContents = new List<ContentView>();
            listContents.Add(requestConten);
            listContents.Add(requestedContent);
            listContents.Add(validatedContent);
            listContents.Add(invalidContent);
            listContents.Add(cancelledContent);

            // The popup lists the rows top to bottom under the localized "information" title.
            var popup = new CustomViewPopup(ResourceLoader.Instance.GetString("information"), listContents, true);
            popup.Show();
        }

        /// <summary>
        /// Returns one legend row: a 20x20 icon followed by a 15-point label, laid out horizontally
        /// with a 15-unit margin on the left and right.
        /// </summary>
        private ContentView CreateInfoContent(string textDisplay, ImageSource source)
        {
            ContentView content = new ContentView();
            var stackContent = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(15, 0, 15, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 3
            };

            Image img = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 20,
                WidthRequest = 20,
                Margin = 5,
                Source = source,
            };

            Label lbl = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = 15,
                TextColor = EvmeZa.Constant.ColorExt.normalTextColor,
                Text = textDisplay
            };

            stackContent.Children.Add(img);
            stackContent.Children.Add(lbl);

            content.Content = stackContent;

            return content;
        }

        async void ReqInvoice(ParkingReceiptObj record)
        {
            //eInvoice pdf check
            if (record.isEInvoiceEnabled
                  && !record.isEInvoiceRequestInvalid
                  && !record.isEInvoiceRequestCancelled
                  && !record.isEInvoiceRequested
                &&
                (record.eInvoiceStatus == 6
                || record.eInvoiceStatus == 7
                || record.eInvoiceStatus == 8))
            {
                // When e-invoicing is enabled, the receipt is not invalid, cancelled or requested,
                // and its status is 6, 7 or 8, the tap does nothing.
                return;
            }

            //eInvoice function start
            if (record.isValidatedEInvoiceRequest)
            {
                // Permission is requested only on Android. On other platforms the document opens
                // whatever the status is.
                sPermissionStatus status = CommonService.GetAppPermission(AppPermission.Storage);
                if (status != sPermissionStatus.Granted && CommonService.IsAndroid)
                {
                    CommonService.RequestAppPermission(AppPermission.Storage, isAllowed => {
                        if (isAllowed)
                        {
                            // The permission callback may not run on the UI thread, so opening the
                            // document is marshalled back to it. If permission is refused, nothing
                            // happens.
                            Device.BeginInvokeOnMainThread(() => {

                                OpenEInvoiceDoc(record);
                            });
                        }
                    });
                }
                else
                {

                    OpenEInvoiceDoc(record);
                }
            }
            else
            {

                // Only receipts with status 1 that allow requests lead to the request page; every
                // other case is ignored.
                if (record.eInvoiceStatus == 1)
                {
                    if (record.isAllowRequestEInvoice)
                    {
                        //check if got come in the request object already
                        if (!Navigation.NavigationStack.Any(x => x.GetType() == typeof(EInvoiceInfoPage)))
                        {
                            // The stack check stops repeated taps from pushing a second request
                            // page.
                            Navigation.PushAsync(new EInvoiceInfoPage(record.id, record.receiptType));
                        }
                    }
                }
            }
        }

        async void OpenEInvoiceDoc(ParkingReceiptObj record)
        {
            // The loading overlay stays on until the download either succeeds or returns null.
            GridMain.IsLoading = true;
            var documentBytes = await EInvoiceInfoModel.Instance.GetEInvoiceDocument(record.documentId);
            if (documentBytes != null)
            {
                // For example, documentId 42 gives "FENLALOR_eInvoice_42.pdf". File.WriteAllBytes
                // overwrites an earlier download with the same name.
                string filename = "FENLALOR_eInvoice_" + record.documentId + ".pdf";
                string path_to_pdf = CommonService.systemInfo.GetDownloadPath("", false);
                string myfilePath = System.IO.Path.Combine(path_to_pdf, filename);
                System.IO.File.WriteAllBytes(myfilePath, documentBytes);

                string contentType = Constants.PDF;
                string contentPath = CommonService.systemInfo.GetFileLocation(filename, contentType, false, "");
                GridMain.IsLoading = false;
                //show the pdf
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The viewer is opened on the main thread, using the location resolved from
                    // the same filename.
                    await CommonService.systemInfo.openAttachment(filename, contentType, contentPath);
                });
            }
            else
            {

                // A null result only clears the loader, and the user gets no message.
                GridMain.IsLoading = false;
            }
        }
    }
}
