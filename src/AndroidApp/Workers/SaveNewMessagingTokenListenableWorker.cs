/*
 * Runs a WorkManager job that sends the device's messaging token to the server once the device has
 * a nonzero id. StartWork hands the worker to CallbackToFutureAdapter, and AttachCompleter starts
 * a thread-pool task and returns TAG at once. The future finishes only when that task sets Success
 * or Retry on the completer. Exceptions thrown in the try are logged and answered with Retry, with
 * connection failures logged only as a warning.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using AndroidX.Concurrent.Futures;
using AndroidX.Work;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Selvavan.Antenno.Mobile.AndroidApp.Workers
{
    using System;
    using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
    using Selvavan.Antenno.Mobile.Shared;
    using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
    using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
    using Shared.Domain.Models;
    using Shared.Interfaces.Domain.Models;
    using Shared.Interfaces.Services;
    using Shared.Types;
    using Newtonsoft.Json;
    using System.Threading.Tasks;

    public class SaveNewMessagingTokenListenableWorker : ListenableWorker, CallbackToFutureAdapter.IResolver
    {
        public const string TAG = "SaveNewMessagingTokenListenableWorker";

        public SaveNewMessagingTokenListenableWorker(Context context, WorkerParameters workerParams)
             : base(context, workerParams)
        {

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
                        // AppCenter is started only if nothing in this process has configured it
                        // yet.
                        if (!AppCenter.Configured)
                        {
                            AppCenter.Start(
                                "APPCENTER_APP_SECRET", typeof(Analytics), typeof(Crashes));
                            Log.Info("AppCenter", "Have initialised AppCenter Antenno Android - AntennoFirebaseMessagingService.OnMessageReceived");
                        }

                        BootStrapper.Resolve<ILoggingManager>()
                            .Log(TAG, "Received new MessagingToken from Firebase Messaging Service", Shared.Types.LogLevel.Debug, Shared.Types.TrackEventType.PushNotificationHandling);

                        var newMessagingToken = InputData.GetString("NewMessagingToken");

                        var deviceManager = BootStrapper.Resolve<IDeviceManager>();

                        // With a device id of 0 the token is not sent; the work returns Retry, so
                        // WorkManager runs it again under its backoff policy and the id is checked
                        // afresh.
                        if (deviceManager.CurrentDevice.DeviceId == 0)
                        {
                            return p0.Set(Result.InvokeRetry());
                        }

                        // The token update is a static call on AndroidDeviceRegistrationManager;
                        // Success is set only after it completes without throwing.
                        await AndroidDeviceRegistrationManager.UpdateMessagingTokenToServer();
                        return p0.Set(Result.InvokeSuccess());
                    }
                    catch (comhub.Shared.Domain.Exceptions.ApiConnectionException ace)
                    {
                        // A connection failure is logged as a warning with its message only, not
                        // as an exception object, and then retried.
                        BootStrapper.Resolve<ILoggingManager>()
                            .Log(TAG, "Failed to register the FCM token to server (1). Message : " + ace.Message, LogLevel.Warn, TrackEventType.PushNotificationHandling);
                        return p0.Set(Result.InvokeRetry());
                    }
                    catch (AggregateException aggEx)
                    {
                        // Each inner exception that is not a connection failure is logged on its
                        // own. Connection failures inside the aggregate are left out of the log,
                        // and the result is Retry regardless.
                        foreach (var ex in aggEx.InnerExceptions)
                        {
                            if (!(ex is comhub.Shared.Domain.Exceptions.ApiConnectionException))
                            {
                                BootStrapper.Resolve<ILoggingManager>()
                                    .Log(TAG, ex, "Exception in sending new token to server. (2)", TrackEventType.PushNotificationHandling);
                            }
                        }

                        return p0.Set(Result.InvokeRetry());
                    }
                    catch (Exception e)
                    {
                        BootStrapper.Resolve<ILoggingManager>()
                            .Log(TAG, e, "Failed to register the FCM token to server (3).", TrackEventType.PushNotificationHandling);
                        return p0.Set(Result.InvokeRetry());
                    }
                });

            // The return value only names the future for debugging; completion comes through
            // p0.Set in the task.
            return TAG;
        }
    }
}
