// Stand-in for Google Play services (Android.Gms.Common, Android.Gms.Tasks, Android.Gms.Extensions):
// availability always "Success"; a Gms Task wraps a finished .NET task, calls its listeners on the
// UI thread, can be blocked on (TasksClass.Await) and awaited (GetAwaiter).
using System;
using System.Runtime.CompilerServices;
using Android.Content;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        GoogleApiAvailability() { }

        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Always Success without checking the device, unlike the real call, which reports whether
        /// Play services are installed and usable.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
    }
}

namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener
    {
        void OnSuccess(Java.Lang.Object result);
    }

    public interface IOnFailureListener
    {
        void OnFailure(Java.Lang.Exception e);
    }

    public abstract class Task : Java.Lang.Object
    {
        internal readonly System.Threading.Tasks.Task<Java.Lang.Object> Inner;

        internal Task(System.Threading.Tasks.Task<Java.Lang.Object> inner) { Inner = inner; }

        internal static Task FromResult(Java.Lang.Object result) =>
            new DoneTask(System.Threading.Tasks.Task.FromResult(result));

        internal static Task FromException(Java.Lang.Exception e) =>
            new DoneTask(System.Threading.Tasks.Task.FromException<Java.Lang.Object>(e));

        public bool IsSuccessful => Inner.Status == System.Threading.Tasks.TaskStatus.RanToCompletion;

        /// <summary>
        /// The exceptionType argument is ignored and a failure is rethrown as the .NET task throws
        /// it, whereas Play services' getResult(Class) throws the failure only when it is of that
        /// class and wraps any other in a RuntimeExecutionException.
        /// </summary>
        public Java.Lang.Object GetResult(Java.Lang.Class exceptionType) => Inner.GetAwaiter().GetResult();

        public Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            Inner.ContinueWith(t =>
            {
                if (t.Status == System.Threading.Tasks.TaskStatus.RanToCompletion)
                    Android.StandIn.Ui.Post(() => listener.OnSuccess(t.Result));
            }, System.Threading.Tasks.TaskScheduler.Default);
            return this;
        }

        public Task AddOnFailureListener(IOnFailureListener listener)
        {
            Inner.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    var e = t.Exception.InnerException as Java.Lang.Exception
                        ?? new Java.Lang.Exception(t.Exception.InnerException.Message);
                    Android.StandIn.Ui.Post(() => listener.OnFailure(e));
                }
            }, System.Threading.Tasks.TaskScheduler.Default);
            return this;
        }
    }

    sealed class DoneTask : Task
    {
        internal DoneTask(System.Threading.Tasks.Task<Java.Lang.Object> inner) : base(inner) { }
    }

    public static class TasksClass
    {
        // Only TimeUnit.Seconds exists in this stand-in, so the timeout is in seconds.
        public static Java.Lang.Object Await(Task task, long timeout, Java.Util.Concurrent.TimeUnit unit)
        {
            if (!task.Inner.Wait(TimeSpan.FromSeconds(timeout)))
                throw new TimeoutException("Timed out waiting for Task");
            return task.Inner.Result;
        }
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static TaskAwaiter<Java.Lang.Object> GetAwaiter(this Android.Gms.Tasks.Task task) => task.Inner.GetAwaiter();
    }
}
