/*
 * Shows the signed-in user's name, initials and profile photo above a list of vehicle rows bound
 * to a VehicleInfoPageModel, and sends edits back to the server. The header's right button
 * validates the model's edits, then PUTs the edited rows and deleted row IDs to the profile
 * endpoint, and closes the page on success. The left button and the hardware back button share one
 * exit path, which asks for confirmation when the model reports unsaved edits.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using EvmeZa.SystemService;
using EvmeZa.Constant;
using EvmeZa.Model.Profile;
using EvmeZa.Object;
using EvmeZa.General;

namespace EvmeZa.Pages
{
	public partial class VehicleInfoPage : ContentPage
    {
        public VehicleInfoPage()
        {
			InitializeComponent();
            // Init Custom Loader
            GridMain.InitLoader();
      		// SetupProfilePhoto is async void, so the constructor continues while a photo download
      		// may still be running.
      		SetupProfilePhoto();
			SetupControl();
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so SetupControl can bind to this
        /// model.
        /// </summary>
        VehicleInfoPageModel pageModel = new VehicleInfoPageModel();

		protected override void OnAppearing()
		{
			base.OnAppearing();
			if (App.IsOfflineMode)
			{
				Navigation.PopToRootAsync();
			}
		}

        protected override bool OnBackButtonPressed()
        {
            HeaderBar_OnLeftBtnTapped(null, EventArgs.Empty);
            // Returning true consumes the hardware back press, so leaving always goes through the
            // unsaved-edits check.
            return true;
        }

		private async void SetupProfilePhoto()
		{
			// Setup Default Image
			string alias1 = string.IsNullOrEmpty(SettingInfo.FirstName) ? "" : SettingInfo.FirstName.Substring(0, 1);
			// Initials are the first character of each name, so a first name starting with A and a
			// last name starting with L give "AL"; an empty name adds nothing.
			string alias2 = string.IsNullOrEmpty(SettingInfo.LastName) ? "" : SettingInfo.LastName.Substring(0, 1);
			lblAlias.Text = alias1 + alias2;
			lblName.Text = SettingInfo.UserFullName;

			// A locally stored copy is used first; the download runs only when no local file is
			// found but a photo name exists.
			string localImgPath = CommonService.systemInfo.GetFileLocation(SettingInfo.ProfilePhoto, "", false, Constants.PROFILE_IMG);

			if (!string.IsNullOrEmpty(localImgPath))
			{
				ProfileImg.Source = ImageSource.FromFile(localImgPath);
				lblAlias.IsVisible = false;
			}
			else if (!string.IsNullOrEmpty(SettingInfo.ProfilePhoto))
			{
				string strfilePath = await CommonService.DownloadProfileImage(SettingInfo.ProfilePhoto);

				if (!string.IsNullOrEmpty(strfilePath))
				{
					// After the await, the image is set on the main thread, and the initials are
					// hidden only when a file path came back.
					Device.BeginInvokeOnMainThread(
						() =>
						{
							ProfileImg.Source = ImageSource.FromFile(strfilePath);
							lblAlias.IsVisible = false;
						});
				}

			}
			else
			{
				ProfileImg.IsVisible = false;
				ProfileImg.IsVisible = false;
			}
		}

		private void SetupControl()
		{
			lvVehicleInfo.ItemTemplate = new VehicleDataTemplateSelector();
            lvVehicleInfo.ItemsSource = pageModel.VehicleData;
			lvVehicleInfo.BindingContext = pageModel;
		}

        private async void UpdateUserVehicle()
        {
            GridMain.IsLoading = true;

            // Edited rows and deleted row IDs travel together, wrapped once more in VehiclePOSTObj
            // before serializing.
            VehicleListPOSTObj vehicle = new VehicleListPOSTObj() { vehicleInfo = pageModel.EditedVehicleData, deletedVehicleIds = pageModel.DeletedRowID };
            string jSONString = CommonService.SerializeDict(vehicle);

            VehiclePOSTObj postObj = new VehiclePOSTObj() { vehicleInfo = vehicle };
            string jSONString2 = CommonService.SerializeDict(postObj);

			// Fire Update
			HttpResponseObj response = await TTHttp.Instance.PUT(TTHttpURL.urlUpdateProfile, true, jSONString2);

			// The loader is cleared before branching, so it stops on both success and failure.
			GridMain.IsLoading = false;

            // The request counts as done only when the HTTP call succeeded and the server returned
            // code 0.
            if (response.IsSuccess && response.Code == 0)
            {
				Device.BeginInvokeOnMainThread(() =>
				{
					Navigation.PopAsync();
				});
			}
            else
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
				});
			}
        }
    
        void HeaderBar_OnLeftBtnTapped(object sender, System.EventArgs e)
        {
			if (pageModel.isUserEdited())
			{
				TTAlertBox_Dialog ttAlert = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("cancel_edit"), ResourceLoader.Instance.GetString("msg_cancel_edit_vehicleinfo"), true, true, TTAlertType.Question);
				ttAlert.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("yes"), TTAlertButtonType.Default, () =>
				{
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        ttAlert.Dismiss();
						await Navigation.PopAsync();
						
					});					
				}));
				// "No" only closes the dialog and keeps the page with its edits.
				ttAlert.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("no"), TTAlertButtonType.Default, () =>
				{
					ttAlert.Dismiss();
				}));
				ttAlert.Show(false);
			}
            else
			{
				Navigation.PopAsync();
			}
        }

        void HeaderBar_OnRightBtnTapped(object sender, System.EventArgs e)
        {
			bool val = pageModel.ValidateEditedData();
			Console.WriteLine(val);

			// When validation fails, nothing is sent from here.
			if (val)
            {
                UpdateUserVehicle();
            }
        }
    }
}
