using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsConditionPage : ContentPage
    {
        PurchasePassRequestObj sPassPurchaseRequestObj;
        bool IsFirstLoad = true;
        TermConditionObj termsObj;
        private const string TERMS_AND_CONDITION_KEY = "TERMS_AND_CONDITION_KEY";
        bool _IsDisableNavigateBackButton = true;
        HtmlWebViewSource htmlSource;

        public bool IsDisableNavigateBackButton
        {
            get => _IsDisableNavigateBackButton;
            set
            {
                _IsDisableNavigateBackButton = value;
                OnPropertyChanged(nameof(IsDisableNavigateBackButton));
            }
        }

        public TermsConditionPage(PurchasePassRequestObj passPurchaseRequestObj)
        {
            sPassPurchaseRequestObj = passPurchaseRequestObj;
            InitializeComponent();
            GridMain.InitLoader();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            SetupTerms();
        }

        void SetupTerms()
        {
            GridMain.IsLoading = true;

            Task.Run(async () =>
            {
                this.termsObj = await GetTermsData();

                if (this.termsObj != null && this.termsObj.contents != null)
                {
                    var termContentObj = this.termsObj.contents.FirstOrDefault(x => SettingInfo.Language.Equals(x.languageCode));
                    if (termContentObj == null) termContentObj = this.termsObj.contents[0];
                    htmlSource = new HtmlWebViewSource();
                    htmlSource.Html = termContentObj.content;

                    if (CommonService.IsIOS)
                    {
                        htmlSource.BaseUrl = TERMS_AND_CONDITION_KEY;
                    }

                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        wvTerms.Source = htmlSource;
                        
                    });
                }
                GridMain.IsLoading = false;
            });
        }

        async Task<TermConditionObj> GetTermsData()
        {
            string urlPath = TTHttpURL.urlGetTermCondition.Replace("{id}", string.Format("{0}", sPassPurchaseRequestObj.termConditionId));
            HttpResponseObj responseObj = await TTHttp.Instance.GET(urlPath, true);

            if (responseObj.Code == 0)
            {
                try
                {
                    TermConditionObj termCondition = JsonConvert.DeserializeObject<TermConditionObj>(responseObj.JsonData.ToString());
                    return termCondition;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    return null;
                }
            }
            return null;
        }

        async void btnConfirm_Clicked(System.Object sender, System.EventArgs e)
        {
            if (sPassPurchaseRequestObj.applicationFormId != null && sPassPurchaseRequestObj.applicationFormId > 0)
            {
                if (this.Navigation.NavigationStack.Any(x => x.GetType() == typeof(AppFormCompanyPage)))
                {
                    //has navigate before
                    //do nothing
                }
                else
                {
                    await Navigation.PushAsync(new AppFormCompanyPage(sPassPurchaseRequestObj));
                }
            }
            else
            {
                GridMain.IsLoading = true;
                HttpResponseObj resultObj = await SeasonPassModel.PurchaseSeasonPass(sPassPurchaseRequestObj);

                if (resultObj.Code == 0)
                {
                    try
                    {

                        PaymentDataReturnObj paymentReqObj = JsonConvert.DeserializeObject<PaymentDataReturnObj>(resultObj.JsonData.ToString());

                        if (paymentReqObj != null && paymentReqObj.invoiceId != null)
                        {
                            SeasonPassObj passData = await SeasonPassModel.Instance.GetPassDataWithInvoiceId((int)paymentReqObj.invoiceId);

                            if(passData.isZeroFee)
                            {
                                //this will skip the payment
                                SkipPaymentAndUpdateStatus(passData);
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Navigation.PushAsync(new SeasonPassDetailPage(passData, paymentReqObj));
                                });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                        });
                    }
                }
                else if(resultObj.Code == 100) //ORDER_BOOK
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("order_book"), ResourceLoader.Instance.GetString("msg_order_booked"), false, true, TTAlertType.Alert);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            dialog.Show(false);
                        });
                        await Navigation.PopToRootAsync();
                    });

                }
                else if (resultObj.Code == 24)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_purchase_user_setting_pending_payment_approval"), TTAlertType.Alert);
                    });
                }
                else if (resultObj.Code == 23)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_purchase_user_setting_pending_payment"), TTAlertType.Alert);
                    });
                }
                else if (resultObj.Code == 21)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_purchase_user_setting_pending_approval"), TTAlertType.Alert);
                    });
                }
                else if (resultObj.Code == 22)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_purchase_user_setting_expired"), TTAlertType.Alert);
                    });
                }
                else if (resultObj.Code == 7)
                {
                    btnConfirm.IsSetDisabled = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_payment_gateway_setting"), TTAlertType.Alert);
                    });
                    btnConfirm.IsSetDisabled = true;
                }
                else if (resultObj.Code == 12)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_grouppass_feature_unavailable"), TTAlertType.Alert);
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                    });
                }
               
                GridMain.IsLoading = false;
            }
        }

        void SkipPaymentAndUpdateStatus(SeasonPassObj pData)
        {
            Task.Run(async () =>
            {
                GridMain.IsLoading = true;

                bool passData = await SeasonPassModel.Instance.UploadPaymentReceiptPopupForZeroFee(pData, this.Navigation);

                if (passData)
                    GridMain.IsLoading = false;

            });
        }


        private void cbAcceptTerms_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            btnConfirm.IsSetDisabled = !e.Value;
        }

        async void HeaderBar_OnLeftBtnTapped(System.Object sender, System.EventArgs e)
        {
            if (this.Navigation.NavigationStack.Any(x => x.GetType() == typeof(TermsConditionPage)))
            {
                await Navigation.PopAsync();
            }
        }

        private void GridCheckBox_Tapped(object sender, EventArgs e)
        {
            cbAcceptTerms.IsChecked = !cbAcceptTerms.IsChecked;
        }

        private void BtnNavigateBack_Clicked(object sender, EventArgs e)
        {
            if(CommonService.IsIOS && !wvTerms.CanGoBack && !IsDisableNavigateBackButton)
            {
                wvTerms.Source = htmlSource;
                return;
            }

            wvTerms.GoBack();
        }

        private void BtnNavigateForward_Clicked(object sender, EventArgs e) => wvTerms.GoForward();

        private void wvTerms_Navigated(object sender, WebNavigatedEventArgs e)
        {
            wvLoadingIndicator.IsRunning = false;
        }

        private void wvTerms_Navigating(object sender, WebNavigatingEventArgs e)
        {
            wvLoadingIndicator.IsRunning = true;
            
            if (CommonService.IsIOS)
            {
                if (e.Url.Contains(TERMS_AND_CONDITION_KEY))
                {
                    IsDisableNavigateBackButton = true;
                    return;
                }

                IsDisableNavigateBackButton = false;
            }
        }
    }
}
