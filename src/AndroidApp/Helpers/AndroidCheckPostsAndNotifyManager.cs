/*
 * Fetches undelivered content items for the device's configuration profile, then tells the user,
 * the in-app UI and the server about them, depending on which push message code started the check.
 * CheckForNewPosts does the work. It resolves its collaborators from BootStrapper on each call,
 * catches and logs failures, and returns a boolean. The static SchedulePostRefreshFromServer entry
 * point goes through one shared Debounce instance into PostRefreshFromServer, which runs the check
 * with the silent code. The application-wide HasRefreshedPostsOnLaunch flag is the shared state it
 * updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Provider;
using comhub.Shared.Domain.Exceptions;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Types;
using Selvavan.Antenno.Mobile.Shared.Utilities;
using AndroidX.LocalBroadcastManager.Content;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Selvavan.Antenno.Mobile.AndroidApp.Helpers
{
    class AndroidCheckPostsAndNotifyManager
    {
        /// <summary>
        /// Static, so every call to SchedulePostRefreshFromServer in the process shares this one
        /// Debounce instance.
        /// </summary>
        private static Debounce SchedulePostRefreshFromServerDebounce = new Debounce(1);
        public static void SchedulePostRefreshFromServer()
        {
            SchedulePostRefreshFromServerDebounce.Execute(() => PostRefreshFromServer());
        }

        /// <summary>
        /// Wait blocks the calling thread until the whole fetch and broadcast finish. The silent
        /// code sets neither the alert flag nor the tracking flag, so this path only refreshes data
        /// and informs the UI.
        /// </summary>
        private static void PostRefreshFromServer()
        {
            var checkPostMgr = BootStrapper.Resolve<AndroidCheckPostsAndNotifyManager>();
            bool success = false;
            
            Task.Run(async () => success = await checkPostMgr.CheckForNewPosts("NewNotificationAvailableSilent")).Wait();
        }

        /// <summary>
        /// Returns true when the fetch succeeded, including when nothing new was found, and false
        /// when an exception was caught and logged. "NewNotificationAvailable" adds a user
        /// notification, or a generic one if the download fails. "FcmOnDeletedMessages" adds a user
        /// notification and a tracking event. Any other code, such as
        /// "NewNotificationAvailableSilent", only updates data and broadcasts.
        /// </summary>
        public async Task<bool> CheckForNewPosts(string notificationMessageCode)
        {
            try
            {
                if (!AppCenter.Configured)
                {
                    AppCenter.Start("APP_CENTER_APP_SECRET",
                        typeof(Analytics),
                        typeof(Crashes));
                    Android.Util.Log.Info("AppCenter", "Have initialised AppCenter Antenno Android - AndroidCheckPostsAndNotifyManager.CheckForNewPosts");
                }

                BootStrapper.Resolve<ILoggingManager>().Log($"{nameof(AndroidCheckPostsAndNotifyManager)}.{nameof(CheckForNewPosts)}",
                    $"Checking for new posts  message:{notificationMessageCode}",
                    LogLevel.Debug,
                    TrackEventType.PushNotificationHandling);

                var alertUserIfDownloadFails = "NewNotificationAvailable".Equals(notificationMessageCode);
                var sendTrackingEvents = "FcmOnDeletedMessages".Equals(notificationMessageCode);

                var currentProfile = BootStrapper.Resolve<IDeviceManager>().CurrentConfigProfile;
                var configProfileId = currentProfile.ConfigProfileId;
                var deviceId = currentProfile.DeviceId;

                //this is a fallback and should not occur as CurrentConfigProfile is always set from the db
                if (deviceId == 0 || configProfileId == 0)
                {
                    BootStrapper.Resolve<ILoggingManager>().Log($"{nameof(AndroidCheckPostsAndNotifyManager)}.{nameof(CheckForNewPosts)}", $"CurrentDevice Indicates no profile", LogLevel.Debug,
                        TrackEventType.PushNotificationHandling,
                        new Dictionary<string, string>() 
                        {
                            { "Reason", "CurrentDevice Indicates 0, potentially first App launch" }
                        });
                    // The device's ids replace the profile's only when both are non-zero.
                    // Otherwise the original values, possibly 0, are kept and the fetch still runs
                    // with them.
                    var device = BootStrapper.Resolve<IDeviceManager>().CurrentDevice;
                    if (device.DeviceId != 0 && device.ConfigProfileId != 0)
                    {
                        configProfileId = device.ConfigProfileId;
                        deviceId = device.DeviceId;
                    }
                }

                // Cleared before the fetch and set again only after it returns, so the flag stays
                // false when the download throws.
                AntennoApplication.Current.HasRefreshedPostsOnLaunch = false;

                // Populates new Ids and formatted fields and saves to DB if not already saved. Returns all
                // undelivered items.
                var contentItemMgr = BootStrapper.Resolve<IContentItemManager>();
                var platformNotificationManager = BootStrapper.Resolve<IPlatformNotificationManager>();
                List<IContentItem> unDeliveredItems;
                try
                {
                    // A failure here is rethrown after the optional alert, so it reaches the outer
                    // catches, is logged and makes the method return false.
                    unDeliveredItems = await contentItemMgr.GetAndSaveUndeliveredContentItemsByProfileId(configProfileId);
                }
                catch (Exception)
                {
                    if (alertUserIfDownloadFails)
                    {
                        //alert that there are updates even if only download fails, but differently to when there are updates.
                        var downloadFailNotification = BootStrapper.Resolve<IUserNotificationManager>().GetGenericNewPostsUserNotification();
                        platformNotificationManager.NotifyUser(downloadFailNotification);
                    }
                    throw;
                }

                AntennoApplication.Current.HasRefreshedPostsOnLaunch = true;

                // Alert users
                if (unDeliveredItems.Count == 0)
                {
                    // With no undelivered items nothing is notified, broadcast or tracked, even
                    // for "FcmOnDeletedMessages", and the check still counts as a success.
                    return true;
                }

                if (alertUserIfDownloadFails || sendTrackingEvents)
                {
                    var userNotification = BootStrapper.Resolve<IUserNotificationManager>().GetUserNotificationForContentItems(unDeliveredItems);
                    platformNotificationManager.NotifyUser(userNotification);
                }

                // Inform UI of new Items 
                var internalMessageIntent = new Intent("NewPostsRetrieved");
                // LocalBroadcastManager delivers only to receivers registered in this app's
                // process. The broadcast is sent for every non-empty result, whatever the message
                // code.
                LocalBroadcastManager.GetInstance(Android.App.Application.Context).SendBroadcast(internalMessageIntent);

                // Awaited, so a failed tracking call turns a finished fetch into a logged
                // exception and a false return.
                if (sendTrackingEvents)
                {
                    // Send peek tracking Event et al 
                    await BootStrapper.Resolve<Shared.Interfaces.Services.ITrackingService>().SendTrackableActionToServer(
                        TrackableObjectType.Device,
                        deviceId,
                        "FCM_ON_DELETED_MESSAGES");
                }

                platformNotificationManager = null;
                return true;
            }
            catch (ApiConnectionException ace)
            {
                // These specific catches must stay ahead of the general Exception handler. A
                // connection failure is logged only as a warning with its message.
                BootStrapper.Resolve<ILoggingManager>().Log($"{nameof(AndroidCheckPostsAndNotifyManager)}.{nameof(CheckForNewPosts)}",
                    $"ApiException retrieving posts (1): {ace.Message}",
                    LogLevel.Warn,
                    TrackEventType.PushNotificationHandling);
            }
            catch (AggregateException ae)
            {
                // Inner ApiConnectionExceptions are skipped, so an AggregateException made only of
                // connection failures leaves no log entry. Each other inner exception is logged
                // separately.
                foreach (var ex in ae.InnerExceptions)
                {
                    if (!(ex is ApiConnectionException))
                        BootStrapper.Resolve<ILoggingManager>().Log($"{nameof(AndroidCheckPostsAndNotifyManager)}.{nameof(CheckForNewPosts)}",
                            ex,
                            "Exception retrieving posts (2)",
                            TrackEventType.PushNotificationHandling);
                }
            }
            catch (Exception e)
            {
                BootStrapper.Resolve<ILoggingManager>().Log($"{nameof(AndroidCheckPostsAndNotifyManager)}.{nameof(CheckForNewPosts)}",
                    e,
                    "Exception retrieving posts (3)",
                    TrackEventType.PushNotificationHandling);
            }

            return false;
        }
    }
}
