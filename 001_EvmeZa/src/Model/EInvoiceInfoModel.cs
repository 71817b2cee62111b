/*
 * Shared state of the e-invoice buyer form and the download of a validated e-invoice. The form's
 * personal/company tabs and its skip button are bound to IsCurrentTabPersonal and IsNeedSkipBtn;
 * IsNeedUpdateBuyerProfile says whether the details typed in are also kept as the user's buyer
 * profile. GetEInvoiceDocument fetches the e-invoice PDF of a document id.
 */
using System;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.General;
using Xamarin.CommunityToolkit.ObjectModel;

namespace EvmeZa.Model
{
    public class EInvoiceInfoModel : ObservableObject
    {
        static EInvoiceInfoModel _Instance;
        public static EInvoiceInfoModel Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new EInvoiceInfoModel();
                }
                return _Instance;
            }
        }

        bool _IsCurrentTabPersonal = true;
        public bool IsCurrentTabPersonal
        {
            get => _IsCurrentTabPersonal;
            set => SetProperty(ref _IsCurrentTabPersonal, value);
        }

        bool _IsNeedSkipBtn;
        public bool IsNeedSkipBtn
        {
            get => _IsNeedSkipBtn;
            set => SetProperty(ref _IsNeedSkipBtn, value);
        }

        bool _IsNeedUpdateBuyerProfile;
        public bool IsNeedUpdateBuyerProfile
        {
            get => _IsNeedUpdateBuyerProfile;
            set => SetProperty(ref _IsNeedUpdateBuyerProfile, value);
        }

        /// <summary>
        /// Returns the PDF's bytes, or null when the id is empty or the server sends no file.
        /// </summary>
        public async Task<byte[]> GetEInvoiceDocument(string documentId)
        {
            if (string.IsNullOrEmpty(documentId))
            {
                return null;
            }

            string url = TTHttpURL.urlDownloadEInvoiceReceipt.Replace("{documentId}", Uri.EscapeDataString(documentId));
            byte[] document = await TTHttp.Instance.POSTDOWNLOAD(url, true, null).ConfigureAwait(false);
            return document != null && document.Length > 0 ? document : null;
        }
    }
}
