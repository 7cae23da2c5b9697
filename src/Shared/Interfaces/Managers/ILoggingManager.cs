/*
 * Declares the logging surface. Five Log overloads run from full forms, taking a level or an
 * exception plus an event type and optional extra details, down to short forms with only a tag and
 * a message or exception. Two variants take a leading userMessage to show to the user. Trace sits
 * beside a settable TraceEnabled flag.
 */
using System;
using System.Collections.Generic;
using Selvavan.Antenno.Mobile.Shared.Types;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Managers
{
    public interface ILoggingManager
    {
        void Log(string tag, string message, LogLevel logLevel, TrackEventType trackEventType, Dictionary<string, string> extraDetails = null);
        void Log(string tag, Exception exception, string message, TrackEventType trackEventType, Dictionary<string, string> extraDetails = null);
        void Log(string tag, string message, LogLevel logLevel);
        void Log(string tag, Exception exception, string message);
        void Log(string tag, Exception exception);
        void LogExceptionWithToast(string userMessage, string tag, Exception exception, string message, TrackEventType trackEventType, Dictionary<string, string> extraDetails = null);
        void LogWithToast(string userMessage, string tag, string message, LogLevel logLevel, TrackEventType trackEventType, Dictionary<string, string> extraDetails = null); 

        Boolean TraceEnabled { get; set; }
        void Trace(string tag, string message);
    }
}
