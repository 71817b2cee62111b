/*
 * Shows one season pass's list of member entries and lets the user edit them. On appearing, it
 * loads the list through lvModel, unless the page is returning from contact selection. The header
 * buttons switch between view and edit mode. The right button's second tap saves through
 * lvModel.UpdatePassData and reloads, while the left button either leaves edit mode without saving
 * or pops back. Picking a contact checks permission first, stores the tapped row in sData, and
 * pushes a picker whose callback writes a digits-only phone number and a country key into that
 * row.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.Effect;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManagePassPage : ContentPage
    {
        bool isEditing;
        /// <summary>
        /// Set before the permission prompt or the contact picker opens, so that the next
        /// OnAppearing skips the reload that would overwrite the values just written into sData.
        /// </summary>
        bool isSelectingContact = false;

        SeasonPassObj passData;

        /// <summary>
        /// The row that OnContactSelected fills in; it is assigned just before SelectContactPage is
        /// pushed.
        /// </summary>
        ManagePassListData sData;

        #region "Constructor"
        public ManagePassPage(SeasonPassObj pass)
        {
            passData = pass;
            InitializeComponent();
            GridMain.InitLoader();
        }
        #endregion

        #region "Function"
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (App.IsOfflineMode)
            {
                // In offline mode the page leaves straight away to the root page and never loads
                // data.
                await Navigation.PopToRootAsync();
                return;
            }

            if (isSelectingContact)
            {
                isSelectingContact = false;
            }
            else
            {
                // Each fresh appearance starts in view mode, so GetPassList always receives false
                // here.
                isEditing = false;               
                GetPassData();
            }
        }

        async void GetPassData()
        {
            GridMain.IsLoading = true;
            bool isSuccess = await lvModel.GetPassList(passData.id, isEditing);         
            GridMain.IsLoading = false;

            if (isSuccess)
            {
                StackContentView.IsVisible = true;
                // The right button appears only when at least one entry is active, so with no
                // active entries edit mode cannot be entered.
                HeaderBar.RightButtonType = lvModel.SeasonPassList.FirstOrDefault(x => x.isActive) != null ? HeaderButtonEnum.CancelImg : HeaderButtonEnum.None;
                HeaderBar.LeftButtonType = isEditing ? HeaderButtonEnum.EditLblCancel : HeaderButtonEnum.BackIcon;
            }
            else
            {
                HeaderBar.RightButtonType = HeaderButtonEnum.None;
                HeaderBar.LeftButtonType = isEditing ? HeaderButtonEnum.EditLblCancel : HeaderButtonEnum.BackIcon;

                Device.BeginInvokeOnMainThread(() =>
                {                    
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                });
            }            
        }

        async void UpdatePassData()
        {
            GridMain.IsLoading = true;
            bool isSuccess = await lvModel.UpdatePassData();
            // On failure the error is shown, but the list is reloaded either way; the loader stays
            // visible until GetPassData finishes its own load.
            if (!isSuccess)
            {
                Device.BeginInvokeOnMainThread(() =>
                {                    
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                });
            }
            GetPassData();
        }

        void ToggleEditMode()
        {
            // Must be called after isEditing changes: edit mode shows Done and a cancel label,
            // view mode shows the cancel image and the back icon.
            HeaderBar.RightButtonType = isEditing ? HeaderButtonEnum.DoneLbl : HeaderButtonEnum.CancelImg;
            HeaderBar.LeftButtonType = isEditing ? HeaderButtonEnum.EditLblCancel : HeaderButtonEnum.BackIcon;
        }        
        #endregion

        #region "Header Bar Events"
        async void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            if (isEditing)
            {
                // Cancelling switches the model out of edit mode without calling UpdatePassData.
                isEditing = false;
                ToggleEditMode();
                lvModel.ToggleEdit(isEditing);
            }
            else
            {
                // Pops only when the navigation stack holds more than two pages.
                if (Navigation.NavigationStack.Count > 2)
                {
                    await Navigation.PopAsync();
                }
            }
        }

        void HeaderBar_OnRightBtnTapped(object sender, EventArgs e)
        {
            // The first tap enters edit mode; the next tap, on Done, leaves it and saves.
            isEditing = !isEditing;
            ToggleEditMode();

            if (!isEditing)
            {
                UpdatePassData();
            }
            else
            {
                lvModel.ToggleEdit(isEditing);             
            }
        }
        #endregion

        #region "Button Events"
        void BtnSelectContact_Clicked(object sender, EventArgs e)
        {
            sPermissionStatus permission = CommonService.GetAppPermission(AppPermission.Contact);
            if (permission != sPermissionStatus.Granted)
            {
                // Setting the flag before the request means an OnAppearing raised as the
                // permission prompt closes does not reload the list.
                isSelectingContact = true;
                CommonService.RequestAppPermission(AppPermission.Contact, isAllowed =>
                {
                    if (isAllowed)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            CustomImageButton btn = (CustomImageButton)sender;
                            ManagePassListData data = (ManagePassListData)btn.CommandParameter;

                            if (data != null)
                            {                               
                                sData = data;
                                isSelectingContact = true;
                                Navigation.PushAsync(new SelectContactPage(OnContactSelected));
                            }
                        });
                    }
                    else
                    {
                        // The flag is cleared only after 500 ms, so an OnAppearing that runs
                        // within that window still skips the reload.
                        Task.Delay(500).ContinueWith(task =>
                        {
                            isSelectingContact = false;
                        });                      
                    }
                });
            }
            else
            {
                CustomImageButton btn = (CustomImageButton)sender;
                ManagePassListData data = (ManagePassListData)btn.CommandParameter;

                if (data != null)
                {                    
                    sData = data;
                    isSelectingContact = true;
                    Navigation.PushAsync(new SelectContactPage(OnContactSelected));
                }
            }           
        }

        private void OnContactSelected(string displayName, string phoneNo)
        {
            // Keeps digits only. For example, "012-345 6789" becomes "0123456789", which starts
            // with "01", so it is stored as "123456789" with key "+60".
            string purePhone = new string(phoneNo.Where(c => char.IsNumber(c)).ToArray());
            if (purePhone.StartsWith("01"))
            {
                purePhone = purePhone.Substring(1);
                sData.CountryKey = "+60";
            }
            else
            {
                // Uses the first list entry whose key, minus its leading character, prefixes the
                // number. A key of "+65" matches "6591234567", leaving "91234567". If nothing
                // matches, CountryKey keeps its old value and the number stays whole.
                foreach (Item code in CommonService.countryData.CountryPhoneList)
                {
                    string purecode = code.itemKey.Substring(1);
                    if (purePhone.StartsWith(purecode))
                    {
                        purePhone = CommonService.ReplaceFirst(purePhone, purecode, "");
                        sData.CountryKey = code.itemKey;                        
                        break;
                    }
                }
            }

            sData.DisplayName = displayName;
            sData.PhoneNum = purePhone;
        }

        void BtnRemove_Clicked(object sender, EventArgs e)
        {
            CustomImageButton btn = (CustomImageButton)sender;
            ManagePassListData data = (ManagePassListData)btn.CommandParameter;

            // Only the phone number is cleared; DisplayName and CountryKey keep their values.
            data.PhoneNum = "";
        }
        #endregion
    }
}
