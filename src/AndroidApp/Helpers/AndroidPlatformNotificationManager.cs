using Android.App;
using Android.Content;
using Android.OS;
using Selvavan.Antenno.Mobile.AndroidApp.Activities;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Types;
using Selvavan.Antenno.Mobile.Shared.Utilities;

namespace Selvavan.Antenno.Mobile.AndroidApp.Helpers
{
    /// <summary>
    /// Shows the app's notifications. Posts go to the posts channel tagged "post:" plus the post's id
    /// (0 when the notification counts several posts) and open that post, or the posts list; a report
    /// response goes to the responses channel tagged "report:" plus the report's server id and opens
    /// the report.
    /// </summary>
    public class AndroidPlatformNotificationManager : IPlatformNotificationManager
    {
        private const int NotificationId = 1;

        public void NotifyUser(IUserNotification userNotification)
        {
            var context = Application.Context;
            var isResponse = userNotification.NotificationAction == NotificationActionType.ShowResponseDetail;
            var channelId = isResponse
                ? CommonConstants.NotificationChannels.AntennoIssueReportResponseNotificationChannelId
                : CommonConstants.NotificationChannels.AntennoPostNotificationChannelId;
            var channelName = isResponse
                ? CommonConstants.NotificationChannels.AntennoIssueReportResponseNotificationChannelName
                : CommonConstants.NotificationChannels.AntennoPostNotificationChannelName;

            var notificationManager = GetNotificationManager();
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                notificationManager.CreateNotificationChannel(new NotificationChannel(channelId, channelName, NotificationImportance.Default));
            }

            Intent intent;
            string tag;
            if (isResponse)
            {
                intent = new Intent(context, typeof(SubmittedReportActivity));
                intent.PutExtra(AndroidConstants.IssueReportIdBundleKey, userNotification.IssueReportId);
                tag = AndroidConstants.NotificationTagPrefixReport + userNotification.IssueReportServerId;
            }
            else
            {
                var contentItemId = userNotification.NotificationAction == NotificationActionType.ListAllNotifications ? 0 : userNotification.ContentItemId;
                if (contentItemId != 0)
                {
                    intent = new Intent(context, typeof(ContentItemDetailActivity));
                    intent.PutExtra(AndroidConstants.ContentItemIdBundleKey, contentItemId.ToString());
                }
                else
                {
                    intent = new Intent(context, typeof(LandingActivity));
                    intent.PutExtra(AndroidConstants.SelectedNavbarTabBundleKey, AntennoNavigationTab.ContentItems.ToString());
                }
                tag = AndroidConstants.NotificationTagPrefixPost + contentItemId;

                // A notification from the posts check counts every post not seen yet, so it replaces
                // the earlier post notifications, and its count is kept for the next one. The copy of
                // a system notification stands beside them.
                if (userNotification.NotificationAction != NotificationActionType.SystemNotificationPostBehaviour)
                {
                    foreach (var shown in notificationManager.GetActiveNotifications())
                    {
                        if (shown.Tag != null && shown.Tag.StartsWith(AndroidConstants.NotificationTagPrefixPost))
                            notificationManager.Cancel(shown.Tag, shown.Id);
                    }
                    var deviceManager = BootStrapper.Resolve<IDeviceManager>();
                    if (userNotification.numberOfPostsInNotification > 0)
                    {
                        // 0 is the notice whose download failed: the count is not known.
                        deviceManager.CurrentDevice.NotificationNumberOfPosts = userNotification.numberOfPostsInNotification;
                        deviceManager.UpdateDeviceAsync(deviceManager.CurrentDevice);
                    }
                }
            }
            intent.PutExtra(AndroidConstants.BundleKeyFromNotification, true);
            intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);

            var pendingIntent = PendingIntent.GetActivity(context, tag.GetHashCode(), intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            var notification = new Notification.Builder(context, channelId)
                .SetContentTitle(userNotification.Title)
                .SetContentText(userNotification.MessageText)
                .SetSmallIcon(Resource.Mipmap.ic_launcher)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent)
                .Build();
            notificationManager.Notify(tag, NotificationId, notification);
        }

        /// <summary>
        /// Clears the notification counting several posts and, given a post's id, that post's own one.
        /// </summary>
        public static void ClearPostNotificationIfMultipleOrItemId(long contentItemId = 0)
        {
            var notificationManager = GetNotificationManager();
            notificationManager.Cancel(AndroidConstants.NotificationTagPrefixPost + 0, NotificationId);
            if (contentItemId != 0)
            {
                notificationManager.Cancel(AndroidConstants.NotificationTagPrefixPost + contentItemId, NotificationId);
            }
        }

        public static void ClearReportNotification(long issueReportServerId)
        {
            GetNotificationManager().Cancel(AndroidConstants.NotificationTagPrefixReport + issueReportServerId, NotificationId);
        }

        private static NotificationManager GetNotificationManager()
        {
            return (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
        }
    }
}
