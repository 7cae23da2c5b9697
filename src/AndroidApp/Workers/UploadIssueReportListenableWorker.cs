/*
 * Runs a WorkManager job that uploads a locally stored issue report, identified by the
 * LocalIssueReportId work input. AttachCompleter, called through CallbackToFutureAdapter from
 * StartWork, starts a thread-pool task. The task loads a cloned report view model, opens a stream
 * for each photo through the content resolver, then completes the submission. It sets Success on
 * the completer when submission finishes and Retry when the try throws, so a failed upload is
 * attempted again from loading onward.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Selvavan.Antenno.Mobile.AndroidApp.Workers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Android.Content;
    using Android.Net;
    using Android.Runtime;
    using Android.Util;

    using AndroidX.Concurrent.Futures;
    using AndroidX.Work;

    using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
    using Selvavan.Antenno.Mobile.Shared;
    using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
    using Selvavan.Antenno.Mobile.Shared.ViewModels;

    public class UploadIssueReportListenableWorker : ListenableWorker, CallbackToFutureAdapter.IResolver
    {
        public const string TAG = "UploadIssueReportListenableWorker";
        /// <summary>
        /// Kept for its ContentResolver, which opens the photo URIs in GetIOStreamsForImageFiles.
        /// </summary>
        private Context context;

        public UploadIssueReportListenableWorker(Context context, WorkerParameters workerParams)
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
                        if (!AppCenter.Configured)
                        {
                            AppCenter.Start(
                                "APPCENTER_APP_SECRET", typeof(Analytics), typeof(Crashes));
                            Log.Info("AppCenter", "Have initialised AppCenter Antenno Android - AntennoFirebaseMessagingService.OnMessageReceived");
                        }

                        var deviceMgr = BootStrapper.Resolve<Shared.Interfaces.Managers.IDeviceManager>();
                        var loggingManager = BootStrapper.Resolve<Shared.Interfaces.Managers.ILoggingManager>();

                        loggingManager.Log(TAG, "Launching Issue Report upload", Shared.Types.LogLevel.Debug, Shared.Types.TrackEventType.LogMessage);

                        var issueReportId = InputData.GetString("LocalIssueReportId");

                        var reportVM = BootStrapper.Resolve<IReportViewModel>();
                        // Further steps run on the object Clone returns, not on the instance the
                        // container handed out.
                        reportVM = reportVM.Clone();

                        // The order matters: data must be loaded before photos are read from it,
                        // and photo streams must be attached before CompleteSubmission runs.
                        await reportVM.LoadViewModelData(issueReportId, true);

                        await this.GetIOStreamsForImageFiles(reportVM);

                        await reportVM.CompleteSubmission(true);

                        return p0.Set(Result.InvokeSuccess());
                    }
                    catch (comhub.Shared.Domain.Exceptions.ApiConnectionException ace)
                    {
                        // Connection errors are logged as warnings with the message only; the
                        // other catches log the exception object.
                        BootStrapper.Resolve<Shared.Interfaces.Managers.ILoggingManager>()
                            .Log(TAG, "Error in Device Registration  (1). Message : " + ace.Message, Shared.Types.LogLevel.Warn, Shared.Types.TrackEventType.LogMessage);
                        return p0.Set(Result.InvokeRetry());
                    }
                    catch (AggregateException aggEx)
                    {
                        // Only inner exceptions that are not connection failures are logged; the
                        // result is Retry in every case.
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

        /// <summary>
        /// Maps each photo URL of the view model to an open stream and hands the list to
        /// UpdatePhotoAssets. For example, a report with two photos yields two ReportPhotoViewModel
        /// entries in the same order as Photos. With no photos, UpdatePhotoAssets is not called at
        /// all.
        /// </summary>
        private async Task GetIOStreamsForImageFiles(IReportViewModel theVM)
        {
            var imageUrls = theVM.Photos.Select(n => n.Url).ToList();

            if (imageUrls.Any())
            {
                var photoStreams = new List<ReportPhotoViewModel>();

                foreach (var imageUrl in imageUrls)
                {
                    var uri = Android.Net.Uri.Parse(imageUrl);
                    // Streams are opened one at a time. An exception from any of them ends this
                    // method, and the caller's catch sets Retry.
                    var theFileStream = await AndroidHelpers.AsStreamAsync(uri, this.context.ContentResolver);
                    photoStreams.Add(new ReportPhotoViewModel { ImageURL = imageUrl, FileStream = theFileStream });
                }

                theVM.UpdatePhotoAssets(photoStreams);
            }
        }
    }
}
