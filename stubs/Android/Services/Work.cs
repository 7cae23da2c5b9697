// Stand-in for AndroidX WorkManager (AndroidX.Work), CallbackToFutureAdapter (AndroidX.Concurrent.Futures)
// and Guava's ListenableFuture (Google.Common.Util.Concurrent): enqueued workers run on the thread pool,
// unique work honours Keep/Append/Replace, and a Retry result runs again after its back-off
// (while the back-offs add up to at most WorkManager.MaxBackoffSeconds; back-off seconds are scaled to
// Host.BackoffMillisPerSecond).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Google.Common.Util.Concurrent;
using Java.Util.Concurrent;
using AndroidX.Concurrent.Futures;

namespace Google.Common.Util.Concurrent
{
    public interface IListenableFuture
    {
    }
}

namespace AndroidX.Concurrent.Futures
{
    public class CallbackToFutureAdapter : Java.Lang.Object
    {
        CallbackToFutureAdapter() { }

        // Calls AttachCompleter at once (on the caller's thread); the future ends with what the
        // completer is given.
        public static IListenableFuture GetFuture(IResolver callback)
        {
            var completer = new Completer();
            try
            {
                callback.AttachCompleter(completer);
            }
            catch (System.Exception e)
            {
                completer.Source.TrySetException(e);
            }
            // A completer that is never set leaves this future unfinished forever, while the real
            // adapter fails the future once the completer is garbage-collected.
            return new Future(completer.Source.Task);
        }

        public interface IResolver
        {
            Java.Lang.Object AttachCompleter(Completer completer);
        }

        public sealed class Completer : Java.Lang.Object
        {
            internal readonly System.Threading.Tasks.TaskCompletionSource<Java.Lang.Object> Source =
                new System.Threading.Tasks.TaskCompletionSource<Java.Lang.Object>(System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);

            internal Completer() { }

            public bool Set(Java.Lang.Object value) => Source.TrySetResult(value);
        }

        internal sealed class Future : Java.Lang.Object, IListenableFuture
        {
            internal readonly System.Threading.Tasks.Task<Java.Lang.Object> Task;

            internal Future(System.Threading.Tasks.Task<Java.Lang.Object> task) { Task = task; }
        }
    }
}

namespace AndroidX.Work
{
    public class Data : Java.Lang.Object
    {
        readonly Dictionary<string, object> values;

        internal Data(Dictionary<string, object> values) { this.values = values; }

        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;

        public bool GetBoolean(string key, bool defaultValue) =>
            values.TryGetValue(key, out var v) && v is bool b ? b : defaultValue;

        public class Builder : Java.Lang.Object
        {
            readonly Dictionary<string, object> values = new Dictionary<string, object>();

            public Builder PutString(string key, string value) { values[key] = value; return this; }

            public Builder PutBoolean(string key, bool value) { values[key] = value; return this; }

            public Data Build() => new Data(new Dictionary<string, object>(values));
        }
    }

    public class BackoffPolicy : Java.Lang.Object
    {
        internal readonly bool IsExponential;

        BackoffPolicy(bool exponential) { IsExponential = exponential; }

        public static BackoffPolicy Exponential { get; } = new BackoffPolicy(true);
        public static BackoffPolicy Linear { get; } = new BackoffPolicy(false);
    }

    public class ExistingWorkPolicy : Java.Lang.Object
    {
        ExistingWorkPolicy() { }

        public static ExistingWorkPolicy Append { get; } = new ExistingWorkPolicy();
        public static ExistingWorkPolicy Keep { get; } = new ExistingWorkPolicy();
        public static ExistingWorkPolicy Replace { get; } = new ExistingWorkPolicy();
    }

    public class WorkerParameters : Java.Lang.Object
    {
        internal readonly Data InputData;

        internal WorkerParameters(Data inputData) { InputData = inputData; }
    }

    public abstract class ListenableWorker : Java.Lang.Object
    {
        readonly WorkerParameters parameters;

        public ListenableWorker(Context appContext, WorkerParameters workerParams) { parameters = workerParams; }

        public Data InputData => parameters.InputData;

        public abstract IListenableFuture StartWork();

        public abstract class Result : Java.Lang.Object
        {
            internal readonly string Kind;

            Result(string kind) { Kind = kind; }

            public static Result InvokeSuccess() => new Outcome("Success");
            public static Result InvokeRetry() => new Outcome("Retry");

            sealed class Outcome : Result
            {
                internal Outcome(string kind) : base(kind) { }
            }
        }
    }

    public abstract class WorkRequest : Java.Lang.Object
    {
        internal Type WorkerType;
        internal Data InputData = new Data.Builder().Build();
        internal BackoffPolicy Backoff = BackoffPolicy.Exponential;
        internal long BackoffSeconds = 30;

        internal WorkRequest() { }
    }

    public class OneTimeWorkRequest : WorkRequest
    {
        OneTimeWorkRequest() { }

        public class Builder : Java.Lang.Object
        {
            readonly OneTimeWorkRequest request = new OneTimeWorkRequest();

            public Builder(Type workerClass) { request.WorkerType = workerClass; }

            /// <summary>
            /// The tag is dropped here, while the real WorkManager keeps it so work can be found or
            /// cancelled by tag.
            /// </summary>
            public Builder AddTag(string tag) => this;

            public Builder SetInputData(Data inputData) { request.InputData = inputData; return this; }

            // Only TimeUnit.Seconds exists in this stand-in, so the delay is in seconds.
            public Builder SetBackoffCriteria(BackoffPolicy backoffPolicy, long backoffDelay, TimeUnit timeUnit)
            {
                request.Backoff = backoffPolicy;
                // The delay is stored as given, while the real WorkManager clamps it to between 10
                // seconds and 5 hours.
                request.BackoffSeconds = backoffDelay;
                return this;
            }

            public OneTimeWorkRequest Build() => request;
        }
    }

    public interface IOperation
    {
    }

    public abstract class WorkContinuation : Java.Lang.Object
    {
        internal WorkContinuation() { }

        public abstract IOperation Enqueue();
    }

    public abstract class WorkManager : Java.Lang.Object
    {
        internal const long MaxBackoffSeconds = 600;

        static readonly WorkManager instance = new Manager();
        static readonly Dictionary<string, Unique> unique = new Dictionary<string, Unique>();
        static int pending;

        internal WorkManager() { }

        // True while any enqueued work is waiting, running or backing off.
        internal static bool Busy => Volatile.Read(ref pending) > 0;

        public static WorkManager GetInstance(Context context) => instance;

        public WorkContinuation BeginUniqueWork(string uniqueWorkName, ExistingWorkPolicy existingWorkPolicy, OneTimeWorkRequest work) =>
            new Continuation(uniqueWorkName, existingWorkPolicy, work);

        sealed class Manager : WorkManager { }

        sealed class Unique
        {
            public System.Threading.Tasks.Task Tail = System.Threading.Tasks.Task.CompletedTask;
            public int Generation;
            public int Active;
        }

        sealed class Operation : Java.Lang.Object, IOperation { }

        sealed class Continuation : WorkContinuation
        {
            readonly string name;
            readonly ExistingWorkPolicy policy;
            readonly OneTimeWorkRequest request;

            internal Continuation(string name, ExistingWorkPolicy policy, OneTimeWorkRequest request)
            {
                this.name = name;
                this.policy = policy;
                this.request = request;
            }

            public override IOperation Enqueue()
            {
                lock (unique)
                {
                    if (!unique.TryGetValue(name, out var u))
                        unique[name] = u = new Unique();
                    if (policy == ExistingWorkPolicy.Keep && u.Active > 0)
                    {
                        Console.WriteLine($"WorkManager: {name} already pending, kept");
                        return new Operation();
                    }
                    if (policy == ExistingWorkPolicy.Replace && u.Active > 0)
                    {
                        // Work not started yet is dropped, and running work gets no further tries.
                        u.Generation++;
                        u.Tail = System.Threading.Tasks.Task.CompletedTask;
                    }
                    var generation = u.Generation;
                    u.Active++;
                    Interlocked.Increment(ref pending);
                    // Appended work runs here whatever the earlier work ended with, while the real
                    // Append fails or cancels the new work when the earlier work failed or was
                    // cancelled.
                    u.Tail = u.Tail.ContinueWith(_ => Run(name, u, generation, request), System.Threading.Tasks.TaskScheduler.Default).Unwrap();
                }
                return new Operation();
            }
        }

        static async System.Threading.Tasks.Task Run(string name, Unique u, int generation, OneTimeWorkRequest request)
        {
            try
            {
                long waited = 0;
                for (var attempt = 1; u.Generation == generation; attempt++)
                {
                    var result = await RunOnce(request);
                    Console.WriteLine($"WorkManager: {name} ({request.WorkerType.Name}) try {attempt}: {result}");
                    var seconds = request.Backoff.IsExponential ? request.BackoffSeconds << (attempt - 1) : request.BackoffSeconds * attempt;
                    // The real WorkManager keeps retrying with no limit on the total wait.
                    if (result != "Retry" || (waited += seconds) > MaxBackoffSeconds)
                        return;
                    await System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(seconds * Android.StandIn.Host.BackoffMillisPerSecond));
                }
            }
            finally
            {
                lock (unique)
                    u.Active--;
                Interlocked.Decrement(ref pending);
            }
        }

        static async System.Threading.Tasks.Task<string> RunOnce(OneTimeWorkRequest request)
        {
            try
            {
                var worker = (ListenableWorker)Activator.CreateInstance(request.WorkerType,
                    Android.App.Application.Context, new WorkerParameters(request.InputData));
                var future = (CallbackToFutureAdapter.Future)worker.StartWork();
                var result = await future.Task;
                return (result as ListenableWorker.Result)?.Kind ?? "Failure";
            }
            catch (System.Exception e)
            {
                Console.WriteLine($"WorkManager: {request.WorkerType.Name} failed: {e}");
                return "Failure";
            }
        }
    }
}
