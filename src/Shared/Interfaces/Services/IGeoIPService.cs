/*
 * Declares one parameterless call that yields a suggested GeoCoordinate.
 */
using System.Threading.Tasks;
using comhub.Shared.Domain.Utilities;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Services;

public interface IGeoIPService
{
    Task<GeoCoordinate> GetSuggestedLocation();
}
