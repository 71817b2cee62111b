/*
 * Contract that a platform layer implements for app version, device identity, screen size,
 * downloads and attachments, permissions, location, Bluetooth, the status bar and file picking.
 * Permission calls take an AppPermission and report an sPermissionStatus or its text.
 * requestPermission reports its outcome through a callback, not a return value.
 */
using System;
using System.Threading.Tasks;

namespace EvmeZa.SystemService
{
    public interface ISystemInfo
    {
        string Version { get; }
        string VersionCode { get; }
        void UpdateApp();
        void CloseApp();
        void dismissKeyboard();

        string getMobileID();
        string GetModel();
        string GetMobileService();
        string GetPlatForm();
        string GetOSVersion();

        float GetAppWidth();
        float GetAppHeight();

        string GetDownloadPath(string folder, bool isAppGroup);
        Task<string> DownloadPDF(string url, string reportName);

        Task<string> openAttachment(string fileName, string fileType, string url);
        string GetFileLocation(string fileNameWithExt, string fileType, bool isAppGroupFolder, string folder = "");

        sPermissionStatus permissionStatus(AppPermission type);
        string permissionStatusString(AppPermission type);
        void requestPermission(AppPermission type, Action<bool> CompletionHandler);
        void RequestAppPermission_FirstLaunch();

        bool IsGPSEnable();
        void BeginRequestLocation();
        void StopRequestLocation();
        void TurnOnGPS();

        void openAppSettings();

        void UpdateUnlockWidget();

        void EnableBluetooth();

        void UpdateStatusItemColor(bool isWhite);

        /// <summary>
        /// Both parameters have defaults, so a bare call uses ImagewithCamera and passes no
        /// callback. Results arrive as a MediaTypeAction together with a FileData.
        /// </summary>
        void selectFileAsync(EnumFileSelection type = EnumFileSelection.ImagewithCamera, Action<MediaTypeAction, FileData> CompletionHandler = null);
    }
}
