/*
 * Log severities from Debug at 0 to Error at 3, so numeric comparison ranks them.
 */
namespace Selvavan.Antenno.Mobile.Shared.Types;

public enum LogLevel
{
    Debug,
    Info,
    Warn,
    Error
}
