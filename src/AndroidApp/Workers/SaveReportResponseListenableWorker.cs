/*
 * Runs a WorkManager job that saves an issue report response delivered as JSON in the work input.
 * It then tells in-app listeners, acknowledges receipt to the server and posts a user
 * notification. The manager and service are resolved in the constructor. StartWork hands the
 * worker to CallbackToFutureAdapter, whose AttachCompleter callback does these steps on a
 * thread-pool task and sets Success or Retry on the completer. An exception thrown in the try is
 * logged and answered with Retry, so the whole sequence runs again from the start.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using AndroidX.Concurrent.Futures;
using AndroidX.LocalBroadcastManager.Content;
using AndroidX.Work;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Selvavan.Antenno.Mobile.AndroidApp.Workers
{
    using System;

    using Selvavan.Antenno.Mobile.Shared;
    using Selvavan.Antenno.Mobile.Shared.Domain.Models;
    using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;

    using Newtonsoft.Json;

    using Shared.Interfaces.Services;
    using Shared.Types;
    using Task = System.Threading.Tasks.Task;

    public class SaveReportResponseListenableWorker : ListenableWorker, CallbackToFutureAdapter.IResolver
    {
        public const string TAG = "SaveReportResponseListenableWorker";

        private Context context;

        private IIssueReportManager issueReportMgr;

        private IIssueReportService issueReportService;

        public SaveReportResponseListenableWorker(Context context, WorkerParameters workerParams)
             : base(context, workerParams)
        {
            this.context = context;
            // Both dependencies are resolved when WorkManager constructs the worker, before
            // StartWork, and outside the try that turns failures into Retry.
            this.issueReportMgr = BootStrapper.Resolve<IIssueReportManager>();
            this.issueReportService = BootStrapper.Resolve<IIssueReportService>();
        }

        public override Google.Common.Util.Concurrent.IListenableFuture StartWork()
        {
            Log.Debug(TAG, "StartWork called..");
            return CallbackToFutureAdapter.GetFuture(this);
        }

        Java.Lang.Object CallbackToFutureAdapter.IResolver.AttachCompleter(CallbackToFutureAdapter.Completer p0)
        {
            Log.Debug(TAG, "AttachCompleter called - Starting.");

            var task = Task.Run(
                async () =>
                {
                    try
                    {
                        if (!AppCenter.Configured)
                        {
                            AppCenter.Start(
                                "APPCENTER_APP_SECRET", typeof(Analytics), typeof(Crashes));
                            Log.Info("AppCenter", "Have initialised AppCenter Antenno Android - AntennoFirebaseMessagingService.OnMessageReceived");
                        }

                        BootStrapper.Resolve<ILoggingManager>()
                            .Log(TAG, "Received NewIssueReportResponseAvailable FCM Message, processing in SaveReportResponseListenableWorker", LogLevel.Debug, TrackEventType.PushNotificationHandling);

                        var jsonStr = InputData.GetString("IssueReportResponse");

                        // A missing IssueReportResponse entry gives a null string, which
                        // JsonConvert rejects with an exception, and that leads to Retry.
                        var irr = JsonConvert.DeserializeObject<IssueReportResponse>(jsonStr);

                        // save issue report response
                        var results = await this.issueReportMgr.InsertOrUpdateIssueReportResponse(irr);

                        // The response is saved before this broadcast, so receivers find it
                        // already stored. The intent carries no data, so receivers registered for
                        // NewResponseReceived load the change themselves.
                        var intentMessage = new Intent("NewResponseReceived");
                        LocalBroadcastManager.GetInstance(context).SendBroadcast(intentMessage);

                        // Receipt is acknowledged to the server by response id, as a one-item
                        // list.
                        await this.issueReportService.ReceivedIssueReportResponses(new System.Collections.Generic.List<long> { irr.IssueReportResponseId });

                        BootStrapper.Resolve<ILoggingManager>()
                            .Log(TAG, "New issue report response has been received and saved successfully", LogLevel.Info, TrackEventType.PushNotificationHandling);

                        var userNotification = BootStrapper.Resolve<IUserNotificationManager>().GetUserNotificationForIssueReportResponse(irr);
                        // If a step above throws, this notification is not shown, and a retry
                        // repeats the save, broadcast and acknowledgement before reaching it.
                        BootStrapper.Resolve<IPlatformNotificationManager>().NotifyUser(userNotification);

                        BootStrapper.Resolve<ILoggingManager>()
                            .Log(TAG, "Local response notification has been created", LogLevel.Info, TrackEventType.PushNotificationHandling);

                        return p0.Set(Result.InvokeSuccess());
                    }
                    catch (Exception ex)
                    {
                        BootStrapper.Resolve<ILoggingManager>()
                            .Log(TAG, ex, "Exception receiving new IssueReportResponse", TrackEventType.PushNotificationHandling);
                        return p0.Set(Result.InvokeRetry());
                    }
                });

            return TAG;
        }
    }
}
