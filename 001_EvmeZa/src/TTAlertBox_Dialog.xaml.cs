/*
 * A popup alert dialog built on Rg.Plugins.Popup. The constructor fills the title, content and
 * optional icon and hooks the two button click handlers. Callers may then add up to two buttons, a
 * checkbox, a text field or a custom view before Show or ShowAsync, which choose the button layout
 * from the buttons added and push the page. A button click runs that button's actions and marks
 * the dialog as answered. On disappearing, the close handler runs only if no button was clicked,
 * then references are cleared and handlers unhooked.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using EvmeZa.Constant;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TTAlertBox_Dialog : PopupPage
    {
        /// <summary>
        /// Image sources swapped by the IsChecked setter to draw the checkbox state.
        /// </summary>
        string ImgChecked = ImageExt.Icon_Checkbox_Selected;
        string ImgUnchecked = ImageExt.Icon_Checkbox_Deselect;

        string titleText;
        string contentText;
        Action closeHandler;
        TTAlertButton leftButton;
        TTAlertButton rightButton;
        TTAlertType alertType;
        bool isDisplayIcon;
        /// <summary>
        /// Set by either button handler; OnDisappearing reads it to skip closeHandler when the
        /// dialog was closed through a button.
        /// </summary>
        bool isButtonClicked;
        bool isChecked;
        /// <summary>
        /// Kept so OnDisappearing can remove the inserted view from AlertContent.
        /// </summary>
        View CustomView;

        /// <summary>
        /// closeOnOutsideClick maps to the popup's background-tap closing. InitializeComponent must
        /// come before the Setup calls, because they use controls named in the XAML.
        /// </summary>
        public TTAlertBox_Dialog(string title, string content, bool isDisplayIcon = false, bool closeOnOutsideClick = true, TTAlertType type = TTAlertType.Alert)
        {
            titleText = title;
            contentText = content;
            this.isDisplayIcon = isDisplayIcon;
            this.alertType = type;
            this.CloseWhenBackgroundIsClicked = closeOnOutsideClick;

            InitializeComponent();
            SetupUI();
            SetupIcon();
            SetupControl();
        }

        /// <summary>
        /// When isDisplayIcon is false, or the type has no case here, the icon source is left
        /// unset.
        /// </summary>
        void SetupIcon()
        {
            if (isDisplayIcon)
            {
                switch (alertType)
                {
                    case TTAlertType.Alert:
                        AlertIcon.Source = ImageExt.Icon_Alert;
                        break;
                    case TTAlertType.Success:
                        AlertIcon.Source = ImageExt.Icon_Success;
                        break;
                    case TTAlertType.Question:
                        AlertIcon.Source = ImageExt.Icon_YesNo;
                        break;
                    case TTAlertType.SuccessV2:
                        AlertIcon.Source = ImageExt.Icon_Round_Check;
                        break;
                }
            }
        }

        /// <summary>
        /// Visibility here treats only null or empty as missing. SetupAlertBox later rechecks with
        /// a whitespace test, so a title of "  " is visible now but hidden once shown.
        /// </summary>
        void SetupUI()
        {
            lblAlertHeader.Text = titleText;
            lblAlertHeader.IsVisible = !string.IsNullOrEmpty(titleText);

            AlertIcon.IsVisible = isDisplayIcon;

            lblAlertContent.Text = contentText;
            lblAlertContent.IsVisible = !string.IsNullOrEmpty(contentText);
        }

        void SetupControl()
        {
            LeftAlertButton.Clicked += LeftOption_Clicked;
            RightAlertButton.Clicked += RightOption_Clicked;
        }

        /// <summary>
        /// Runs from Show and ShowAsync, after buttons are added. AddButton fills the left slot
        /// first, so any dialog with a right button also has a left one and lands in the final
        /// branch.
        /// </summary>
        void SetupAlertBox()
        {
            lblAlertHeader.IsVisible = !string.IsNullOrWhiteSpace(titleText);
            lblAlertContent.IsVisible = !string.IsNullOrWhiteSpace(contentText);

            if (leftButton == null && rightButton == null)
            {
                // NoButtonMode
                NoButtonMode();
            }
            else if (leftButton != null && rightButton == null)
            {
                // OneButtonMode
                OneButtonMode();
            }
            else
            {
                // TwoButtonMode
                TwoButtonMode();
            }
        }

        /// <summary>
        /// Spanning both columns lets the single button fill the row.
        /// </summary>
        void OneButtonMode()
        {
            Grid.SetColumnSpan(LeftAlertButton, 2);
            LeftAlertButton.IsVisible = true;
            RightAlertButton.IsVisible = false;
        }

        /// <summary>
        /// Resets the span to one column so the two buttons share the row.
        /// </summary>
        void TwoButtonMode()
        {
            Grid.SetColumnSpan(LeftAlertButton, 1);
            LeftAlertButton.IsVisible = true;
            RightAlertButton.IsVisible = true;
        }

        /// <summary>
        /// Hides the whole button row rather than the two buttons.
        /// </summary>
        void NoButtonMode()
        {
            GridAlertButton.IsVisible = false;
        }

        /// <summary>
        /// Does not dismiss by itself; the button's action must do that. The flag is set before the
        /// actions run, so a Dismiss inside them already sees it in OnDisappearing. Both delegates
        /// are called if set, the second with the text field's current content.
        /// </summary>
        void LeftOption_Clicked(object sender, EventArgs e)
        {
            isButtonClicked = true;

            leftButton.action?.Invoke();
            leftButton.actionWithString?.Invoke(EntryAlertContent.Text);
        }

        void RightOption_Clicked(object sender, EventArgs e)
        {
            isButtonClicked = true;

            rightButton.action?.Invoke();
            rightButton.actionWithString?.Invoke(EntryAlertContent.Text);
        }

        void CloseButton_Clicked(object sender, EventArgs e)
        {
            Dismiss();
        }

        /// <summary>
        /// Shows typed length against the limit, e.g. 5 characters with MaxLength 20 gives "5/20".
        /// </summary>
        void EntryAlertContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            lblWordCount.Text = $"{EntryAlertContent.Text.Length}/{EntryAlertContent.MaxLength}";
        }

        #region Public

        /// <summary>
        /// Fires when the popup is popped. A close without a button, such as the close icon or a
        /// background tap, runs closeHandler. Buttons are then unhooked from the handlers attached
        /// in SetupControl.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (isButtonClicked == false)
            {
                closeHandler?.Invoke();
            }

            if (CustomView != null)
            {
                AlertContent.Children.Remove(CustomView);
                CustomView = null;
            }

            closeHandler = null;
            leftButton = null;
            rightButton = null;

            LeftAlertButton.Clicked -= LeftOption_Clicked;
            RightAlertButton.Clicked -= RightOption_Clicked;
        }

        /// <summary>
        /// The setter keeps the checkbox image in step with the stored value.
        /// </summary>
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                imgCheckBox.Source = value ? ImgChecked : ImgUnchecked;
            }
        }

        public Action CloseHandler { set => closeHandler = value; }

        public bool IsShowCloseIcon { set => CloseButton.IsVisible = value; }

        /// <summary>
        /// Shows the checkbox row unchecked; each tap flips IsChecked, which also swaps the image.
        /// </summary>
        public void AddCheckBox(string descText)
        {
            StackAlertCheckBox.IsVisible = true;
            imgCheckBox.Source = ImgUnchecked;
            lblCheckBox.Text = descText;

            CheckBoxTapGesture.Tapped += (sender, e) =>
            {
                this.IsChecked = !this.IsChecked;
            };
        }

        /// <summary>
        /// The counter starts at "0/maxLength". The TextChanged handler is attached before Text is
        /// set, so an initial value updates it, e.g. "abc" with limit 10 shows "3/10".
        /// </summary>
        public void AddTextField(int maxLength, string placeHolderText = null, string value = null)
        {
            StackAlertEntry.IsVisible = true;
            EntryAlertContent.MaxLength = maxLength;
            lblWordCount.Text = $"0/{maxLength}";
            EntryAlertContent.TextChanged += EntryAlertContent_TextChanged;

            EntryAlertContent.Placeholder = placeHolderText;
            EntryAlertContent.Text = value;
        }

        /// <summary>
        /// The first call fills the left slot and the second the right; later calls are ignored.
        /// Types with no case here, such as Default, keep the background from the XAML.
        /// </summary>
        public void AddButton(TTAlertButton button)
        {
            if (leftButton == null)
            {
                leftButton = button;
                LeftAlertButton.Text = leftButton.text;

                switch (button.btnType)
                {
                    case TTAlertButtonType.Orange:
                        LeftAlertButton.BackgroundColor = ColorExt.AlertButton_Orange;
                        break;
                    case TTAlertButtonType.Gray:
                        LeftAlertButton.BackgroundColor = ColorExt.AlertButton_Gray;
                        break;
                    case TTAlertButtonType.Custom:
                        LeftAlertButton.BackgroundColor = button.customColor;
                        break;
                }
            }
            else if (rightButton == null)
            {
                rightButton = button;
                RightAlertButton.Text = rightButton.text;

                switch (button.btnType)
                {
                    case TTAlertButtonType.Orange:
                        RightAlertButton.BackgroundColor = ColorExt.AlertButton_Orange;
                        break;
                    case TTAlertButtonType.Gray:
                        RightAlertButton.BackgroundColor = ColorExt.AlertButton_Gray;
                        break;
                    case TTAlertButtonType.Custom:
                        RightAlertButton.BackgroundColor = button.customColor;
                        break;
                }
            }
        }

        /// <summary>
        /// The view goes in at index 3 of AlertContent's children, so that panel needs at least
        /// three children already.
        /// </summary>
        public void AddCustomView(View customView)
        {
            this.CustomView = customView;
            this.AlertContent.Children.Insert(3, CustomView);
        }
        #endregion

        /// <summary>
        /// Built on the main thread, with an icon and background-tap closing. Its single OK button
        /// dismisses the dialog.
        /// </summary>
        public static void ShowMsgDialog(string title, string content, TTAlertType type = TTAlertType.Alert)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                TTAlertBox_Dialog alert = new TTAlertBox_Dialog(title, content, true, true, type);
                alert.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("ok"), TTAlertButtonType.Default, () =>
                {
                    alert.Dismiss();
                }));
                alert.Show();
            });
        }

        /// <summary>
        /// Gets the permission dialog.
        /// </summary>
        /// <returns>The permission dialog.</returns>
        /// <param name="type">Type.</param>
        /// <param name="noButton">no button will be shown</param>
        public static TTAlertBox_Dialog GetPermissionDialog(AppPermission type, bool noButton = false)
        {
            // A permission with no case leaves title and description empty, and SetupAlertBox then
            // hides both labels.
            string t = "", d = "";
            switch (type)
            {
                case AppPermission.Storage:
                    t = ResourceLoader.Instance.GetString("storage");
                    d = ResourceLoader.Instance.GetString("aicb_storage_permission_desc");
                    break;
                case AppPermission.Camera:
                    t = ResourceLoader.Instance.GetString("camera");
                    d = ResourceLoader.Instance.GetString("aicb_camera_permission_desc");
                    break;
                case AppPermission.Bluetooth:
                    t = ResourceLoader.Instance.GetString("bluetooth");
                    d = ResourceLoader.Instance.GetString("aicb_bluetooth_permission_desc");
                    break;
                case AppPermission.Location:
                    t = ResourceLoader.Instance.GetString("location");
                    d = ResourceLoader.Instance.GetString("aicb_location_permission_desc");
                    break;
                case AppPermission.Contact:
                    t = ResourceLoader.Instance.GetString("contact");
                    d = ResourceLoader.Instance.GetString("aicb_contact_permission_desc");
                    break;
                default:
                    break;
            }

            // The close icon is hidden, so only the buttons or a background tap close the dialog.
            var permissionDialog = new TTAlertBox_Dialog(t, d, true, true);
            permissionDialog.IsShowCloseIcon = false;

            // Returned without buttons, so Show hides the button row.
            if (noButton)
                return permissionDialog;

            // Added first, so it takes the left slot; "later" takes the right.
            permissionDialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("settings"), TTAlertButtonType.Default, () =>
            {
                CommonService.systemInfo.openAppSettings();
                permissionDialog.Dismiss();
            }));
            permissionDialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("later"), TTAlertButtonType.Default, () =>
            {
                permissionDialog.Dismiss();
            }));

            return permissionDialog;
        }

        /// <summary>
        /// Pops the topmost popup without animation; async void, so callers cannot await it.
        /// </summary>
        public async void Dismiss()
        {
            await PopupNavigation.Instance.PopAsync(false);
        }

        /// <summary>
        /// Lays out the buttons, then pushes this page. As async void it cannot be awaited;
        /// ShowAsync does the same and returns a Task.
        /// </summary>
        public async void Show(bool isAnimated = false)
        {
            SetupAlertBox();
            await PopupNavigation.Instance.PushAsync(this, isAnimated);
        }

        public async Task ShowAsync(bool isAnimated = false)
        {
            SetupAlertBox();
            await PopupNavigation.Instance.PushAsync(this, isAnimated);
        }
    }
}
