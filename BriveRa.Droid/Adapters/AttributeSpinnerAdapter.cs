/*
 * Feeds a spinner with attribute values and puts one placeholder entry ahead of them, built from a
 * string resource and tagged with NoAttributeSelectedKey, so callers can tell "nothing chosen"
 * apart from a real value. The closed spinner and the dropdown inflate different layouts but both
 * show the entry's Name. Item ids are just positions.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using BriveRa.Droid.Utils;
using BriveRa.Models;

namespace BriveRa.Droid.Adapters
{
	public class AttributeSpinnerAdapter: BaseAdapter<Open311ServiceAttributeValue>
	{
        /// <summary>
        /// Key of the placeholder entry at position 0. A selection with this key means the user
        /// picked no real value.
        /// </summary>
        public const string NoAttributeSelectedKey = "a1ffca35-4994-4ff1-bbf3-d3174db42aa6";

		private Context _context;

		private List<Open311ServiceAttributeValue> _values;

		public AttributeSpinnerAdapter(Context context, IList<Open311ServiceAttributeValue> values)
		{
			_context = context;
			// The placeholder is always inserted first, so each caller value moves down one place:
			// the value at index 2 of the given list is at position 3 here.
			_values = new List<Open311ServiceAttributeValue>();
			var s = _context.Resources.GetString(Resource.String.spinnerDefaultOption);
			_values.Add(new Open311ServiceAttributeValue(NoAttributeSelectedKey, s));
			_values.AddRange(values);
		}

		public override Open311ServiceAttributeValue this[int position] => _values[position];

		public override int Count => _values.Count;

		public override long GetItemId(int position) => position;

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// A recycled view is reused as is. The text color is still set on every call so every
			// row looks the same.
			if (convertView == null)
				convertView = ((LayoutInflater)_context.GetSystemService(Context.LayoutInflaterService))
					.Inflate(Resource.Layout.spinner_view, null);

			var textView = (TextView) convertView;
			textView.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(_context, Resource.Color.secondaryText)));
			textView.Text = _values[position].Name;
			return convertView;
		}

		public override View GetDropDownView(int position, View convertView, ViewGroup parent)
		{
            if (convertView == null)
                convertView = ((LayoutInflater)_context.GetSystemService(Context.LayoutInflaterService))
                    .Inflate(Resource.Layout.spinner_dropdown, null);

            ((TextView) convertView).Text = _values[position].Name;
            return convertView;
		}
	}
}
