/*
 * Notification kinds by the event behind them: 1 and 2 concern bills, 3 to 6 pass applications.
 */
namespace EvmeZa.Pages.Enums
{
    public enum NotificationType
    {
        BillPaidStatus = 1,
        ParkingEnded = 2,
        NewApplicationApprovedByOfficer = 3,
        NewApplicationRejectedByOfficer = 4,
        NewSeasonPassSuccess = 5,
        NewSeasonPassFailue = 6
    }
}
