/*
 * Uploads a picked photo as the user's profile picture. The photo is renamed, resized when larger
 * than 5 MiB, copied into the local profile image folder, uploaded to S3, and its new file name is
 * then sent to the profile update endpoint. The stored setting, the page image and the app-wide
 * photo-changed message are updated only when both the upload and the PUT succeed; any other
 * outcome shows an error dialog. The awaits use ConfigureAwait(false), so every UI change is
 * marshalled back to the main thread. The loading state and isSelectingProfileImg are reset on
 * every exit.
 */
using System;
using System.Collections.Generic;
using EvmeZa.Object;
using EvmeZa.Constant;
using EvmeZa.General;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using EvmeZa.SystemService;
using EvmeZa.Model;
using System.Threading.Tasks;
using System.IO;
using static FFImageLoading.Forms.CachedImage;

namespace EvmeZa.Pages
{
    public partial class ProfilePage : ContentPage
    {
        async Task ReloadPhotoAsync(FileData photo)
        {
            try
            {
                // 5 * 1024 * 1024 is 5,242,880 bytes, so a 6,000,000-byte photo takes the first
                // branch and a 4,000,000-byte photo the second.
                var ShouldResize = photo.FileSize > 5 * 1024 * 1024;
                if (ShouldResize)
                    photo = await photo.RenameAndResizeFile("", -1, "", NameFormat.ProfilePhoto, false).ConfigureAwait(false);
                else
                    photo = await photo.RenameAndResizeFile("", -1, "", NameFormat.ProfilePhoto).ConfigureAwait(false);

                string newFilePath = System.IO.Path.Combine(CommonService.systemInfo.GetDownloadPath(Constants.PROFILE_IMG, false), photo.FileName);

                // The resized output is read only when ShouldResize is true, matching the branch
                // above; otherwise the original stream is copied under the renamed FileName.
                using (System.IO.Stream stream = ShouldResize ? photo.ResizedFile.GetStream() : photo.GetStream())
                using (var newStream = System.IO.File.Create(newFilePath))
                    await stream.CopyToAsync(newStream);

                // The local copy at newFilePath is what gets uploaded, under the same file name in
                // the user photo folder.
                bool success = await AWSUploader.Instance.UploadFile(new S3File(photo.FileName, TTHttp.S3_USERPHOTO_FOLDER, newFilePath)).ConfigureAwait(false);
                if (success)
                {
                    // The request body nests the new file name as personalInfo.photoFile.
                    var toUpdateArgs = new Dictionary<string, string>() { { "photoFile", photo.FileName } };
                    var reqContent = new Dictionary<string, object>() { { "personalInfo", toUpdateArgs } };
                    var reqBody = CommonService.SerializeDict(reqContent);

                    string url = TTHttpURL.urlUpdateProfile;

                    var response = await TTHttp.Instance.PUT(url, true, reqBody).ConfigureAwait(false);

                    Device.BeginInvokeOnMainThread(() => GridMain.IsLoading = false);
                    // Both the transport result and a Code of 0 are required, so a successful
                    // response with any other code counts as a failure.
                    if (response.IsSuccess && response.Code == 0)
                    {
                        // A null FileName is stored as an empty string.
                        SettingInfo.ProfilePhoto = photo.FileName ?? "";
                        SettingInfo.StoreCurrentSetting();
                        await Device.InvokeOnMainThreadAsync(() =>
                        {
                            ProfileImg.Source = ImageSource.FromFile(newFilePath);
                            ProfileImg.IsVisible = true;
                            lblAlias.IsVisible = false;

                            // Subscribers receive the local file path, not the S3 name.
                            MessagingCenter.Send(Constants.APP_USERPHOTOCHANGED_MSG, Constants.APP_USERPHOTOCHANGED_MSG, newFilePath);
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() => {
                            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"));
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"));
                    });
                }

                // This line runs after success and after both failure branches, so loading is
                // cleared on every path that does not throw.
                Device.BeginInvokeOnMainThread(() => GridMain.IsLoading = false);
                isSelectingProfileImg = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
                isSelectingProfileImg = false;

                // On an exception the alias label replaces the profile image, whichever step
                // failed.
                Device.BeginInvokeOnMainThread(() => {
                    GridMain.IsLoading = false;
                    ProfileImg.IsVisible = false;
                    lblAlias.IsVisible = true;
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"));
                });

                System.Console.WriteLine("Saving Photo THREW: " + ex.Message);
            }
        }
    }
}
