/*
 * Subclass of RequestMarker that hands its marker and request straight to the base constructor and
 * adds no members.
 */
using Android.Gms.Maps.Model;
using BriveRa.Droid.Utils;
using BriveRa.Managers;

namespace BriveRa.Droid.Models.Markers
{
    class LocalMarker : RequestMarker
    {
        public LocalMarker(Marker marker, BriveRa.Models.Orm.GeoreportRequest request) 
                   : base(marker, request)
        {
        }
    }
}
