// Stand-in for the Places SDK binding (Google.Places): predictions and place details, asked from the
// Google-APIs routes the device's Google services point at (AndroidStandIn.Device.GoogleApisUrl).
namespace Google.Places
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::Android.Content;
    using global::Android.Gms.Maps.Model;
    using AndroidStandIn;
    using Newtonsoft.Json.Linq;

    public sealed class PlacesApi : Java.Lang.Object
    {
        private static string key;
        public static bool IsInitialized => key != null;
        public static void Initialize(Context context, string apiKey) => key = apiKey ?? string.Empty;

        public static IPlacesClient CreateClient(Context context) =>
            key == null ? throw new Java.Lang.Exception("Places must be initialized first.") : new PlacesClient(key);
    }

    public interface IPlacesClient : global::Android.Runtime.IJavaObject
    {
        global::Android.Gms.Tasks.Task FindAutocompletePredictions(FindAutocompletePredictionsRequest request);

        global::Android.Gms.Tasks.Task FetchPlace(FetchPlaceRequest request);
    }

    internal sealed class PlacesClient : Java.Lang.Object, IPlacesClient
    {
        private readonly string key;
        public PlacesClient(string key) => this.key = key;

        public global::Android.Gms.Tasks.Task FindAutocompletePredictions(FindAutocompletePredictionsRequest request) => global::Android.Gms.Tasks.Task.From(() =>
        {
            var query = new Dictionary<string, string> { ["input"] = request.Query, ["key"] = key, ["sessiontoken"] = request.SessionToken?.ToString() };
            if (request.LocationBias is RectangularBounds b)
            {
                query["locationbias"] = FormattableString.Invariant($"rectangle:{b.Southwest.Latitude},{b.Southwest.Longitude}|{b.Northeast.Latitude},{b.Northeast.Longitude}");
            }

            var json = Device.GetGoogleApi("/maps/api/place/autocomplete/json", query);
            CheckStatus(json);
            var predictions = ((JArray)json["predictions"] ?? new JArray())
                .Select(p => new AutocompletePrediction((string)p["place_id"], (string)p["description"])).ToList();
            return new FindAutocompletePredictionsResponse(predictions);
        });

        public global::Android.Gms.Tasks.Task FetchPlace(FetchPlaceRequest request) => global::Android.Gms.Tasks.Task.From(() =>
        {
            var query = new Dictionary<string, string>
            {
                ["place_id"] = request.PlaceId,
                ["key"] = key,
                ["sessiontoken"] = request.SessionToken?.ToString(),
                ["fields"] = string.Join(",", request.Fields.Select(f => f.ApiName)),
            };
            var json = Device.GetGoogleApi("/maps/api/place/details/json", query);
            CheckStatus(json);
            var result = json["result"];
            var location = result?["geometry"]?["location"];
            var latLng = location == null ? null : new LatLng((double)location["lat"], (double)location["lng"]);
            // When the details response has no place_id, this stub falls back to the requested id
            // even if the Id field was not asked for; the Places SDK leaves fields that were not
            // requested unset on the returned Place.
            return new FetchPlaceResponse(new Place((string)result?["place_id"] ?? request.PlaceId, latLng));
        });

        private static void CheckStatus(JObject json)
        {
            var status = (string)json["status"];
            if (status != "OK" && status != "ZERO_RESULTS")
            {
                throw new global::Android.Gms.Common.Apis.ApiException(new global::Android.Gms.Common.Apis.Statuses(global::Android.Gms.Common.Apis.CommonStatusCodes.Error, status + ": " + (string)json["error_message"]));
            }
        }
    }

    public sealed class AutocompleteSessionToken : Java.Lang.Object
    {
        private readonly string token = Guid.NewGuid().ToString();
        public static AutocompleteSessionToken NewInstance() => new AutocompleteSessionToken();
        public override string ToString() => token;
    }

    public interface ILocationBias : global::Android.Runtime.IJavaObject
    {
    }

    public sealed class RectangularBounds : Java.Lang.Object, ILocationBias
    {
        private RectangularBounds(LatLng southwest, LatLng northeast)
        {
            Southwest = southwest;
            Northeast = northeast;
        }

        public LatLng Southwest { get; }

        public LatLng Northeast { get; }

        public static RectangularBounds NewInstance(LatLng southwest, LatLng northeast) => new RectangularBounds(southwest, northeast);
    }

    public sealed class FindAutocompletePredictionsRequest : Java.Lang.Object
    {
        private FindAutocompletePredictionsRequest(string query, AutocompleteSessionToken sessionToken, ILocationBias locationBias)
        {
            Query = query;
            SessionToken = sessionToken;
            LocationBias = locationBias;
        }

        public string Query { get; }

        public AutocompleteSessionToken SessionToken { get; }

        public ILocationBias LocationBias { get; }

        public static Builder InvokeBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            private string query;
            private AutocompleteSessionToken token;
            private ILocationBias bias;

            public Builder SetQuery(string query)
            {
                this.query = query;
                return this;
            }

            public Builder SetSessionToken(AutocompleteSessionToken token)
            {
                this.token = token;
                return this;
            }

            public Builder SetLocationBias(ILocationBias bias)
            {
                this.bias = bias;
                return this;
            }

            public FindAutocompletePredictionsRequest Build() => new FindAutocompletePredictionsRequest(query, token, bias);
        }
    }

    public sealed class FindAutocompletePredictionsResponse : Java.Lang.Object
    {
        internal FindAutocompletePredictionsResponse(IList<AutocompletePrediction> predictions) => AutocompletePredictions = predictions;

        public IList<AutocompletePrediction> AutocompletePredictions { get; }
    }

    public sealed class AutocompletePrediction : Java.Lang.Object
    {
        private readonly string fullText;

        internal AutocompletePrediction(string placeId, string fullText)
        {
            PlaceId = placeId;
            this.fullText = fullText ?? string.Empty;
        }

        public string PlaceId { get; }

        /// <summary>
        /// The match style is ignored and the text comes back unstyled in this stub, whereas the
        /// Places SDK styles the parts of the full text that matched the query.
        /// </summary>
        public global::Android.Text.SpannableString GetFullText(global::Android.Text.Style.CharacterStyle matchStyle) => new global::Android.Text.SpannableString(fullText);
    }

    public sealed class FetchPlaceRequest : Java.Lang.Object
    {
        private FetchPlaceRequest(string placeId, IList<Place.Field> fields, AutocompleteSessionToken sessionToken)
        {
            PlaceId = placeId;
            Fields = fields;
            SessionToken = sessionToken;
        }

        public string PlaceId { get; }

        public IList<Place.Field> Fields { get; }

        public AutocompleteSessionToken SessionToken { get; }

        public static Builder InvokeBuilder(string placeId, IList<Place.Field> placeFields) => new Builder(placeId, placeFields);

        public sealed class Builder : Java.Lang.Object
        {
            private readonly string placeId;
            private readonly IList<Place.Field> fields;
            private AutocompleteSessionToken token;

            internal Builder(string placeId, IList<Place.Field> fields)
            {
                this.placeId = placeId;
                this.fields = fields;
            }

            public Builder SetSessionToken(AutocompleteSessionToken token)
            {
                this.token = token;
                return this;
            }

            public FetchPlaceRequest Build() => new FetchPlaceRequest(placeId, fields.ToList(), token);
        }
    }

    public sealed class FetchPlaceResponse : Java.Lang.Object
    {
        internal FetchPlaceResponse(Place place) => Place = place;

        public Place Place { get; }
    }

    public sealed class Place : Java.Lang.Object
    {
        internal Place(string id, LatLng latLng)
        {
            Id = id;
            LatLng = latLng;
        }

        public string Id { get; }

        public LatLng LatLng { get; }

        /// <summary>
        /// Only the Id and LatLng fields exist in this stub, while the Places SDK defines many more
        /// place fields.
        /// </summary>
        public sealed class Field : Java.Lang.Object
        {
            private Field(string apiName) => ApiName = apiName;
            public static Field Id { get; } = new Field("place_id");
            public static Field LatLng { get; } = new Field("geometry");

            internal string ApiName { get; }

            public override string ToString() => ApiName;
        }
    }
}
