/*
 * A stored notification with a title, text, a larger message and an action, plus links to an issue
 * report, a report response and a content item, kept under a string id. It has the same members as
 * UserNotification and implements the same interface.
 */
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Types;
using SQLite;

namespace Selvavan.Antenno.Mobile.Shared.Domain.Models
{
    public class ResponseUserNotification : BaseModel, IUserNotification
    {
        public ResponseUserNotification() 
        { 
        }

        [PrimaryKey, Indexed]
        public string UserNotificationId { get; set; }

        public string Title { get; set; }

        public string MessageText { get; set; }

        public string BigMessage { get; set; }

        /// <summary>
        /// Starts as None until the creator sets an action; the linked numeric ids default to 0 and
        /// IssueReportId to null.
        /// </summary>
        public NotificationActionType NotificationAction { get; set; } = NotificationActionType.None;

        public string IssueReportId { get; set; }
        public long IssueReportServerId { get; set; }
        public long IssueReportResponseId { get; set; }
        public long ContentItemId { get; set; }
        public int numberOfPostsInNotification { get; set; }

        public override string ToString()
        {
            return $"[UserNotification: Id={UserNotificationId}, Title={Title}, Text={MessageText}]";
        }
    }
}
