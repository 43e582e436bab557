/*
 * Feeds a RecyclerView with the user's requests, interleaving section header strings and
 * GeoreportRequest rows in one list. The view type comes from the runtime type of each entry.
 * Request rows show an icon, category, optional external id, coloured status, address and a map.
 * The map is the saved screenshot for local requests, or otherwise a downloaded static Google map.
 * Both kinds of map are cached by ServiceRequestId. A row click travels from the holder's
 * ItemClicked through OnRequestClicked to RequestClicked, which carries the request.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BriveRa.Droid.Extensions;
using BriveRa.Droid.Managers;
using BriveRa.Droid.Utils;
using BriveRa.Managers;
using BriveRa.Models.Geo;
using BriveRa.Models.Orm;
using Java.IO;
using Application = Android.App.Application;

namespace BriveRa.Droid.Adapters
{
    public class MyRequestsRecycleViewAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Holder for a section header, whose single TextView receives the header string.
        /// </summary>
        public class SectionViewHolder : RecyclerView.ViewHolder
        {
            public TextView TextView { get; }

            public SectionViewHolder(View v) : base(v)
            {
                TextView = v.FindViewById<TextView>(Resource.Id.textView);
            }
        }

        /// <summary>
        /// Holder for one request row. It raises ItemClicked with its LayoutPosition, and the
        /// adapter maps that position back to the request.
        /// </summary>
        public class RequestViewHolder : RecyclerView.ViewHolder
        {
            public event EventHandler<ItemClickEventArgs> ItemClicked;

            public ImageView ImageViewIcon { get; }
            public TextView TextViewCategory { get; }
            public TextView TextViewExternalId { get; }
            public TextView TextViewStatus { get; }
            public ImageView ImageViewMap { get; }
            public TextView TextViewAddress { get; }

            public RequestViewHolder(View v) : base(v)
            {
                ImageViewIcon = v.FindViewById<ImageView>(Resource.Id.imageViewIcon);
                TextViewCategory = v.FindViewById<TextView>(Resource.Id.textViewCategory);
                TextViewExternalId = v.FindViewById<TextView>(Resource.Id.textViewExternalId);
                TextViewStatus = v.FindViewById<TextView>(Resource.Id.textViewFinalStatus);
                ImageViewMap = v.FindViewById<ImageView>(Resource.Id.imageViewMap);
                TextViewAddress = v.FindViewById<TextView>(Resource.Id.textViewAddress);
                v.Click += OnClick;
            }

            private void OnClick(object sender, EventArgs e)
            {
                ItemClicked?.Invoke(this, new ItemClickEventArgs(LayoutPosition));
            }
        }

        /// <summary>
        /// Both values are cast to int for RecyclerView, so Request is 0 and Separator is 1.
        /// </summary>
        private enum ItemViewType
        {
// ReSharper disable once UnusedMember.Local
            Request,
            Separator
        }

        /// <summary>
        /// Maps keyed by ServiceRequestId. Entries are never removed, and SetRequests keeps them,
        /// so a rebuilt list reuses maps already loaded. All access locks on the dictionary itself.
        /// </summary>
        private readonly Dictionary<string, Bitmap> _bitmapsDictionary;
        private readonly Context _context;
        /// <summary>
        /// A string entry is a section header, and a GeoreportRequest entry is a request row.
        /// </summary>
        private readonly List<object> _items;

        /// <summary>
        /// Raised with the clicked request. Header rows never raise it.
        /// </summary>
        public event EventHandler<RequestClickEventArgs> RequestClicked;

        public MyRequestsRecycleViewAdapter(Context context)
        {
            _bitmapsDictionary = new Dictionary<string, Bitmap>();
            _context = context;
            _items = new List<object>();
        }

        /// <summary>
        /// Rebuilds the whole list. Each non-empty group is preceded by its header, in the fixed
        /// order few minutes ago, today, yesterday, older, and an empty group gets no header.
        /// Example: 2 few minutes ago, 0 today and 1 yesterday give 5 items: header, 2 requests, header,
        /// 1 request.
        /// </summary>
        public void SetRequests(IList<GeoreportRequest> requests)
        {
            if (requests == null)
                throw new ArgumentNullException(nameof(requests));

            GeoreportRequestManager.GroupByModificationDate(requests, out List<GeoreportRequest> fewMinutesAgo,
                out List<GeoreportRequest> today, out List<GeoreportRequest> yesterday, out List<GeoreportRequest> older);

            _items.Clear();

            if (fewMinutesAgo.Count > 0)
            {
                var section = _context.GetString(Resource.String.few_minutes_ago);
                _items.Add(section);
                _items.AddRange(fewMinutesAgo);
            }

            if (today.Count > 0)
            {
                var section = _context.GetString(Resource.String.today);
                _items.Add(section);
                _items.AddRange(today);
            }

            if (yesterday.Count > 0)
            {
                var section = _context.GetString(Resource.String.yesterday);
                _items.Add(section);
                _items.AddRange(yesterday);
            }

            if (older.Count > 0)
            {
                var section = _context.GetString(Resource.String.older);
                _items.Add(section);
                _items.AddRange(older);
            }

            // A full refresh that rebinds every row while keeping the bitmap cache.
            NotifyDataSetChanged();
        }

        public override int ItemCount => _items.Count;

        public override int GetItemViewType(int position)
        {
            // Example: items [header, r1, r2] give Separator, Request, Request.
            return _items[position] is string ? (int) ItemViewType.Separator : (int) ItemViewType.Request;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {

            if (holder is SectionViewHolder sectionViewHolder)
            {
                sectionViewHolder.TextView.Text = (string) _items[position];
                return;
            }

            var requestViewHolder = holder as RequestViewHolder;
            var request = (GeoreportRequest) _items[position];
            // The drawable id is looked up from the request's icon name before the holder type is
            // checked.
            int drawableResourceId = MainApplication.Current.DrawableIdByIconName[request.Icon];

            if (requestViewHolder == null)
                return;

            requestViewHolder.ImageViewIcon.SetImageBitmap(BitmapFactory.DecodeResource(_context.Resources, drawableResourceId));

            requestViewHolder.TextViewCategory.Text = request.Category;

            // Whitespace-only ids are hidden just like null ones. Visible is set explicitly
            // because a recycled holder may still be Gone from an earlier row.
            if (string.IsNullOrWhiteSpace(request.ExternalId))
            {
                requestViewHolder.TextViewExternalId.Visibility = ViewStates.Gone;
            }
            else
            {
                requestViewHolder.TextViewExternalId.Visibility = ViewStates.Visible;
                requestViewHolder.TextViewExternalId.Text = request.ExternalId;
            }

            requestViewHolder.TextViewStatus.Text = request.DetailedStatus.ToFriendlyString(_context.Resources);
            requestViewHolder.TextViewStatus.SetTextColor(request.DetailedStatus.CorrespondingColor(_context));

            // The cache check and the local decode both run under the lock. AddBitmapToDictionary
            // locks again on the same thread, which C# lock allows because it is reentrant.
            lock (_bitmapsDictionary)
            {
                if (!_bitmapsDictionary.TryGetValue(request.ServiceRequestId, out Bitmap bitmap))
                {
                    // Local requests decode their saved screenshot file synchronously. Any other
                    // request, or a local one saved without a map, fetches a static map
                    // asynchronously.
                    if (request.IsLocal && request.ScreenshotPath != null)
                    {
                        var inputStream = Application.Context.ContentResolver
                            .OpenInputStream(Android.Net.Uri.FromFile(new Java.IO.File(request.ScreenshotPath)));

                        var options = new BitmapFactory.Options
                        {
                            InJustDecodeBounds = false
                        };

                        // InJustDecodeBounds false decodes the full pixels at the file's own size.
                        bitmap = BitmapFactory.DecodeStream(inputStream, null, options);
                        inputStream.Close();
                        inputStream.Dispose();
                        AddBitmapToDictionary(request.ServiceRequestId, bitmap);
                        requestViewHolder.ImageViewMap.SetImageBitmap(bitmap);
                    }
                    else
                    {
#pragma warning disable 4014
                        // Not awaited, so binding returns at once. The map is cached when the
                        // download finishes, and set on this holder if it still shows the request.
                        requestViewHolder.ImageViewMap.SetImageBitmap(null);
                        ChargeOnLineScreenshotAsync(request, requestViewHolder);
#pragma warning restore 4014
                    }
                }
                else
                {
                    requestViewHolder.ImageViewMap.SetImageBitmap(bitmap);
                }
            }

            requestViewHolder.TextViewAddress.Text = request.Address;
        }

        /// <summary>
        /// Sizes the map to the screen width minus 48 px for the layout margins, with a height of
        /// 216 converted by Tools.ToPixel. Example: a 1080 px wide screen requests a 1032 px wide
        /// map at zoom 17. It then overlays the request icon and caches the result.
        /// </summary>
        private async Task ChargeOnLineScreenshotAsync(GeoreportRequest request, RequestViewHolder h)
        {
            var mapWidthPixels = _context.Resources.DisplayMetrics.WidthPixels;
            mapWidthPixels -= 48; //Marge gauche et marge droite - voir layout_my_request_item.xml
            var mapHeightPixels = Tools.ToPixel(216);
            var requestCoordinate = new GeoCoordinate(request.Latitude, request.Longitude);
            var mapService = new GoogleStaticMapService(_context);
            var mapBitmap = await mapService.GetMap(requestCoordinate, mapWidthPixels, mapHeightPixels, 17f);
            var mapWithIconBitmap = Tools.AddIconToMap(_context, mapBitmap, request.Icon, false);
            AddBitmapToDictionary(request.ServiceRequestId, mapWithIconBitmap);
            // A holder recycled for another row meanwhile keeps that row's map.
            if (h.AdapterPosition == _items.IndexOf(request))
                h.ImageViewMap.SetImageBitmap(mapWithIconBitmap);
        }

        private void OnRequestClicked(object sender, ItemClickEventArgs e)
        {
            // A header position yields no event, because only GeoreportRequest entries pass the
            // pattern test.
            if (_items[e.Position] is GeoreportRequest request)
            {
                RequestClicked?.Invoke(this, new RequestClickEventArgs(request));
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Separators inflate the section layout and every other type inflates the item layout.
            // attachToRoot is false because the RecyclerView attaches the view itself.
            int layout = viewType == (int) ItemViewType.Separator
                ? Resource.Layout.layout_my_request_section
                : Resource.Layout.layout_my_request_item;
            var v = LayoutInflater.From(_context).Inflate(layout, parent, false);

            if (viewType == (int) ItemViewType.Separator)
            {
                return new SectionViewHolder(v);
            }

            var viewHolder = new RequestViewHolder(v);
            // Subscribed once per created holder. Holders are recycled, so one subscription serves
            // every row the holder later binds.
            viewHolder.ItemClicked += OnRequestClicked;
            return viewHolder;
        }

        /// <summary>
        /// The first bitmap stored for an id wins, and later calls for the same id are ignored.
        /// </summary>
        public void AddBitmapToDictionary(string serviceRequestId, Bitmap bitmap)
        {
            lock (_bitmapsDictionary)
            {
                if (!_bitmapsDictionary.TryGetValue(serviceRequestId, out Bitmap value))
                {
                    _bitmapsDictionary.Add(serviceRequestId, bitmap);
                }
            }
        }
    }
}
