/*
 * Declares the content item list screen state. AllContentItems holds summary view models,
 * refreshed by LoadViewModelData and announced through OnViewModelDataChanged. Every action after
 * loading is addressed by content item id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;

public interface IContentItemsViewModel
{
    event EventHandler OnViewModelDataChanged;
    IList<IContentItemSummaryViewModel> AllContentItems { get; }
    Task<bool> CheckIfAnyPlaceExist();
    Task LoadViewModelData();
    /// <summary>
    /// Returns void, unlike the other actions here, so success or failure arrives only through the
    /// callbacks.
    /// </summary>
    void DeleteContentItem(long contentItemId, Action<string> onSuccessAction, Action<string> onFailAction);
    Task ThankContentItem(long contentItemId, bool isThanked, Action<string> onLocalSuccessAction, Action<string> onRemoteSuccessAction, Action<string> onFailAction);
    void LogContentItemShareToServer(long contentItemId);
    Task AddExcludePlaceTopic(long contentItemId, Action<string> onSuccessAction, Action<string> onFailAction, Action<long> perItemAction);
    Task AddExcludeProfileTopic(long contentItemId, Action<string> onSuccessAction, Action<string> onFailAction, Action<long> perItemAction);
}
