/*
 * Platform contract with a single call that dismisses a notification.
 */
namespace EvmeZa.SystemService
{
    public interface IIOSMessage
    {
        void DismissNotification();
    }
}
