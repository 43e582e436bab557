/*
 * Holds up to MaxCellNumber photos (4 by default) for a grid and shows each photo's thumbnail in a
 * square ImageView cropped to fill. The cell size comes from the 130 dp constant and is computed
 * once when the adapter is built. The add methods ignore calls once the grid is full. SetPhotos
 * throws when given too many photos. RemoveLastPhoto throws on an empty grid and returns the
 * removed photo so a caller can put it back. Every change calls NotifyDataSetChanged so the grid
 * redraws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Views;
using Android.Widget;
using BriveRa.Droid.Models;
using BriveRa.Droid.Utils;
using Uri = Android.Net.Uri;

namespace BriveRa.Droid.Adapters
{
    public class ImageGridAdapter : BaseAdapter<Photo>
    {
        const int CellSizeInDp = 130;
        public int MaxCellNumber = 4;
        public int CellSizeInPx { get; internal set; }
        private Context _context;
        private List<Photo> _photos;
        private Photo _lastDeletedPhoto;

        /// <summary>
        /// True only at exactly MaxCellNumber photos. The add methods check it before appending.
        /// </summary>
        public bool IsFull => _photos.Count == MaxCellNumber;
        /// <summary>
        /// Builds a new list from the current photos on each read, in grid order.
        /// </summary>
        public List<Uri> PhotoUris => _photos.Select(p => p.Uri).ToList();

        public ImageGridAdapter(Context context) : base()
        {
            _context = context;
            _photos = new List<Photo>();
            // Cells are square, and this one value is used for both width and height.
            CellSizeInPx = Tools.ToPixel(CellSizeInDp);
        }

        public void SetPhotos(IList<Photo> photos)
        {
            // Too many photos throws before the current list is touched, so the grid keeps its old
            // content.
            if (photos.Count > MaxCellNumber)
                throw new ArgumentOutOfRangeException($"Le nombre de photos dépasse la limite de la grille qui est de {MaxCellNumber}.");

            _photos.Clear();
            _photos.AddRange(photos);
            NotifyDataSetChanged();
        }

        public void AddPhoto(Photo photo)
        {
            if (IsFull)
                return;
            _photos.Add(photo);
            NotifyDataSetChanged();
        }

        public void AddPhotoFromUri(Uri uri)
        {
            if (IsFull)
                return;
            // The photo is given the cell size in pixels for both dimensions, so its thumbnail is
            // sized for one grid cell.
            var photo = new Photo(uri, CellSizeInPx, CellSizeInPx);
            _photos.Add(photo);
            NotifyDataSetChanged();
        }

        public void AddPhotoWithThumbnail(Bitmap thumbnail, Uri uri)
        {
            if (IsFull)
                return;
            var photo = new Photo(uri, thumbnail);
            _photos.Add(photo);
            NotifyDataSetChanged();
        }

        public Photo RemoveLastPhoto()
        {
            if (_photos.Count == 0)
                throw new InvalidOperationException("Tentative de supprimer une photo alors que la liste de photos est vide");
            
            // The removed photo is also kept in _lastDeletedPhoto.
            _lastDeletedPhoto = _photos.Last();
            _photos.Remove(_lastDeletedPhoto);
            NotifyDataSetChanged();
            return _lastDeletedPhoto;
        }

        /// <summary>
        /// The count shown is capped at MaxCellNumber.
        /// </summary>
        public override int Count => _photos.Count <= MaxCellNumber ? _photos.Count : MaxCellNumber;

        public override Photo this[int position] => _photos[position];

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ImageView imageView;
            var width = CellSizeInPx;
            var height = CellSizeInPx;

            if (convertView == null)
            {
                imageView = new ImageView(_context);
                imageView.LayoutParameters = new AbsListView.LayoutParams(width, height);
                imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
            }
            else
            {
                // A recycled view already has its size and scale type, so only its bitmap is
                // replaced below.
                imageView = (ImageView)convertView;
            }

            var bitmap = _photos[position].Thumbnail;
            imageView.SetImageBitmap(bitmap);
            return imageView;
        }
    }
}
