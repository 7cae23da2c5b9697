/*
 * Receives Firebase Cloud Messaging callbacks and turns them into app work. Data messages are
 * dispatched by their "message" value. Post checks and report responses go to WorkManager as
 * unique one-time jobs, while system notifications trigger a refresh plus a local copy of the
 * notification. Dropped-message and new-token callbacks also enqueue workers, and the token is
 * first written to the local device record. The callbacks wrap their work in catch-all handlers
 * that start AppCenter when needed and log, so exceptions do not reach Firebase.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Android.App;
using AndroidX.Work;
using comhub.Shared.Domain.Exceptions;
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
using Selvavan.Antenno.Mobile.AndroidApp.Workers;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Types;
using Firebase.Messaging;
using Java.Util.Concurrent;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;

namespace Selvavan.Antenno.Mobile.AndroidApp.Services
{
    /// <summary>
    /// Not exported, so other apps cannot start it; Firebase delivers MESSAGING_EVENT intents to it
    /// from inside the app.
    /// </summary>
    [Service(Exported = false)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class AntennoFirebaseMessagingService : FirebaseMessagingService
    {
        public override void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                // A missing "message" key leaves the code null, which matches no branch below, so
                // such a message is ignored.
                message.Data.TryGetValue("message", out var notificationMessageCode);
                if (notificationMessageCode == "NewNotificationAvailable" || 
                    notificationMessageCode == "NewNotificationAvailableSilent" ||
                    notificationMessageCode == "HeartbeatNotification")
                {
                    var inputData = new Data.Builder()
                        .PutString("NotificationMessageCode", notificationMessageCode)
                        .Build();
                    // The code reaches CheckMessagesListenableWorker as input data. The
                    // exponential backoff starts at 15 seconds and doubles on each retry the
                    // worker asks for.
                    var findNewContentWorker = new OneTimeWorkRequest.Builder(typeof(CheckMessagesListenableWorker))
                        .AddTag(nameof(CheckMessagesListenableWorker))
                        .SetInputData(inputData)
                        .SetBackoffCriteria(BackoffPolicy.Exponential, 15, TimeUnit.Seconds)
                        .Build();

                    // Keep means a check already queued or running under this name wins, and this
                    // request is discarded along with its code. For example, a
                    // "NewNotificationAvailable" arriving while a silent check is pending gets no
                    // user alert from this request.
                    WorkManager.GetInstance(this)
                        .BeginUniqueWork(nameof(CheckMessagesListenableWorker), 
                            ExistingWorkPolicy.Keep, 
                            findNewContentWorker)
                        .Enqueue();
                }
                else if (notificationMessageCode == "NewNotificationAvailableSystem")
                {
                    // The refresh runs through the shared static entry point instead of
                    // WorkManager, and the local notification is posted after it returns.
                    AndroidCheckPostsAndNotifyManager.SchedulePostRefreshFromServer();
                    DuplicateLocalNotificationForSystemNotification(message);
                }
                else if (notificationMessageCode == "NewIssueReportResponseAvailable")
                {
                    // WorkManager Data holds only primitives and strings, so the response built
                    // from the payload is passed as a JSON string.
                    var issueReportResponse = new IssueReportResponse(message.Data);
                    var issueReportResponseJson = JsonConvert.SerializeObject(issueReportResponse);

                    var inputData = new Data.Builder()
                        .PutString("IssueReportResponse", issueReportResponseJson)
                        .Build();
                    var checkNewIssueReportResponsesWorker = new OneTimeWorkRequest.Builder(typeof(SaveReportResponseListenableWorker))
                        .AddTag(nameof(SaveReportResponseListenableWorker))
                        .SetInputData(inputData)
                        .SetBackoffCriteria(BackoffPolicy.Exponential, 15, TimeUnit.Seconds)
                        .Build();

                    // Append queues each response after any pending one under the same name, so
                    // none is dropped and they run in arrival order. Under this policy a failed
                    // earlier job also fails the jobs appended after it.
                    WorkManager.GetInstance(this)
                        .BeginUniqueWork(nameof(SaveReportResponseListenableWorker), 
                            ExistingWorkPolicy.Append, 
                            checkNewIssueReportResponsesWorker)
                        .Enqueue();
                }
            }
            catch (Exception e)
            {
                // AppCenter is started here only if it is not yet configured, before the logger is
                // resolved.
                if (!AppCenter.Configured)
                {
                    AppCenter.Start("APP_CENTER_APP_SECRET", 
                        typeof(Analytics), 
                        typeof(Crashes));
                    Android.Util.Log.Info("AppCenter", "Have initialised AppCenter Antenno Android - AntennoFirebaseMessagingService.OnMessageReceived");
                }

                var logger = BootStrapper.Resolve<ILoggingManager>();
                logger.Log(nameof(AntennoFirebaseMessagingService),
                    e,
                    "Exception in OnMessageReceived",
                    TrackEventType.PushNotificationHandling);
            }
        }

        // Firebase calls this after discarding pending messages for the device. The
        // "FcmOnDeletedMessages" code makes CheckForNewPosts notify the user and send a tracking
        // event. It shares the unique name and Keep policy with ordinary checks, so it is
        // discarded if one is already pending.
        public override void OnDeletedMessages()
        {
            try
            {
                base.OnDeletedMessages();

                var inputData = new Data.Builder()
                    .PutString("NotificationMessageCode", "FcmOnDeletedMessages")
                    .Build();
                var findNewContentWorker = new OneTimeWorkRequest.Builder(typeof(CheckMessagesListenableWorker))
                    .AddTag(nameof(CheckMessagesListenableWorker))
                    .SetInputData(inputData)
                    .SetBackoffCriteria(BackoffPolicy.Exponential, 15, TimeUnit.Seconds)
                    .Build();
                WorkManager.GetInstance(this)
                    .BeginUniqueWork(nameof(CheckMessagesListenableWorker), 
                        ExistingWorkPolicy.Keep, 
                        findNewContentWorker)
                    .Enqueue();
            }
            catch (Exception e)
            {
                if (!AppCenter.Configured)
                {
                    AppCenter.Start("APP_CENTER_APP_SECRET", 
                        typeof(Analytics), 
                        typeof(Crashes));
                    Android.Util.Log.Info("AppCenter", "Have initialised AppCenter Antenno Android - AntennoFirebaseMessagingService.OnMessageReceived");
                }

                var logger = BootStrapper.Resolve<ILoggingManager>();
                logger.Log(nameof(AntennoFirebaseMessagingService),
                    e,
                    "Exception in OnDeletedMessages",
                    TrackEventType.PushNotificationHandling);
            }
        }

        // The token is stored on the local device record and that save is waited on before the
        // worker is queued. If the save fails, Wait throws an AggregateException, the catch logs
        // it and no worker is enqueued.
        public override void OnNewToken(string newToken)
        {
            base.OnNewToken(newToken);
            
            try
            {
                var deviceManager = BootStrapper.Resolve<IDeviceManager>();
                deviceManager.CurrentDevice.GcmToken = newToken;
                deviceManager.UpdateDeviceAsync(deviceManager.CurrentDevice).Wait();
     
                var inputData = new Data.Builder()
                    .PutString("NewMessagingToken", newToken)
                    .Build();
                // Linear backoff retries after 10, 20, 30 seconds and so on.
                var saveTokenWorker = new OneTimeWorkRequest.Builder(typeof(SaveNewMessagingTokenListenableWorker))
                    .AddTag(nameof(SaveNewMessagingTokenListenableWorker))
                    .SetInputData(inputData)
                    .SetBackoffCriteria(BackoffPolicy.Linear,
                        10, TimeUnit.Seconds)
                    .Build();
                // Replace cancels a pending save of an older token, so only the newest token is
                // sent.
                WorkManager.GetInstance(this)
                    .BeginUniqueWork(nameof(SaveNewMessagingTokenListenableWorker),
                        ExistingWorkPolicy.Replace,
                        saveTokenWorker)
                    .Enqueue();
            }
            catch (Exception e)
            {
                if (!AppCenter.Configured)
                {
                    AppCenter.Start("APP_CENTER_APP_SECRET",
                        typeof(Analytics),
                        typeof(Crashes));
                    Android.Util.Log.Info("AppCenter", "Have initialised AppCenter Antenno Android - AntennoFirebaseMessagingService.OnMessageReceived");
                }

                var logger = BootStrapper.Resolve<ILoggingManager>();
                logger.Log($"{nameof(AntennoFirebaseMessagingService)}.{nameof(OnNewToken)}",
                    e,
                    "Failed to save new FCM token locally or launch worker to save to server.",
                    TrackEventType.PushNotificationHandling);
            }
        }

        // Builds the local copy from the message's notification payload. ContentItemId is set only
        // when the data holds a value that parses as a long. GetNotification returns null for
        // data-only messages; reading Title would then throw into OnMessageReceived's catch, after
        // the refresh was already scheduled.
        private void DuplicateLocalNotificationForSystemNotification(RemoteMessage message)
        {
            var notificationManager = BootStrapper.Resolve<IPlatformNotificationManager>();
            var notification = BootStrapper.Resolve<IUserNotification>();
            notification.NotificationAction = NotificationActionType.SystemNotificationPostBehaviour;

            if (message.Data.TryGetValue("ContentItemId", out var contentItemIdText) &&
                long.TryParse(contentItemIdText, out var contentItemId))
            {
                notification.ContentItemId = contentItemId;
            }

            var notificationData = message.GetNotification();
            notification.Title = notificationData.Title;
            notification.MessageText = notificationData.Body;
            notification.numberOfPostsInNotification = 1; // Used as a flag for this special case
            notificationManager.NotifyUser(notification);
        }
    }
}
