// Stand-in for Visual Studio App Center (Microsoft.AppCenter, .Analytics, .Crashes): prints what it is given.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static bool Configured { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            Configured = true;
            // Only records the start and prints the secret and service names; the real App Center
            // SDK starts the listed services and sends their data to the App Center backend.
            Console.WriteLine($"AppCenter.Start {appSecret} [{string.Join(", ", services.Select(s => s.Name))}]");
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            Console.WriteLine($"AppCenter.Analytics.TrackEvent {name} {Format(properties)}");

        internal static string Format(IDictionary<string, string> properties) =>
            properties == null ? "" : "{" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            Console.WriteLine($"AppCenter.Crashes.TrackError {exception.GetType().Name}: {exception.Message} {Analytics.Analytics.Format(properties)}");
    }
}
