/*
 * Declares the single low-level request call. It takes a method and content type, a body as
 * serialized text or as a stream, optional parameters and headers, and a timeout defaulting to
 * CommonConstants.WebApi.ApiManagement.DefaultTimeout, and returns a string.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Selvavan.Antenno.Mobile.Shared.Utilities;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Services;

public interface IHttpService
{
    Task<string> SendRequest(string uri, string method, string contentType, string serializedData = null, 
        Stream dataStream = null, Dictionary<string, string> parameters = null,
        Dictionary<string, string> headers = null, bool skipServerToken = false, int requestTimeout = CommonConstants.WebApi.ApiManagement.DefaultTimeout);
}
