/*
 * Builds user notifications for new posts and for issue report responses by filling in an
 * IUserNotification resolved from BootStrapper. New-post notifications add the incoming posts to
 * the device's stored notification count. They show a single post's details only when that total
 * is exactly one, and otherwise show a summary. Response notifications synchronously look up the
 * local issue report id that matches the response's server id.
 */
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Repository;
using Selvavan.Antenno.Mobile.Shared.Types;

namespace Selvavan.Antenno.Mobile.Shared.Managers
{
	public class UserNotificationManager: IUserNotificationManager
	{
		/// <summary>
		/// Gets the user notification for content items.
		/// </summary>
		/// <returns>The user notification for content items.</returns>
		/// <param name="contentItems">Content items.</param>
		public IUserNotification GetUserNotificationForContentItems(List<IContentItem> contentItems)
		{
			//getting the current notification - and then adding to the total. This will account for badges when user hasn't cancelled a notification
			var notification = BootStrapper.Resolve<IUserNotification>();
			var deviceManager = BootStrapper.Resolve<IDeviceManager>(); 
			// The running total includes posts from any notification still showing. For example, 2
			// stored plus 1 incoming gives 3, which takes the summary branch with "You have 3 new
			// posts."
			var newPostCount = deviceManager.CurrentDevice.NotificationNumberOfPosts + contentItems.Count;

			// Both conditions are needed: a single incoming post with earlier posts still counted,
			// such as 1 stored plus 1 incoming, gives 2 and falls to the summary.
			if (contentItems.Count == 1 && newPostCount == 1) {
				var contentItem = contentItems.First();
				notification.NotificationAction = NotificationActionType.ShowNotificationDetail;
				notification.ContentItemId = contentItem.ContentItemId;
				notification.Title = contentItem.Title;
				notification.MessageText = contentItem.ShortDescription;
				notification.numberOfPostsInNotification = 1;
			} else {
				notification.NotificationAction = NotificationActionType.ListAllNotifications;
				// A content item id of 0 goes with the list action, since no single post is
				// targeted.
				notification.ContentItemId = 0;
				notification.Title = "New Posts";
				notification.MessageText = $"You have {newPostCount} new posts.";
				notification.numberOfPostsInNotification = newPostCount;
			}

			return notification;
		}
        /// <summary>
        /// Gets the user notification for the silent push.
        /// </summary>
        /// <returns>The user notification for new posts.</returns>
        public IUserNotification GetGenericNewPostsUserNotification() {
            // The number of posts is not known here, so the count is 0 and the message omits a
            // number.
            var notification = BootStrapper.Resolve<IUserNotification>();
            
            {
                notification.NotificationAction = NotificationActionType.ListAllNotifications;
                notification.ContentItemId = 0;
                notification.Title = "New Posts";
                notification.MessageText = $"You have new posts.";
                notification.numberOfPostsInNotification = 0;
            }

            return notification;
        }

        /// <summary>
        /// Gets the user notification for issue report response.
        /// </summary>
        /// <returns>The user notification for issue report response.</returns>
        /// <param name="issueReportResponse">Issue report response.</param>
        public IUserNotification GetUserNotificationForIssueReportResponse(IIssueReportResponse issueReportResponse)
        {
            IUserNotification notification = BootStrapper.Resolve<IUserNotification>();

            // For a null response, the resolved notification is returned without any fields set
            // here.
            if (issueReportResponse != null) {
                // The lookup runs on the thread pool and is waited on below. Exceptions inside it
                // are logged rather than rethrown, so on failure IssueReportId keeps whatever
                // value the notification already held.
                Task t = Task.Run(async () =>
                {
                    try
                    {
                        notification.IssueReportId = await BootStrapper.Resolve<IAntennoRepository>().GetIssueReportIdByServerId(issueReportResponse.IssueReportId);
                    }
                    catch (Exception e)
                    {
                        BootStrapper.Resolve<ILoggingManager>().Log("UserNotificationManager - GetUserNotificationForIssueReportResponse failed: ", e.Message, LogLevel.Error, TrackEventType.PushNotificationHandling);
                    }
                });
                t.Wait();

                notification.NotificationAction = NotificationActionType.ShowResponseDetail;
                notification.Title = issueReportResponse.ResponseTitle;
                notification.MessageText = issueReportResponse.ResponseAlertMessage;
                // The server-side report id is kept alongside the locally looked-up IssueReportId,
                // so both identifiers travel with the notification.
                notification.IssueReportServerId = issueReportResponse.IssueReportId;
                notification.IssueReportResponseId = issueReportResponse.IssueReportResponseId;
            }

            return notification;
        }
	}
}
