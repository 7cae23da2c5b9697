/*
 * Adds place name and address to a long-keyed summary.
 */
namespace Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;

public interface IPlaceSummaryViewModel : ISummaryViewModel
{
    string PlaceName { get; }
    string PlaceAddress { get; }
}
