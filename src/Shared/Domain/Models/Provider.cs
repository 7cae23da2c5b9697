/*
 * Carries a provider's code, logo file name and website address, with no key or SQLite attributes
 * of its own.
 */
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;

namespace Selvavan.Antenno.Mobile.Shared.Domain.Models
{
    public class Provider : BaseModel, IProvider
    {
        public Provider()
        {
        }

        public string ProviderCode { get; set; }

        public string LogoFileName { get; set; }

        public string ProviderWebsiteURL { get; set; }
    }
}
