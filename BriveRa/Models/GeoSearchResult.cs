/*
 * Holds address suggestions in its own list, copied from the argument, so later adds or removals
 * on the caller's list leave it unchanged.
 */
using System;
using System.Collections.Generic;

namespace BriveRa.Models
{
    public class GeoSearchResult
    {
        public List<Address> Suggestions { get; set; }

        public GeoSearchResult(IList<Address> suggestions)
        {
            if (suggestions == null)
                throw new ArgumentNullException("suggestions");

            Suggestions = new List<Address>();

            Suggestions.AddRange(suggestions);
        }
    }
}
