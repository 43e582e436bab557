/*
 * Feeds an autocomplete list with Google Places predictions. The adapter holds Results and a
 * Bounds rectangle. Its GooglePlacesSuggestionFilter reads Bounds, sends a prediction request
 * biased to that rectangle from PerformFiltering on the filter's background thread, and wraps each
 * prediction as an Address inside a Java object array. PublishResults then copies the addresses
 * into the adapter's Results and refreshes the list. Requests share a session token until
 * ResetSession replaces it. Cancelling sets a flag only while a filter is running, and that flag
 * makes the next publish drop its results.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Gms.Maps.Model;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using BriveRa.Droid.Utils;
using BriveRa.Models;
using Google.Places;
using NLog;
using Xamarin.Essentials;
using Object = Java.Lang.Object;

namespace BriveRa.Droid.Adapters
{
    /// <summary>
    /// Adapter qui contient des résultats de suggestions Google autour d’une position, pour l’auto-complétion.
    /// </summary>
    public class GeoAutoCompleteAdapter : BaseAdapter<Address>, IFilterable, IJavaObject, IDisposable
    {
        private readonly Context _context;
        public readonly GooglePlacesSuggestionFilter GoogleFilter;

        /// <summary>
        /// Filled only by the filter's PublishResults. It is read by Count, the indexer and
        /// GetView.
        /// </summary>
        public List<Address> Results { get; private set; }

        /// <summary>
        /// Must be set before any filtering with a non-null constraint, because PerformFiltering
        /// reads its Southwest and Northeast corners.
        /// </summary>
        public LatLngBounds Bounds { get; set; }

        public GeoAutoCompleteAdapter(Context context, IPlacesClient placesClient) : base()
        {
            _context = context;
            Results = new List<Address>();
            GoogleFilter = new GooglePlacesSuggestionFilter(this, placesClient);
        }

        public void CancelCurrentFiltering()
        {
            GoogleFilter.CancelCurrentFilter();
        }


        /// <summary>
        /// Android asks the adapter for its filter through this property, so typing in the bound
        /// view runs GooglePlacesSuggestionFilter.
        /// </summary>
        public Filter Filter => GoogleFilter;

        public override int Count => Results.Count;

        public override Address this[int position] => Results[position];

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null) convertView = LayoutInflater.From(_context).Inflate(Resource.Layout.autocomplete_suggestion_view, parent, false);

            var address = Results[position];
            var streetView = convertView.FindViewById<TextView>(Resource.Id.suggestionText);
            streetView.Text = address.FormattedByService;

            return convertView;
        }
    }

    /// <summary>
    /// Filtre qui envoie une requête à Google Places pour alimenter le auto-complete.
    /// </summary>
    public class GooglePlacesSuggestionFilter : Filter
    {
        readonly Logger Log = LogManager.GetCurrentClassLogger();
        private readonly GeoAutoCompleteAdapter _adapter;
        private readonly IPlacesClient _placesClient;

        /// <summary>
        /// Sent with every prediction request. It keeps the same value until ResetSession creates a
        /// new one.
        /// </summary>
        public AutocompleteSessionToken SessionToken { get; private set; }
        public bool IsFilteringPerforming { get; private set; }
        /// <summary>
        /// Set by CancelCurrentFilter and cleared by PublishResults after it has skipped one batch
        /// of results.
        /// </summary>
        private bool IsFilteringCancelled { get; set; }

        public GooglePlacesSuggestionFilter(GeoAutoCompleteAdapter adapter, IPlacesClient placesClient) : base()
        {
            _adapter = adapter;
            SessionToken = AutocompleteSessionToken.NewInstance();
            _placesClient = placesClient;
        }

        public void ResetSession()
        {
            SessionToken = AutocompleteSessionToken.NewInstance();
            Log.Info("Refreshing Google Places session token.");
        }

        public void CancelCurrentFilter()
        {
            // The flag is set only while a filter is running. When nothing is running a cancel
            // does nothing, so it cannot hide a later, wanted result.
            if (IsFilteringPerforming)
                IsFilteringCancelled = true;
        }

        /// <summary>
        /// Envoie une requête à Google Places pour demander des suggestions autour de la position passée en paramètre.
        /// </summary>
        protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
        {
            // Cleared again in PublishResults. Between the two, a cancel request is recorded.
            IsFilteringPerforming = true;
            /* Les résultats sont envoyés via un objet FilterResults */
            var googlePlacesResults = new FilterResults();

            /* L'entrée de l'utilisateur */
            if (constraint != null)
            {
                // Define Places API request parameters.
                var area = RectangularBounds.NewInstance(_adapter.Bounds.Southwest, _adapter.Bounds.Northeast);
                // The query is the user's text, and the location bias comes from the adapter's
                // current Bounds.
                var request = FindAutocompletePredictionsRequest.InvokeBuilder()
                                    .SetSessionToken(SessionToken)
                                    .SetLocationBias(area)
                                    .SetQuery(constraint.ToString())
                                    .Build();
                try
                {
                    /* On envoie la requête à Google Places */
                    Log.Debug("Requesting Google Places prediction (session: {0}).", SessionToken);
                    var task = _placesClient.FindAutocompletePredictions(request);
                    // Blocks this background filter thread until the Places task ends. The UI
                    // thread keeps running.
                    Android.Gms.Tasks.TasksClass.Await(task);
                    using (var response = (FindAutocompletePredictionsResponse)task.Result)
                    {
                        // One slot per prediction. The index i below fills the slots in the same
                        // order as the response.
                        var resultList = new Java.Lang.Object[response.AutocompletePredictions.Count];
                        var i = 0;
                        foreach (var prediction in response.AutocompletePredictions)
                        {
                            var address = new BriveRa.Models.Address
                            {
                                FormattedByService = prediction.GetFullText(null).ToString(),
                                PlaceId = prediction.PlaceId
                            };
                            // FilterResults.Values holds only Java objects, so each managed
                            // Address is wrapped here and unwrapped in PublishResults.
                            resultList[i] = new JavaObjectWrapper<BriveRa.Models.Address>() { Obj = address };
                            i++;
                        }

                        googlePlacesResults.Values = resultList; // C'est du Java.Lang.Object !!
                        googlePlacesResults.Count = resultList.Length;
                    }
                }
                catch (Java.Lang.Exception ex)
                {
                    // A Java exception from the request is only logged. The FilterResults stays
                    // empty, with Count 0.
                    Log.Error(ex.Message);
                }
            }
            // A null constraint or a failed request returns Count 0. PublishResults then clears
            // the list and shows no suggestions.
            return googlePlacesResults;
        }

        /* Cette fonction met à jour la liste dans l'UI */
        protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
        {
            IsFilteringPerforming = false;
            // A cancel drops exactly one batch. The flag is reset so the next filtering shows its
            // results normally.
            if (IsFilteringCancelled)
            {
                IsFilteringCancelled = false;
                return;
            }

            // The old suggestions are always replaced, not merged.
            _adapter.Results.Clear();
            for (var i = 0; i < results.Count; i++)
            {
                // Undoes the wrapping from PerformFiltering: the Java array is cast back and each
                // element's managed Address is taken out.
                var r = ((JavaObjectWrapper<Address>)((Java.Lang.Object[])results.Values)[i]).Obj;
                _adapter.Results.Add(r);
            }

            _adapter.NotifyDataSetChanged();
        }
    }
}
