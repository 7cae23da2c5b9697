// Stand-in for Firebase Installations and Firebase Cloud Messaging (Firebase.Installations,
// Firebase.Messaging): the installation id and messaging token are made once per install and kept
// in the app's data folder (SpecialFolder.Personal); pushes and new tokens are delivered by Host.Push / Host.NewToken.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace Firebase.Installations
{
    public class FirebaseInstallations : Java.Lang.Object
    {
        FirebaseInstallations() { }

        public static FirebaseInstallations Instance { get; } = new FirebaseInstallations();

        /// <summary>
        /// Returns an already finished task with an id made and kept locally, while the real
        /// Firebase Installations gets the id asynchronously from Firebase's servers.
        /// </summary>
        public Android.Gms.Tasks.Task GetId() => Android.Gms.Tasks.Task.FromResult(Android.StandIn.FirebaseIds.InstallationId());
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessaging : Java.Lang.Object
    {
        FirebaseMessaging() { }

        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        /// <summary>
        /// The token is made locally and its task is already finished, whereas the real Firebase
        /// Cloud Messaging gets the token from Firebase's servers.
        /// </summary>
        public Android.Gms.Tasks.Task GetToken() => Android.Gms.Tasks.Task.FromResult(Android.StandIn.FirebaseIds.Token());
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnDeletedMessages() { }

        public virtual void OnMessageReceived(RemoteMessage message) { }

        public virtual void OnNewToken(string token) { }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;

        internal RemoteMessage(IDictionary<string, string> data, Notification notification)
        {
            Data = data;
            this.notification = notification;
        }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            internal Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }

            public string Body { get; }
        }
    }
}

namespace Android.StandIn
{
    // The ids kept in the app's data folder.
    internal static class FirebaseIds
    {
        static readonly object gate = new object();

        internal static string InstallationId() => ReadOrMake("firebase-installation-id", () => "f" + Random(21));

        internal static string Token() => ReadOrMake("firebase-messaging-token", () => InstallationId() + ":APA91b" + Random(134));

        internal static string NewToken()
        {
            lock (gate)
            {
                var token = InstallationId() + ":APA91b" + Random(134);
                File.WriteAllText(Path.Combine(Host.StoragePath(), "firebase-messaging-token"), token);
                return token;
            }
        }

        static string ReadOrMake(string fileName, Func<string> make)
        {
            lock (gate)
            {
                var path = Path.Combine(Host.StoragePath(), fileName);
                if (File.Exists(path))
                    return File.ReadAllText(path);
                var value = make();
                File.WriteAllText(path, value);
                return value;
            }
        }

        static string Random(int length) =>
            Convert.ToBase64String(RandomNumberGenerator.GetBytes(length)).Replace('+', '-').Replace('/', '_').Substring(0, length);
    }
}
