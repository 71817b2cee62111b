/*
 * Plain mutable data holder carrying three integers: a notification id, its numeric type and an
 * entity table id.
 */
using System;

namespace EvmeZa.Object
{
    public class NotificationPushDetail
    {
        public int NotificationId { get; set; }
        public int NotificationType { get; set; }
        public int EntityTableId { get; set; }
        public NotificationPushDetail()
        {
        }
    }
}
