/*
 * Runs a WorkManager job that registers the device configuration and checks for multiple device
 * records, then judges success by whether the device's last-active date moved. StartWork passes
 * the worker to CallbackToFutureAdapter, whose AttachCompleter callback starts the work on a
 * thread-pool task and returns at once. The try and each catch end by setting Success or Retry on
 * the completer, which is what finishes the future WorkManager waits on.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using AndroidX.Concurrent.Futures;
using AndroidX.Work;

using Selvavan.Antenno.Mobile.Shared;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Selvavan.Antenno.Mobile.AndroidApp.Workers
{
    using System;
    using System.Threading.Tasks;

    using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;

    public class DeviceRegistrationListenableWorker : ListenableWorker, CallbackToFutureAdapter.IResolver
    {
        public const string TAG = "DeviceRegistrationListenableWorker";

        private Context context;

        public DeviceRegistrationListenableWorker(Context context, WorkerParameters workerParams)
             : base(context, workerParams)
        {
            this.context = context;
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
                        // AppCenter is started only when it is not yet configured, so a worker
                        // running in a process where it is already set up does not start it again.
                        if (!AppCenter.Configured)
                        {
                            AppCenter.Start(
                                "APPCENTER_APP_SECRET", typeof(Analytics), typeof(Crashes));
                            Log.Info("AppCenter", "Have initialised AppCenter Antenno Android - AntennoFirebaseMessagingService.OnMessageReceived");
                        }

                        var deviceManager = BootStrapper.Resolve<IDeviceManager>();
                        // The flag defaults to true when the work input has no LogExceptions
                        // entry.
                        var logExceptions = InputData.GetBoolean("LogExceptions", true);
                        // A null last-active date is recorded as 0 ticks so it can be compared
                        // with the value read after registration.
                        var lastActiveDateBefore = deviceManager.CurrentDevice.DeviceLastActiveDate.HasValue
                            ? deviceManager.CurrentDevice.DeviceLastActiveDate.Value.Ticks
                            : 0;

                        BootStrapper.Resolve<Shared.Interfaces.Managers.ILoggingManager>().Log(TAG, "Launching Device Registration ", Shared.Types.LogLevel.Debug, Shared.Types.TrackEventType.LogMessage);
                        await BootStrapper.Resolve<IPlatformDeviceRegistrationManager>().RegisterConfiguration(logExceptions);
                        await deviceManager.CheckAndTrackMultipleDeviceRecords();
                        var lastActiveDateAfter = deviceManager.CurrentDevice.DeviceLastActiveDate.HasValue
                            ? deviceManager.CurrentDevice.DeviceLastActiveDate.Value.Ticks
                            : 0;

                        // Success needs a nonzero device id and a changed last-active date. For
                        // example, a date that goes from null (0) to a set value passes, while a
                        // date that is the same before and after, including null both times, gives
                        // Retry even though registration threw nothing.
                        if ((deviceManager.CurrentDevice.DeviceId == 0) || (lastActiveDateAfter == lastActiveDateBefore))
                        {
                            return p0.Set(Result.InvokeRetry());
                        }

                        return p0.Set(Result.InvokeSuccess());
                    }
                    catch (comhub.Shared.Domain.Exceptions.ApiConnectionException ace)
                    {
                        // Connection failures are logged as a warning with only their message,
                        // then retried.
                        BootStrapper.Resolve<Shared.Interfaces.Managers.ILoggingManager>()
                            .Log(TAG, "Error in Device Registration  (1). Message : " + ace.Message, Shared.Types.LogLevel.Warn, Shared.Types.TrackEventType.LogMessage);
                        return p0.Set(Result.InvokeRetry());
                    }
                    catch (AggregateException aggEx)
                    {
                        // Inner connection failures are left out of the log; every other inner
                        // exception is logged, and the work is retried either way.
                        foreach (var ex in aggEx.InnerExceptions)
                        {
                            if (!(ex is comhub.Shared.Domain.Exceptions.ApiConnectionException))
                            {
                                BootStrapper.Resolve<Shared.Interfaces.Managers.ILoggingManager>()
                                    .Log(TAG, ex, "Error in Device Registration  (2)");
                            }
                        }

                        return p0.Set(Result.InvokeRetry());
                    }
                    catch (Exception e)
                    {
                        BootStrapper.Resolve<Shared.Interfaces.Managers.ILoggingManager>()
                            .Log(TAG, e, "Error in Device Registration  (3)");
                        return p0.Set(Result.InvokeRetry());
                    }
                });

            return TAG;
        }
    }
}
