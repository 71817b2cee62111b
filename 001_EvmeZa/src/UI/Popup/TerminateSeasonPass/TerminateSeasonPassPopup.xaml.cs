/*
 * Lets the user choose a reason for terminating one or more season passes and submits it. The
 * constructor stores the pass IDs and a callback. Tapping an option row checks its radio button,
 * and confirming maps that choice to rate ID 1, 2 or 3; the third choice requires typed text. A
 * failed model call closes the popup and shows an error alert, while a successful one closes it
 * and then runs the callback. On Android, leaving the reason entry toggles a padding element after
 * a short delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvmeZa.Constant;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.SystemService;

namespace EvmeZa.UI.Popup.TerminateSeasonPass
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TerminateSeasonPassPopup : PopupPage
    {
        private ManagePassModel lvModel = new ManagePassModel();
        private List<SeasonPassObj> SeasonPassRawList;
        private List<int> passesID;
        /// <summary>
        /// Callback from the caller, run only after a successful termination.
        /// </summary>
        Action CloseExistingPage;
        /// <summary>
        /// Stays true while a delayed toggle is pending, so unfocus events in that window start no
        /// second one.
        /// </summary>
        bool isPendingRelayout;

        public TerminateSeasonPassPopup(List<int> PassId, Action popToRoot)
        {
            passesID = PassId;
            CloseExistingPage = popToRoot;
            InitializeComponent();

            if (CommonService.IsAndroid)
            {
                EntDescription.Unfocused += EntDescription_Unfocused;
            }

        }

        void CloseButton_Clicked(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync(false);
        }

        void ButtonConfirm_Clicked(object sender, EventArgs e)
        {
            TerminateSelectedPass();
        }

        async void TerminateSelectedPass()
        {
            // If no radio button is checked, the request is still sent with ID 0 and an empty
            // reason.
            int TerminationRateID = 0;
            string TerminationReason = "";
            if (RadioButton1.IsChecked)
            {
                TerminationRateID = 1;
            }
            else if (RadioButton2.IsChecked)
            {
                TerminationRateID = 2;
            }
            else if (RadioButton3.IsChecked)
            {
                TerminationRateID = 3;
                // Whitespace-only text counts as empty: "  " shows the required-field label and
                // returns before any request.
                string Reason = EntDescription.Text?.Trim();
                if (string.IsNullOrEmpty(Reason))
                {
                    LblRequiredField.IsVisible = true;
                    return;
                }
                else
                {
                    TerminationReason = Reason;
                }
            }

            bool result = await lvModel.TerminateSelectedPass(passesID, TerminationRateID, TerminationReason);

            if (!result)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The pop runs only if some TerminateSeasonPassPopup is still on the stack.
                    if (PopupNavigation.Instance.PopupStack.Any(x => x is TerminateSeasonPassPopup))
                    {
                        await PopupNavigation.Instance.PopAsync(false);
                    }
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (PopupNavigation.Instance.PopupStack.Any(x => x is TerminateSeasonPassPopup))
                    {
                        await PopupNavigation.Instance.PopAsync(false);
                    }
                    // Runs after the pop has been awaited.
                    CloseExistingPage?.Invoke();
                });
            }
        }

        void Option_Tapped(object sender, EventArgs e)
        {
            if (sender == GridOption1)
            {
                RadioButton1.IsChecked = true;
            }
            else if (sender == GridOption2)
            {
                RadioButton2.IsChecked = true;
            }
            else if (sender == GridOption3)
            {
                RadioButton3.IsChecked = true;
                // Focusing the entry moves the user straight to the reason text the third option
                // requires.
                EntDescription.Focus();
            }
        }

        void EntDescription_Unfocused(object sender, FocusEventArgs e)
        {
            if (!isPendingRelayout)
            {
                isPendingRelayout = true;
                Task.Run(async () =>
                {
                    await Task.Delay(300);
                    // Checked after 300 ms so that refocusing the entry quickly skips the toggle;
                    // the flag is cleared either way.
                    if (!EntDescription.IsFocused)
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            paddingBox.IsVisible = !paddingBox.IsVisible;
                        });
                    isPendingRelayout = false;
                });


            }
        }

        void EntDescription_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The label hides once any non-whitespace text is typed, and only a failed confirm
            // shows it again.
            if (LblRequiredField.IsVisible)
            {
                string text = e.NewTextValue?.Trim();
                if (!string.IsNullOrEmpty(text))
                {
                    LblRequiredField.IsVisible = false;
                }
            }
        }
    }
}
