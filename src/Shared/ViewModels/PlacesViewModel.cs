/*
 * Keeps a sorted in-memory list of place summaries and lets the view fetch or delete one place.
 * LoadViewModelData must run first: it fills AllPlaces from the repository and raises
 * OnViewModelDataChanged, and until then GetPlace and DeletePlace have no list to search.
 * DeletePlace removes the place through the profile service, then the repository, then the list,
 * and reports back only through its callbacks.
 */
using Autofac;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Repository;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Selvavan.Antenno.Mobile.Shared.ViewModels
{
    public class PlacesViewModel : BaseViewModel, IPlacesViewModel
    {
        private IIssueReportManager issueReportManager;

        public PlacesViewModel(IDeviceManager deviceManager, IIssueReportManager issueReportManager, IAntennoRepository antennoRepository, ILoggingManager loggingManager)
            : base(deviceManager, antennoRepository, loggingManager)
        {
            this.issueReportManager = issueReportManager;
        }

        public event EventHandler OnViewModelDataChanged;

        public IList<IPlaceSummaryViewModel> AllPlaces { get; private set; }

        public async Task LoadViewModelData()
        {
            var allPlaces = await AntennoRepository.GetAllPlaces();
            var places = new List<IPlaceSummaryViewModel>();
            foreach (var p in allPlaces)
            {
                // Autofac binds each NamedParameter by constructor parameter name, so these
                // strings must stay equal to the parameter names of the registered implementation.
                var placeViewModel = BootStrapper.Resolve<IPlaceSummaryViewModel>(
                       new NamedParameter("summaryItemId", p.PlaceId),
                       new NamedParameter("placeName", p.PlaceName),
                       new NamedParameter("placeAddress", p.AddressTextWithoutCountry));
                places.Add(placeViewModel);
            }
            // OrderBy is stable and uses the default string comparer, so places named "Home" and
            // "Attic" come out as "Attic", "Home", and equal names keep repository order; the
            // result is a fresh List, which lets DeletePlace remove from it.
            AllPlaces = places.ToList().OrderBy(x => x.PlaceName).ToList();
            ThrowViewModelDataChangedEvent();
        }

        public IPlaceSummaryViewModel GetPlace(long placeId)
        {
            // Single throws when no summary, or more than one, has this id.
            var existingPlace = AllPlaces.Single(x => x.SummaryItemId == placeId);
            return existingPlace;
        }

        /// <summary>
        /// Being async void, this cannot be awaited by callers; errors are caught here and turned
        /// into the fail callback.
        /// </summary>
        public async void DeletePlace(long placeId, Action<string> onSuccessAction, Action<string> onFailAction)
        {
            try
            {
                var placeToDelete = AllPlaces.Single(x => x.SummaryItemId == placeId);

                // The service call comes first, so if it throws, the repository and the list are
                // left untouched.
                await BootStrapper.Resolve<IProfileService>().DeletePlace(placeId);
                await AntennoRepository.DeletePlaceAndItsContentItem(placeId);
                AllPlaces.Remove(placeToDelete);
                await issueReportManager.ExpireIssueReportTypes();
                if (onSuccessAction != null)
                    onSuccessAction.Invoke("Deleted");
                else
                    onFailAction.Invoke("Could not delete the item");
                if (OnViewModelErrorsChanged != null)
                    OnViewModelErrorsChanged.Invoke(this, null);
            }
            catch (Exception e)
            {
                // An ApiConnectionException is not logged, but it still reaches the fail callback
                // below.
                if (!(e is comhub.Shared.Domain.Exceptions.ApiConnectionException))
                {    
                    BootStrapper.Resolve<ILoggingManager>().Log(nameof(PlacesViewModel), e, "Exception in DeletePlace", TrackEventType.LogMessage, null);
                }
                if (onFailAction != null)
                    onFailAction.Invoke("Could not delete the item");
            }
        }

        public event EventHandler OnViewModelErrorsChanged;

        private void ThrowViewModelDataChangedEvent()
        {
            if (OnViewModelDataChanged != null)
                OnViewModelDataChanged(this, null);
        }
    }
}
