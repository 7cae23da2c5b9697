/*
 * Place type filters with explicit values, so reordering the members keeps their numbers.
 */
namespace Selvavan.Antenno.Mobile.Shared.Types;

public enum GooglePlayServicePlaceType
{
    TYPE_FILTER_ADDRESS = 2,
    TYPE_FILTER_ESTABLISHMENT = 34
}
