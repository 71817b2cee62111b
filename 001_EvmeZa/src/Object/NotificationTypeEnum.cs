/*
 * Notification kinds for pass reminders, overdue passes and pass application outcomes, numbered 1
 * to 6.
 */
using System;

namespace EvmeZa.Object
{
    public enum NotificationTypeEnum
    {
        PassReminder = 1,
        PassOverdue = 2,
        PassApplicationNew = 3,
        PassApplicationApproved = 4,
        PassApplicationRejected = 5,
        PassApplicationPendingPaymentApproved = 6
    }
}
