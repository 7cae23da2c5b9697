/*
 * Feeds address suggestions from the Places autocomplete service into an Android list. The adapter
 * owns a nested Filter. As text changes, the filter's PerformFiltering runs on a worker thread and
 * blocks on a prediction request biased to the bounds given at construction. It keeps the returned
 * list in a field, and PublishResults then hands that list to the adapter's ResultDictionary and
 * notifies the view. Each entry pairs a place id (key) with the suggestion's full text (value),
 * and only the value is displayed. SetGooglePlacesClient must be called before any suggestion can
 * appear, and the session token is attached to every request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Gms.Tasks;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using Google.Places;
using Java.Lang;
using Java.Util.Concurrent;
using Object = Java.Lang.Object;

namespace Selvavan.Antenno.Mobile.AndroidApp.Adapters
{
    /// <summary>
    /// Suggests addresses for typed text, biased to the bounds given at construction. Until a
    /// filter run succeeds ResultDictionary is null, and the list sees no items.
    /// </summary>
    public class AddressAutoCompleteAdapter : BaseAdapter, IFilterable
    {
        Context context;
        /// <summary>
        /// Set by the filter's PublishResults and read by Count, GetItem and GetView, so rows
        /// appear only after a filter run has delivered a list.
        /// </summary>
        public List<KeyValuePair<string, string>> ResultDictionary;
        /// <summary>
        /// Always an AddressFilter; SetGooglePlacesClient and SetAutocompleteSessionToken cast it
        /// back to reach its setters.
        /// </summary>
        Filter _filter;

        public AddressAutoCompleteAdapter(Context context, LatLngBounds latLngBounds) : base()
        {
            this.context = context;
            _filter = new AddressFilter(context, this, latLngBounds);
        }

        public override int Count
        {
            get
            {
                // Zero while no run has delivered a list, so the view shows no rows.
                return ResultDictionary?.Count ?? 0;
            }
        }

        public override Object GetItem(int position)
        {
            // A missing list or an out-of-range position yields null rather than throwing.
            if (ResultDictionary != null && position >= 0 && position < ResultDictionary.Count)
            {
                return ResultDictionary[position].Value;
            }
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Reuses the recycled row the list passes in, or inflates a new one, and in both cases
            // resets the text to this position's suggestion.
            if (convertView == null)
            {
                LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
                convertView = inflater.Inflate(Resource.Layout.autocomplete_address_item, parent, false);
            }

            TextView autocompleteTextView = (TextView)convertView.FindViewById(Resource.Id.autocompleteTextView);
            autocompleteTextView.Text = (string)GetItem(position);

            return convertView;
        }

        public Filter Filter
        {
            get { return _filter; }
        }

        public void SetGooglePlacesClient(IPlacesClient placesClient)
        {
            ((AddressFilter)Filter).SetGooglePlacesClient(placesClient);
        }

        public void SetAutocompleteSessionToken(AutocompleteSessionToken autocompleteSessionToken)
        {
            ((AddressFilter)Filter).SetAutocompleteSessionToken(autocompleteSessionToken);
        }

        /// <summary>
        /// Holds the client, token and bounds used for requests, plus the last list produced, which
        /// it passes to the parent adapter on publish.
        /// </summary>
        class AddressFilter : Filter
        {
            Context context;
            IPlacesClient placesClient;
            AutocompleteSessionToken autocompleteSessionToken;
            AddressAutoCompleteAdapter parentAdapter;
            private LatLngBounds latLngBounds;
            /// <summary>
            /// Holds the last list a run produced. A run that yields no list leaves it unchanged,
            /// so PublishResults passes that earlier list on again.
            /// </summary>
            List<KeyValuePair<string, string>> resultDictionary;

            public AddressFilter(Context context, AddressAutoCompleteAdapter parentAdapter, LatLngBounds latLngBounds)
            {
                this.latLngBounds = latLngBounds;
                this.parentAdapter = parentAdapter;
                this.context = context;
            }

            /// <summary>
            /// Runs off the UI thread. Values carries the display strings and Count their number. A
            /// null constraint, a missing client or a failed request all leave Count at zero.
            /// </summary>
            protected override FilterResults PerformFiltering(ICharSequence constraint)
            {
                FilterResults filterResults = new FilterResults();

                try
                {
                    if (constraint != null)
                    {
                        var resultDictionary = GetAddressPredictions(constraint.ToString(), latLngBounds);

                        if (resultDictionary != null)
                        {
                            filterResults.Values = resultDictionary.Select(x => x.Value).ToArray();
                            filterResults.Count = resultDictionary.Count;

                            // Kept for PublishResults, which hands it to the adapter on the UI
                            // thread as it notifies the view.
                            this.resultDictionary = resultDictionary;
                        }
                    }
                }
                catch (System.Exception e)
                {
                    // Any error from the request ends here, including a timeout raised while
                    // waiting, and the run then reports zero results.
                    Android.Util.Log.Error("AddressAutoCompleteAdapter.PerformFiltering", "Error retreiving suggestions:" + e);
                }

                return filterResults;
            }

            /// <summary>
            /// Runs on the UI thread. A non-empty run refreshes the rows, and an empty one tells
            /// the list its data is no longer valid.
            /// </summary>
            protected override void PublishResults(ICharSequence constraint, FilterResults results)
            {
                parentAdapter.ResultDictionary = resultDictionary;
                if (results != null && results.Count > 0)
                {
                    parentAdapter.NotifyDataSetChanged();
                }
                else
                {
                    parentAdapter.NotifyDataSetInvalidated();
                }
            }

            public void SetGooglePlacesClient(IPlacesClient placesClient)
            {
                this.placesClient = placesClient;
            }

            public void SetAutocompleteSessionToken(AutocompleteSessionToken autocompleteSessionToken)
            {
                this.autocompleteSessionToken = autocompleteSessionToken;
            }

            /// <summary>
            /// Builds one autocomplete request from the current session token, the typed text and a
            /// rectangular location bias, then waits synchronously for the answer. Returns null
            /// when no client is set or the task does not succeed.
            /// </summary>
            List<KeyValuePair<string, string>> GetAddressPredictions(string address, LatLngBounds latLngBounds)
            {
                if (placesClient == null)
                {
                    return null;
                }

                if (address == null)
                {
                    throw new ArgumentNullException("address");
                }

                var builder = FindAutocompletePredictionsRequest.InvokeBuilder();
                builder.SetSessionToken(autocompleteSessionToken);
                builder.SetQuery(address);

                // A location bias only favours places inside the rectangle; results outside it can
                // still be returned.
                var bounds = RectangularBounds.NewInstance(latLngBounds);

                builder.SetLocationBias(bounds);

                var request = builder.Build();
                var task = placesClient.FindAutocompletePredictions(request);

                // Blocks this worker thread for up to 60 seconds; a timeout throws out of this
                // method.
                TasksClass.Await(task, 60, TimeUnit.Seconds);

                if (task.IsSuccessful)
                {
                    FindAutocompletePredictionsResponse findAutocompletePredictionsResponse = (FindAutocompletePredictionsResponse)task.GetResult(Java.Lang.Class.FromType(typeof(FindAutocompletePredictionsResponse)));

                    if (findAutocompletePredictionsResponse != null)
                    {
                        // Keys are place ids and values the full text. GetFullText(null) applies
                        // no highlight styling, and a missing text gives a null value.
                        return findAutocompletePredictionsResponse.AutocompletePredictions.Select(x => new KeyValuePair<string, string>(x.PlaceId, x.GetFullText(null)?.ToString())).ToList();
                    }
                }

                return null;
            }
        }
    }
}
