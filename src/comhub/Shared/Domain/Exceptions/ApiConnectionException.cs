using System;
using System.Net;

namespace comhub.Shared.Domain.Exceptions
{
    /// <summary>
    /// The server could not be reached; callers treat the device as offline.
    /// </summary>
    public class ApiConnectionException : Exception
    {
        public ApiConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public WebExceptionStatus Status { get; set; }
    }
}
