/*
 * Declares single content item screen state, loaded by id. Thanking takes separate callbacks for
 * the local and remote success. The two exclude calls also take a per-item callback of type
 * Action<long>, so they can report several ids. LogContentItemShareToServer returns void.
 */
using System;
using System.Threading.Tasks;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;

public interface IContentItemDetailViewModel
{
    IContentItem ContentItem { get; }
    event EventHandler OnViewModelDataChanged;
    Task LoadViewModelData(long contentItemId);
    Task DeleteContentItem(Action<string> onSuccessAction, Action<string> onFailAction);
    Task ThankContentItem(bool isThanked, Action<string> onLocalSuccessAction, Action<string> onRemoteSuccessAction, Action<string> onFailAction);
    void LogContentItemShareToServer();
    Task AddExcludePlaceTopic(Action<string> onSuccessAction, Action<string> onFailAction, Action<long> perItemAction);
    Task AddExcludeProfileTopic(Action<string> onSuccessAction, Action<string> onFailAction, Action<long> perItemAction);
}
