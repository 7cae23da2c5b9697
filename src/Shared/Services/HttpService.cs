/*
 * Performs a single HTTP exchange with HttpWebRequest. It builds a query string, applies caller
 * headers, then device identity headers from the device manager, writes at most one body source,
 * and returns the response text. Headers must be set before the request stream is opened, because
 * HttpWebRequest rejects header changes after that point.
 */
using Selvavan.Antenno.Mobile.Shared.Types;
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Threading.Tasks;
using System.IO;
using comhub.Shared.Domain.Exceptions;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Utilities;
using Selvavan.Antenno.Mobile.Shared.Constants;

namespace Selvavan.Antenno.Mobile.Shared.Services
{
    public class HttpService : Interfaces.Services.IHttpService
    {
        public string ServerToken { private get; set; }


        public HttpService()
        {
        }

        /// <summary>
        /// Returns the response body as text, or null when the body is empty. serializedData takes
        /// precedence over dataStream when both are given. requestTimeout is in milliseconds, the
        /// unit HttpWebRequest.Timeout uses.
        /// </summary>
        public async Task<string> SendRequest(string uri, string method, string contentType, string serializedData = null, Stream dataStream = null, Dictionary<string, string> parameters = null, Dictionary<string, string> headers = null, bool skipServerToken = false, int requestTimeout = CommonConstants.WebApi.ApiManagement.DefaultTimeout)
        {
            // Append query parameters
            String strParameters = "?";
            if (parameters != null && parameters.Count > 0)
            {
                foreach (var param in parameters)
                {
                    strParameters = strParameters + param.Key + "=" + param.Value + "&";
                }
            }
            // Removes the last character. With no parameters, "?" becomes empty; with a=1 and b=2,
            // "?a=1&b=2&" becomes "?a=1&b=2".
            strParameters = strParameters.Remove(strParameters.Length - 1, 1);
            Console.WriteLine("HttpService.SendRequest: URL: " + uri + strParameters);

            // Construct real request url
            var request = (HttpWebRequest)HttpWebRequest.Create(uri + strParameters);
            request.Timeout = requestTimeout;
            request.ContentType = contentType;
            request.Method = method;

            // Set headers if valid
            if(headers != null && headers.Count > 0)
            {
                foreach (var header in headers)
                {
                    // Adding a restricted header such as Content-Type this way throws; such
                    // headers are set through request properties instead.
                    request.Headers.Add(header.Key, header.Value);
                }
            }

            // Set server token & device details
            var deviceManager = BootStrapper.Resolve<IDeviceManager>();
            // Identity headers come after caller headers and use Set, so they replace any caller
            // header with the same name. Whenever a profile exists, CurrentDevice must be
            // non-null.
            if (deviceManager.CurrentConfigProfile != null && !skipServerToken)
            {
                request.Headers.Set("serverToken", deviceManager.CurrentConfigProfile.ServerToken);
                request.Headers.Set("deviceId", deviceManager.CurrentDevice.DeviceId.ToString());
                request.Headers.Set("messagingToken", deviceManager.CurrentDevice.GcmToken);
            }

            if (!String.IsNullOrEmpty(serializedData))
            {
                // Throw serialized data into request
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(serializedData);
                    streamWriter.Flush();
                    streamWriter.Close();
                }
            }
            else if (dataStream != null)
            {
                using (var requestContent = request.GetRequestStream())
                {
                    int size = 1024;
                    byte[] buffer = new byte[size];
                    int value = 0;
                    // Copies in 1 KB chunks until Read returns 0. The caller's stream is read from
                    // its current position and is not disposed here.
                    while ((value = dataStream.Read(buffer, 0, size)) > 0)
                    {
                        requestContent.Write(buffer, 0, value);
                    }

                    requestContent.Flush();
                    requestContent.Close();
                }
            }
            else
            {
                // With no body, the content length is declared as zero.
                request.ContentLength = 0;
            }

            // GetResponse blocks the calling thread and throws WebException for error status
            // codes, so failed calls surface as exceptions rather than null.
            using (var response = request.GetResponse())
            {
                using (var stream = response.GetResponseStream())
                {
                    StreamReader sr = new StreamReader(stream, System.Text.Encoding.Default);
                    var responseData = await sr.ReadToEndAsync();
                    if (!String.IsNullOrEmpty(responseData))
                    {
                        return responseData;
                    }
                }
            }
            return null;
        }
    }
}
