using Selvavan.Antenno.Mobile.Shared.Types;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models
{
    /// <summary>
    /// This is the interface for the UserNotification which is ONLY local to the mobile app of Antenno and doesn't relate to anything server based
    /// </summary>
    public interface IUserNotification : IBaseModel
    {
        /// <summary>
        /// Local-only id; it does not correspond to any server record.
        /// </summary>
        string UserNotificationId { get; set; }

        string Title { get; set; }

        string MessageText { get; set; }

        // Added in order to store the exact text which is used to build MessageText for updates
        string BigMessage { get; set; }

        /// <summary>
        /// Decides which of ContentItemId or the IssueReport fields is meaningful for this
        /// notification.
        /// </summary>
        NotificationActionType NotificationAction { get; set; }

        long ContentItemId { get; set; }

        // Added so that the notification can show how many "NEW" posts it was created with and allow the cached text to change depending what notifications are left
        int numberOfPostsInNotification { get; set; }

        string IssueReportId { get; set; }

        long IssueReportServerId { get; set; }

        long IssueReportResponseId { get; set; }
    }
}
