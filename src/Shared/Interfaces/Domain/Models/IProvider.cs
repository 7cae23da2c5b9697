/*
 * Names a provider by code, with a logo file name and website URL, extending IBaseModel.
 */
namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models
{
    public interface IProvider : IBaseModel
    {
        string ProviderCode { get; set; }
        string LogoFileName { get; set; }
        string ProviderWebsiteURL { get; set; }
    }
}
