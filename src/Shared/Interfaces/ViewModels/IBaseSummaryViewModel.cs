namespace Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;

/// <summary>
/// Common base of the summary view models shown in lists.
/// </summary>
public interface IBaseSummaryViewModel
{
}
