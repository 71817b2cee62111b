/*
 * Runs the login screen, which has three layouts chosen from stored settings. The default layout
 * has phone and password entries. The password layout is used when an account is stored but its
 * password is not. The profile layout is used when both are stored, so the user can log in with
 * one tap. The constructor loads the phone country list and wires the controls, and OnAppearing
 * clears the entries each time the page shows. A successful login replaces the app's root with the
 * parking detail or the main tabs. The options popup removes the stored password or the whole
 * account, and a hidden tap area toggles SettingInfo.isLive.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginPage : ContentPage
	{
		/// <summary>
		/// True only in the password layout; ValidationCredentials and BtnOption_Clicked read it to
		/// decide which fields are required and which options are offered.
		/// </summary>
		bool isPasswordMode = false;
		/// <summary>
		/// LastTap and NumberOfTaps hold the Android backdoor tap sequence between calls to
		/// Backdoor_Tapped.
		/// </summary>
		DateTime? LastTap;
		int NumberOfTaps = 0;

		/// <summary>
		/// iOS gives this count to the tap gesture itself; Android counts taps by hand and toggles
		/// on the tap that arrives when NumberOfTaps is already 5, which is also the sixth tap.
		/// </summary>
		const int NumberOfTapsRequired = 6;
		/// <summary>
		/// Largest gap allowed between two Android backdoor taps before the count restarts.
		/// </summary>
		const int ToleranceInMs = 600;

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Clears typed text whenever the page reappears, for example after popping back from
			// ForgotPassword.
			ResetField();
		}

		public LoginPage()
		{
			InitializeComponent();
			// InitLoader must run first because InitCountryPicker sets GridMain.IsLoading.
			GridMain.InitLoader();
			// setupControl is async void and awaits the country list before attaching handlers, so
			// the constructor returns and setupUI runs before the buttons and entries respond.
			setupControl();
			setupUI();
		}

		private void setupUI()
		{
			if(SettingInfo.DoCredentialsExist())
			{
				if (String.IsNullOrEmpty(SettingInfo.Password))
				{
					setPasswordView();
				}
				else
				{
					setProfileView();
				}
				
			}
			else
			{
				setDefaultView();
			}
		}

		private void setDefaultView()
		{
			HeaderImageStack.IsVisible = true;
			EntryPasswordStack.IsVisible = true;
			EntryUsernameStack.IsVisible = true;
			ProfileOptionStack.IsVisible = false;
			EntryPasswordStack.Text = null;
			StackBtnForgotPassword.IsVisible = true;
			BtnOption.IsVisible = false;
			// Stays disabled until ValidationCredentials sees both phone and password filled.
			BtnLogin.IsSetDisabled = true;
			isPasswordMode = false;
		}

		private void setProfileView()
		{
			HeaderImageStack.IsVisible = false;
			EntryPasswordStack.IsVisible = false;
			EntryUsernameStack.IsVisible = false;
			ProfileOptionStack.IsVisible = true;
			StackBtnForgotPassword.IsVisible = false;
			BtnOption.IsVisible = true;

			SetupProfilePhoto();

			// Enabled at once because login uses the stored username and password.
			BtnLogin.IsSetDisabled = false;
			isPasswordMode = false;
		}

		private void setPasswordView()
		{
			HeaderImageStack.IsVisible = false;
			EntryPasswordStack.IsVisible = true;
			EntryUsernameStack.IsVisible = false;
			ProfileOptionStack.IsVisible = true;
			BtnOption.IsVisible = true;
			StackBtnForgotPassword.IsVisible = true;

			SetupProfilePhoto();

			BtnLogin.IsSetDisabled = true;
			isPasswordMode = true;
		}

		private async void SetupProfilePhoto()
		{
			//setup alias if exist
			string fN = String.IsNullOrEmpty(SettingInfo.FirstName) ?  "" : SettingInfo.FirstName.Substring(0, 1);
			// Builds initials from the first letter of each name; "Sam" and "Green" give "SG", and
			// an empty name adds nothing.
			string lN = String.IsNullOrEmpty(SettingInfo.LastName) ?  "" : SettingInfo.LastName.Substring(0, 1);
			lblAlias.Text = fN + lN;
			lblUserFullName.Text = SettingInfo.UserFullName;
			// The "+" is only for display; BtnLogin_Clicked drops the first character of the typed
			// number instead.
			lblUserPhoneNum.Text = "+" + SettingInfo.UserName;

			//setup image
			string file = CommonService.systemInfo.GetFileLocation(SettingInfo.ProfilePhoto, "", false, Constants.PROFILE_IMG);
			// Uses the locally cached photo first, downloads it when only its name is stored, and
			// otherwise shows the initials.
			if (!String.IsNullOrEmpty(file))
			{
				ProfileImg.Source = ImageSource.FromFile(file);
				ProfileImg.IsVisible = true;
				lblAlias.IsVisible = false;
			}
			else if (!String.IsNullOrEmpty(SettingInfo.ProfilePhoto))
			{
				string filePath = await CommonService.DownloadProfileImage(SettingInfo.ProfilePhoto);
				if (!String.IsNullOrEmpty(filePath))
				{
					// The UI update after the download is posted to the main thread.
					Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
					{
						ProfileImg.Source = ImageSource.FromFile(filePath);
						ProfileImg.IsVisible = true;
						lblAlias.IsVisible = false;
					});
				}
			}
			else
			{
				lblAlias.IsVisible = true;
				ProfileImg.IsVisible = false;
			}
		}

		private async void setupControl()
		{
			//setup country picker
			await InitCountryPicker();
			
			BtnOption.Clicked += BtnOption_Clicked;
			//setup Button
			BtnLogin.Clicked += BtnLogin_Clicked;

			// Next on the phone entry moves focus to the password, and Done on the password
			// submits through BtnLogin_Clicked.
			EntryUsernameStack.lblPickerContent.HorizontalTextAlignment = TextAlignment.End;
			EntryUsernameStack.EntryContent.Focused += Entry_Focused;
			EntryUsernameStack.EntryContent.Unfocused += Entry_Unfocused;
			EntryUsernameStack.EntryContent.TextChanged += ValidationCredentials;
			EntryUsernameStack.EntryContent.Completed += EntryUsername_Completed;
			EntryUsernameStack.EntryContent.ReturnType = ReturnType.Next;

			//setup entry
			EntryPasswordStack.EntryText.Focused += Entry_Focused;
			EntryPasswordStack.EntryText.Unfocused += Entry_Unfocused;
			EntryPasswordStack.EntryText.TextChanged += ValidationCredentials;
			EntryPasswordStack.EntryText.Completed += EntryText_Completed;
			EntryPasswordStack.EntryText.ReturnType = ReturnType.Done;

			ForgotPasswordTapped.Tapped += BtnForgotPassword_Clicked;
			
			// On Android the tap recognizer fires on every tap and Backdoor_Tapped does the
			// counting.
			if (CommonService.IsIOS)
			{
				BtnBackDoorTap.NumberOfTapsRequired = NumberOfTapsRequired;
			}

			ImgLoginbg.IsVisible = false;
		}

		private async Task InitCountryPicker()
		{
			CountryListObj countryData;

			// The loader is shown only when no country data is cached yet.
			if(CommonService.countryData == null)
			{
				GridMain.IsLoading = true;

				countryData = await CommonService.GetCountryObj();

				GridMain.IsLoading = false;
			}
			else
			{
				countryData = await CommonService.GetCountryObj();
			}

			// countryData is captured here, so the picker gets its list and default country on the
			// main thread.
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				//setup list
				EntryUsernameStack.ItemSource = countryData.CountryPhoneList;
				EntryUsernameStack.SelectedItem = countryData.DefaultCountryPhone;
			});
		}

		private void EntryText_Completed(object sender, EventArgs e)
		{
			BtnLogin_Clicked(sender, e);
		}

		private void EntryUsername_Completed(object sender, EventArgs e)
		{
			EntryPasswordStack.EntryText.Focus();
		}

		private void BtnLogout_Clicked(object sender, EventArgs e)
		{
			setDefaultView();
		}

		private async void BtnForgotPassword_Clicked(object sender, EventArgs e)
		{
			// Pushes only when the stack holds exactly two pages, so a repeated tap does nothing
			// once ForgotPassword is on top.
			if (Navigation.NavigationStack.Count == 2)
			{
				await Navigation.PushAsync(new ForgotPassword());
			}
		}
		#region unfocused all field
		private void Entry_Unfocused(object sender, FocusEventArgs e)
		{
			// Restores the fill layout when an entry loses focus; Entry_Focused below pins the
			// content to the top.
			GridContainer.VerticalOptions = LayoutOptions.FillAndExpand;
		}

		private void Entry_Focused(object sender, FocusEventArgs e)
		{
			GridContainer.VerticalOptions = LayoutOptions.StartAndExpand;
		}
		#endregion

		private async void BtnLogin_Clicked(object sender, EventArgs e)
		{
			// Completed on the password entry and the profile image tap call this handler
			// directly, so this guard also drops them when the button ignores input.
			if (BtnLogin.InputTransparent)
				return;

			GridMain.IsLoading = true;

			// A stored account wins; otherwise the first character of FullText is dropped, so
			// "+15550100" becomes "15550100".
			string username = SettingInfo.DoCredentialsExist() ? SettingInfo.UserName : EntryUsernameStack.FullText.Substring(1);
			// A stored password is sent as stored; a typed one is hashed with MD5 first.
			string password = String.IsNullOrEmpty(SettingInfo.Password) ? CommonService.MD5Hash(EntryPasswordStack.Text) : SettingInfo.Password;

			bool isSuccessLogin = await TTAuthentication.Instance.LoginAuth(username, password);
			if(isSuccessLogin)
			{
				LanguageHelper.UpdateLanguage();

				// Active parking must be loaded before the main-thread block decides which root
				// page to show.
				await TransactionHelper.Instance.UpdateActiveParkingInfo();

				Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
					if (TransactionHelper.Instance.CurrentParkingDetail != null)
					{
						App.Instance.SetParkingDetailNavigationPage();
					}
					else
					{
						App.Instance.SetMainTabbedPage(true);
					}

					CommonService.systemInfo.UpdateUnlockWidget();
				});
			}
			else if(!CommonService.internetDialogIsShow)
			{
				ShowInvalidLoginAlert();
			}

			// Clears the loader after either outcome.
			GridMain.IsLoading = false;
		}

		private async void BtnOption_Clicked(object sender, EventArgs e)
		{
			// Opens the options only when no popup is already showing.
			if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 0)
			{
				if(!isPasswordMode)
				{
					List<Item> popupList = new List<Item>
					{
						new Item("0", ResourceLoader.Instance.GetString("remove_password")),
						new Item("1", ResourceLoader.Instance.GetString("remove_account_from_device")),
					};

					await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new ListViewPopup(popupList, doAction), true);
				}
				else
				{
					// In password mode no password is stored, so only account removal is offered.
					List<Item> popupList = new List<Item>
					{
						new Item("1", ResourceLoader.Instance.GetString("remove_account_from_device")),
					};

					await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new ListViewPopup(popupList, doAction), true);
				}

			}
		}

		private void doAction(Item itemSelected)
		{
			// Key "0" drops only the stored password and keeps the account, moving to the password
			// layout; any other key wipes the whole account and returns to the default layout.
			if(itemSelected.itemKey.Equals("0"))
			{
				SettingInfo.Password = null;
				SettingInfo.IsLoggedIn = false;
				SettingInfo.StoreCurrentSetting();
				
				setPasswordView();
			}
			else
			{
				SettingInfo.UserName = null;
				SettingInfo.Password = null;
				SettingInfo.IsLoggedIn = false;
				SettingInfo.ClearCurrentSetting();
				SettingInfo.ClearUserSettingsInProperty();

				lblUserFullName.Text = " ";
				lblUserPhoneNum.Text = " ";
				setDefaultView();
			}
		}
		#region validation credential
		private void ValidationCredentials(object sender, TextChangedEventArgs e)
		{
			// Password mode needs only the password; the default layout needs both phone and
			// password.
			bool isEnable = isPasswordMode ? !String.IsNullOrWhiteSpace(EntryPasswordStack.EntryText.Text) : !String.IsNullOrWhiteSpace(EntryUsernameStack.Text) && !String.IsNullOrWhiteSpace(EntryPasswordStack.EntryText.Text);
			BtnLogin.IsSetDisabled = !isEnable;
		}

		private void ShowInvalidLoginAlert()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				var dialogObj = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("login_failed"), ResourceLoader.Instance.GetString("invalid_user_msg"), true, true, TTAlertType.Alert);
				dialogObj.Show();
			});
		}
		#endregion
		private void Backdoor_Tapped(object sender, EventArgs e)
		{
			BackDoorHandler.OnUserTapBackdoor();

			if (CommonService.IsAndroid)
			{
				// A tap continues the count if it is the first one or comes within 600 ms of the
				// last. Taps 300 ms apart build the count 1 to 5, and the sixth tap toggles the
				// flag; an 800 ms gap restarts the count at 1.
				if (LastTap == null || (DateTime.Now - LastTap.Value).TotalMilliseconds < ToleranceInMs)
				{
					if (NumberOfTaps == 5)
					{
						//toggle live
						SettingInfo.isLive = !SettingInfo.isLive;
						// Green marks live mode and red marks the other mode.
						BackdoorBox.BackgroundColor = SettingInfo.isLive ? Color.Green : Color.Red;
						NumberOfTaps = 0;
						LastTap = null;//Reset last tap to null to make sure user didn't continue adding from last count
					}
					else
					{
						NumberOfTaps++;
						LastTap = DateTime.Now;
					}
				}
				else
				{
					NumberOfTaps = 1;
					LastTap = DateTime.Now;
				}

			}
			else if (CommonService.IsIOS)
			{
				//toggle live
				SettingInfo.isLive = !SettingInfo.isLive;
				BackdoorBox.BackgroundColor = SettingInfo.isLive ? Color.Green : Color.Red;
			}
		}

		private void ResetField()
		{
			EntryUsernameStack.Text = null;
			EntryPasswordStack.Text = null;
			EntryPasswordStack.IsEntryFocused = false;
		}

		private async void BtnBack_Clicked(object sender, EventArgs e)
		{
			await Navigation.PopAsync();
		}

		private void BtnImgUser_Tapped(object sender, EventArgs e)
		{
			// Tapping the profile image logs in through the same handler and guard as the button.
			BtnLogin_Clicked(BtnLogin, EventArgs.Empty);
		}
	}
}
