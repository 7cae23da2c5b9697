/*
 * Gives a summary a long item id on top of IBaseSummaryViewModel.
 */
namespace Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;

public interface ISummaryViewModel : IBaseSummaryViewModel
{
    long SummaryItemId { get; }
}
