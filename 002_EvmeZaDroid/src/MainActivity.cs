/*
 * Hosts the shared Forms UI and connects Android-only services to it. OnCreate initialises
 * Essentials, Forms, popups and maps before loading App, then installs the insets listener,
 * records any push payload from the launch intent and starts Firebase only when no push id is
 * stored yet. Because the activity is single-top, later notification taps arrive through
 * OnNewIntent. Shared code reaches the activity through the static getInstance to ask for
 * permissions, read the screen size in dp and the safe insets, and start file picks; pick results
 * come back through the static FilePicked and FilePickCancelled events. Permission requests keep
 * one pending permission and handler at a time, matched by request code when the result arrives.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using System;
using System.Threading.Tasks;
using System.Linq;
using Android;
using Android.Content;
using EvmeZa.SystemService;
using Firebase;
using global::Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Application = Xamarin.Forms.Application;
using Xamarin.Forms.PlatformConfiguration;
using Android.Gms.Maps;
using Android.Widget;
using static Android.Gms.Common.Apis.GoogleApiClient;
using Android.Gms.Common;
using EvmeZa.Droid.Renderer;
using EvmeZa.Model;
using Newtonsoft.Json;
using EvmeZa.Object;
using EvmeZa.Pages;
using Android.Gms.Common.Apis;
using EvmeZa.General;
using Xamarin.Essentials;
using Android.Net;
using AndroidX.Core.Content;
using Xamarin.Forms.GoogleMaps.Android;
using Java.IO;
using Android.Database;
using System.IO;

using Android.Runtime;
using static AndroidX.Core.View.ViewCompat;
using Android.Views;
using Java.Nio.FileNio.Attributes;
using Android.Util;
using AndroidX.Core.View;
using Android.Graphics.Drawables;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using AndroidX.Core.SplashScreen;

using Exception = System.Exception;

namespace EvmeZa.Droid
{
    [Activity(Label = "WelbeRix Parking", Icon = "@mipmap/ic_launcher", Theme = "@style/Theme.App.Starting", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity, IOnApplyWindowInsetsListener
    {
        /// <summary>
        /// Set in OnCreate, so getInstance returns null before the first OnCreate and otherwise the
        /// most recently created instance.
        /// </summary>
        private static MainActivity mainActivity;
        /// <summary>
        /// Holds the application context, not the activity; the file-pick code uses it for the temp
        /// file, the FileProvider URI and reading the picked data.
        /// </summary>
        public Context context;
        /// <summary>
        /// True only between RequestPermissions in AskPermission and the matching result, so
        /// results for other request codes do not reach the pending handler.
        /// </summary>
        private bool isAskingPermission;
        /// <summary>
        /// Chosen per request by AskPermission and reset to true after every handled result.
        /// </summary>
        private bool isShowPermissionDialog = true;
        private AppPermission CurrentAppPermission;
        /// <summary>
        /// Cleared after a grant or a plain denial. In the dialog paths it stays set until the
        /// dialog's button, close or disappearing callback runs.
        /// </summary>
        private Action<bool> CurrentHandler;

        #region File Picker
        /// <summary>
        /// Whoever starts an attachment pick must use this request code, or OnActivityResult
        /// ignores the result.
        /// </summary>
        public static readonly int ATTACHMENT_PICKED = 2;

        /// <summary>
        /// The sender is always null. Because the events are static, handlers stay attached across
        /// activity instances until they are removed.
        /// </summary>
        public static event EventHandler<FilePickerEventArgs> FilePicked;
        public static event EventHandler<EventArgs> FilePickCancelled;


        /// <summary>
        /// Written by prepareViewInset in dp, and it holds all four sides despite its name.
        /// </summary>
        private Thickness TopInset = new Thickness(0, 0, 0, 0);
        private Thickness BottomInset = new Thickness(0, 0, 0, 0);

        #endregion

        protected override void OnCreate(Bundle savedInstanceState)
        {




            // The AndroidX splash screen has to be installed before base.OnCreate.
            SplashScreen.InstallSplashScreen(this);

            base.OnCreate(savedInstanceState);

            context = global::Android.App.Application.Context;
            mainActivity = this;
            // Forms flags only take effect when set before Forms.Init.
            global::Xamarin.Forms.Forms.SetFlags("Disable_Accessibility_Experimental");



            // Essentials, Forms, popups and maps are all initialised before LoadApplication,
            // because the App's pages may use any of them as soon as they are created.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Rg.Plugins.Popup.Popup.Init(this);

            global::Xamarin.Forms.GoogleMaps.Android.PlatformConfig config = new Xamarin.Forms.GoogleMaps.Android.PlatformConfig
            {
                BitmapDescriptorFactory = new AccessNativeBitmapConfig()
            };

            global::Xamarin.FormsGoogleMaps.Init(this, savedInstanceState, config);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
            {
                // On API 28 and later content may draw into the short-edge cutout area, which
                // prepareViewInset then reports as a safe inset.
                Window.Attributes.LayoutInDisplayCutoutMode = LayoutInDisplayCutoutMode.ShortEdges;
            }
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);
            LoadApplication(new App());
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);
            // Runs after LoadApplication so the content view exists when its background is set and
            // the insets listener is attached.
            SetupUI();
            HandlePushNotification();
            SetupNotificationSetting();

            // With Pan, the window slides up over the soft keyboard instead of resizing the Forms
            // layout.
            Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);
        }

        /// <summary>
        /// Single-top launch mode sends a tap that arrives while this activity is on top here, not
        /// to a new instance. Unlike HandlePushNotification, this path also opens the notification
        /// page at once.
        /// </summary>
        protected override async void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            if (intent.Extras != null)
            {
                var bundle = intent.Extras;
                var isNotificationData = bundle.ContainsKey("NewPushNotification");

                // The payload is ignored unless stored credentials exist.
                if (isNotificationData && SettingInfo.DoCredentialsExist())
                {
                    try
                    {
                        var notificationData = JsonConvert.DeserializeObject<NotificationPushObjv2>(bundle.GetString("NewPushNotification"));
                        NotificationModel.Instance.LatestPushData = notificationData;

                        // If a notification page is already open, every popup is removed, not only
                        // that page, so the new page opens on a clear stack.
                        if (PopupNavigation.Instance.PopupStack.Any(page => page.GetType() == typeof(NotificationPage)))
                        {
                            await PopupNavigation.Instance.PopAllAsync();
                        }
                        NotificationModel.Instance.IsNotificationTapped = true;
                        NotificationPage.ShowNotificationPage();
                    }
                    catch (Exception ex)
                    {

                    }
                }
            }
        }

        #region File Picker Function
        /// <summary>
        /// Only ATTACHMENT_PICKED results are handled. A cancel raises FilePickCancelled, and any
        /// other result is read into bytes and raised through FilePicked.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == ATTACHMENT_PICKED)
            {
                if (resultCode == Result.Canceled)
                {
                    FilePickCancelled?.Invoke(null, System.EventArgs.Empty);
                    return;
                }
                try
                {


                    Java.IO.File file = DroidFilePicker.GetTempFile(context);
                    Android.Net.Uri uri;
                    // With no intent data, the temp file from DroidFilePicker.GetTempFile is read.
                    // On API 24 and later its URI comes from the FileProvider registered as
                    // package name plus ".fileprovider"; older versions use a plain file URI.
                    if (data is null)
                    {
                        if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                        {
                            uri = AndroidX.Core.Content.FileProvider.GetUriForFile(
                            context,
                            Xamarin.Essentials.AppInfo.PackageName + ".fileprovider",
                            file);


                        }
                        else
                        {
                            uri = Android.Net.Uri.FromFile(file);

                        }



                    }
                    else
                    {
                        uri = data.Data;
                    }


                    // This copied path is used only to take the file extension below. It is null
                    // for schemes other than content or file, or on failure.
                    var filePathDataAsProvidedbyDevice = GetFilePathFromUri(uri);

                    byte[] fileData = IOUtil.readFile(context, uri);
                    string fileName = IOUtil.GetFileName(context, uri);




                    // The extension is the text after the last dot of the copied path, falling
                    // back to the display name. For example "scan.v2.pdf" gives "pdf", while a
                    // name with no dot gives the whole name.
                    FilePicked?.Invoke(null, new FilePickerEventArgs(fileData, fileName, string.IsNullOrEmpty(filePathDataAsProvidedbyDevice) ? fileName.Split('.').Last() : filePathDataAsProvidedbyDevice.Split('.').Last(), fileData.Length));


                }
                catch (Java.Lang.Exception ex)
                {
                    if (SettingInfo.IsDebug)
                    {
                        System.Console.Write(ex);
                        AlertDialog.Builder dialog = new AlertDialog.Builder(this);
                        dialog.SetTitle("File Pick Lang Exception");
                        dialog.SetMessage(ex.Message + " \n " + ex.StackTrace);

                        Dialog alertDialog = dialog.Create();
                        alertDialog.Show();
                    }
                    FilePickCancelled?.Invoke(null, System.EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    if (SettingInfo.IsDebug)
                    {

                        System.Console.Write(ex);
                        AlertDialog.Builder dialog = new AlertDialog.Builder(this);
                        dialog.SetTitle("File Pick Exception");
                        dialog.SetMessage(ex.Message + " \n " + ex.StackTrace);

                        Dialog alertDialog = dialog.Create();
                        alertDialog.Show();
                    }
                    FilePickCancelled?.Invoke(null, System.EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// For content URIs, copies the data into the app's external Pictures directory under the
        /// provider's display name and returns the copy's absolute path, overwriting any file of
        /// that name. File URIs return their path, and other schemes or any failure return null.
        /// </summary>
        private string GetFilePathFromUri(Android.Net.Uri uri)
        {
            string filePath = null;
            if (uri == null)
            {
                return null;
            }

            try
            {
                if (uri.Scheme.Equals("content", StringComparison.OrdinalIgnoreCase))
                {
                    string fileName = GetFileName(uri);
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        // GetFileName strips any directory part, so a display name such as
                        // "a/b/c.pdf" becomes "c.pdf".
                        fileName = System.IO.Path.GetFileName(fileName);
                    }
                    if (!string.IsNullOrEmpty(fileName) && fileName != "." && fileName != "..")
                    {
                        using (Stream inputStream = ContentResolver.OpenInputStream(uri))
                        {
                            if (inputStream == null)
                            {
                                throw new System.IO.IOException("Unable to open input stream for URI");
                            }

                            Java.IO.File directory = Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
                            Java.IO.File file = new Java.IO.File(directory, fileName);
                            // The canonical path must lie directly under the directory plus a
                            // separator. Otherwise an IOException is thrown, and the catch below
                            // turns it into a null result.
                            if (!file.CanonicalPath.StartsWith(directory.CanonicalPath + Java.IO.File.Separator, StringComparison.Ordinal))
                            {
                                throw new System.IO.IOException("File name resolves outside the target directory");
                            }
                            using (FileOutputStream outputStream = new FileOutputStream(file))
                            {
                                // Copies in 4096-byte chunks until Read returns 0 at end of
                                // stream.
                                byte[] buffer = new byte[4096];
                                int bytesRead;
                                while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    outputStream.Write(buffer, 0, bytesRead);
                                }
                            }
                            filePath = file.AbsolutePath;
                        }
                    }
                }
                else if (uri.Scheme.Equals("file", StringComparison.OrdinalIgnoreCase))
                {
                    filePath = uri.Path;
                }
            }
            catch (Exception ex)
            {
                // The error is only logged; null is returned and the caller falls back to the
                // display name for the extension.
                Android.Util.Log.Error("GetFilePathFromUri", "Error processing URI: " + ex.Message);

            }

            return filePath;
        }

        /// <summary>
        /// Reads the OpenableColumns display name from the first row the provider returns. The
        /// result is null when there is no row or no such column.
        /// </summary>
        private string GetFileName(Android.Net.Uri uri)
        {
            string fileName = null;
            using (var cursor = ContentResolver.Query(uri, null, null, null, null))
            {
                if (cursor != null && cursor.MoveToFirst())
                {
                    var columnIndex = cursor.GetColumnIndex(Android.Provider.IOpenableColumns.DisplayName);
                    if (columnIndex >= 0)
                    {
                        fileName = cursor.GetString(columnIndex);
                    }
                }
            }
            return fileName;
        }


        #endregion

        public static MainActivity getInstance()
        {
            return mainActivity;
        }

        public override void OnBackPressed()
        {
            // The popup plugin handles back first when a popup is open; the base back action runs
            // only when none is.
            Rg.Plugins.Popup.Popup.SendBackPressed(() => base.OnBackPressed());
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnRestart()
        {
            base.OnRestart();
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Essentials gets every result first so its own permission requests complete, then the
            // pending request of this activity is checked.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            if (isAskingPermission && requestCode == (int)CurrentAppPermission)
            {
                HandlePermissionResult(grantResults);
            }
        }

        /// <summary>
        /// The request counts as granted only if no entry is Denied, so an empty grantResults array
        /// counts as granted. For example [Granted, Denied] gives false.
        /// </summary>
        private void HandlePermissionResult(Android.Content.PM.Permission[] grantResults)
        {
            isAskingPermission = false;

            bool result = true;

            foreach (var grant in grantResults)
            {
                if (grant == Android.Content.PM.Permission.Denied)
                    result = false;
            }

            if (result)
            {
                CurrentHandler?.Invoke(true);
                CurrentHandler = null;
            }
            else
            {
                // When a dialog is allowed and the status is not Restricted, the dialog offers to
                // ask again with the same handler or to give up with false. Otherwise an
                // information-only dialog reports false when it disappears.
                if (isShowPermissionDialog)
                {
                    if (!result && GetPermissionStatus(CurrentAppPermission) != sPermissionStatus.Restricted)
                    {
                        TTAlertBox_Dialog dialog = TTAlertBox_Dialog.GetPermissionDialog(CurrentAppPermission);
                        dialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("turnon"), TTAlertButtonType.normal, () =>
                        {
                            AskPermission(CurrentAppPermission, CurrentHandler);
                            dialog.Dismiss();
                        }));
                        dialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("later"), TTAlertButtonType.normal, () =>
                        {
                            CurrentHandler?.Invoke(false);
                            dialog.Dismiss();
                        }));

                        dialog.CloseHandler = new Action(() =>
                        {
                            CurrentHandler?.Invoke(false);
                        });

                        dialog.Show(false);
                    }
                    else
                    {
                        TTAlertBox_Dialog dialog = TTAlertBox_Dialog.GetPermissionDialog(CurrentAppPermission, false);
                        dialog.Disappearing += (s, e) =>
                        {
                            CurrentHandler?.Invoke(false);
                            CurrentHandler = null;
                        };

                        dialog.Show(false);
                    }
                }
                else
                {
                    CurrentHandler?.Invoke(false);
                    CurrentHandler = null;
                }
            }

            // Resets the default so the next request shows dialogs unless it opts out.
            isShowPermissionDialog = true;


        }

        /// <summary>
        /// Before API 23 permissions are granted at install, so the handler gets true at once. A
        /// Restricted status gives false at once, with an optional dialog. Otherwise the permission
        /// and handler become the single pending request, using the enum's int value as the request
        /// code.
        /// </summary>
        public void AskPermission(AppPermission permission, Action<bool> CompletionHandler, bool isShowDialog = true)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                CompletionHandler?.Invoke(true);
                return;
            }

            if (GetPermissionStatus(permission) == sPermissionStatus.Restricted)
            {
                CompletionHandler?.Invoke(false);
                if (isShowDialog)
                    TTAlertBox_Dialog.GetPermissionDialog(permission, false).Show(false);
                return;
            }
            else
            {
                CurrentHandler = CompletionHandler;
                CurrentAppPermission = permission;
                isShowPermissionDialog = isShowDialog;
                var listString = DroidPermission.GetManifestList(permission);

                if (listString.Length > 0)
                {
                    RequestPermissions(listString, (int)permission);
                    // Set only when a request was actually sent. A new AskPermission before the
                    // result arrives replaces the pending handler.
                    isAskingPermission = true;
                }
            }
        }

        public sPermissionStatus GetPermissionStatus(AppPermission type)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
                return sPermissionStatus.Authorized;

            var listString = DroidPermission.GetManifestList(type);
            return CheckAllPermission(listString);
        }

        /// <summary>
        /// The first denied permission decides the result: if the rationale should be shown (denied
        /// once, so it can be asked again) it is NotDetermined, otherwise Restricted, as every
        /// permission was asked at the first launch. All granted, or an empty list, gives Authorized.
        /// </summary>
        private sPermissionStatus CheckAllPermission(string[] permissionList)
        {
            foreach (var permission in permissionList)
            {
                var permissionStatus = CheckSelfPermission(permission);
                if (permissionStatus == Android.Content.PM.Permission.Denied)
                {
                    if (ShouldShowRequestPermissionRationale(permission))
                    {
                        return sPermissionStatus.NotDetermined;
                    }

                    return sPermissionStatus.Restricted;
                }
            }

            return sPermissionStatus.Authorized;
        }

        /// <summary>
        /// Uses request code 99. Its result reaches OnRequestPermissionsResult, which calls
        /// HandlePermissionResult only when a pending request with the same code is set.
        /// </summary>
        public void RequestPermission_FirstLaunch()
        {
            var listString = DroidPermission.GetAllPermission();

            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                RequestPermissions(listString, 99);

        }



        /// <summary>
        /// Converts pixels to dp. For example 1080 px at density 2.75 gives about 392.7; a density
        /// of 0 returns raw pixels.
        /// </summary>
        public float getScreenWidth()
        {
            if (Resources.DisplayMetrics.Density > 0)
            {
                return Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density;
            }
            return Resources.DisplayMetrics.WidthPixels;
        }

        public float getScreenHeight()
        {
            if (Resources.DisplayMetrics.Density > 0)
            {
                return Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density;
            }
            return Resources.DisplayMetrics.HeightPixels;
        }

        /// <summary>
        /// False returns TopInset, which prepareViewInset keeps current; true returns BottomInset.
        /// </summary>
        public Xamarin.Forms.Thickness getSafeInsets(bool isDisplayCutOut = false)
        {
            if (!isDisplayCutOut)
                return TopInset;

            return BottomInset;
        }

        /// <summary>
        /// Skipped once a push id is stored. Firebase is initialised on a background task only when
        /// Play Services check out.
        /// </summary>
        void SetupNotificationSetting()
        {
            if (!string.IsNullOrEmpty(SettingInfo.PushId))
                return;
            if (IsPlayServicesAvailable())
            {
                var options = new Firebase.FirebaseOptions.Builder()
                                      .SetApplicationId("YOUR_FIREBASE_APP_ID")
                                      .SetApiKey("YOUR_FIREBASE_API_KEY")
                                      .SetGcmSenderId("YOUR_GCM_SENDER_ID")
                                      .SetStorageBucket("YOUR_STORAGE_BUCKET")
                                      .Build();
                // Initialize the Firebase Cloud Messaging when first install

                Task.Run(() =>
                {
                    // background worker
                    try
                    {
                        FirebaseApp.InitializeApp(this, options);
                    }
                    catch (Exception ex)
                    {
                    }
                });
            }
        }

        /// <summary>
        /// The launch-intent counterpart of OnNewIntent: it only records the payload and the tapped
        /// flag, and the notification page is not opened here.
        /// </summary>
        private void HandlePushNotification()
        {
            if (this.Intent.Extras != null)
            {
                var bundle = this.Intent.Extras;
                var isNotificationData = bundle.ContainsKey("NewPushNotification");
                if (isNotificationData && SettingInfo.DoCredentialsExist())
                {
                    try
                    {
                        var notificationData = JsonConvert.DeserializeObject<NotificationPushObjv2>(bundle.GetString("NewPushNotification"));
                        NotificationModel.Instance.LatestPushData = notificationData;
                        NotificationModel.Instance.IsNotificationTapped = true;
                    }
                    catch (Exception ex) { }
                }
            }
        }

        /// <summary>
        /// On failure shows a dialog: resolvable errors show the Play Services error text, and
        /// otherwise the activity is finished. The method returns false in both cases.
        /// </summary>
        private bool IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle("Google Play Services");
                alert.SetPositiveButton("OK", (senderAlert, args) =>
                {
                    alert.Dispose();
                });

                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    alert.SetMessage(GoogleApiAvailability.Instance.GetErrorString(resultCode));
                else
                {
                    alert.SetMessage("This device is not supported to register FCM.");
                    Finish();
                }
                Dialog dialog = alert.Create();
                dialog.Show();
                return false;
            }
            else
            {
                global::Android.Widget.Toast.MakeText(this, "Successfully activated Push Notifications.", ToastLength.Short).Show();
                return true;
            }
        }

        /// <summary>
        /// True clears every visibility flag, which removes LightStatusBar so status bar icons are
        /// light. False sets LightStatusBar for dark icons.
        /// </summary>
        internal void UpdateStatusItemColor(bool isWhite)
        {
            if (isWhite)
                Window.DecorView.SystemUiVisibility = StatusBarVisibility.Visible;
            else
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LightStatusBar;
        }

        /// <summary>
        /// Routes decor-view insets through OnApplyWindowInsets below and gives the content view a
        /// white background.
        /// </summary>
        private void SetupUI()
        {
            SetOnApplyWindowInsetsListener(Window.DecorView, this);

            global::Android.Views.View mContentView = Window.DecorView.FindViewById(global::Android.Resource.Id.Content);

            if (mContentView != null)
                mContentView.SetBackgroundResource(global::Android.Resource.Color.White);
        }

        /// <summary>
        /// The returned insets are what child views receive. On API 29 and later the stable
        /// left/right and the system top inset are consumed and the bottom is left alone, while the
        /// original insets feed prepareViewInset. On older versions the system insets are replaced
        /// with stable left/right/bottom and a top of 0, and those values feed prepareViewInset.
        /// </summary>
        public WindowInsetsCompat OnApplyWindowInsets(Android.Views.View v, WindowInsetsCompat insets)
        {
            WindowInsetsCompat defaultInsets;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
            {


                defaultInsets = insets.Inset(insets.StableInsetLeft, insets.SystemWindowInsetTop, insets.StableInsetRight, 0);
                prepareViewInset(insets);
            }
            else
            {
                defaultInsets = insets.ReplaceSystemWindowInsets(insets.StableInsetLeft, 0, insets.StableInsetRight, insets.StableInsetBottom);
                prepareViewInset(defaultInsets);
            }

            return defaultInsets;
        }

        /// <summary>
        /// Stores safe insets in dp by dividing pixels by density, for example a 96 px cutout top
        /// at density 3 becomes 32. Cutout insets are used on API 28 and later when a cutout
        /// exists, otherwise stable insets. Below API 23 or with null insets the result is zero.
        /// </summary>
        private void prepareViewInset(WindowInsetsCompat insets)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.M || insets is null)
            {
                TopInset = new Thickness(0, 0, 0, 0);
                return;
            }

            // With a density of 0 the same insets are stored as raw pixels, which avoids dividing
            // by zero.
            if (Resources.DisplayMetrics.Density > 0)
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.P && !(insets.DisplayCutout is null))
                {
                    TopInset = new Thickness(insets.DisplayCutout.SafeInsetLeft / (double)Resources.DisplayMetrics.Density,
                        insets.DisplayCutout.SafeInsetTop / (double)Resources.DisplayMetrics.Density,
                        insets.DisplayCutout.SafeInsetRight / (double)Resources.DisplayMetrics.Density,
                        insets.DisplayCutout.SafeInsetBottom / (double)Resources.DisplayMetrics.Density);
                }
                else
                {
                    TopInset = new Thickness(insets.StableInsetLeft / (double)Resources.DisplayMetrics.Density,
                        insets.StableInsetTop / (double)Resources.DisplayMetrics.Density,
                        insets.StableInsetRight / (double)Resources.DisplayMetrics.Density,
                        insets.StableInsetBottom / (double)Resources.DisplayMetrics.Density);
                }
            }
            else
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.P && !(insets.DisplayCutout is null))
                {
                    TopInset = new Thickness(insets.DisplayCutout.SafeInsetLeft,
                        insets.DisplayCutout.SafeInsetTop,
                        insets.DisplayCutout.SafeInsetRight,
                        insets.DisplayCutout.SafeInsetBottom);
                }
                else
                {
                    TopInset = new Thickness(insets.StableInsetLeft,
                        insets.StableInsetTop,
                        insets.StableInsetRight,
                        insets.StableInsetBottom);
                }
            }
        }
    }
}
