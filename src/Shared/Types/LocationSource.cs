/*
 * Where a report location came from. UnknownSource is 0 and so is the default value.
 */
namespace Selvavan.Antenno.Mobile.Shared.Types;

public enum LocationSource
{
    UnknownSource,
    NotSelected,
    Photo,
    DeviceLocation,
    EnteredAddress,
    SelectedOnMap,
    None
}
