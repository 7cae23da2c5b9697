// Stand-in for Android.Runtime (Mono.Android): the JNI ownership enum of the Application ctor and the
// unhandled-exception event, raised here for exceptions escaping work on the UI thread.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        internal RaiseThrowableEventArgs(Exception exception) { Exception = exception; }

        public Exception Exception { get; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static void Raise(Exception exception) => UnhandledExceptionRaiser?.Invoke(null, new RaiseThrowableEventArgs(exception));
    }
}
