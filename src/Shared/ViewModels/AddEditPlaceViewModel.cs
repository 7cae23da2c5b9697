/*
 * Backs a screen that either creates a new place or renames an existing one. LoadViewModelData
 * must run first: it sets the private place, and every member except the getters and
 * CancelAddEditPlace dereferences it. The view pushes input in through the Populate methods, which
 * only write into place. The Validate methods read place back and set the two error strings.
 * SavePlace validates, calls the profile manager for the remote add or rename, then writes the
 * local repository, and reports through the supplied callbacks or through the errors event.
 */
using System;
using System.Threading.Tasks;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Repository;
using Selvavan.Antenno.Mobile.Shared.Types;

namespace Selvavan.Antenno.Mobile.Shared.ViewModels
{
    public class AddEditPlaceViewModel : BaseViewModel, Shared.Interfaces.ViewModels.IAddEditPlaceViewModel
    {
        public AddEditPlaceViewModel(
            IDeviceManager deviceManager, IAntennoRepository antennoRepository, ILoggingManager loggingManager)
            :base(deviceManager, antennoRepository, loggingManager)
        {
        }

        /// <summary>
        /// Holds the place being edited and stays null until LoadViewModelData finishes, which is
        /// why the getters below fall back to empty strings or null.
        /// </summary>
        private IPlace place;

        /// <summary>
        /// An empty string means the last check passed, and null means no check has run yet;
        /// SavePlace treats both as "no error" because it tests with IsNullOrEmpty.
        /// </summary>
        public string PlaceNameError { get; private set; }
        public string AddressTextError { get; private set; }

        public string PlaceName => place == null ? string.Empty : place.PlaceName;
        public string AddressText => place == null ? string.Empty : place.AddressText;
        /// <summary>
        /// Null when no place is loaded, when the place has no Location, or when no coordinate has
        /// been set yet.
        /// </summary>
        public double? Latitude => place?.Location?.Lat;
        public double? Longitude => place?.Location?.Lng;
        public string ExternalPlaceId => place == null ? string.Empty : place.ExternalPlaceId;

        public event EventHandler OnViewModelDataChanged;
        public event EventHandler OnViewModelErrorsChanged;

        public async Task LoadViewModelData(long placeId)
        {
            // An id of 0 selects add mode, so the place is a new instance resolved from
            // BootStrapper instead of a repository lookup.
            if (placeId == 0)
                place = BootStrapper.Resolve<IPlace>();
            else 
                place = await AntennoRepository.GetPlaceById(placeId);

            // Raised only after place is assigned, so handlers can read the getters; the EventArgs
            // argument is null.
            OnViewModelDataChanged?.Invoke(this, null);
        }

        public void PopulatePlaceName(string placeName)
        {
            // Trims surrounding whitespace before storing, so "  Home  " is stored as "Home" and
            // the length check counts the trimmed text; a null argument throws here.
            place.PlaceName = placeName.Trim();
        }

        public void ValidatePlaceName()
        {
            // Cleared first so an old error does not outlive a corrected name; each check returns
            // on failure, so only one message is kept.
            PlaceNameError = string.Empty;

            if (string.IsNullOrWhiteSpace(place.PlaceName))
            { 
                PlaceNameError = "A nickname must be entered";
                return;
            }

            // A 20-character name passes and a 21-character name fails.
            if (place.PlaceName.Length > 20)
            {
                PlaceNameError = "The nickname must be less than 20 characters";
                return;
            }
        }

        /// <summary>
        /// Writes all four address fields from one selection; it assigns into place.Location
        /// without creating it, so Location must already exist.
        /// </summary>
        public void PopulateAddressDetail(string addressText, double? lat, double? lng, string externalPlaceId)
        {
            place.AddressText = addressText;
            place.Location.Lat = lat;
            place.Location.Lng = lng;
            place.ExternalPlaceId = externalPlaceId;
        }

        public void ValidateAddressDetail()
        {
            // Checks run in order and stop at the first failure, so empty text is reported before
            // missing or bad coordinates.
            AddressTextError = string.Empty;

            if (string.IsNullOrWhiteSpace(place.AddressText))
            {
                AddressTextError = "A street address or place must be entered";
                return;
            }

            if (place.AddressText.Length > 200)
            {
                AddressTextError = "The street address or place must be less than 200 characters";
                return;
            }

            // Text with null coordinates means no entry was picked, so the message asks the user
            // to choose from the list.
            if (place.Location.Lat == null || place.Location.Lng == null)
            {
                AddressTextError = "You must choose an address or place from the list";
                return;
            }

            // Bounds are inclusive: latitude 90 with longitude -180 passes, but latitude 90.5
            // fails.
            if (place.Location.Lat < -90 || place.Location.Lat > 90 || place.Location.Lng < -180 || place.Location.Lng > 180)
            {
                AddressTextError = "This address has invalid coordinates";
                return;
            }
        }

        public void CancelAddEditPlace(Action<string> onCancelAction)
        {
            // A positive PlaceId marks an existing place, so the message says nothing was changed;
            // a null or unsaved place gets "No place added".
            onCancelAction?.Invoke(place != null && place.PlaceId > 0 ? "No changes made" : "No place added");
        }

        public void SavePlace(Action<string> onSuccessAction, Action<string> onFailAction)
        {
            // switch to synchrounous, because we have nowhere to await to
            var saveTask = Task.Run(async () => 
            { 
                // PlaceId 0 means add, so both address and name are validated; the rename branch
                // sends only the id and name, so it validates only the name.
                if (place.PlaceId == 0)
                {
                    ValidateAddressDetail();
                    ValidatePlaceName();

                    // A validation failure does not call onFailAction; the view must handle
                    // OnViewModelErrorsChanged and read the two error properties.
                    if (!string.IsNullOrEmpty(AddressTextError) || !string.IsNullOrEmpty(PlaceNameError))
                    {
                        OnViewModelErrorsChanged?.Invoke(this, null);
                        return;
                    }

                    try
                    { 
                        var profileManager = BootStrapper.Resolve<IProfileManager>();
                        // The server add runs first, and the returned place, not the local one, is
                        // what gets written to the repository.
                        var addedPlace = await profileManager.AddPlace(place);

                        await AntennoRepository.InsertOrUpdateNewLocation(addedPlace);

                        var deviceManager = BootStrapper.Resolve<IDeviceManager>();
                        var device = deviceManager.CurrentDevice;

                        // The coordinates are copied from the edited place, and the device is
                        // flagged with reportTypesExpired before UpdateDeviceAsync saves it.
                        device.placeBoundsLat = place.Location.Lat;
                        device.placeBoundsLng = place.Location.Lng;

                        device.reportTypesExpired = true;

                        await deviceManager.UpdateDeviceAsync(deviceManager.CurrentDevice);

                        onSuccessAction?.Invoke("New place added");
                    }
                    catch (Exception e)
                    {
                        // A failure in the add, the local write or the device update lands here,
                        // and steps that already succeeded are not undone.
                        LoggingManager.Log(GetType().Name, "Unable To Add Place: " + e, LogLevel.Warn);
                        onFailAction?.Invoke("Could not save changes");
                    }
                }
                else
                {
                    ValidatePlaceName();

                    if (!string.IsNullOrEmpty(PlaceNameError))
                    {
                        OnViewModelErrorsChanged?.Invoke(this, null);
                        return;
                    }

                    try
                    { 
                        var profileManager = BootStrapper.Resolve<IProfileManager>();
                        var renamePlace = new RenamePlace() { PlaceId = place.PlaceId, PlaceName = place.PlaceName };
                        await profileManager.RenamePlace(renamePlace);
                        
                        // The local write happens only after the remote rename returns, so a
                        // rename that throws leaves the stored name unchanged.
                        await AntennoRepository.InsertOrUpdateNewLocation(this.place);
                        onSuccessAction?.Invoke("Place name changed");
                    }
                    catch (comhub.Shared.Domain.Exceptions.ApiConnectionException) { onFailAction?.Invoke("Could not save changes"); }
                    catch (Exception e)
                    {
                        // Other exceptions are logged with their full text before the same failure
                        // message; connection errors skip the log.
                        LoggingManager.Log(GetType().Name, "Unable To Rename Place: " + e, LogLevel.Warn);
                        onFailAction?.Invoke("Could not save changes");
                    }
                }
            });
                
            // Blocks until the task finishes, so the callbacks and the errors event have already
            // run when SavePlace returns.
            saveTask.Wait();
        }
    }
}
