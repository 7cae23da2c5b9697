/*
 * Actions taken for a notification. None is last, with value 4.
 */
namespace Selvavan.Antenno.Mobile.Shared.Types;

public enum NotificationActionType
{
    ListAllNotifications,
    ShowNotificationDetail,
    SystemNotificationPostBehaviour,
    ShowResponseDetail,
    None
}
