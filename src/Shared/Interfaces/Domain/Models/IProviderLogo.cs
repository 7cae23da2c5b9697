using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Newtonsoft.Json;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models
{
    /// <summary>
    /// This is the interface for the ProviderLogo table 
    /// </summary>
    public interface IProviderLogo : IBaseModel
    {
        string ProviderCode { get; set; }

        string LogoFilename { get; set; }

        /// <summary>
        /// Local file path of the cached logo, looked up by ProviderCode.
        /// </summary>
        string PathToFile { get; set; }
    }
}
