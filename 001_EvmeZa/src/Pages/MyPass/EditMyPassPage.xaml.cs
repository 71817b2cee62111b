/*
 * Code-behind for a page that edits an existing pass: the constructor stores the given pass data
 * and starts an asynchronous setup that fills the phone and card entries and locks fields
 * according to the pass's permission flags. The card number entry rejects a leading zero both
 * while typing and when saving. The right header button opens a yes/no confirmation, and "yes"
 * runs UpdatePass, which checks the card number for duplicates and then submits. On success it
 * clears detail pages from the navigation stack, pops this page and broadcasts a completion
 * message.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using EvmeZa.Constant;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages.MyPass
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditMyPassPage : ContentPage
    {

        /// <summary>
        /// setupData reads passData flags, so the data must be assigned before it runs; because
        /// setupData is async void, the constructor returns before the controls are filled.
        /// </summary>
        public EditMyPassPage(MyPassData data)
        {
            InitializeComponent();

            GridMain.InitLoader();

            vm.passData = data;
            setupData();
        }

        public async void setupData()
        {
            // Every value read below comes from vm after this await, so the entries stay empty
            // until it completes.
            await vm.setupData();

            //Phone Country
            EntPhoneNo.ItemSource = vm.countryData.CountryPhoneList;
            EntPhoneNo.EntryContent.Text = vm.phoneNumber;
            EntPhoneNo.SelectedItem = vm.sCountry;
            EntPhoneNo.AlwaysShowEntry = true;

            //General Setting
            EntPassId.InputTransparent = true;
            EntPassId.EntryText.TextColor = ColorExt.EditorDefaultColor;
            EntPassName.InputTransparent = true;
            EntPassName.EntryText.TextColor = ColorExt.EditorDefaultColor;
            EntUserName.InputTransparent = true;
            EntUserName.EntryText.TextColor = ColorExt.EditorDefaultColor;
            // The card number is capped at 10 characters in both the locked and editable cases.
            EntCardNo.EntryText.MaxLength = 10;

            //Configurable button setting
            if (!vm.passData.isAllowUpdatePhoneNumber)
            {
                EntPhoneNo.InputTransparent = true;
                EntPhoneNo.EntryContent.TextColor = ColorExt.EditorDefaultColor;
                EntPhoneNo.lblPickerContent.TextColor = ColorExt.EditorDefaultColor;
            }

            // When updates are not allowed, the read-only displayCardNumber is shown and the car
            // plate section is hidden; otherwise the editable accessCardNumber gets a numeric
            // keyboard and the leading-zero check.
            if (!vm.passData.isAllowUpdateSeasonPassInfo)
            {
                EntCardNo.InputTransparent = true;
                EntCardNo.EntryText.TextColor = ColorExt.EditorDefaultColor;
                EntCardNo.EntryText.Text = vm.passData.displayCardNumber;
                StackAddCarPlate.IsVisible = false;
            }
            else
            {
                EntCardNo.EntryText.TextColor = ColorExt.black33;
                EntCardNo.EntryText.Keyboard = Keyboard.Numeric;
                EntCardNo.EntryText.Behaviors.Add(new NumericEntryBehavior());
                EntCardNo.EntryText.Text = vm.passData.accessCardNumber;
                // The handler is attached only in the editable branch, so locked card numbers are
                // never validated while typing.
                EntCardNo.EntryText.TextChanged += EntryText_TextChanged;
            }
        }

        void EntryText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // For example, "0123" shows the alert and "123" hides it; the alert does not block
            // saving by itself, since the right button repeats the check.
            if (e.NewTextValue.StartsWith("0"))
            {
                EntCardNo.ShowAlertText(ResourceLoader.Instance.GetString("msg_invalid_number"));
                return;
            }
            else
            {
                EntCardNo.HideAlertText();
            }
        }

        private async void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            // Pops only when this page type is on the stack, so a tap after leaving does nothing.
            if (Navigation.NavigationStack.Any(x=>x is EditMyPassPage))
            {
                await this.Navigation.PopAsync();
            }
        }

        private async void AddBtn_Clicked(object sender, EventArgs e)
        {
            // Prevents a double tap from pushing two car plate dialogs.
            if(!PopupNavigation.Instance.PopupStack.Any(x=>x is AddCarPlateDialog))
            {
                await PopupNavigation.Instance.PushAsync(new AddCarPlateDialog(OnCarPlateAdded, vm.vehicleList), true);
            }
        }

        private void OnCarPlateAdded(string carPlate)
        {
            vm.addPlateNo(carPlate);
        }

        private void HeaderBar_OnRightBtnTapped(object sender, EventArgs e)
        {
            // Same leading-zero rule as while typing; the save silently stops without showing the
            // confirmation.
            if ((EntCardNo.EntryText.Text ?? string.Empty).StartsWith("0"))
            {
                return; 
            }

            // Keeps repeated taps from stacking several confirmation dialogs.
            if (!PopupNavigation.Instance.PopupStack.Any(x=>x is TTAlertBox_Dialog))
            {
                TTAlertBox_Dialog dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("edit_my_pass"), ResourceLoader.Instance.GetString("msg_confirm_edit_pass"), true, true, TTAlertType.Question);
                dialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("yes"), TTAlertButtonType.Default, () =>
                {
                    dialog.Dismiss();
                    UpdatePass();
                }, null));
                dialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("no"), TTAlertButtonType.Default, () =>
                {
                    dialog.Dismiss();
                }, null));
                dialog.Show(false);
            }
        }

        private async void UpdatePass()
        {
			// The phone is sent only when the entry has text; if FullText is " +60123 " it is
			// trimmed and stripped of "+" to "60123", otherwise null is sent.
			var phoneNo = !string.IsNullOrEmpty(EntPhoneNo.EntryContent.Text) ? EntPhoneNo.FullText?.Trim().Replace("+", "") : null;
            var accessCardNo = (EntCardNo.EntryText.Text ?? string.Empty).Trim();

            var isAccessCardNoEmpty = await vm.CheckDuplicateCardNo(accessCardNo);

            // A false result means the card number is already in use, so the alert shows and no
            // update is sent.
            if (!isAccessCardNoEmpty)
            {
                EntCardNo.ShowAlertText(ResourceLoader.Instance.GetString("duplicate_access_card_no"));
                return;
            }

            var updateComplete = await vm.UpdatePass(phoneNo, accessCardNo);

            if (updateComplete)
            {
                // Removing every MyPassDetailPage before popping makes the pop land on the page
                // beneath them, not a stale detail page; PopAsync is not awaited, so the message
                // is sent immediately.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var myPassDetailPageList = this.Navigation.NavigationStack.Where(x => x is MyPassDetailPage).ToList();

                    foreach (var page in myPassDetailPageList)
                    {
                        this.Navigation.RemovePage(page);
                    }

                    this.Navigation.PopAsync();
                    MessagingCenter.Send<EditMyPassPage>(this, Constants.APP_UPDATE_MY_PASS_COMPLETE);
                });
            }
        }
    }
}
