/*
 * Carries the clicked GeoreportRequest to handlers of a request click event.
 */
using System;
using BriveRa.Models.Orm;

namespace BriveRa.Droid.Adapters
{
    public class RequestClickEventArgs : EventArgs
    {
        public readonly GeoreportRequest Request;

        public RequestClickEventArgs(GeoreportRequest request)
        {
            this.Request = request;
        }
    }
}
