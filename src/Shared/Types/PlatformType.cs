/*
 * Platforms the app runs on. Unknown is 0 and so is the default value.
 */
namespace Selvavan.Antenno.Mobile.Shared.Types;

public enum PlatformType
{
    Unknown,
    Android,
    IOS,
    Windows
}
