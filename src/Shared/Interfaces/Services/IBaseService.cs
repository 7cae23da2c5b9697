/*
 * Declares the generic request helpers built over HTTP: GET, POST and PUT take a URI, optional
 * query parameters and headers, and a skipServerToken flag that defaults to false, and return the
 * response body as a string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Services;

public interface IBaseService
{
    Task<IConfigProfile> RequestNewConfigProfile();
    Task<string> GetRequest<T>(string uri, Dictionary<string, string> parameters = null,
        Dictionary<string, string> headers = null, bool skipServerToken = false);
    Task<string> PostRequest<T>(string uri, T postData, Dictionary<string, string> parameters = null,
        Dictionary<string, string> headers = null, bool skipServerToken = false);
    Task<string> PutRequest(string uri, object postData, Dictionary<string, string> parameters = null,
        Dictionary<string, string> headers = null, bool skipServerToken = false);
}
