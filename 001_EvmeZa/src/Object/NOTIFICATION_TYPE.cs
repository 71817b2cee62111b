/*
 * Kinds of notification the notification list holds (NotificationObjv2.notificationType): 1 and 2
 * are bills, 3 to 6 are pass applications and their outcomes.
 */
namespace EvmeZa.Object
{
    public enum NOTIFICATION_TYPE
    {
        ResidentBill = 1,
        CompanyBillBulk = 2,
        ApprovalRequest = 3,
        ApprovalStatus = 4,
        CompanyPassNotificationSetting = 5,
        ApprovalStatusCompany = 6
    }
}
