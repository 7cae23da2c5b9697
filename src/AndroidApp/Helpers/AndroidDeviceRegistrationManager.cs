/*
 * Registers the Android device with a configuration server and keeps the server's copy of the
 * Firebase messaging token current. RegisterConfiguration gathers the installation id, app name
 * and version, OS release and a model/fingerprint description. It hands them to the resolved
 * IDeviceManager, then pushes the messaging token through UpdateMessagingTokenToServer.
 * RegisterConfigurationNoWait runs the same path on a background task; on an exception, or when
 * the device still holds id 0, it queues a unique WorkManager job instead. The token update is
 * static and guarded by one shared semaphore, so calls from any instance run one at a time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Extensions;
using Android.OS;
using Android.Util;
using comhub.Shared.Domain.Exceptions;
using AndroidX.Work;
using Selvavan.Antenno.Mobile.AndroidApp.Workers;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Types;
using Firebase.Installations;
using Firebase.Messaging;
using AndroidApp = Selvavan.Antenno.Mobile.AndroidApp;

namespace Selvavan.Antenno.Mobile.AndroidApp.Helpers
{
    public class AndroidDeviceRegistrationManager : IPlatformDeviceRegistrationManager
    {
        /// <summary>
        /// Set only after RegisterConfigProfile returns without throwing, and never reset to false
        /// afterwards; it stays true even if the token push that follows it fails.
        /// </summary>
        public bool HaveRegistered { get; private set; } = false;

        /// <summary>
        /// Exceptions are logged here and passed on to the caller. A failed call to the server
        /// inside RegisterConfigProfile is handled there and does not reach this method.
        /// </summary>
        public async Task RegisterConfiguration(bool logException)
        {
            // The server address comes from the APP_CONFIG_URI environment variable when that is
            // set, otherwise from the built-in default.
            var serviceUrl = System.Environment.GetEnvironmentVariable("APP_CONFIG_URI") ?? "https://api.reports.example/api/config";

            try
            {
                var installationId = await FirebaseInstallations.Instance.GetId();
                // The Firebase installation id, not the messaging token, is what gets sent as the
                // device identifier here.
                var gcmToken = (string)installationId;

                var applicationName = AntennoApplication.Current.ApplicationContext.Resources.GetString(Resource.String.app_name);
                var applicationVersion = ApplicationVersion;
                var releaseVersion = Build.VERSION.Release;
                // Model and build fingerprint are bracketed together, giving a description shaped
                // like "[model][fingerprint]".
                var deviceDescription = $"[{Build.Model}][{Build.Fingerprint}]";

                var deviceManager = BootStrapper.Resolve<IDeviceManager>();
                await deviceManager.RegisterConfigProfile(configProfileUri: serviceUrl, applicationName: applicationName, applicationVersion: applicationVersion, 
                    mobileOsVersion: releaseVersion, deviceIdentifier: gcmToken, mobileInfo: deviceDescription, logExceptions: logException);
                HaveRegistered = true;
                // ALTHOUGH... we only know the token we have here has a chance of getting updated, not that it has been
                // Let's do our best and update the server as soon as a registration is done
                await UpdateMessagingTokenToServer();
            }
            catch (Exception e) 
            {
                // Logged under the tag FirebaseInstanceId whatever the source, then rethrown so
                // callers such as RegisterConfigurationNoWait can choose a retry.
                Log.Error("FirebaseInstanceId", e.Message);
                throw;
            }
        }

        /// <summary>
        /// Read from the package's VersionName on each access; nothing is cached.
        /// </summary>
        public string ApplicationVersion => AntennoApplication.Current.PackageManager.GetPackageInfo(AntennoApplication.Current.PackageName, 0).VersionName;

        /// <summary>
        /// Fire-and-forget: returns at once, and any failure (or a phone left without a device id)
        /// hands the work to a unique background job instead of surfacing to the caller.
        /// </summary>
        public void RegisterConfigurationNoWait(bool logExceptions)
        {
            // Failures are logged at Error when the caller asked for exception logging and at Warn
            // otherwise; either way a retry is queued.
            LogLevel exceptionLogLevel = logExceptions ? LogLevel.Error : LogLevel.Warn;
            // The task is discarded, so the caller never observes its outcome; every exception is
            // caught inside it.
            var _ = Task.Run(async () =>
            {
                try
                {
                    await RegisterConfiguration(logExceptions);
                    // RegisterConfigProfile catches the server's failures: a phone still without a
                    // device id is handed to the worker.
                    if (BootStrapper.Resolve<IDeviceManager>().CurrentDevice.DeviceId == 0)
                        RegisterConfigurationNoWaitWithWorker(logExceptions);
                }
                catch (ApiConnectionException e)
                {
                    BootStrapper.Resolve<ILoggingManager>().Log("AndroidDeviceRegistrationManager_RegisterConfigurationNoWait", "ApiException registering device: " + e.Message, exceptionLogLevel, TrackEventType.WebServiceCall);
                    RegisterConfigurationNoWaitWithWorker(logExceptions);
                }
                catch (Exception e)
                {
                    // Any other failure, including one from the token push, takes the same worker
                    // fallback as a connection failure.
                    BootStrapper.Resolve<ILoggingManager>().Log("AndroidDeviceRegistrationManager_RegisterConfigurationNoWait", "Exception in ServerRegistrations: " + e.Message, exceptionLogLevel, TrackEventType.WebServiceCall);
                    RegisterConfigurationNoWaitWithWorker(logExceptions);
                }
            });
        }

        /// <summary>
        /// Queues a one-time DeviceRegistrationListenableWorker carrying the LogExceptions flag.
        /// Unique work with ExistingWorkPolicy.Keep drops a new request while a job under this name
        /// is still pending or running, so repeated failures do not stack jobs. Linear backoff from
        /// 10 seconds makes retries wait about 10, 20, 30 seconds and so on.
        /// </summary>
        void RegisterConfigurationNoWaitWithWorker(bool logExceptions)
        {
            var parameters = new Data.Builder()
                .PutBoolean("LogExceptions", logExceptions)
                .Build();

            var workRequest = new OneTimeWorkRequest.Builder(typeof(DeviceRegistrationListenableWorker))
                .AddTag("DeviceRegistrationListenableWorker")
                .SetInputData(parameters)
                .SetBackoffCriteria(BackoffPolicy.Linear, 10, Java.Util.Concurrent.TimeUnit.Seconds)
                .Build();

            var context = AndroidApp.AntennoApplication.Current.ApplicationContext;
            WorkManager.GetInstance(context).BeginUniqueWork("DeviceRegistrationListenableWorker", ExistingWorkPolicy.Keep, workRequest).Enqueue();
        }

        /// <summary>
        /// Static with a single permit, shared by every instance and by static callers, so token
        /// pushes never overlap and the compare-then-save on CurrentDevice happens one call at a
        /// time.
        /// </summary>
        private static SemaphoreSlim updateMessagingTokenToServerSemaphore = new SemaphoreSlim(1, 1);
        public static async Task UpdateMessagingTokenToServer()
        {
            var deviceManager = BootStrapper.Resolve<IDeviceManager>();

            // Fetched outside the semaphore; only the read, compare and write on the device record
            // are serialized.
            var token = await FirebaseMessaging.Instance.GetToken();
            var newToken = (string)token;

            await updateMessagingTokenToServerSemaphore.WaitAsync();
            try
            {
                var device = deviceManager.CurrentDevice;

                // Will not have been someone registered yet
                if (newToken == null || device.DeviceId == 0)
                    return;

                // Have we actually got a change to save to the server
                if (string.Equals(device.GcmToken, newToken) && device.TokenSavedToServer)
                    return;

                // Assigned before the server calls so both RegisterGcmToken and UpdateDeviceAsync
                // see the new value.
                device.GcmToken = newToken;

                // A device record lacking any of identifier, app name or version is filled from
                // the same sources RegisterConfiguration uses, so the token registration carries a
                // complete identity.
                if (string.IsNullOrEmpty(device.DeviceUniqueIdentifier) || string.IsNullOrEmpty(device.ApplicationName) || string.IsNullOrEmpty(device.AppVersion))
                {
                    var installationId = await FirebaseInstallations.Instance.GetId();
                    var deviceIdentifier = (string)installationId;

                    var applicationName = AntennoApplication.Current.ApplicationContext.Resources.GetString(Resource.String.app_name);
                    var applicationVersion = AntennoApplication.Current.PackageManager.GetPackageInfo(AntennoApplication.Current.PackageName, 0).VersionName;
                    device.DeviceUniqueIdentifier = deviceIdentifier;
                    device.ApplicationName = applicationName;
                    device.AppVersion = applicationVersion;
                }

                // If RegisterGcmToken throws, UpdateDeviceAsync is not reached and the exception
                // passes to the caller once the finally block frees the permit.
                await deviceManager.RegisterGcmToken(device);
                await deviceManager.UpdateDeviceAsync(device);
            }
            finally
            {
                // Runs on every exit, including both early returns, so the single permit is never
                // held after the method leaves.
                updateMessagingTokenToServerSemaphore.Release();
            }
        }
    }
}
