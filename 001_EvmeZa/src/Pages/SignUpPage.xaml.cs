/*
 * Runs the sign-up phone check: it sends the number for a one-time code, shows a PIN entry, checks
 * the typed PIN against the returned verifier, then opens the detail page with the verifier token
 * and the full number. Setup loads the country list and wires the events. It then restores a
 * request saved in Preferences if that request is under five minutes old, restarting the countdown
 * with the seconds left. The fields isOTPRequestStillValid, btnOTPModel, Verifier and
 * contactNumRequestOTP link the send, countdown, edit and verify paths. A "TimerStopped" message
 * clears the validity flag, and in non-live builds the verifier is also saved and its PIN shown.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Newtonsoft.Json;
using EvmeZa.Constant;
using EvmeZa.SystemService;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.Model;
using System.Globalization;

namespace EvmeZa.Pages
{
	public partial class SignUpPage : ContentPage
	{
		CountryListObj countryData;
		VerificationReturnObj Verifier;

		BtnOTPModel btnOTPModel;

		bool _isLoading;

		double remainPeriod;
		bool isOTPRequestStillValid;

		/// <summary>
		/// Names take the form "Country (+code)"; the dial code is cut from the last
		/// space-separated word, so a restored name must keep that form.
		/// </summary>
		string countryRequestOTP = "Malaysia (+60)";
		string contactNumRequestOTP;

		public bool IsLoading
		{
			get { return _isLoading; }
			private set
			{
				_isLoading = value;
				OnPropertyChanged("IsLoading");
			}
		}

		public SignUpPage()
		{
			InitializeComponent();

			setupControl();
			
		}

		/// <summary>
		/// Stops a running countdown, then returns IsLoading, so the back press is swallowed only
		/// while loading is in progress.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			if(btnOTPModel != null && btnOTPModel.IsOTPSent)
			{
				btnOTPModel.StopTimer();
			}

			return IsLoading;
		}

		/// <summary>
		/// Order matters here: SetCountryData must finish before the phone-entry handlers and
		/// SetupOTPBtn run, because they read countryData.min, max and CountryList.
		/// </summary>
		private async void setupControl()
		{
			IsLoading = true;

			BtnBack.Clicked += BtnBack_Clicked;
			BtnSignUp.Clicked += BtnSignUp_Clicked;

			StackSelectCountry.OnItemSelected += StackSelectCountry_OnItemSelected;

			await SetCountryData();

			StackPhoneEntry.EntryContent.TextChanged += EntryContent_TextChanged;
			StackPhoneEntry.EntryContent.Focused += EntryContent_Focused;
			StackPhoneEntry.EntryContent.Unfocused += EntryContent_Unfocused;

			StackPinEntry.PinCompleted += StackPinEntry_PinCompleted;

			string prefCountrySelected = Preferences.Get("SIGNUP_COUNTRY_SELECTED","");
			string prefContactNum = Preferences.Get("SIGNUP_CONTACT_NO_INPUT","");
			if (prefContactNum != "" && prefCountrySelected != "")
			{
				DateTime prefDateTime = Preferences.Get("SIGNUP_OTP_REQUESTED_DATE_TIME", DateTime.UtcNow);
				TimeSpan currentSpanTime = DateTime.UtcNow - prefDateTime;
				
				// A span over five minutes, or a non-positive one such as a saved time later than
				// now, drops the stored request and builds a fresh button.
				if (currentSpanTime.TotalMinutes > 5d || currentSpanTime.TotalSeconds <= 0)
				{
					ResetOTPConstants();

					SetupOTPBtn();
				}
				else
				{
					isOTPRequestStillValid = true;
					countryRequestOTP = prefCountrySelected;
					contactNumRequestOTP = prefContactNum;
					// Example: a request made 120 seconds ago gives remainPeriod 180, so the
					// countdown resumes at 180 seconds rather than 300.
					remainPeriod = 300d - currentSpanTime.TotalSeconds;

					if (!SettingInfo.isLive)
					{
						string Prefer_Verfier = Preferences.Get("SIT_SIGN_UP_VERIFIER_PIN", string.Empty);

						if (!string.IsNullOrEmpty(Prefer_Verfier))
						{
							var returnObj = JsonConvert.DeserializeObject<VerificationReturnObj>(Prefer_Verfier);
							StackPhoneEntry.ShowAlertText(returnObj.SecurePin);
						}
					}
					
					SetupOTPBtn(true);
				}
			}
			else
			{
				SetupOTPBtn();
			}

			SubscribeToTimerStopped();

			IsLoading = false;
		}

		private void SubscribeToTimerStopped()
		{
			// Once the countdown ends, the button re-enables on length alone, because the pending
			// request no longer blocks a new send.
			MessagingCenter.Subscribe<BtnOTPModel>(this, "TimerStopped", (sender) => {
				isOTPRequestStillValid = false;
				btnOTPModel.IsEnable = (!string.IsNullOrEmpty(StackPhoneEntry.Text) && StackPhoneEntry.Text.Length >= countryData.min && StackPhoneEntry.Text.Length <= countryData.max);
			});
		}

		private void ResetOTPConstants()
		{
			isOTPRequestStillValid = false;

			Preferences.Remove("SIGNUP_COUNTRY_SELECTED");
			Preferences.Remove("SIGNUP_CONTACT_NO_INPUT");
			Preferences.Remove("SIGNUP_OTP_REQUESTED_DATE_TIME");

			remainPeriod = 0;
		}

		protected override void OnDisappearing()
		{
			MessagingCenter.Unsubscribe<BtnOTPModel>(this, "TimerStopped");
			base.OnDisappearing();
		}

		void EntryContent_Unfocused(object sender, FocusEventArgs e)
		{
			GridContent.VerticalOptions = LayoutOptions.FillAndExpand;
			EntryContent_Completed();
		}

		void EntryContent_Focused(object sender, FocusEventArgs e)
		{
			GridContent.VerticalOptions = LayoutOptions.StartAndExpand;
		}

		void StackSelectCountry_OnItemSelected(object sender, EventItem e)
		{
			if(e.SelectedItem != null)
			{
				// Example: "Malaysia (+60)" gives the last word "(+60)", Substring(1) leaves
				// "+60)", and removing the final character leaves "+60".
				string countryHat = e.SelectedItem.name.Split(' ').Last().Substring(1);

				StackPhoneEntry.EntryHat = countryHat.Remove(countryHat.Length - 1, 1);
				countryRequestOTP = e.SelectedItem.name;
			}
			
		}

		void StackPinEntry_PinCompleted(object sender, EventArgs e)
		{
			VerifyPin();
		}

		async void VerifyPin()
		{
			// After the page is reopened in a non-live build, Verifier is empty, so it is rebuilt
			// from the JSON saved when the code was sent.
			if (!SettingInfo.isLive && Verifier == null)
			{
				string Prefer_Verfier = Preferences.Get("SIT_SIGN_UP_VERIFIER_PIN", string.Empty);

				if (!string.IsNullOrEmpty(Prefer_Verfier))
				{
					var returnObj = JsonConvert.DeserializeObject<VerificationReturnObj>(Prefer_Verfier);
					Verifier = returnObj;
				}
			}

			if (Verifier == null)
			{
				TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("verification_failed"), ResourceLoader.Instance.GetString("err_otp_expired"), TTAlertType.Alert);
				StackPinEntry.ResetPin();
				return;
			}

			// The expiry string is parsed with a fixed invariant-culture pattern and compared with
			// UtcNow by ticks, so it is read as a UTC time.
			var expiredDate = DateTime.ParseExact(Verifier.expiredDate, "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);

			if (DateTime.UtcNow > expiredDate)
			{
				TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("verification_failed"), ResourceLoader.Instance.GetString("err_otp_expired"), TTAlertType.Alert);
				StackPinEntry.ResetPin();
			}
			else
			{
				if (StackPinEntry.Pin.Equals(Verifier.SecurePin))
				{
					IsLoading = true;
					StackPinEntry.DisableField(true);

					BtnSendOTP.IsVisible = false;
					BtnSignUp.IsVisible = true;
					// On a match the sign-up handler is called directly, so navigation follows
					// without the user pressing the button.
					BtnSignUp_Clicked(BtnSignUp, EventArgs.Empty);

					IsLoading = false;
				}
				else
				{
					TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("verification_failed"), ResourceLoader.Instance.GetString("err_invalid_pin"), TTAlertType.Alert);

					StackPinEntry.ResetPin();
				}
			}
		}

		/// <summary>
		/// Each call makes a new BtnOTPModel. With isOTPRequestING it restarts the countdown from
		/// remainPeriod and, on the main thread, restores the saved country, dial code and number.
		/// </summary>
		void SetupOTPBtn(bool isOTPRequestING = false)
		{
			btnOTPModel = new BtnOTPModel(ResourceLoader.Instance.GetString("send_activation_code"), ResourceLoader.Instance.GetString("resend_activation_code"));

			if (isOTPRequestING)
			{
				btnOTPModel.StartTimer((int)remainPeriod, 1.0d, false);

				Device.BeginInvokeOnMainThread(() =>
				{
					foreach (var item in countryData.CountryList)
					{
						if (item.name == countryRequestOTP)
						{
							StackSelectCountry.SelectedItem = item;
						}
					}

					string countryHat = countryRequestOTP.Split(' ').Last().Substring(1);

					StackPhoneEntry.EntryHat = countryHat.Remove(countryHat.Length - 1, 1);
					StackPhoneEntry.EntryContent.Text = contactNumRequestOTP;
					StackPhoneEntry.UpdateContent();
				});

				btnOTPModel.IsOTPSent = true;
				StackPin.IsVisible = true;
			}

			// Binds the button to the model's "Transparent" and "LabelText" properties, so enabled
			// state and caption follow the model as the countdown runs.
			BtnSendOTP.SetBinding(ButtonBorder.IsSetDisabledProperty, "Transparent");
			BtnSendOTP.SetBinding(Button.TextProperty, "LabelText");
			BtnSendOTP.BindingContext = btnOTPModel;
			BtnSendOTP.Clicked += BtnSendOTP_Clicked;
		}

		void EntryContent_TextChanged(object sender, TextChangedEventArgs e)
		{
			// The button is enabled only when the length is within countryData.min..max inclusive
			// and no code is still pending. Example: with min 9 and max 10, an 8-digit number
			// stays disabled.
			btnOTPModel.IsEnable = (!string.IsNullOrEmpty(StackPhoneEntry.Text) && StackPhoneEntry.Text.Length >= countryData.min && StackPhoneEntry.Text.Length <= countryData.max) && !isOTPRequestStillValid;
		}

		void EntryContent_Completed()
		{
			// if the requested otp is still valid, we need compare the contacct
			// if user edited the contact and otp still valid, reset otp button and hide pin entry

			string prefContactNum = Preferences.Get("SIGNUP_CONTACT_NO_INPUT", "");

			// Editing the number while a code is still valid voids that code: the countdown is
			// reset, the PIN area is hidden, and the button depends on length again.
			if (prefContactNum != StackPhoneEntry.Text && isOTPRequestStillValid)
			{
				btnOTPModel.ResetTimer();
				btnOTPModel.IsEnable = (!string.IsNullOrEmpty(StackPhoneEntry.Text) && StackPhoneEntry.Text.Length >= countryData.min && StackPhoneEntry.Text.Length <= countryData.max);

				StackPin.IsVisible = false;
				StackPhoneEntry.HideAlertText();
			}
		}

		private void BtnSendOTP_Clicked(object sender, EventArgs e)
		{
			// Detaching the handler blocks repeated taps from sending duplicate requests;
			// GetOTPCode reattaches it at its end, whatever the response.
			BtnSendOTP.Clicked -= BtnSendOTP_Clicked;

			if (!SettingInfo.isLive)
			{
				Preferences.Remove("SIT_SIGN_UP_VERIFIER_PIN");
			}

			GetOTPCode();
		}

		async void BtnSignUp_Clicked(object sender, EventArgs e)
		{
			BtnSignUp.InputTransparent = true;

			// Clears the saved request so that coming back to this page does not restore an
			// already used code.
			ResetOTPConstants();

			// Verifier.tokenId is set only by a successful send or by restoring the non-live copy,
			// so this path follows a verified PIN.
			await Navigation.PushAsync(new SignUpDetailPage(Verifier.tokenId, StackPhoneEntry.FullText));
		}

		async void BtnBack_Clicked(object sender, EventArgs e)
		{
			BtnBack.InputTransparent = true;

			if(btnOTPModel.IsOTPSent)
			{
				btnOTPModel.StopTimer();
			}

			await Navigation.PopAsync();

			BtnBack.InputTransparent = false;
		}

		async Task SetCountryData()
		{
			countryData = await CommonService.GetCountryObj();

			Device.BeginInvokeOnMainThread(() =>
			{
				StackSelectCountry.ItemSource = countryData.CountryList;
				StackSelectCountry.SelectedItem = countryData.DefaultCountry;
			});
		}

		async void GetOTPCode()
		{
			IsLoading = true;

			// Drops the first character of FullText before the number is posted as phoneNo.
			string phone = StackPhoneEntry.FullText.Substring(1);

			Dictionary<string, string> postData = new Dictionary<string, string>{
				{"phoneNo", phone},
				{"appId",SettingInfo.appID.ToString()}
			};

			var response = await TTHttp.Instance.POST(TTHttpURL.urlPhoneVerification, postData, false);
			contactNumRequestOTP = StackPhoneEntry.EntryContent.Text;

			IsLoading = false;

			// Code 0 means a code was sent, and code 5 means the number is already registered. Any
			// other outcome shows an alert only while CommonService reports online.
			if (response.Code == 0 && response.IsSuccess)
			{
				btnOTPModel.IsOTPSent = true;
				isOTPRequestStillValid = true;

				Preferences.Set("SIGNUP_CONTACT_NO_INPUT", contactNumRequestOTP);
				Preferences.Set("SIGNUP_COUNTRY_SELECTED", countryRequestOTP);

				Verifier = JsonConvert.DeserializeObject<VerificationReturnObj>(response.JsonData.ToString());

				// Shows the verifier's SecureCode as a prefix beside the PIN entry, so the user
				// can match it to the received message.
				lblSecurePin.Text = Verifier.SecureCode + " - ";
				StackPin.IsVisible = true;

				// The 300-second countdown matches the five-minute window that setupControl uses
				// when it restores a saved request.
				btnOTPModel.StartTimer(300, 1.0d, true);

				if (!SettingInfo.isLive)
				{
					String JsonString = JsonConvert.SerializeObject(Verifier);
					Preferences.Set("SIT_SIGN_UP_VERIFIER_PIN", JsonString);

					StackPhoneEntry.ShowAlertText(Verifier.SecurePin);
				}
			}
			else if (response.Code == 5 && response.IsSuccess)
			{
				TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("verification_failed"), ResourceLoader.Instance.GetString("err_phoneno_used"), TTAlertType.Alert);
			}
            else if (CommonService.IsOnline)
			{
				TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("verification_failed"), ResourceLoader.Instance.GetString("err_otp_fail"), TTAlertType.Alert);
			}
            
			// Reattaching here re-enables sending after any outcome, including failures that show
			// no alert.
			BtnSendOTP.Clicked += BtnSendOTP_Clicked;
		}



	}
}
