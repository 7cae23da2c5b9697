/*
 * Declares how a user notification is built from content items, from an issue report response, or
 * as a generic new-posts notice.
 */
using System.Collections.Generic;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Managers
{
    /// <summary>
    /// Handles the generation of a user notification.
    /// </summary>
    public interface IUserNotificationManager
    {
        IUserNotification GetUserNotificationForContentItems(List<IContentItem> contentItems);

        /// <summary>
        /// Takes no input, unlike the other two methods.
        /// </summary>
        IUserNotification GetGenericNewPostsUserNotification();

        IUserNotification GetUserNotificationForIssueReportResponse(IIssueReportResponse issueReportResponse);
    }
}
