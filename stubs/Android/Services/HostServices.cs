// Stand-in host control (services part): what the device program and tests use to act on the
// outside services: pushes and tokens, the map, the position, the camera/gallery answer, and
// whether background work is still pending.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Firebase.Messaging;

namespace Android.StandIn
{
    internal static partial class Host
    {
        static FirebaseMessagingService messagingService;

        // Real milliseconds waited for each second of a worker's back-off.
        internal static double BackoffMillisPerSecond = 100;

        // True while WorkManager work is waiting, running or backing off.
        internal static bool ServicesBusy => AndroidX.Work.WorkManager.Busy;

        // The position the device reports (null until SetLocation).
        internal static Android.Locations.Location CurrentLocation { get; private set; }

        // Delivers a push to the app's FirebaseMessagingService (off the UI thread, as Firebase does).
        internal static void Push(IDictionary<string, string> data, string title = null, string body = null)
        {
            var notification = title == null && body == null ? null : new RemoteMessage.Notification(title, body);
            var message = new RemoteMessage(new Dictionary<string, string>(data), notification);
            var service = MessagingService();
            Worker(() => service.OnMessageReceived(message));
        }

        // Firebase's word that pushes were dropped before they reached the device.
        internal static void DeletedMessages()
        {
            var service = MessagingService();
            Worker(service.OnDeletedMessages);
        }

        // Makes a new messaging token, keeps it, and tells the app's messaging service.
        internal static void NewToken()
        {
            var token = FirebaseIds.NewToken();
            var service = MessagingService();
            Worker(() => service.OnNewToken(token));
        }

        // The app's subclass, looked for in the app's assembly first, then in every loaded one.
        static FirebaseMessagingService MessagingService()
        {
            if (messagingService == null)
            {
                var type = new[] { App?.GetType().Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies()).Where(a => a != null)
                    .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                    .FirstOrDefault(t => t.IsSubclassOf(typeof(FirebaseMessagingService)) && !t.IsAbstract)
                    ?? throw new InvalidOperationException("The app has no FirebaseMessagingService");
                messagingService = (FirebaseMessagingService)Activator.CreateInstance(type);
            }
            return messagingService;
        }

        // A click on the map last handed to the app (OnMapReady).
        internal static void MapClick(double latitude, double longitude) =>
            Ui.Run(() => CurrentMap().Click(new LatLng(latitude, longitude)));

        // A tap on that map's my-location button.
        internal static void MyLocationButton() => Ui.Run(() => CurrentMap().ClickMyLocationButton());

        static GoogleMap CurrentMap() => GoogleMap.Current ?? throw new InvalidOperationException("No map is shown");

        // Sets the device's current position (a fresh, 5 m accurate fix).
        internal static void SetLocation(double latitude, double longitude)
        {
            CurrentLocation = new Android.Locations.Location("gps")
            {
                Latitude = latitude,
                Longitude = longitude,
                Accuracy = 5,
                Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            };
        }

        // Answers the camera or gallery the app waits on with the image file at PATH: for a capture the
        // file is copied to the app's "output" Uri; for a pick the result's data is a content: Uri of it.
        internal static void Photo(string path)
        {
            var intent = PendingExternal ?? throw new InvalidOperationException("No camera or gallery is open");
            if (!File.Exists(path))
                throw new FileNotFoundException("No image at " + path);
            if (intent.Action == Android.Provider.MediaStore.ActionImageCapture)
            {
                var output = intent.GetExtra("output") as Android.Net.Uri
                    ?? throw new InvalidOperationException("The capture intent names no output Uri");
                var target = PathOf(output);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(path, target, true);
                AnswerExternal(Result.Ok, new Intent());
            }
            else
            {
                AnswerExternal(Result.Ok, new Intent().SetData(ContentUri(path)));
            }
        }
    }
}
