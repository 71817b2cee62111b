/*
 * Binding contexts that page XAML creates: what the notification, contact-update and profile pages
 * show or hide. The pages set these members and the views follow.
 */
using EvmeZa.Object;
using Xamarin.CommunityToolkit.ObjectModel;

namespace EvmeZa.Model
{
    /// <summary>
    /// Every member here starts at its C# default except pull-to-refresh. Each setter goes through
    /// SetProperty, so the view hears of a change only when the new value differs from the stored
    /// one.
    /// </summary>
    public class NotificationPageModel : ObservableObject
    {
        bool _IsShowEmptyView;
        public bool IsShowEmptyView
        {
            get => _IsShowEmptyView;
            set => SetProperty(ref _IsShowEmptyView, value);
        }

        bool _IsContextMenuVisible;
        public bool IsContextMenuVisible
        {
            get => _IsContextMenuVisible;
            set => SetProperty(ref _IsContextMenuVisible, value);
        }

        /// <summary>
        /// Starts true, so a newly created page can be refreshed by pulling before any code touches
        /// it.
        /// </summary>
        bool _IsPullToRefreshEnable = true;
        public bool IsPullToRefreshEnable
        {
            get => _IsPullToRefreshEnable;
            set => SetProperty(ref _IsPullToRefreshEnable, value);
        }
    }

    /// <summary>
    /// The contact-update page shows one step at a time: the new number, the pin sent to it, then
    /// the result.
    /// </summary>
    public class UpdateUserContactPageModel : ObservableObject
    {
        /// <summary>
        /// The only step visible at first, since the other two step flags start false.
        /// </summary>
        bool _ShowEntryContactStack = true;
        public bool ShowEntryContactStack
        {
            get => _ShowEntryContactStack;
            set => SetProperty(ref _ShowEntryContactStack, value);
        }

        /// <summary>
        /// Nothing here ties the three step flags together. Setting one does not clear the others,
        /// so code that moves to the next step must also switch the previous one off, or both will
        /// show.
        /// </summary>
        bool _ShowEntryOTPStack;
        public bool ShowEntryOTPStack
        {
            get => _ShowEntryOTPStack;
            set => SetProperty(ref _ShowEntryOTPStack, value);
        }

        bool _ShowSuccessStack;
        public bool ShowSuccessStack
        {
            get => _ShowSuccessStack;
            set => SetProperty(ref _ShowSuccessStack, value);
        }

        /// <summary>
        /// Starts null until the page sets it.
        /// </summary>
        string _OTPSentTo;
        public string OTPSentTo
        {
            get => _OTPSentTo;
            set => SetProperty(ref _OTPSentTo, value);
        }

        string _OTPCode;
        public string OTPCode
        {
            get => _OTPCode;
            set => SetProperty(ref _OTPCode, value);
        }

        bool _IsContactBtnDisable;
        public bool IsContactBtnDisable
        {
            get => _IsContactBtnDisable;
            set => SetProperty(ref _IsContactBtnDisable, value);
        }
    }

    /// <summary>
    /// Which profile sections are expanded or empty, and the data they show.
    /// </summary>
    public class ProfilePageModel : ObservableObject
    {
        /// <summary>
        /// All five sections start collapsed. Each flag is independent, so more than one section
        /// can be open at once unless the page closes the others.
        /// </summary>
        bool _IsExpandPersonalInfo;
        public bool IsExpandPersonalInfo
        {
            get => _IsExpandPersonalInfo;
            set => SetProperty(ref _IsExpandPersonalInfo, value);
        }

        bool _IsExpandAccountInfo;
        public bool IsExpandAccountInfo
        {
            get => _IsExpandAccountInfo;
            set => SetProperty(ref _IsExpandAccountInfo, value);
        }

        bool _IsExpandVehicleInfo;
        public bool IsExpandVehicleInfo
        {
            get => _IsExpandVehicleInfo;
            set => SetProperty(ref _IsExpandVehicleInfo, value);
        }

        bool _IsExpandPaymentCardInfo;
        public bool IsExpandPaymentCardInfo
        {
            get => _IsExpandPaymentCardInfo;
            set => SetProperty(ref _IsExpandPaymentCardInfo, value);
        }

        bool _IsExpandEInvoiceInfo;
        public bool IsExpandEInvoiceInfo
        {
            get => _IsExpandEInvoiceInfo;
            set => SetProperty(ref _IsExpandEInvoiceInfo, value);
        }

        /// <summary>
        /// The empty-label flags start false, so no empty text shows until the page sets them.
        /// </summary>
        bool _IsDisplaylblVehicleEmpty;
        public bool IsDisplaylblVehicleEmpty
        {
            get => _IsDisplaylblVehicleEmpty;
            set => SetProperty(ref _IsDisplaylblVehicleEmpty, value);
        }

        bool _IsDisplayPaymnetCardEmpty;
        public bool IsDisplayPaymnetCardEmpty
        {
            get => _IsDisplayPaymnetCardEmpty;
            set => SetProperty(ref _IsDisplayPaymnetCardEmpty, value);
        }

        bool _IsDisplaylblEInvoiceEmpty;
        public bool IsDisplaylblEInvoiceEmpty
        {
            get => _IsDisplaylblEInvoiceEmpty;
            set => SetProperty(ref _IsDisplaylblEInvoiceEmpty, value);
        }

        /// <summary>
        /// Independent of IsDisplaylblEInvoiceEmpty: setting one leaves the other as it was, so the
        /// page keeps the two in step.
        /// </summary>
        bool _IsDisplayEInvoiceInfo;
        public bool IsDisplayEInvoiceInfo
        {
            get => _IsDisplayEInvoiceInfo;
            set => SetProperty(ref _IsDisplayEInvoiceInfo, value);
        }

        /// <summary>
        /// Null until the page assigns it. SetProperty compares with the stored value, so editing
        /// fields inside the same object and assigning it back raises no PropertyChanged. Bindings
        /// to it update only when a different instance is set.
        /// </summary>
        UserProfileReturnObj _UserProfileData;
        public UserProfileReturnObj UserProfileData
        {
            get => _UserProfileData;
            set => SetProperty(ref _UserProfileData, value);
        }

        /// <summary>
        /// Personal and company e-invoice data are held apart, and either can be null while the
        /// other is set.
        /// </summary>
        UserEInvoiceInfo _UserPersonalEInvoiceData;
        public UserEInvoiceInfo UserPersonalEInvoiceData
        {
            get => _UserPersonalEInvoiceData;
            set => SetProperty(ref _UserPersonalEInvoiceData, value);
        }

        UserEInvoiceInfo _UserCompanyEInvoiceData;
        public UserEInvoiceInfo UserCompanyEInvoiceData
        {
            get => _UserCompanyEInvoiceData;
            set => SetProperty(ref _UserCompanyEInvoiceData, value);
        }
    }
}
