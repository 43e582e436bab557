using Android.App;
using Android.Content;
using BriveRa.Droid.Utils;
using BriveRa.Models.Orm;

namespace BriveRa.Droid.Broadcast
{
    /// <summary>
    /// Tells the screen that opened the new-request form that a request was sent: the form ends
    /// with Result.Ok and the new request's id, so the map can show it.
    /// </summary>
    public class NotificationService
    {
        private readonly Activity _activity;

        public NotificationService(Context context)
        {
            _activity = (Activity)context;
        }

        public void SendNotificationSuccessOfRequest(GeoreportRequest request)
        {
            _activity.RunOnUiThread(() =>
            {
                var data = new Intent();
                data.PutExtra(Constants.BundleKeyRequestId, request.ServiceRequestId);
                _activity.SetResult(Result.Ok, data);
                _activity.Finish();
            });
        }
    }
}
