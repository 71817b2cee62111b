/*
 * The user's notifications, shared by the notification page (its list) and the bell button (its
 * unread icon). The list comes from the server a page of 50 at a time; a push message that arrives
 * marks the bell unread until the notification page is opened again. Opening an item asks the tab
 * pages, through MessagingCenter, to show the bill or pass it is about.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using Newtonsoft.Json;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace EvmeZa.Model
{
    public class NotificationModel : ObservableObject
    {
        public const int PageSize = 50;

        public static NotificationModel Instance { get; } = new NotificationModel();

        NotificationModel()
        {
        }

        ObservableCollection<NotificationObjv2> _NotificationList = new ObservableCollection<NotificationObjv2>();
        /// <summary>
        /// Null while the phone is offline (the page then shows its empty view).
        /// </summary>
        public ObservableCollection<NotificationObjv2> NotificationList
        {
            get => _NotificationList;
            set => SetProperty(ref _NotificationList, value);
        }

        bool _HasUnreadNotification;
        public bool HasUnreadNotification
        {
            get => _HasUnreadNotification;
            set => SetProperty(ref _HasUnreadNotification, value);
        }

        bool _IsNotificationViewed = true;
        /// <summary>
        /// Set when the notification page opens: the bell turns back to read.
        /// </summary>
        public bool IsNotificationViewed
        {
            get => _IsNotificationViewed;
            set
            {
                _IsNotificationViewed = value;
                HasUnreadNotification = !value;
            }
        }

        /// <summary>
        /// Set when the user taps a push notification, so the app opens the notification page; the
        /// page clears it when it shows.
        /// </summary>
        public bool IsNotificationTapped { get; set; }

        NotificationPushObjv2 _LatestPushData;
        /// <summary>
        /// The last push message received; its arrival marks the bell unread.
        /// </summary>
        public NotificationPushObjv2 LatestPushData
        {
            get => _LatestPushData;
            set
            {
                _LatestPushData = value;
                if (value != null)
                {
                    IsNotificationViewed = false;
                }
            }
        }

        /// <summary>
        /// Loads the page of notifications that starts at offset: offset 0 replaces the list, a
        /// later page is added to its end. False when the server could not be read (the list then
        /// stays as it was, or empty when there was none).
        /// </summary>
        public async Task<bool> loadNotifications(int offset)
        {
            string url = TTHttpURL.urlGetNotification.Replace("{viewLimitOffset}", offset.ToString());
            HttpResponseObj response = await TTHttp.Instance.GET(url).ConfigureAwait(false);

            if (!response.IsSuccess || response.Code != 0)
            {
                Console.WriteLine("Failed to load notifications, Code is " + response.Code);
                if (NotificationList == null)
                {
                    NotificationList = new ObservableCollection<NotificationObjv2>();
                }
                return false;
            }

            var items = response.JsonData == null ? new List<NotificationObjv2>()
                : JsonConvert.DeserializeObject<List<NotificationObjv2>>(response.JsonData.ToString());

            if (offset == 0 || NotificationList == null)
            {
                NotificationList = new ObservableCollection<NotificationObjv2>(items);
            }
            else
            {
                foreach (var item in items)
                {
                    NotificationList.Add(item);
                }
            }
            return true;
        }

        public void ClearNotification()
        {
            NotificationList = new ObservableCollection<NotificationObjv2>();
        }

        /// <summary>
        /// Bills (types 1, 2) and pass applications (types 3 to 6) have a page to show; other
        /// kinds have none.
        /// </summary>
        public void ShowDetailPage(NotificationObjv2 item)
        {
            if (item != null && Enum.IsDefined(typeof(NOTIFICATION_TYPE), item.notificationType))
            {
                MessagingCenter.Send<NotificationModel, NotificationObjv2>(this, Constants.APP_NOTIFICATION_APPLICATIONDETAIL, item);
            }
        }
    }
}
