/*
 * Wraps an IHttpService in typed GET, POST, PUT and DELETE helpers that the derived services use,
 * and recovers when the server rejects the token or moves its API. Each helper serializes its body
 * with Json.NET and funnels into DoWebRequest. DoWebRequest blocks on the HTTP call and marks the
 * device online on success; on failure it logs the request and its inner exceptions. A 401 or 505
 * answer triggers RegisterNewConfigProfileAgain, which posts the current device to the profile
 * configuration URI, copies the returned details into the current profile and device and saves
 * both, and then the original request is sent once more. Connection-level failures set the device
 * offline and surface as ApiConnectionException, and anything else is rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Types;
using Selvavan.Antenno.Mobile.Shared.Utilities;
using comhub.Shared.Domain.Exceptions;
using Newtonsoft.Json;

namespace Selvavan.Antenno.Mobile.Shared.Services
{
    public class BaseService
    {
        private readonly IHttpService _httpService;

        /// <summary>
        /// Set while RegisterNewConfigProfileAgain registers, so that a 401 or 505 answer to that
        /// registration is thrown rather than met by registering again without end.
        /// </summary>
        private static readonly AsyncLocal<bool> _registeringAgain = new AsyncLocal<bool>();

        /// <summary>
        /// Resolved from the device manager on every access, so derived services read whatever the
        /// device manager reports at call time, including fields RegisterNewConfigProfileAgain has
        /// just rewritten.
        /// </summary>
        protected IConfigProfile currentConfigProfile
        {
            get { return BootStrapper.Resolve<IDeviceManager>().CurrentConfigProfile; }
        }

        public BaseService(IHttpService httpService)
        {
            _httpService = httpService;
        }
        

        /// <summary>
        /// Posts the device as JSON and reads the answer as a ConfigProfile, returning null for a
        /// null or empty answer. It deserializes with Json.NET defaults, not
        /// Configuration.JsonSettings, and catches nothing from the post.
        /// </summary>
        public async Task<IConfigProfile> RegisterNewConfigProfile(string configProfileUri, IDevice device)
        {
            var response = await PostRequest(configProfileUri, device);
            if (!string.IsNullOrEmpty(response))
            {
                var result = JsonConvert.DeserializeObject<ConfigProfile>(response);
                return result;
            }
            return null;
        }

        #region Request Functionality

        /// <summary>
        /// The only helper that parses the answer for the caller, using Configuration.JsonSettings;
        /// it labels the request application/json, while the body-carrying helpers use text/json.
        /// </summary>
        public async Task<T> GetRequest<T>(string uri, Dictionary<string, string> parameters = null, Dictionary<string, string> headers = null, bool skipServerToken = false)
        {
            var response = await WebRequest(uri, "GET", "application/json", null, parameters, headers, skipServerToken);

            var model = JsonConvert.DeserializeObject<T>(response, Configuration.JsonSettings);

            return model;
        }

        /// <summary>
        /// Serializes postData with Json.NET defaults and returns the raw response text, which
        /// callers parse themselves.
        /// </summary>
        public async Task<string> PostRequest<T>(string uri, T postData, Dictionary<string, string> parameters = null, Dictionary<string, string> headers = null, bool skipServerToken = false)
        {
            var postDataJson = JsonConvert.SerializeObject(postData);

            var response = await WebRequest(uri, "POST", "text/json", postDataJson, parameters, headers, skipServerToken);

            return response;
        }

        /// <summary>
        /// Sends the stream unchanged under the given MIME type; going through
        /// WebRequestWithStream, it gets the file upload timeout instead of the default one.
        /// </summary>
        public async Task<string> PostStreamRequest(string uri, Stream postDataStream, string mimeType, Dictionary<string, string> parameters = null, Dictionary<string, string> headers = null, bool skipServerToken = false)
        {
            var response = await WebRequestWithStream(uri, "POST", mimeType, postDataStream, parameters, headers, skipServerToken);
            return response;
        }

        /// <summary>
        /// A null postData sends no body at all rather than the JSON text null, which is how
        /// bodiless PUTs such as CompleteIssueReport are made.
        /// </summary>
        public async Task<string> PutRequest(string uri, object postData = null, Dictionary<string, string> parameters = null, Dictionary<string, string> headers = null, bool skipServerToken = false)
        {
            var postDataJson = postData == null ? null : JsonConvert.SerializeObject(postData);
            var response = await WebRequest(uri, "PUT", "text/json", postDataJson, parameters, headers, skipServerToken);
            return response;
        }

        /// <summary>
        /// Same null-body rule as PutRequest, with DELETE as the method.
        /// </summary>
        public async Task<string> DeleteRequest(string uri, object postData = null, Dictionary<string, string> parameters = null, Dictionary<string, string> headers = null, bool skipServerToken = false)
        {
            var postDataJson = postData == null ? null : JsonConvert.SerializeObject(postData);
            var response = await WebRequest(uri, "DELETE", "text/json", postDataJson, parameters, headers, skipServerToken);
            return response;
        }

        public async Task<string> WebRequest(string uri, string method, string contentType, string postData = null, Dictionary<string, string> parameters = null, Dictionary<string, string> headers = null, bool skipServerToken = false)
        {
            var response = await DoWebRequest(uri, method, contentType, postData: postData, parameters: parameters, headers: headers, skipServerToken: skipServerToken);

            return response;
        }

        /// <summary>
        /// The only path that overrides the timeout, passing FileUploadTimeout; every other request
        /// keeps DefaultTimeout.
        /// </summary>
        public async Task<string> WebRequestWithStream(string uri, string method, string contentType, Stream postDataStream = null, Dictionary<string, string> parameters = null, Dictionary<string, string> headers = null, bool skipServerToken = false)
        {
            var response = await DoWebRequest(uri, method, contentType, postDataStream: postDataStream, parameters: parameters, headers: headers, skipServerToken: skipServerToken, requestTimeout: CommonConstants.WebApi.ApiManagement.FileUploadTimeout);

            return response;
        }

        /// <summary>
        /// The helpers above pass either a string body or a stream, never both. Blocking on .Result
        /// makes a failed send surface as an AggregateException, the only type caught here, and its
        /// inner exceptions decide between retrying, ApiConnectionException and rethrowing.
        /// </summary>
        private async Task<string> DoWebRequest(string uri, string method, string contentType, string postData = null, 
            Stream postDataStream = null, Dictionary<string, string> parameters = null, Dictionary<string, string> headers = null, bool skipServerToken = false, int requestTimeout = CommonConstants.WebApi.ApiManagement.DefaultTimeout)
        {
            try
            {
                var response = _httpService.SendRequest(uri, method, contentType, serializedData: postData, dataStream: postDataStream, parameters: parameters, headers: headers, skipServerToken: skipServerToken, requestTimeout: requestTimeout).Result;
                // Any send that returns without throwing marks the device online again, whatever
                // the response text holds.
                BootStrapper.Resolve<IDeviceManager>().IsOnline = true;
                return response;
            }
            catch (AggregateException ae)
            {
                // Keys stay unique: parameters get a P- prefix and headers an H- prefix, so they
                // cannot clash with the fixed keys or with each other, which Dictionary.Add would
                // reject.
                var metaData = new Dictionary<string, string>();
                metaData.Add("URI", uri);
                metaData.Add("method", method);
                metaData.Add("contentType", contentType);
                metaData.Add("postData", postData);
                if (parameters != null && parameters.Count > 0)
                {
                    foreach (var parameter in parameters)
                    {
                        metaData.Add("P-" + parameter.Key, parameter.Value);
                    }
                }

                if (headers != null && headers.Count > 0)
                {
                    foreach (var header in headers)
                    {
                        metaData.Add("H-" + header.Key, header.Value);
                    }
                }

                // Inner exceptions are numbered from 1, so two of them give ex1 type:, ex1
                // message:, ex2 type: and so on, with an extra exN status: entry for each
                // WebException.
                var exceptionNumber = 0;
                foreach (var exception in ae.InnerExceptions)
                {
                    exceptionNumber++;
                    metaData.Add("ex" + exceptionNumber + " type:", exception.GetType().Name);
                    if (exception is WebException)
                    {
                        metaData.Add("ex" + exceptionNumber + " status:", ((WebException) exception).Status.ToString());
                    }
                    metaData.Add("ex" + exceptionNumber + " message:", exception.Message);
                }

                // Logged before any recovery is tried, so a failure that ends in a successful
                // retry still leaves a record.
                BootStrapper.Resolve<ILoggingManager>().Log("BaseService", "Exception making WebServiceCall", LogLevel.Info, TrackEventType.WebServiceCall, metaData);

                // Do our web call processing: either retry after re-registering, or throw an exception identifiable as 
                // an ApiConnectionException. UI can take responsibility of cleaning things up, and showing relevant message.

                foreach (var exception in ae.InnerExceptions)
                {
                    if (exception is WebException)
                    {
                        var webException = (WebException) exception;
                        // Only a ProtocolError that came with a response carries an HTTP status; a
                        // ProtocolError without one skips this block and is judged by the status
                        // range below.
                        if (webException.Status == WebExceptionStatus.ProtocolError && webException.Response != null)
                        {
                            var httpWebResponse = (HttpWebResponse) webException.Response;
                            if (httpWebResponse.StatusCode == HttpStatusCode.Unauthorized && !_registeringAgain.Value) //401
                            {
                                // Maybe it's a stale token: register the ConfigProfile again and retry.
                                await RegisterNewConfigProfileAgain();

                                // Now that the ConfigProfile was registered again, try our web request again - this time letting it fail
                                // The first try read the stream to its end, so it is sent again from the start.
                                postDataStream?.Seek(0, SeekOrigin.Begin);
                                // A single retry that always sends the server token, even if the
                                // first call skipped it. If it fails, the exception from .Result
                                // leaves this catch block unhandled and reaches the caller.
                                var retryResult = _httpService.SendRequest(uri, method, contentType, serializedData: postData, dataStream: postDataStream, parameters: parameters, headers: headers, skipServerToken: false, requestTimeout: requestTimeout).Result;
                                return retryResult;
                            }
                            else if (httpWebResponse.StatusCode == HttpStatusCode.HttpVersionNotSupported && !_registeringAgain.Value) //505
                            {
                                // Our API URLs changed - the new configure profile URI is sent in the response body.
                                // Set that on our current profile and register again.
                                var configProfile = BootStrapper.Resolve<IDeviceManager>().CurrentConfigProfile;
                                // The whole body is taken as the new URI. It is stored on the
                                // current profile before registering because
                                // RegisterNewConfigProfileAgain reads ConfigureProfileApiUri from
                                // the current profile.
                                using (var reader = new StreamReader(httpWebResponse.GetResponseStream()))
                                {
                                    var newConfigureProfileApiUri = reader.ReadToEnd();
                                    configProfile.ConfigureProfileApiUri = newConfigureProfileApiUri;
                                }

                                await RegisterNewConfigProfileAgain();

                                postDataStream?.Seek(0, SeekOrigin.Begin);
                                // Same single retry, with the server token, as in the 401 case.
                                var retryResult = _httpService.SendRequest(uri, method, contentType, serializedData: postData, dataStream: postDataStream, parameters: parameters, headers: headers, skipServerToken: false, requestTimeout: requestTimeout).Result;
                                return retryResult;
                            }
                            // Any other HTTP error status, or a 401 or 505 answer to the registration
                            // made here, leaves this exception alone and moves on to the next inner
                            // exception. It is rethrown at the end if nothing else matches.
                            continue;
                        }
                        // Cast to uint so the check reads as numbers: in WebExceptionStatus, 0 is
                        // Success and RequestProhibitedByProxy is the last value. The range
                        // therefore spans the failure statuses, for example ConnectFailure (2) or
                        // Timeout (14).
                        uint webExceptionStatus = (uint) webException.Status;

                        if (webExceptionStatus >= 1 && webExceptionStatus <= (uint) WebExceptionStatus.RequestProhibitedByProxy)
                        {
                            // Cant contact service.
                            BootStrapper.Resolve<IDeviceManager>().IsOnline = false;
                            // The original exception is kept as the inner one and its status
                            // copied, so a caller can tell a timeout from a name resolution
                            // failure.
                            var apiConnectionException = new ApiConnectionException("Could not contact the Antenno server.", exception);
                            apiConnectionException.Status = webException.Status;
                            throw apiConnectionException;
                        }             

                        // Other web exceptions.. fall through..
                    } // if (exception is WebException)
                }

                // Rethrows the AggregateException unchanged when no inner exception matched, for
                // example a 500 answer or an exception that is not a WebException.
                throw;
            }
        }

        /// <summary>
        /// Registers the current device again against the current profile's configuration URI. It
        /// copies the server's base URI, profile id, token, configuration URI and created date into
        /// the stored profile, then the device id and dates into the device, saving each in turn.
        /// If registration returns null, nothing is changed or saved and the caller still retries
        /// with the old details. Exceptions from the registration, including a 401 or 505 to it,
        /// are not caught here.
        /// </summary>
        private async Task<IConfigProfile> RegisterNewConfigProfileAgain()
        {
            var deviceManager = BootStrapper.Resolve<IDeviceManager>();
            var configProfile = deviceManager.CurrentConfigProfile;
            var device = deviceManager.CurrentDevice;

            // go register a new profile, We will get our profile back again, with all new details. 
            _registeringAgain.Value = true;
            var newConfigProfile = await RegisterNewConfigProfile(configProfile.ConfigureProfileApiUri, device);
            if (newConfigProfile != null)
            {
                configProfile.ApiBaseUri = newConfigProfile.ApiBaseUri;
                configProfile.ConfigProfileId = newConfigProfile.ConfigProfileId;
                configProfile.ServerToken = newConfigProfile.ServerToken;
                configProfile.ConfigureProfileApiUri = newConfigProfile.ConfigureProfileApiUri;
                configProfile.CreatedDate = newConfigProfile.CreatedDate;
                await deviceManager.UpdateConfigProfileAsync(configProfile);

                device.DeviceId = newConfigProfile.DeviceId;
                device.DeviceLastActiveDate = newConfigProfile.DeviceLastActiveDate;
                device.DeviceRegisteredDate = newConfigProfile.DeviceRegisteredDate;
                await deviceManager.UpdateDeviceAsync(deviceManager.CurrentDevice);
            }

            // The callers use the configProfile object that was updated and saved above, not this result. 
            return newConfigProfile;
        }

        #endregion
    }
}
