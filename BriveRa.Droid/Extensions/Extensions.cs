/*
 * Extension methods that convert between map, model and display types for requests.
 * ToGeoCoordinate copies latitude and longitude from a Google Maps LatLng, ToFriendlyString maps
 * each request status to a localized string resource, and CorrespondingColor maps each status to
 * one of three status colors resolved from the given context.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Gms.Maps.Model;
using System;
using BriveRa.Models.Geo;
using Ralvaza.Open311.Models.Georeport;
using AndroidX.Core.Content;
using Android.Content;

namespace BriveRa.Droid.Extensions
{
    public static class Extensions
    {
        public static GeoCoordinate ToGeoCoordinate(this LatLng latLng) => new GeoCoordinate(latLng.Latitude, latLng.Longitude);

        /// <summary>
        /// Each listed status has its own string resource; Unknown and any value not listed return
        /// a fixed French literal that does not come from resources.
        /// </summary>
        public static string ToFriendlyString(this GeoreportRequestStatusDetailedDTO status, Resources resources)
        {
            switch (status)
            {
                case GeoreportRequestStatusDetailedDTO.OpenSubmitted:
                    return resources.GetString(Resource.String.request_state_Opened);
                case GeoreportRequestStatusDetailedDTO.OpenInProgress:
                    return resources.GetString(Resource.String.request_state_InProgress);
                case GeoreportRequestStatusDetailedDTO.OpenPlanned:
                    return resources.GetString(Resource.String.request_state_Planned);
                case GeoreportRequestStatusDetailedDTO.OpenInvestigationPending:
                    return resources.GetString(Resource.String.request_state_InvestigationInProgress);
                case GeoreportRequestStatusDetailedDTO.ClosedCompleted:
                    return resources.GetString(Resource.String.request_state_Completed);
                case GeoreportRequestStatusDetailedDTO.ClosedDuplicate:
                    return resources.GetString(Resource.String.request_state_Duplicated);
                case GeoreportRequestStatusDetailedDTO.ClosedNotactionable:
                    return resources.GetString(Resource.String.request_state_NotActionnable);
                case GeoreportRequestStatusDetailedDTO.Rejected:
                    return resources.GetString(Resource.String.request_state_Rejected);
                case GeoreportRequestStatusDetailedDTO.ClosedResolved:
                    return resources.GetString(Resource.String.request_state_Resolved);
                case GeoreportRequestStatusDetailedDTO.ClosedUnresolved:
                    return resources.GetString(Resource.String.request_state_Unresolved);
                case GeoreportRequestStatusDetailedDTO.ClosedReadyForClosure:
                    return resources.GetString(Resource.String.request_state_ReadyToClose);
                case GeoreportRequestStatusDetailedDTO.Unknown:
                default:
                    return "État inconnu";
            }
        }

        public static Color CorrespondingColor(this GeoreportRequestStatusDetailedDTO status, Context context)
        {
            // Statuses are grouped rather than given one color each: OpenSubmitted and
            // ClosedReadyForClosure share the opened color, OpenPlanned, OpenInProgress,
            // ClosedNotactionable and ClosedUnresolved the in-progress color, and the other listed
            // statuses the complete color.
            switch (status)
            {
                case GeoreportRequestStatusDetailedDTO.OpenSubmitted:
                case GeoreportRequestStatusDetailedDTO.ClosedReadyForClosure:
                    // ContextCompat.GetColor returns a packed ARGB int that Color wraps; the
                    // resource is looked up again on every call.
                    return new Color(ContextCompat.GetColor(context, Resource.Color.statusOpenedColor));
                case GeoreportRequestStatusDetailedDTO.OpenPlanned:
                case GeoreportRequestStatusDetailedDTO.OpenInProgress:
                case GeoreportRequestStatusDetailedDTO.ClosedNotactionable:
                case GeoreportRequestStatusDetailedDTO.ClosedUnresolved:
                    return new Color(ContextCompat.GetColor(context, Resource.Color.statusInProgressColor));
                case GeoreportRequestStatusDetailedDTO.OpenInvestigationPending:
                case GeoreportRequestStatusDetailedDTO.ClosedCompleted:
                case GeoreportRequestStatusDetailedDTO.Rejected:
                case GeoreportRequestStatusDetailedDTO.ClosedResolved:
                case GeoreportRequestStatusDetailedDTO.ClosedDuplicate:
                    return new Color(ContextCompat.GetColor(context, Resource.Color.statusCompleteColor));
                // Unknown and any unlisted value fall back to the in-progress color, so they look
                // the same as OpenInProgress.
                case GeoreportRequestStatusDetailedDTO.Unknown:
                default:
                    return new Color(ContextCompat.GetColor(context, Resource.Color.statusInProgressColor));
            }
        }
    }
}
