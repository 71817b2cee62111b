/*
 * Shows the signed-in user's profile, grouped into personal info, account info, vehicles and
 * payment cards, and lets the user open the edit page for each group. OnAppearing sends the user
 * back to the root page in offline mode. Otherwise it fetches the profile through
 * UserProfileModel, reformats it with ProcessData into a display copy, and binds that copy to
 * pageModel. It also builds the vehicle list as a Grid in code and swaps it into VehicleInfoChild.
 * The edit handlers push a page only if one of that type is not already on the navigation stack,
 * and vehicle editing first asks the server for the current parking status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvmeZa.SystemService;
using System.Globalization;
using Rg.Plugins.Popup.Services;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        /// <summary>
        /// Holds the display-formatted copy built by ProcessData, with placeholders and local
        /// dates, not the raw model object.
        /// </summary>
        UserProfileReturnObj profileData;
        string localImagePath;
        /// <summary>
        /// While true, OnAppearing skips the profile and e-invoice reload.
        /// </summary>
        bool isSelectingProfileImg;

        public ProfilePage()
        {
            InitializeComponent();
            // Prepares GridMain's loading overlay, which GetProfileData later switches through
            // IsLoading.
            GridMain.InitLoader();
            SetupProfilePhoto();
            VehicleInvisible();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (App.IsOfflineMode)
            {
                // The pop is not awaited; the return keeps the page from starting any network
                // loads while offline.
                Navigation.PopToRootAsync();
                return;
            }

            if (!isSelectingProfileImg)
            {
                GetProfileData();
                // Takes the first two characters of SettingInfo.UserName, e.g. "60123..." gives
                // "60", which shows the e-invoice section and loads its data; any other prefix
                // hides the section.
                string prefixMobNoFirstTwoDigits = SettingInfo.UserName[0].ToString() + SettingInfo.UserName[1].ToString();
                if (prefixMobNoFirstTwoDigits != "60")
                {
                    pageModel.IsDisplayEInvoiceInfo = false;
                }
                else
                {
                    pageModel.IsDisplayEInvoiceInfo = true;
                    GetEInvoiceData();
                }
            }

        }

        /// <summary>
        /// Refreshes the shared parking state: Success stores the returned detail, NoRecordFound
        /// clears TransactionHelper and rebuilds the main tabbed page on the UI thread, and any
        /// other result code changes nothing.
        /// </summary>
        async void GetParkingStatus()
        {
            var result = await TransactionHelper.Instance.APIService.GetParkingStatus();

            if (result.Item2 == HttpResultCode.Success)
            {
                TransactionHelper.Instance.CurrentParkingDetail = result.Item1;
            }
            else if (result.Item2 == HttpResultCode.NoRecordFound)
            {
                TransactionHelper.Instance.Reset();
                Device.BeginInvokeOnMainThread(() =>
                {
                    App.Instance.SetMainTabbedPage(true);
                });
            }
        }

        /// <summary>
        /// Turns the loader on, awaits the model fetch, and on success binds the formatted profile,
        /// expands the personal and account sections and rebuilds vehicles, photo and cards; on
        /// failure it shows a "no results found" alert. The loader is turned off in both cases.
        /// </summary>
        async void GetProfileData()
        {
            GridMain.IsLoading = true;
            bool result = await Model.UserProfileModel.Instance.GetUserProfileData();

            if (result)
            {
                profileData = ProcessData(Model.UserProfileModel.Instance.userProfileObj);

                pageModel.UserProfileData = profileData;
                pageModel.IsExpandPersonalInfo = true;
                pageModel.IsExpandAccountInfo = true;

                // SetupVehicleData reads vehicleInfo from the model's raw userProfileObj, because
                // ProcessData does not copy vehicles into profileData.
                SetupVehicleData();
                SetupProfilePhoto();
                SetupPaymentCardData();
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("no_results_found"), TTAlertType.Alert);
                });

            }

            GridMain.IsLoading = false;
        }

        /// <summary>
        /// Rebuilds the vehicle section from scratch on each load. VehicleInfoChild keeps its first
        /// child, and index 1 holds the grid added by the previous call, which is removed before
        /// the new one is added.
        /// </summary>
        void SetupVehicleData()
        {
            List<UserVehicleInfo> vehicles = Model.UserProfileModel.Instance.userProfileObj.vehicleInfo;

            // With no vehicles, any old grid is removed, the empty-list label is shown and the
            // section collapses, so stale rows from an earlier load don't remain.
            if (vehicles.Count == 0)
            {
                if (VehicleInfoChild.Children.Count > 1) //Remove Vehicle List
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        VehicleInfoChild.Children.RemoveAt(1);
                    });
                }

                pageModel.IsDisplaylblVehicleEmpty = true;
                pageModel.IsExpandVehicleInfo = false;
                return;
            }


            pageModel.IsDisplaylblVehicleEmpty = false;
            pageModel.IsExpandVehicleInfo = true;


            string carPlateHeader = ResourceLoader.Instance.GetString("car_plate_number");
            string type = ResourceLoader.Instance.GetString("type");
            // Cuts the caption at its last space, only for measuring column width; the label
            // itself later shows the full caption. With no space, or a space only at index 0, the
            // whole caption is measured.
            int plateIndex = carPlateHeader.LastIndexOf(" ", StringComparison.Ordinal);
            if (plateIndex > 0)
            {
                carPlateHeader = carPlateHeader.Substring(0, plateIndex);
            }

            // Star widths grow with caption length: a header over 10 characters gets 5, 9 to 10
            // gets 4, otherwise 3. The type caption gets 3 over 7 characters, 2.5 for 5 to 7,
            // otherwise 2. E.g. a trimmed header "Car Plate" (9) gives 4 and "Type" (4) gives 2.
            double carPlateColWidth = carPlateHeader.Length > 10 ? 5 : carPlateHeader.Length > 8 ? 4 : 3;
            double typeColWidth = type.Length > 7 ? 3 : type.Length > 4 ? 2.5 : 2;

            // Four columns, used as caption and value for the plate, then caption and value for
            // the type; both value columns are 5 stars.
            Grid newVehicleGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition{Width = new GridLength(carPlateColWidth, GridUnitType.Star)},
                    new ColumnDefinition{Width = new GridLength(5, GridUnitType.Star)},
                    new ColumnDefinition{Width = new GridLength(typeColWidth, GridUnitType.Star)},
                    new ColumnDefinition{Width = new GridLength(5, GridUnitType.Star)},

                },
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 5
            };

            // Each vehicle takes three Auto rows: a description spanning all columns, the
            // caption/value row, and a spacer. The last vehicle's spacer row is added but left
            // empty, so it takes no height.
            for (int i = 0; i < vehicles.Count; i++)
            {
                newVehicleGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                newVehicleGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                newVehicleGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                var vehicle = vehicles[i];

                var lblDescription = new CustomLabel
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = ColorExt.textColor66,
                    FontSize = 13,
                    Text = string.IsNullOrEmpty(vehicle.description) ? "-" : vehicle.description,
                    LineBreakMode = LineBreakMode.WordWrap
                };

                // Despite its name, this label shows the vehicle's registration number, or "-"
                // when empty.
                var lblCarPlateNumberTitle = new CustomLabel
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = ColorExt.textColor66,
                    FontSize = 13,
                    Text = string.IsNullOrEmpty(vehicle.registrationNumber) ? "-" : vehicle.registrationNumber,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                var cellCarPlateNumberTitle = new StackLayout
                {
                    Padding = 0,
                    Margin = 0,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Children = {
                        lblCarPlateNumberTitle
                    }
                };

                // The stored type string is parsed with Convert.ToInt32 and mapped to display text
                // by Vehicles.GetVehicleType; an empty value shows "-" and is not parsed.
                var lblTypeTitle = new CustomLabel
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = ColorExt.textColor66,
                    FontSize = 13,
                    Text = string.IsNullOrEmpty(vehicle.type) ? "-" :
                        Vehicles.GetVehicleType(Convert.ToInt32(vehicle.type)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                var cellTypeTitle = new StackLayout
                {
                    Padding = 0,
                    Margin = 0,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Children = {
                        lblTypeTitle
                    }
                };

                // Shows the full, untrimmed car plate caption as the label text.
                var lblCarPlateNumberDesc = new CustomLabel
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = ColorExt.normalTextColor,
                    FontSize = 13,
                    Text = ResourceLoader.Instance.GetString("car_plate_number"),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                var cellCarPlateNumberDesc = new StackLayout
                {
                    Padding = 0,
                    Margin = 0,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Children = {
                        lblCarPlateNumberDesc
                    }
                };

                var lblTypeDesc = new CustomLabel
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = ColorExt.normalTextColor,
                    FontSize = 13,
                    Text = ResourceLoader.Instance.GetString("type"),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                var cellTypeDesc = new StackLayout
                {
                    Padding = 0,
                    Margin = 0,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Children = {
                        lblTypeDesc
                    }
                };

                // Row base for vehicle i, e.g. i = 1 uses row 3 for the description, row 4 for
                // captions and values and row 5 for the spacer.
                int gridRowsNo = i * 3;
                // The four-index overload takes left, right, top and bottom with exclusive ends,
                // so 0 to 4 spans all four columns of a single row.
                newVehicleGrid.Children.Add(lblDescription, 0, 4, gridRowsNo, gridRowsNo + 1);
                newVehicleGrid.Children.Add(cellCarPlateNumberDesc, 0, gridRowsNo + 1);
                newVehicleGrid.Children.Add(cellCarPlateNumberTitle, 1, gridRowsNo + 1);
                newVehicleGrid.Children.Add(cellTypeDesc, 2, gridRowsNo + 1);
                newVehicleGrid.Children.Add(cellTypeTitle, 3, gridRowsNo + 1);

                // A 14-unit BoxView separates consecutive vehicles; none is added after the last
                // one.
                if (i < vehicles.Count - 1) //Add BoxView
                {
                    newVehicleGrid.Children.Add(new BoxView
                    {
                        HeightRequest = 14
                    }, 0, 4, gridRowsNo + 2, gridRowsNo + 3);
                }
            }

            // The child swap runs on the main thread because this method continues after an await
            // in GetProfileData.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (VehicleInfoChild.Children.Count > 1) //Remove Vehicle List
                {
                    VehicleInfoChild.Children.RemoveAt(1);
                }

              
                VehicleInfoChild.Children.Add(newVehicleGrid);
            });
        }

        /// <summary>
        /// Builds a new display object and does not modify the model's data. It assumes a new
        /// UserProfileReturnObj already has personalInfo and accountInfo set, since it writes into
        /// them directly. Empty gender, dates and email become "-". Names, photo, username and
        /// password are copied unchanged.
        /// </summary>
        UserProfileReturnObj ProcessData(UserProfileReturnObj data)
        {
            UserProfileReturnObj profile = new UserProfileReturnObj();

            profile.personalInfo.firstName = data.personalInfo.firstName;
            profile.personalInfo.lastName = data.personalInfo.lastName;
            profile.personalInfo.photoFile = data.personalInfo.photoFile;
            profile.personalInfo.gender = string.IsNullOrEmpty(data.personalInfo.gender) ? "-" : CommonService.getGender(data.personalInfo.gender);
            if (!string.IsNullOrEmpty(data.personalInfo.dob))
            {
                // Parsed with the invariant culture, and Convert.ToDateTime throws FormatException
                // on unparseable text. ToLocalTime then treats a value of unspecified kind as UTC
                // before formatting with TTDateTime.getDateFormat(-1).
                DateTime dateOb = Convert.ToDateTime(data.personalInfo.dob, CultureInfo.InvariantCulture);
                profile.personalInfo.dob = dateOb.ToLocalTime().ToString(TTDateTime.getDateFormat(-1));
            }
            else
            {
                profile.personalInfo.dob = "-";
            }

            // Same parse, local-time and format steps as the date of birth, with "-" when empty.
            if (!string.IsNullOrEmpty(data.personalInfo.createdSince))
            {
                DateTime created = Convert.ToDateTime(data.personalInfo.createdSince, CultureInfo.InvariantCulture);
                profile.personalInfo.createdSince = created.ToLocalTime().ToString(TTDateTime.getDateFormat(-1));
            }
            else
            {
                profile.personalInfo.createdSince = "-";
            }

            profile.accountInfo.username = data.accountInfo.username;
            profile.accountInfo.password = data.accountInfo.password;
            profile.accountInfo.email = string.IsNullOrEmpty(data.accountInfo.email) ? "-" : data.accountInfo.email;

            return profile;
        }

        void PersonalInfo_ToggleVisible(object sender, EventArgs e)
        {
            // Flips based on the child's actual visibility rather than the stored flag, unlike the
            // vehicle and card toggles below.
            pageModel.IsExpandPersonalInfo = !PersonalInfoChild.IsVisible;
        }

        void PersonalInfo_Edit(object sender, EventArgs e)
        {

            var list = Navigation.NavigationStack;

            // Skips the push if a PersonalInfoPage is already on the stack, so repeated taps don't
            // open it twice; the push is not awaited.
            if (!list.Any(x => x is PersonalInfoPage))
            {
                Navigation.PushAsync(new PersonalInfoPage());
            }
        }

        void AccountInfo_ToggleVisible(object sender, EventArgs e)
        {
            pageModel.IsExpandAccountInfo = !AccountInfoChild.IsVisible;
        }

        void AccountInfo_Edit(object sender, EventArgs e)
        {
            var list = Navigation.NavigationStack;

            // Same stack check as for personal info, applied to AccountInfoPage.
            if (!list.Any(x => x is AccountInfoPage))
            {
                Navigation.PushAsync(new AccountInfoPage());
            }
        }

        private void VehicleInfo_ToggleVisible(object sender, EventArgs e)
        {
            pageModel.IsExpandVehicleInfo = !pageModel.IsExpandVehicleInfo;
        }

        async private void VehicleInfo_Edit(object sender, EventArgs e)
        {
            // The edit icon's visibility acts as the enable switch; while it is hidden, taps do
            // nothing.
            if (!imgEditVehicle.IsVisible)
                return;//to disable

            // Asks the server again instead of using cached state. Success means a parking record
            // exists, so the detail is stored and editing is blocked with an alert. NoRecordFound
            // opens VehicleInfoPage, and other result codes do nothing.
            var result = await TransactionHelper.Instance.APIService.GetParkingStatus();

            if (result.Item2 == HttpResultCode.Success)
            {
                TransactionHelper.Instance.CurrentParkingDetail = result.Item1;

                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("msg_err_edit_plat"), TTAlertType.Alert);
                return;
            }
            else if (result.Item2 == HttpResultCode.NoRecordFound)
            {
                if (!Navigation.NavigationStack.Any(x => x is VehicleInfoPage))
                {
                    Navigation.PushAsync(new VehicleInfoPage());
                }
            }
        }

        /// <summary>
        /// Flips the stored flag directly, like the vehicle toggle.
        /// </summary>
        void PaymentCardInfo_ToggleVisible(object sender, EventArgs e)
        {
            pageModel.IsExpandPaymentCardInfo = !pageModel.IsExpandPaymentCardInfo;
        }

        void PaymentCardInfo_Edit(object sender, EventArgs e)
        {
        }

    }
}
