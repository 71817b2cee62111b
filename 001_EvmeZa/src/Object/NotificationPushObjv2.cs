/*
 * A push message as it reaches the phone: every value is a string, under the keys the push
 * service uses.
 */
namespace EvmeZa.Object
{
    public class NotificationPushObjv2
    {
        public string title { get; set; }
        public string body { get; set; }
        public string NotificationId { get; set; }
        public string NotificationType { get; set; }
        public string EntityTableId { get; set; }
    }
}
