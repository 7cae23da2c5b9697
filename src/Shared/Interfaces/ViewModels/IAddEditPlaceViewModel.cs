/*
 * Declares add/edit place screen state: name, address text, optional coordinates and external
 * place id, with error strings for name and address. Views fill fields through the Populate
 * methods, check them with the Validate methods, and listen to the data and error events. Save and
 * cancel report their outcomes only through string callbacks.
 */
using System;
using System.Threading.Tasks;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;

public interface IAddEditPlaceViewModel
{
    string PlaceNameError { get; }
    string AddressTextError { get; }
    string PlaceName { get; }
    string AddressText { get; }
    double? Latitude { get; }
    double? Longitude { get; }
    string ExternalPlaceId { get; }
    event EventHandler OnViewModelDataChanged;
    event EventHandler OnViewModelErrorsChanged;
    Task LoadViewModelData(long placeId);
    void PopulatePlaceName(string placeName);
    void ValidatePlaceName();
    void PopulateAddressDetail(string addressText, double? lat, double? lng, string externalPlaceId);
    void ValidateAddressDetail();
    void CancelAddEditPlace(Action<string> onCancelAction);
    void SavePlace(Action<string> onSuccessAction, Action<string> onFailAction);
}
