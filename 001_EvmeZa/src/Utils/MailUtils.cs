/*
 * Composes support and account-deletion emails and opens them in the device's mail app through
 * Xamarin.Essentials. The constructors store the recipient, subject, user text and attachment
 * paths. Each send method builds its body at call time from that text plus the saved user settings
 * and device info. It then splits the recipient strings into lists and passes the message to
 * Email.ComposeAsync. Only the support email adds version and permission lines and attachments.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using EvmeZa.General;
using Xamarin.Forms;
using EvmeZa;
using System.Text;
using System.Runtime.CompilerServices;

namespace EvmeZa.Utils
{
	public class MailUtils
	{
		/// <summary>
		/// Defaults to the support address; the first constructor keeps it and leaves Cc null.
		/// </summary>
		string _recipient = TTHttp.SUPPORT_EMAIL;
		private string _subject;
		private StringBuilder _emailContent;
		private string _input;
		private string _ccRecipient;
		private string[] _attachmentPath;
		private string _attachmentName;

		public MailUtils(string subject, string input="", string[] attachmentPath=null)
		{
			this._subject = subject;
			this._input = input;
			this._attachmentPath = attachmentPath;
		}

		public MailUtils(string recipient, string subject, string input = "", string[] attachmentPath = null)
		{
			_recipient = recipient;
			// A recipient other than support gets the support address in Cc; sending to support
			// itself leaves Cc null, which Split passes through as null.
			if (recipient != TTHttp.SUPPORT_EMAIL)
			{
				_ccRecipient = TTHttp.SUPPORT_EMAIL;
			}
			this._subject = subject;
			this._input = input;
			this._attachmentPath = attachmentPath;
		}


		private string GenerateEmailBody()
		{
			var phoneModel = CommonService.systemInfo.GetModel();
			var phoneOS = CommonService.systemInfo.GetOSVersion();
			var appVersion = CommonService.systemInfo.Version;
			var appVersionCode = CommonService.systemInfo.VersionCode;
			var appMobileService = CommonService.systemInfo.GetMobileService();
			

			// Rebuilt on every call, so repeated sends do not pile up text.
			_emailContent = new StringBuilder();

			//user inputs
			_emailContent.Append(_input);
			_emailContent.AppendLine();

			//user info
			_emailContent.AppendLine();
			_emailContent.AppendLine("-- Support Info --");
			_emailContent.AppendLine(string.Format("Name/ID: {0} ({1})", SettingInfo.UserFullName, SettingInfo.User_ID));
			_emailContent.AppendLine("Mobile Number: +" + SettingInfo.UserName);
			_emailContent.AppendLine("Email: " + SettingInfo.Email);
			_emailContent.AppendLine("Phone Model: " + phoneModel);
			_emailContent.AppendLine("Phone OS: " + phoneOS);
			// The version line depends on the mobile-service tag: "hms" adds a -Huawei suffix and
			// the build code, "gms" adds the build code, and "ios" gives the version alone. Any
			// other tag writes no version line. Version 1.2 with code 34 and "hms" gives "App
			// Version: v1.2-Huawei (34)".
			if (appMobileService.Equals("hms"))
            {
				_emailContent.AppendLine("App Version: v" + appVersion + "-Huawei (" + appVersionCode + ")");
			}
			else if (appMobileService.Equals("gms"))
            {
				_emailContent.AppendLine("App Version: v" + appVersion + " (" + appVersionCode + ")");
			}
            else if (appMobileService.Equals("ios"))
            {
				_emailContent.AppendLine("App Version: v" + appVersion);
			}

			_emailContent.AppendLine();
			_emailContent.AppendLine("Permissions");
			if (Device.RuntimePlatform == Device.Android)
			{
				_emailContent.AppendLine("Camera: " + CommonService.systemInfo.permissionStatusString(AppPermission.Camera));
				_emailContent.AppendLine("Location: " + CommonService.systemInfo.permissionStatusString(AppPermission.Location));
				_emailContent.AppendLine("Storage: " + CommonService.systemInfo.permissionStatusString(AppPermission.Storage));

				// The Bluetooth permission is listed only on Android 12 and later.
				if (DeviceInfo.Version.CompareTo(new Version(12, 0)) >= 0)
				{
					_emailContent.AppendLine("Bluetooth: " + CommonService.systemInfo.permissionStatusString(AppPermission.Bluetooth));
				}
			}
			else if (Device.RuntimePlatform == Device.iOS)
			{
				// Only the major part of the iOS version is parsed: "14.4.1" gives 14, so
				// Bluetooth is listed from iOS 13 on. Convert.ToInt32 throws if that part is not
				// numeric.
				var phoneOSArray = phoneOS.Split('.');
				if (Convert.ToInt32(phoneOSArray[0])>= 13)
				{
					_emailContent.AppendLine("Bluetooth: " + CommonService.systemInfo.permissionStatusString(AppPermission.Bluetooth));
				}
				_emailContent.AppendLine("Camera: " + CommonService.systemInfo.permissionStatusString(AppPermission.Camera));
				_emailContent.AppendLine("Location: " + CommonService.systemInfo.permissionStatusString(AppPermission.Location));
				_emailContent.AppendLine("Storage: " + CommonService.systemInfo.permissionStatusString(AppPermission.Storage));
			}

			return _emailContent.ToString();
		}

		public async Task OnSendEmail()
		{
			var message = new EmailMessage
			{
				Subject = _subject,
				Body = GenerateEmailBody(),
				BodyFormat = EmailBodyFormat.PlainText,
				To = Split(_recipient),
				Cc = Split(_ccRecipient)
			};

			if (_attachmentPath!=null && _attachmentPath.Length>0)
			{
				for (int i = 0; i < _attachmentPath.Length; i++)
				{
					// Null or empty paths are skipped, so a partly filled array is accepted.
					if (!string.IsNullOrEmpty(_attachmentPath[i]))
					{
						message.Attachments.Add(new EmailAttachment((_attachmentPath[i])));
					}					
				}
			}

			await Email.ComposeAsync(message);
		}

		/// <summary>
		/// Unlike the support body, this one has no device or version lines and puts the user text
		/// last, under "Reason:".
		/// </summary>
		private string GenerateAccountDeletionEmailBody()
		{

			_emailContent = new StringBuilder();

			_emailContent.AppendLine("-- Account Info --");
			_emailContent.AppendLine(string.Format("Name/ID: {0} ({1})", SettingInfo.UserFullName, SettingInfo.User_ID));
			_emailContent.AppendLine("Contact: " + SettingInfo.UserName);
			_emailContent.AppendLine("Email: " + SettingInfo.Email);
			_emailContent.AppendLine();
			_emailContent.AppendLine("Reason:");
			_emailContent.AppendLine(_input);

			return _emailContent.ToString();
		}

		/// <summary>
		/// Sends no attachments, even when paths were passed to the constructor.
		/// </summary>
		public async Task SendAccountDeletionMail()
		{
			var message = new EmailMessage
			{
				Subject = _subject,
				Body = GenerateAccountDeletionEmailBody(),
				BodyFormat = EmailBodyFormat.PlainText,
				To = Split(_recipient),
				Cc = Split(_ccRecipient)
			};

			await Email.ComposeAsync(message);
		}
		private List<string> Split(string recipientList)
		{
			if (recipientList == null) return null;
			var s = recipientList.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (s == null) return null;
			return new List<string>(s);
		}
	}

}
