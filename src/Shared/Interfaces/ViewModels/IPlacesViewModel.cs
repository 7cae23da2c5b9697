/*
 * Declares the place list screen state. It holds summaries looked up by place id, loaded
 * asynchronously, and DeletePlace reports its outcome through callbacks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;

public interface IPlacesViewModel
{
    event EventHandler OnViewModelDataChanged;
    IList<IPlaceSummaryViewModel> AllPlaces { get; }
    IPlaceSummaryViewModel GetPlace(long placeId);
    Task LoadViewModelData();
    void DeletePlace(long placeId, Action<string> onSuccessAction, Action<string> onFailAction);
}
