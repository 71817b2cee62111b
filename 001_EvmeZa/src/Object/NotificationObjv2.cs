/*
 * One entry of the user's notification list. The entity id points at what the notification is
 * about (a bill or a pass application, by notificationType). viewDate is set when the user opens
 * it, while the row is on screen, so it notifies.
 */
using EvmeZa.General;
using Xamarin.CommunityToolkit.ObjectModel;

namespace EvmeZa.Object
{
    public class NotificationObjv2 : ObservableObject
    {
        public int notificationId { get; set; }
        /// <summary>
        /// A NOTIFICATION_TYPE value, 1 to 6.
        /// </summary>
        public int notificationType { get; set; }
        public int entityTableId { get; set; }
        /// <summary>
        /// Empty for a company's bulk bill.
        /// </summary>
        public string seasonPassName { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// UTC date the notification was sent.
        /// </summary>
        public string createdDate { get; set; }

        string _viewDate;
        /// <summary>
        /// When the user opened it; null while unread.
        /// </summary>
        public string viewDate
        {
            get => _viewDate;
            set => SetProperty(ref _viewDate, value);
        }

        public string NotificationDate => string.IsNullOrEmpty(createdDate) ? "" :
            TTDateTime.getFullDate(TTDateTime.UTCtoLocal(createdDate), false) + " " + TTDateTime.getFullTime(TTDateTime.UTCtoLocal(createdDate), false);
    }
}
