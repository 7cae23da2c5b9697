// Stand-in for the Google Places SDK (Google.Places): a small working replacement over the address
// list file (see AddressBook): autocomplete matches the typed words inside the bias bounds, and a
// place is fetched by its id. Inside Google.* "Android" means Google.Android, hence global::.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.StandIn;
using LatLng = global::Android.Gms.Maps.Model.LatLng;
using LatLngBounds = global::Android.Gms.Maps.Model.LatLngBounds;
using Task = global::Android.Gms.Tasks.Task;

namespace Google.Places
{
    public static class PlacesApi
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Neither the context nor the key is kept or checked here.
        /// </summary>
        public static void Initialize(global::Android.Content.Context context, string apiKey) => IsInitialized = true;

        public static IPlacesClient CreateClient(global::Android.Content.Context context)
        {
            if (!IsInitialized)
                throw new InvalidOperationException("Places must be initialized first.");
            return new PlacesClient();
        }
    }

    public interface IPlacesClient
    {
        Task FetchPlace(FetchPlaceRequest request);

        Task FindAutocompletePredictions(FindAutocompletePredictionsRequest request);
    }

    public interface ILocationBias
    {
    }

    public class RectangularBounds : global::Java.Lang.Object, ILocationBias
    {
        internal readonly LatLngBounds Bounds;

        RectangularBounds(LatLngBounds bounds) { Bounds = bounds; }

        public static RectangularBounds NewInstance(LatLngBounds bounds) => new RectangularBounds(bounds);
    }

    public class AutocompleteSessionToken : global::Java.Lang.Object
    {
        AutocompleteSessionToken() { }

        public static AutocompleteSessionToken NewInstance() => new AutocompleteSessionToken();
    }

    public class FindAutocompletePredictionsRequest : global::Java.Lang.Object
    {
        internal string Query;
        internal ILocationBias LocationBias;

        FindAutocompletePredictionsRequest() { }

        public static Builder InvokeBuilder() => new Builder();

        public class Builder : global::Java.Lang.Object
        {
            readonly FindAutocompletePredictionsRequest request = new FindAutocompletePredictionsRequest();

            internal Builder() { }

            /// <summary>
            /// The session token is ignored here, while the real SDK groups requests that share it
            /// into one session.
            /// </summary>
            public Builder SetSessionToken(AutocompleteSessionToken sessionToken) => this;

            public Builder SetQuery(string query)
            {
                request.Query = query;
                return this;
            }

            public Builder SetLocationBias(ILocationBias locationBias)
            {
                request.LocationBias = locationBias;
                return this;
            }

            public FindAutocompletePredictionsRequest Build() => request;
        }
    }

    public abstract class FindAutocompletePredictionsResponse : global::Java.Lang.Object
    {
        internal FindAutocompletePredictionsResponse() { }

        public abstract IList<AutocompletePrediction> AutocompletePredictions { get; }
    }

    public abstract class AutocompletePrediction : global::Java.Lang.Object
    {
        internal AutocompletePrediction() { }

        public abstract string PlaceId { get; }

        public abstract global::Android.Text.SpannableString GetFullText(global::Android.Text.Style.CharacterStyle matchStyle);
    }

    public class FetchPlaceRequest : global::Java.Lang.Object
    {
        internal string PlaceId;

        FetchPlaceRequest() { }

        /// <summary>
        /// The field list is ignored here, so the place always carries its address, id and
        /// position, while the real SDK fills only the fields asked for.
        /// </summary>
        public static Builder InvokeBuilder(string placeId, IList<Place.Field> placeFields) =>
            new Builder(new FetchPlaceRequest { PlaceId = placeId });

        public class Builder : global::Java.Lang.Object
        {
            readonly FetchPlaceRequest request;

            internal Builder(FetchPlaceRequest request) { this.request = request; }

            public Builder SetSessionToken(AutocompleteSessionToken sessionToken) => this;

            public FetchPlaceRequest Build() => request;
        }
    }

    public abstract class FetchPlaceResponse : global::Java.Lang.Object
    {
        internal FetchPlaceResponse() { }

        public abstract Place Place { get; }
    }

    public abstract class Place : global::Java.Lang.Object
    {
        internal Place() { }

        public abstract string Address { get; }

        public abstract string Id { get; }

        public abstract LatLng LatLng { get; }

        public class Field : global::Java.Lang.Object
        {
            Field() { }

            public static Field Address { get; } = new Field();
            public static Field Id { get; } = new Field();
            public static Field LatLng { get; } = new Field();
        }
    }

    // The client over the address list; every answer is a finished task.
    sealed class PlacesClient : IPlacesClient
    {
        const int MaxPredictions = 5;

        public Task FindAutocompletePredictions(FindAutocompletePredictionsRequest request)
        {
            var words = (request.Query ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var bounds = (request.LocationBias as RectangularBounds)?.Bounds;
            var found = AddressBook.Entries
                .Where(e => words.All(w => e.Text.Contains(w, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(e => bounds == null || bounds.Contains(e.Latitude, e.Longitude) ? 0 : 1)
                .Take(MaxPredictions)
                .Select(e => (AutocompletePrediction)new Prediction(e))
                .ToList();
            return Task.FromResult(new PredictionsResponse(found));
        }

        public Task FetchPlace(FetchPlaceRequest request)
        {
            var entry = AddressBook.Entries.FirstOrDefault(e => e.Id == request.PlaceId);
            return entry == null
                ? Task.FromException(new global::Java.Lang.Exception("NOT_FOUND: no place with id " + request.PlaceId))
                : Task.FromResult(new PlaceResponse(new FoundPlace(entry)));
        }

        sealed class Prediction : AutocompletePrediction
        {
            readonly AddressBook.Entry entry;

            internal Prediction(AddressBook.Entry entry) { this.entry = entry; }

            public override string PlaceId => entry.Id;

            /// <summary>
            /// The match style is ignored, so no part of the text is styled, while the real SDK
            /// applies it to the parts that match the query.
            /// </summary>
            public override global::Android.Text.SpannableString GetFullText(global::Android.Text.Style.CharacterStyle matchStyle) =>
                new global::Android.Text.SpannableString(new global::Java.Lang.String(entry.Text));
        }

        sealed class PredictionsResponse : FindAutocompletePredictionsResponse
        {
            internal PredictionsResponse(IList<AutocompletePrediction> predictions) { AutocompletePredictions = predictions; }

            public override IList<AutocompletePrediction> AutocompletePredictions { get; }
        }

        sealed class FoundPlace : Place
        {
            readonly AddressBook.Entry entry;

            internal FoundPlace(AddressBook.Entry entry) { this.entry = entry; }

            public override string Address => entry.Text;

            public override string Id => entry.Id;

            public override LatLng LatLng => new LatLng(entry.Latitude, entry.Longitude);
        }

        sealed class PlaceResponse : FetchPlaceResponse
        {
            internal PlaceResponse(Place place) { Place = place; }

            public override Place Place { get; }
        }
    }
}
