/*
 * Names the three navigation tabs, numbered 0 to 2 in the order declared.
 */
namespace Selvavan.Antenno.Mobile.Shared.Types;

public enum AntennoNavigationTab
{
    ContentItems,
    Places,
    Reports
}
