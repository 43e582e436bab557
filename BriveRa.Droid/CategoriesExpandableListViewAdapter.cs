/*
 * Feeds an Android ExpandableListView with Open311 categories as groups and each category's
 * services as their children. The Categories list is the one source for both levels: GroupCount
 * and GetChildrenCount read its sizes, and both view methods index into it by position, so new
 * data goes through SetCategories, which raises NotifyDataSetChanged after the swap. Group rows
 * show the category name, its service names joined by commas, a tinted icon looked up in the
 * application's icon table, and an arrow for the expanded state. Child rows show a service name,
 * starred when the service takes email.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Android.Graphics.Drawables;
using Android.Graphics;
using BriveRa.Models;
using System;

namespace BriveRa.Droid
{
    public class CategoriesExpandableListViewAdapter : BaseExpandableListAdapter
    {
        readonly Context Context;
        /// <summary>
        /// The same dictionary instance as MainApplication.Current.DrawableIdByIconName, read at
        /// construction, so MainApplication.Current must already be set when an adapter is built.
        /// </summary>
        readonly Dictionary<string, int> _drawableIdByIconName;

        public List<Open311Category> Categories { get; internal set; }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoriesExpandableListViewAdapter"/> class.
        /// </summary>
        /// <param name="newContext">New context.</param>
        public CategoriesExpandableListViewAdapter(Context newContext)
        {
            // Starts empty, so GroupCount is 0 until categories are supplied.
            Categories = new List<Open311Category>();
            Context = newContext;
            _drawableIdByIconName = MainApplication.Current.DrawableIdByIconName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoriesExpandableListViewAdapter"/> class.
        /// </summary>
        /// <param name="newContext">New context.</param>
        /// <param name="categories">Categories.</param>
        public CategoriesExpandableListViewAdapter(Context newContext, IList<Open311Category> categories)
        {
            Categories = new List<Open311Category>();
            Context = newContext;
            _drawableIdByIconName = MainApplication.Current.DrawableIdByIconName;
            // A null list leaves the adapter empty instead of making AddRange throw.
            if (categories != null)
            {
                Categories.AddRange(categories);
            }
        }

        #endregion Constructors

        /// <summary>
        /// Refills the existing list in place, so Categories keeps the same List instance, then
        /// asks the view to rebuild; unlike the constructor there is no null check, so a null
        /// argument makes AddRange throw ArgumentNullException.
        /// </summary>
        public void SetCategories(IList<Open311Category> categories)
        {
            this.Categories.Clear();
            this.Categories.AddRange(categories);
            NotifyDataSetChanged();
        }

        #region Implementation

        public override int GroupCount => Categories.Count;

        public override bool HasStableIds => true;

        /// <summary>
        /// The view methods read categories and services straight from Categories by position, so
        /// no Java object is handed out here.
        /// </summary>
        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            return null;
        }

        public override long GetChildId(int groupPosition, int childPosition)
        {
            // Ids are positions within the group, so the same id recurs across groups; for
            // example, the first service of every category has id 0.
            return childPosition;
        }

        public override int GetChildrenCount(int groupPosition)
        {
            return Categories[groupPosition].Services.Count;
        }

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            {
                // Reuses a recycled row when the list supplies one and inflates the header layout
                // only for a new row; every field below is overwritten, so nothing from the row's
                // previous category survives.
                var item = convertView;
                if (item == null)
                {
                    item = LayoutInflater.From(Context).Inflate(Resource.Layout.ExpandableListViewHeader, null);
                }

                var categorie = Categories[groupPosition];

                item.FindViewById<TextView>(Resource.Id.group_ContentText).Text = categorie.Name;
                // Example: services named A and B give the subtitle "A, B"; a category with no
                // services gets an empty string.
                item.FindViewById<TextView>(Resource.Id.group_SubContentText).Text = string.Join(", ", categorie.Services.Select(s => s.ServiceName));
                var icon = categorie.Icon;
                // An icon name that is not a key of the table throws KeyNotFoundException, so
                // every category icon must be one of the names listed in MainApplication.
                var resource = _drawableIdByIconName[icon];

                ImageView groupImageView = item.FindViewById<ImageView>(Resource.Id.groupIcon);
                groupImageView.SetImageResource(resource);
                Color color = new Color(ContextCompat.GetColor(Context, Resource.Color.app_color_primary));
                // Multiply tints the icon with the primary app colour: white areas take the colour
                // and transparent areas stay transparent.
                groupImageView.SetColorFilter(color, PorterDuff.Mode.Multiply);
                // The arrow is set on every call, since a recycled row may still show the other
                // one.
                if (isExpanded)
                {
                    item.FindViewById<ImageView>(Resource.Id.group_indicator).SetImageResource(Resource.Drawable.arrow_up);
                }
                else
                {
                    item.FindViewById<ImageView>(Resource.Id.group_indicator).SetImageResource(Resource.Drawable.arrow_down);
                }

                return item;
            }
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {

            var item = convertView;
            if (item == null)
            {
                item = LayoutInflater.From(Context).Inflate(Resource.Layout.ExpandableListViewItem, null);
            }

            // The row takes no click or focus, so touches reach the ExpandableListView, which
            // reports child clicks (IsChildSelectable returns true).
            item.Clickable = false;
            item.Focusable = false;
            item.FocusableInTouchMode = false;

            var categorie = Categories[groupPosition];

            // Example: a service "Potholes" whose Options include the Email flag is shown as
            // "Potholes *"; any other service shows its bare name.
            string formattedName = "";
            if (categorie.Services[childPosition].Options.HasFlag(Open311ServiceOption.Email))
            {
                formattedName = " *";
            }
            item.FindViewById<TextView>(Resource.Id.child_ContentText).Text = categorie.Services[childPosition].ServiceName + formattedName;

            return item;
        }

        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return null;
        }

        public override long GetGroupId(int groupPosition)
        {
            return groupPosition;
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }

        #endregion Implementation

    }
}
