/*
 * Binds a Google Maps marker to a georeport request and keeps the request's id, service name and
 * description as RequestId, Title and Subtitle. The Request setter refreshes all three on every
 * assignment, including the one made by the constructor.
 */
using Android.Gms.Maps.Model;
using BriveRa.Droid.Utils;
using BriveRa.Managers;

namespace BriveRa.Droid.Models
{
    class RequestMarker
    {
        public readonly Marker Marker;

        public BriveRa.Models.Orm.GeoreportRequest Request 
        {
            get
            {
                return _request;
            }
            set
            {
                _request = value;
                // The setter reads the request's members directly, so a null request throws here,
                // from the constructor as well.
                this.RequestId = value.ServiceRequestId;
                this._title = value.ServiceName;
                this._subtitle = value.Description;
            }
        }

        private BriveRa.Models.Orm.GeoreportRequest _request;

        /// <summary>
        /// RequestId has its own public setter, so it can differ from Request until Request is
        /// assigned again.
        /// </summary>
        public string RequestId { get; set; }

        public string Title
        {
            get
            {
                return this._title;
            }
        }

        private string _title;

        public string Subtitle { get => _subtitle; }

        private string _subtitle;

        public RequestMarker(Marker marker, BriveRa.Models.Orm.GeoreportRequest request)
        {
            this.Marker = marker;
            this.Request = request;
        }
    }
}
