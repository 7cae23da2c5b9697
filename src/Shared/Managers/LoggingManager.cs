/*
 * Writes log entries to Android logcat and, when App Center is configured, sends errors to Crashes
 * and warnings to Analytics. Each entry carries a string dictionary that is filled with the
 * message and with device details from IDeviceManager, then flattened into one line for logcat.
 * The short overloads forward with TrackEventType.LogMessage. The toast variants log first and
 * then post a long Toast on the main looper. The logging methods are async void, so callers cannot
 * await them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Util;
using Android.Widget;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Managers.Strategy;
using Selvavan.Antenno.Mobile.Shared.Types;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using SharedApp = Android.App.Application;

namespace Selvavan.Antenno.Mobile.Shared.Managers
{
    public class LoggingManager : ILoggingManager
    {
        /// <summary>
        /// Detail keys: the message goes under "Message" and the device summary under
        /// "ConfigProfile". An entry the caller already supplied under either key is kept.
        /// </summary>
        const string MessageTag = "Message";
        const string DeviceTag = "ConfigProfile";

        private bool _traceEnabled = false;

        public LoggingManager(IDeviceManager deviceManager)
        {
            DeviceManager = deviceManager;
        }

        private IDeviceManager DeviceManager { get; set; }

        /// <summary>
        /// A dictionary passed by the caller is modified in place by the entries added below.
        /// </summary>
        public async void Log(string tag, string message, LogLevel logLevel, TrackEventType trackEventType, Dictionary<string, string> extraDetails = null)
        {
            if (extraDetails == null)
            {
                extraDetails = new Dictionary<string, string>();
            }

            if (!string.IsNullOrEmpty(message) && !extraDetails.ContainsKey(MessageTag))
            {
                extraDetails.Add(MessageTag, message);
            }

            try
            {
                // A NullReferenceException while fetching device details is replaced by a fixed
                // explanatory entry instead of ending the log call.
                if (!extraDetails.ContainsKey(DeviceTag))
                {
                    extraDetails.Add(DeviceTag, await DeviceManager.GetRunningApplicationInformationAsync());
                }
            }
            catch (NullReferenceException)
            {                
                // device is not configured yet
                if (!extraDetails.ContainsKey(DeviceTag))
                {
                    extraDetails.Add(DeviceTag, "Unable to retrieve device details - is this the first call after install?");
                }
            }

            // Flattens the entries in dictionary order as "Key: Value, " and trims the trailing
            // separator. Example: Message "x" and ConfigProfile "Device Id: 5 ..." give "Message:
            // x, ConfigProfile: Device Id: 5 ...". Trailing spaces or commas at the end of the
            // last value are trimmed too.
            string extraDetailsSummary = extraDetails.Aggregate(string.Empty, (current, detail) => current + $"{detail.Key}: {detail.Value}, ");

            extraDetailsSummary = extraDetailsSummary.TrimEnd(' ').TrimEnd(',');
            
            string logFormattedMessage = string.Format("{0} -- TrackEvent: {1}, ExtraDetails: {2}", logLevel.ToString().ToUpper(), trackEventType, extraDetailsSummary);

            // Only the four listed levels reach logcat; any other value is skipped.
            switch (logLevel)
            {
                case LogLevel.Error:
                    Android.Util.Log.Error(tag, logFormattedMessage);
                    break;
                case LogLevel.Warn:
                    Android.Util.Log.Warn(tag, logFormattedMessage);
                    break;
                case LogLevel.Info:
                    Android.Util.Log.Info(tag, logFormattedMessage);
                    break;
                case LogLevel.Debug:
                    Android.Util.Log.Debug(tag, logFormattedMessage);
                    break;
            }

            // Only Error and Warn go to App Center. Errors are sent as a new, never-thrown
            // Exception built from tag and message, and warnings as an event named
            // "{trackEventType}: {tag}"; Info and Debug stay local.
            if (AppCenter.Configured)
            {
                if (logLevel == LogLevel.Error)
                {
                    Crashes.TrackError(new Exception(tag + ": " + message), extraDetails);
                }
                else if(logLevel == LogLevel.Warn)
                {
                    Analytics.TrackEvent(trackEventType + ": " + tag, extraDetails);
                }
            }
        }

        public async void Log(string tag, Exception exception, string message, TrackEventType trackEventType, Dictionary<string, string> extraDetails = null)
        {
            if (extraDetails == null)
            {
                extraDetails = new Dictionary<string, string>();
            }

            if (!string.IsNullOrEmpty(message) && !extraDetails.ContainsKey(MessageTag))
            {
                extraDetails.Add(MessageTag, message);
            }            

            try
            {
                if (!extraDetails.ContainsKey(DeviceTag))
                {
                    extraDetails.Add(DeviceTag, await DeviceManager.GetRunningApplicationInformationAsync());
                }
            }
            catch (NullReferenceException)
            {
                // device is not configured yet
                if (!extraDetails.ContainsKey(DeviceTag))
                {
                    extraDetails.Add(DeviceTag, "Unable to retrieve device details - is this the first call after install?");
                }
            }

            string extraDetailsSummary;
            // Summary building is guarded here, so a failure still produces a log line carrying
            // the exception.
            try
            {
                extraDetailsSummary = extraDetails.Aggregate(string.Empty, (current, detail) => current + $"{detail.Key}: {detail.Value}, ");
                extraDetailsSummary = extraDetailsSummary.TrimEnd(' ').TrimEnd(',');
            }
            catch (Exception ex2)
            {
                extraDetailsSummary = "An unexpected error occured summarising this issue: " + ex2.Message;
            }


            // Always written at Error level. StackTrace is null for an exception that was never
            // thrown, hence the empty-string fallback.
            string logFormattedMessage = string.Format("{0} -- TrackEvent: {1}, ExtraDetails: {2}, Exception Message: {3} Exception Stack Trace: {4}", LogLevel.Error.ToString().ToUpper(), trackEventType, extraDetailsSummary, exception.Message, (exception.StackTrace ?? string.Empty));

            Android.Util.Log.Error(tag, logFormattedMessage);

            if (AppCenter.Configured)
            {
                // The tag is added as a detail because TrackError receives the original exception
                // and has no separate tag argument.
                if (!extraDetails.ContainsKey("Tag"))
                {
                    extraDetails.Add("Tag", tag);
                }
                Crashes.TrackError(exception, extraDetails);
            }

        }



        public void Log(string tag, string message, LogLevel logLevel) => Log(tag, message, logLevel, TrackEventType.LogMessage);

        public void Log(string tag, Exception exception, string message) => Log(tag, exception, message, TrackEventType.LogMessage);

        /// <summary>
        /// With a null message, no Message entry is added.
        /// </summary>
        public void Log(string tag, Exception exception) => Log(tag, exception, null, TrackEventType.LogMessage);

        public async void LogExceptionWithToast(string userMessage, string tag, Exception exception, string message, TrackEventType trackEventType, Dictionary<string, string> extraDetails = null)
        {
            try
            {
                Log(tag, exception, message, trackEventType, extraDetails);
                if (userMessage != null)
                {
                    // Posting to the main looper lets this be called from background threads,
                    // since the Toast is shown on the UI thread. A null userMessage logs without a
                    // toast.
                    var mainLooper = new Handler(Looper.MainLooper);
                    mainLooper.Post(() => Toast.MakeText(SharedApp.Context, userMessage, ToastLength.Long).Show());
                }
            }
            catch (Exception newexception)
            {
                // Failures while creating the handler or posting are written straight to logcat
                // with both the original and the new message.
                Android.Util.Log.Error(tag, "LogExceptionWithToast - unexpected problem managing exception. Original:" + exception.Message + "     --- New:" + newexception.Message);
            }

        }


        public async void LogWithToast(string userMessage, string tag, string message, LogLevel logLevel, TrackEventType trackEventType, Dictionary<string, string> extraDetails = null)
        {
            try
            {
                Log(tag, message, logLevel, trackEventType, extraDetails);
                if (userMessage != null) {
                    var mainLooper = new Handler(Looper.MainLooper);
                    mainLooper.Post(() => Toast.MakeText(SharedApp.Context, userMessage, ToastLength.Long).Show());
                }
            }
            catch (Exception ex2)
            {
                Android.Util.Log.Error(tag, "LogWithToast - unexpected problem managing exception. Original:" + message + "     --- New:" + ex2.Message);
            }

        }

        public bool TraceEnabled
        {
            get
            {
                return _traceEnabled;
            }
            set
            {
                _traceEnabled = false;
            }
        }

        public void Trace(string tag, string message)
        {
            //no implementation at present
        }
    }
}
