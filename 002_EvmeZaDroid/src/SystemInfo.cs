/*
 * Android implementation of ISystemInfo, registered through Xamarin.Forms Dependency. Most members
 * delegate to the MainActivity instance (screen size, permissions, status bar, activity launches)
 * or to the LocationServices singleton. File handling shares one folder rule: above API 28 the
 * app-specific external files directory, otherwise a fixed folder on shared external storage.
 * DownloadPDF and GetFileLocation return PDFs as FileProvider content URIs that openAttachment
 * opens, while other attachments go through the system DownloadManager into public Downloads.
 * PickFile requests storage and then camera permission before launching a picker, and waits for
 * one-shot static events on MainActivity.
 */
using System;
using System.Text;
using Java.Util;
using Android.Content.PM;
using System.Net;
using System.IO;
using Android.Views.InputMethods;
using System.Collections.Generic;
using Application = Android.App.Application;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using AndroidX.Core.Content;
using Android.Media;
using Android.Net;
using Xamarin.Essentials;
using EvmeZa.SystemService;
using EvmeZa;
using EvmeZa.Constant;
using Android.Graphics;
using File = Java.IO.File;
using Context = Android.Content.Context;
using Uri = Android.Net.Uri;
using Environment = Android.OS.Environment;
using Exception = System.Exception;
using static Android.Provider.DocumentsContract;
using EvmeZa.General;
using EvmeZa.Model;
using Android.Telephony;
using EvmeZa.Object;
using Xamarin.Forms.GoogleMaps.Logics.Android;
using Android.Locations;
using Android.Bluetooth;
using Android.App;
using Android.OS;
using Android.Content;
using Android.InputMethodServices;
using Android.Appwidget;
using Map = Xamarin.Forms.GoogleMaps.Map;

[assembly: Xamarin.Forms.Dependency(typeof(EvmeZa.Droid.SystemInfo))]
namespace EvmeZa.Droid
{
    class SystemInfo : ISystemInfo
    {
        /// <summary>
        /// Static, so it is shared by every instance. DownloadPDF sets it to the file just written
        /// and reads it within the same call to build the URI.
        /// </summary>
        private static Java.IO.File downloadedPDF;
        /// <summary>
        /// Static. GetFileLocation sets it to the existing file it found before building a content
        /// URI for a PDF.
        /// </summary>
        private static Java.IO.File parsedFile;


        /// <summary>
        /// Application context captured in the constructor. downloadFile uses it to reach
        /// DownloadManager, so downloads do not depend on any activity.
        /// </summary>
        private readonly Context _context;
        /// <summary>
        /// Counter behind GetRequestId, starting at 0.
        /// </summary>
        private int _requestId;


        #region Interface for app label and version

        /// <summary>
        /// Gets the current build number of the app running on the device
        /// </summary>
        public string VersionCode
        {
            get
            {
                var context = Application.Context;
                PackageInfo packageInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
                return packageInfo.VersionCode.ToString();
            }
        }
        /// <summary>
        /// Gets the current version number of the app running on the device
        /// </summary>
        public string Version
        {
            get
            {
                var context = Application.Context;
                PackageInfo packageInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
                return packageInfo.VersionName;
            }
        }

        #endregion

        public SystemInfo()
        {
            _context = Application.Context;
        }

        public float GetAppWidth()
        {
            return MainActivity.getInstance().getScreenWidth();
        }

        public float GetAppHeight()
        {
            return MainActivity.getInstance().getScreenHeight();
        }

        public void dismissKeyboard()
        {
            // GetSystemService returns a Java object, which is cast to InputMethodManager only at
            // the call below.
            var inputManager = Application.Context.GetSystemService(Context.InputMethodService);
            if (inputManager != null)
            {
                var activity = MainActivity.getInstance() as Android.App.Activity;
                if (activity != null)
                {
                    var v = activity.CurrentFocus;
                    // With no focused view the token is null.
                    var windowToken = (v == null) ? null : v.WindowToken;
                    // From API 28 (P) the window-token call is used; below it, the input-method
                    // call, both with the same token.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
                    {
                        ((InputMethodManager)inputManager).HideSoftInputFromWindow(windowToken, HideSoftInputFlags.None);
                    }
                    else
                    {
                        ((InputMethodManager)inputManager).HideSoftInputFromInputMethod(windowToken, HideSoftInputFlags.None);
                    }
                }
            }
        }
        public void CloseApp()
        {
            // Finish closes MainActivity; the process itself is not stopped here.
            MainActivity.getInstance().Finish();
        }

        public void UpdateUnlockWidget()
        {
            Context context = MainActivity.getInstance();
            var manager = AppWidgetManager.GetInstance(context);
            // Looks up placed widget instances by the provider's Java class name in this package.
            // The array is empty when none are placed.
            var widgetIds = manager.GetAppWidgetIds(new Android.Content.ComponentName(context.PackageName, Java.Lang.Class.FromType(typeof(UnlockWidgetProvider)).Name));
            // The update is broadcast only when at least one widget exists.
            if (widgetIds != null && widgetIds.Length > 0)
            {
                Intent serviceIntent = new Intent(context, typeof(UnlockWidgetProvider));
                // ACTION_APPWIDGET_UPDATE with the IDs in EXTRA_APPWIDGET_IDS makes the
                // AppWidgetProvider run its update for those instances.
                serviceIntent.SetAction(AppWidgetManager.ActionAppwidgetUpdate);
                serviceIntent.PutExtra(AppWidgetManager.ExtraAppwidgetIds, widgetIds);
                context.SendBroadcast(serviceIntent);
            }
        }

        public void UpdateApp()
        {
            Intent browserIntent = new Intent(Intent.ActionView);
            browserIntent.SetData(Uri.Parse("market://details?id=com.welberix.parking"));
            // NewTask is required because the activity is started from the application context,
            // not from an activity.
            browserIntent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(browserIntent);
        }

        /// <summary>
        /// Builds an ID of "1" followed by nine digits derived from ANDROID_ID, ten characters in
        /// total.
        /// </summary>
        public string getMobileID()
        {
            string id = "1";
            String androidID = Android.Provider.Settings.Secure.GetString(Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            androidID = Regex.Replace(androidID, "[^0-9]", "");
            // Capping at 18 digits keeps the value below Int64.MaxValue (19 digits). If no digits
            // remain, the string is empty and Convert.ToInt64 throws FormatException.
            if (androidID.Length > 18)
            {
                androidID = androidID.Substring(0, 18);
            }
            // Parsing and printing drops leading zeros, e.g. "00420" becomes "420".
            var s = Convert.ToInt64(androidID).ToString();
            if (s.Length > 9)
            {
                androidID = s.Substring(0, 9);
            }
            else
            {
                string _s = "";
                androidID = s;
                // Short values are padded with 1, 2, 3 and so on up to nine digits. The bound uses
                // androidID, which does not change inside the loop. Example: "123" gets "123456",
                // giving "123123456" and the final ID "1123123456".
                for (int i = 0; i < 9 - androidID.Length; i++)
                {
                    _s += (i + 1).ToString();
                }
                androidID += _s;
            }
            id += androidID;
            return id;
        }

        public string GetOSVersion()
        {
            // Release is the user-visible OS version string.
            return Build.VERSION.Release;
        }

        public string GetPlatForm()
        {
            return "Android";
        }

        public string GetModel()
        {
            return Build.Model;
        }

        public void UpdateStatusItemColor(bool isWhite)
        {
            MainActivity.getInstance().UpdateStatusItemColor(isWhite);
        }


        public async Task<string> DownloadPDF(string url, string reportName)
        {

            byte[] pdfBytes = null;

            CustomWebClient webClient = new CustomWebClient();
            // A null Proxy makes the client connect directly, without a proxy.
            webClient.Proxy = null;

            try
            {
                // ConfigureAwait(false) lets the rest of the method, including the file write,
                // continue off the caller's context.
                var content = await webClient.DownloadDataTaskAsync(url).ConfigureAwait(false);
                pdfBytes = content;
            }
            catch (WebException e)
            {
                // Only a WebException yields null; any other exception from the download reaches
                // the caller.
                return null;
            }
            finally
            {
                // The client is disposed on every path, whether the download succeeded or failed.
                webClient.Dispose();
            }

            webClient.DownloadDataCompleted += (s, e) => {

                if (e.Cancelled == true)
                {
                    webClient.Dispose();
                    webClient = new CustomWebClient();
                    webClient.Proxy = null;
                    pdfBytes = null;
                    return;
                }
            };

            // An empty body is also reported as null, so callers cannot tell a network failure
            // from no content.
            if (pdfBytes == null || pdfBytes.Length == 0)
            {
                return null;
            }

            // Above API 28 the file goes to the app-specific external files directory, which needs
            // no storage permission. On 28 and below it goes to a fixed folder at the root of
            // shared external storage.
            string path = "";
            //only scoped stuff allowedderiv
            if ((int)Build.VERSION.SdkInt > 28)
                path = MainActivity.getInstance().GetExternalFilesDir("/WelbeRix").AbsolutePath;
            else
            {
                path = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
                path += "/WelbeRix";
            }


            // CreateDirectory also creates missing parents; without the folder the write below
            // would fail.
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            // reportName is used as given with ".pdf" appended, e.g. "Invoice_12" becomes
            // "Invoice_12.pdf" in that folder. WriteAllBytes replaces any existing file of that
            // name.
            string fileName = System.IO.Path.Combine(path, reportName + ".pdf");
            System.IO.File.WriteAllBytes(fileName, pdfBytes);

            downloadedPDF = new Java.IO.File(fileName);

            Android.Net.Uri fileUri = null;
            // Above API 21 a content URI is built, which needs a FileProvider with authority
            // "<package>.fileprovider" whose paths cover the folder, or GetUriForFile throws. On
            // 21 and below a plain file URI is returned.
            if ((int)Build.VERSION.SdkInt > 21)
            {
                fileUri = FileProvider.GetUriForFile(Android.App.Application.Context, Android.App.Application.Context.PackageName + ".fileprovider", downloadedPDF);
            }
            else
            {
                fileUri = Android.Net.Uri.FromFile(downloadedPDF);
            }
            // openAttachment parses its url argument back into a URI for PDFs, so this string can
            // be passed there.
            return fileUri.ToString();
        }

        public async Task<string> openAttachment(string fileName, string fileType, string url)
        {
            // fileType must not be null, because Equals is called on it.
            if (fileType.Equals(Constants.PDF))
            {
                // For PDFs, url is taken as a URI to an already saved file, such as one returned
                // by DownloadPDF or GetFileLocation, not as a web address.
                Android.Net.Uri fileUri = Android.Net.Uri.Parse(url);

                Intent intent = new Intent(Intent.ActionView);
                intent.SetDataAndType(fileUri, "application/pdf");
                // GrantReadUriPermission lets the viewer read a content URI. NewTask is needed
                // because the start comes from the application context.
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                intent.AddFlags(ActivityFlags.NewTask);
                try
                {
                    Android.App.Application.Context.StartActivity(intent);
                }
                catch
                {
                    // StartActivity throws when no installed app handles PDFs; the user sees a
                    // short toast instead.
                    Android.Widget.Toast.MakeText(Android.App.Application.Context, ResourceLoader.Instance.GetString("noApplicationOpenReport_android"), Android.Widget.ToastLength.Short).Show();
                }

            }
            else
            {
                try
                {
                    // Any other type is queued with DownloadManager. The toast appears before
                    // queueing, and any error building or queueing the request is shown as a toast
                    // with the exception message.
                    Android.Widget.Toast.MakeText(Android.App.Application.Context, ResourceLoader.Instance.GetString("start_downloading_file"), Android.Widget.ToastLength.Short).Show();
                    downloadFile(fileName, url);
                }
                catch (Exception e)
                {
                    Android.Widget.Toast.MakeText(Android.App.Application.Context, e.Message, Android.Widget.ToastLength.Short).Show();
                }
            }

            // Returns url unchanged whichever branch ran; a queued download finishes later in the
            // system service.
            return await Task.FromResult(url);
        }

        private void downloadFile(string fileName, string url)
        {
            // DownloadManager.Request
            Android.App.DownloadManager.Request request = new Android.App.DownloadManager.Request(Android.Net.Uri.Parse(url));
            // The extension comes from the last dot in the whole url, dot included, e.g.
            // ".../files/report.docx" gives ".docx". With no dot, LastIndexOf returns -1 and
            // Substring throws, which openAttachment catches.
            var extension = url.Substring(url.LastIndexOf(".", StringComparison.Ordinal));
            request.SetDescription(fileName);
            request.SetTitle(fileName);
            request.SetNotificationVisibility(Android.App.DownloadVisibility.VisibleNotifyCompleted);
            // Saves under fileName in the public Downloads directory, with a system notification
            // that stays after completion.
            request.SetDestinationInExternalPublicDir(Android.OS.Environment.DirectoryDownloads, fileName);
            Android.App.DownloadManager manager = (Android.App.DownloadManager)_context.GetSystemService(Context.DownloadService);


            // The MIME type is chosen from the lower-cased extension. pdf becomes "application/"
            // plus the extension, and apk gets the package-archive type.
            if (extension.Substring(1).ToLower().Equals("pdf") || extension.Substring(1).ToLower().Equals("apk"))
            {
                request.SetMimeType(extension.Substring(1).ToLower().Equals("apk") ? "application/vnd.android.package-archive" : "application/" + extension.Substring(1));
            }
            else if (extension.Substring(1).ToLower().Equals("doc"))
            {
                request.SetMimeType("application/msword");

            }
            else if (extension.Substring(1).ToLower().Equals("docx"))
            {
                request.SetMimeType("application/vnd.openxmlformats-officedocument.wordprocessingml.document");

            }
            else if (extension.Substring(1).ToLower().Equals("xls"))
            {
                request.SetMimeType("application/vnd.ms-excel");
            }
            else if (extension.Substring(1).ToLower().Equals("xlsx"))
            {
                request.SetMimeType("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
            }
            else if (extension.Substring(1).ToLower().Equals("ppt"))
            {
                request.SetMimeType("application/mspowerpoint");
            }
            else if (extension.Substring(1).ToLower().Equals("pptx"))
            {
                request.SetMimeType("application/vnd.openxmlformats-officedocument.presentationml.presentation");
            }
            else if (extension.Substring(1).ToLower().Equals("txt"))
            {
                request.SetMimeType("text/plain");
            }
            else
            {
                // Any extension not listed is treated as an image, e.g. ".png" becomes
                // "image/png".
                request.SetMimeType("image/" + extension.Substring(1));
            }

            // Wi-Fi or mobile data are both allowed. Enqueue hands the request to the system
            // service and returns at once.
            request.SetAllowedNetworkTypes(Android.App.DownloadNetwork.Wifi | Android.App.DownloadNetwork.Mobile);
            manager.Enqueue(request);
        }

        public void sharePDF(string url)
        {
            // Shares the url as plain text, not the file. The chooser has an empty title and needs
            // NewTask because it is started from the application context.
            Intent sendIntent = new Intent(Intent.ActionSend);
            sendIntent.SetType("text/plain");
            sendIntent.AddFlags(ActivityFlags.NewDocument);
            sendIntent.PutExtra(Intent.ExtraText, url);
            Application.Context.StartActivity(Android.Content.Intent.CreateChooser(sendIntent, "").AddFlags(ActivityFlags.NewTask));
        }

        public string GetDownloadPath(string folder = null, bool isAppGroupFolder = false)
        {
            // Above API 28, folder and isAppGroupFolder are ignored and the single app-specific
            // directory is returned, so sub-folders only exist on 28 and below.
            string path = "";
            //only scoped stuff allowedderiv
            if ((int)Build.VERSION.SdkInt > 28)
                path = MainActivity.getInstance().GetExternalFilesDir("/WelbeRix").AbsolutePath;
            else
            {
                path = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
                // On 28 and below, isAppGroupFolder appends folder even when it is blank, so a
                // null folder gives a path ending in "/". Otherwise a blank folder gives the base
                // folder and "reports" gives base plus "/reports".
                if(isAppGroupFolder)
                {
                    path = path + "/WelbeRix/" + folder;
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(folder))
                    {
                        path += "/WelbeRix";
                    }
                    else
                    {
                        path = path + "/WelbeRix/" + folder;
                    }
                }
            }


            // The directory is created before returning, so callers get a path that exists.
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return (path);
        }

        public string GetFileLocation(string fileNameWithExt, string fileType, bool isAppGroupFolder, string folder)
        {


            // A null or empty name returns null at once.
            if (string.IsNullOrEmpty(fileNameWithExt))
                return null;


            string pre_dir = GetDownloadPath(folder);


            string fileFullName = System.IO.Path.Combine(pre_dir, fileNameWithExt);

            if (!Directory.Exists(pre_dir))
                Directory.CreateDirectory(pre_dir);
            else
            {
                // Only an existing file yields a result; a missing file returns null rather than a
                // path to create.
                if (System.IO.File.Exists(fileFullName))
                {

                    parsedFile = new Java.IO.File(fileFullName);

                    // PDFs come back as a FileProvider content URI string for openAttachment,
                    // other types as the absolute path. Unlike DownloadPDF there is no API-level
                    // check, so the provider setup is needed on every version.
                    if (fileType.Equals(Constants.PDF))
                    {
                        Android.Net.Uri docUri = FileProvider.GetUriForFile(Android.App.Application.Context, Android.App.Application.Context.PackageName + ".fileprovider", parsedFile);
                        return docUri.ToString();
                    }
                    else
                    {
                        return fileFullName;
                    }
                }
            }
            return null;
        }


        public sPermissionStatus permissionStatus(AppPermission type)
        {
            return MainActivity.getInstance().GetPermissionStatus(type);
        }

        public string permissionStatusString(AppPermission type)
        {
            return SystemInfo.GetStatusText(MainActivity.getInstance().GetPermissionStatus(type));
        }

        /// <summary>
        /// Maps each of the six listed statuses to a fixed English label; any other value gives
        /// "Unknown".
        /// </summary>
        public static string GetStatusText (sPermissionStatus status)
        {
            switch (status)
            {
                case sPermissionStatus.Authorized:
                    return "Allowed";
                case sPermissionStatus.Denied:
                    return "Denied";
                case sPermissionStatus.Restricted:
                    return "Restricted";
                case sPermissionStatus.Permanentlydenied:
                    return "Denied (Never Ask Again)";
                case sPermissionStatus.Limited:
                    return "Limited";
                case sPermissionStatus.Notdetermined:
                    return "Not determined";
            }
            return "Unknown";
        }

        public void requestPermission(AppPermission type, System.Action<bool> CompletionHandler)
        {
            sPermissionStatus status = this.permissionStatus(type);

            // An already granted permission answers true synchronously with no prompt, and a null
            // handler is skipped. Any other status goes to MainActivity.AskPermission together
            // with the handler.
            if(status == sPermissionStatus.Authorized)
            {
                if(CompletionHandler != null)
                {
                    CompletionHandler(true);
                }
            }
            else
            {
                MainActivity.getInstance().AskPermission(type, CompletionHandler, true);
            }
        }

        public void RequestAppPermission_FirstLaunch()
        {
            MainActivity.getInstance().RequestPermission_FirstLaunch();
        }

        public void openAppSettings()
        {
            Intent appDetailsSettings = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
            // The "package:" URI opens this app's own details page in system settings. It is
            // started from MainActivity, so no NewTask flag is added.
            appDetailsSettings.SetData(Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName));
            MainActivity.getInstance().StartActivity(appDetailsSettings);
        }

        #region Location

        /// <summary>
        /// GPS state and location updates are handled entirely by the LocationServices singleton.
        /// </summary>
        public bool IsGPSEnable()
        {
            return LocationServices.Instance.IsLocationEnabled;
        }

        public void TurnOnGPS()
        {
            LocationServices.Instance.TurnOnGPS();
        }

        public void BeginRequestLocation()
        {
            LocationServices.Instance.StartLocationUpdate();
        }

        public void StopRequestLocation()
        {
            LocationServices.Instance.StopLocationUpdate();
        }

        #endregion

        #region BlueTooth

        public void EnableBluetooth()
        {
            // From API 31 (S) the runtime Bluetooth permissions must be granted first. The adapter
            // is turned on only inside the callback when the user grants them, and nothing happens
            // on refusal. Below S, or when already granted, it is turned on directly.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S && MainActivity.getInstance().GetPermissionStatus(AppPermission.BlueTooth) != sPermissionStatus.Authorized)
            {
                MainActivity.getInstance().AskPermission(AppPermission.BlueTooth, (IsGrant) =>
                {
                    if (IsGrant)
                    {
                        TurnOnBluetooth();
                    }
                }, true);
            }
            else
            {
                TurnOnBluetooth();
            }
        }

        private void TurnOnBluetooth()
        {
            BluetoothManager bluetoothManager = (BluetoothManager)Application.Context.GetSystemService(Context.BluetoothService);
            // Adapter is null on devices without Bluetooth, and then nothing happens. Enable asks
            // for the radio to turn on and returns without waiting for it.
            if (bluetoothManager.Adapter != null)
            {
                bluetoothManager.Adapter.Enable();
            }
        }



        #endregion

        #region Interface for handlers / services

        public void selectFileAsync(EnumFileSelection type, Action<MediaTypeAction, FileData> action)
        {
            // For images a two-item popup is shown: key 0 picks a file, and key 1 reports
            // MediaTypeAction.Delete with no file data.
            if(type == EnumFileSelection.Image)
            {

                List<Item> itemlist = new List<Item>();
                itemlist.Add(new Item(0, ResourceLoader.Instance.GetString("choose_photo"), null));

                itemlist.Add(new Item(1, ResourceLoader.Instance.GetString("remove_photo"), null));

                List<Item> list = itemlist;
                ListViewPopup listViewPopup = new ListViewPopup(list, (item) =>
                {
                    if (item.intKey == 0)
                    {
                        PickFile(type, action);
                    }
                    else if (item.intKey == 1)
                    {
                        action?.Invoke(MediaTypeAction.Delete, null);
                    }
                });
                listViewPopup.Show();
            }
            else if(type == EnumFileSelection.AppGroup)
            {
                List<Item> itemlist = new List<Item>();
                itemlist.Add(new Item(0, ResourceLoader.Instance.GetString("choose_photo"), null));

                List<Item> list = itemlist;
                ListViewPopup listViewPopup = new ListViewPopup(list, (item) =>
                {
                    if (item.intKey == 0)
                    {
                        PickFile(type, action);
                    }
                });
                listViewPopup.Show();
            }
            else
            {
                PickFile(type, action);
            }
        }

        public void PickFile(EnumFileSelection type, Action<MediaTypeAction, FileData> action, bool ignorePermission = false)
        {
            MainActivity mActivity = MainActivity.getInstance();
            // Storage is checked first. Granted and permanently denied both fall through, the
            // latter without asking again. Any other status triggers a request unless
            // ignorePermission is set.
            sPermissionStatus permission = mActivity.GetPermissionStatus(AppPermission.Storage);
            switch (permission)
            {
                case sPermissionStatus.Authorized:
                    break;
                case sPermissionStatus.Permanentlydenied:
                    break;
                default:
                    if (ignorePermission == false)
                    {
                        // After a grant, PickFile reruns on the main thread with ignorePermission
                        // false, so the camera check runs next. A refusal reports
                        // MediaTypeAction.Other and no picker opens.
                        mActivity.AskPermission(AppPermission.Storage, (isAllow) =>
                        {
                            if (isAllow)
                            {
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    PickFile(type, action);
                                });
                            }
                            else
                            {
                                action?.Invoke(MediaTypeAction.Other, null);
                            }
                        }, false);
                        return;
                    }
                    break;
            }

            sPermissionStatus cameraPermission = mActivity.GetPermissionStatus(AppPermission.Camera);
            switch (cameraPermission)
            {
                case sPermissionStatus.Authorized:
                    break;
                case sPermissionStatus.Permanentlydenied:
                    break;
                default:
                    if (ignorePermission == false)
                    {
                        // The camera answer is not checked. Either way PickFile reruns with
                        // ignorePermission true, which skips both prompts and opens the picker.
                        mActivity.AskPermission(AppPermission.Camera, (isAllow) =>
                        {
                            {
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    PickFile(type, action, true);
                                });
                            }
                        }, false);
                        return;
                    }
                    break;
            }

            try
            {
                // The result is received through the static MainActivity events subscribed below.
                var intent = DroidFilePicker.GetPickImageIntent(Application.Context, type);
                MainActivity.getInstance().StartActivityForResult(intent, MainActivity.ATTACHMENT_PICKED);

                // Both handlers are declared before they are assigned so each can detach itself
                // and the other. After either fires, neither stays attached, so one pick gives one
                // callback and handlers do not pile up on the static events.
                EventHandler<FilePickerEventArgs> handler = null;
                EventHandler<System.EventArgs> cancelledHandler = null;

                handler = (s, e) =>
                {
                    MainActivity.FilePicked -= handler;
                    MainActivity.FilePickCancelled -= cancelledHandler;

                    // The stream factory wraps the picked bytes in a new MemoryStream on each
                    // call, so every reader starts at position 0.
                    FileData fileData = new FileData(e.FileName, e.FileExtension, e.FileSize, () => { return new MemoryStream(e.FileByte); }, null);

                    action?.Invoke(MediaTypeAction.Photosaved, fileData);
                };

                cancelledHandler = (s, e) =>
                {
                    MainActivity.FilePicked -= handler;
                    MainActivity.FilePickCancelled -= cancelledHandler;

                    action?.Invoke(MediaTypeAction.Cancelled, null);
                };

                MainActivity.FilePickCancelled += cancelledHandler;
                MainActivity.FilePicked += handler;

            }
            catch (Java.Lang.Exception exp)
            {
                // Java and .NET exceptions alike are written to the console and reported as
                // MediaTypeAction.Other. If the start itself failed, no handler was attached yet.
                Console.Write(exp.Message + "\n" + exp.StackTrace);
                action?.Invoke(MediaTypeAction.Other, null);
            }
            catch (Exception exp)
            {
                Console.Write(exp.Message + "\n" + exp.StackTrace);
                action?.Invoke(MediaTypeAction.Other, null);
            }
        }

        #endregion

        /// <summary>
        /// Returns the current value, then advances the counter, wrapping to 0 after
        /// Int32.MaxValue. For example: 0, 1, 2, …, Int32.MaxValue, then 0 again.
        /// </summary>
        int GetRequestId()
        {
            var id = _requestId;

            if (_requestId == Int32.MaxValue)
                _requestId = 0;
            else
                _requestId++;

            return id;
        }

        public string GetMobileService()
        {
            // Always returns the fixed string "gms".
            return "gms";
        }
    }
}
