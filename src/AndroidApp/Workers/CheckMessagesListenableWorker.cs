/*
 * Runs a WorkManager job that checks for new posts for the notification message code given in the
 * work input. StartWork hands the worker itself to CallbackToFutureAdapter, which calls
 * AttachCompleter to supply a completer. The check then runs on a thread-pool task, and the future
 * finishes only when that task sets Success or Retry on the completer.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using AndroidX.Concurrent.Futures;
using AndroidX.Work;
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
using Selvavan.Antenno.Mobile.Shared;
using System.Threading.Tasks;

namespace Selvavan.Antenno.Mobile.AndroidApp.Workers
{
    public class CheckMessagesListenableWorker : ListenableWorker, CallbackToFutureAdapter.IResolver
    {
        public const string TAG = "CheckMessagesListenableWorker";

        private Context context;

        public CheckMessagesListenableWorker(Context context, WorkerParameters workerParams)
             : base(context, workerParams)
        {
            this.context = context;
        }

        public override Google.Common.Util.Concurrent.IListenableFuture StartWork()
        {
            Log.Debug(TAG, "StartWork called..");
            // GetFuture calls AttachCompleter on this object straight away and returns a future
            // that stays pending until the completer is set.
            return CallbackToFutureAdapter.GetFuture(this);
        }

        Java.Lang.Object CallbackToFutureAdapter.IResolver.AttachCompleter(CallbackToFutureAdapter.Completer p0)
        {
            Log.Debug(TAG, "AttachCompleter called - Starting.");

            // A throw in the task is caught and retried like a failed check, so Set is always called
            // on the completer.
            var task = Task.Run(async () =>
            {
                try
                {
                    // The NotificationMessageCode input is read with GetString, which yields null
                    // when the key is absent, and is passed to CheckForNewPosts unchanged.
                    Log.Debug(TAG, "AttachCompleter called - Executing CheckForNewPosts");
                    // getting data from input
                    var notificationMessageCode = InputData.GetString("NotificationMessageCode");

                    // resolving check messages utility class
                    var checkAndNotifyMsg = BootStrapper.Resolve<AndroidCheckPostsAndNotifyManager>();

                    // executing check new messages
                    var checkResult = await checkAndNotifyMsg.CheckForNewPosts(notificationMessageCode);

                    Log.Debug(TAG, "AttachCompleter called - CheckForNewPosts completed");
                    // A true result ends the work; false asks WorkManager to run it again later
                    // under its backoff rules.
                    if (checkResult)
                    {
                        return p0.Set(Result.InvokeSuccess());
                    }

                    return p0.Set(Result.InvokeRetry());
                }
                catch (System.Exception e)
                {
                    Log.Error(TAG, "AttachCompleter called - CheckForNewPosts failed: " + e.Message);
                    return p0.Set(Result.InvokeRetry());
                }
            });

            // AttachCompleter returns before the task finishes; the returned TAG only labels the
            // future for debugging.
            return TAG;
        }
    }
}
