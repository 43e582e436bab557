using System.Collections.Generic;
using System.Linq;

namespace Ralvaza.Open311.Models.Georeport
{
    public class LocalizedString : Dictionary<string, string>
    {
        public LocalizedString()
        {
        }
        /// <summary>
        /// Rejects null or empty culture and value, so the dictionary never starts with an empty
        /// entry.
        /// </summary>
        public LocalizedString(string cultureName, string value)
        {
            if (string.IsNullOrEmpty(cultureName))
                throw new System.ArgumentNullException("cultureName");
            if (string.IsNullOrEmpty(value))
                throw new System.ArgumentNullException("value");
            this.Add(cultureName, value);
        }

        /// <summary>
        /// Lookup order: target culture, then default culture, then the first key in enumeration
        /// order. An empty dictionary gives an empty string.
        /// </summary>
        public string GetLocalized(string targetCultureName, string defaultCultureName)
        {
            if (this.Count <= 0)
            {
                return string.Empty;
            }

            string value;

            if (TryGetLocalized(targetCultureName, out value))
            {
                return value;
            }

            if (TryGetLocalized(defaultCultureName, out value))
            {
                return value;
            }


            return this[this.Keys.First()];
        }

        /// <summary>
        /// Key lookup follows the dictionary's comparer, so an exact match is case-sensitive unless
        /// that comparer differs. Only the prefix scan ignores case.
        /// </summary>
        private bool TryGetLocalized(string culture, out string value)
        {
            value = null;
            if (string.IsNullOrEmpty(culture))
            {
                return false;
            }

            // try for an exact match first

            if (this.TryGetValue(culture, out value))
            {
                return true;
            }

            // the culture might have region-specific code
            // try for a "generic" culture match (e.g. "en" for "en-us")

            if (culture.Length > 2)
            {
                var culturePrefix = culture.Substring(0, 2);
                if (this.TryGetValue(culture.Substring(0, 2), out value))
                {
                    return true;
                }
                else
                {
                    // still not found
                    // next, look for an entry that has a different regional culture,
                    // but for the same "generic" culture
                    // e.g. if naming culture is "en-au" (Australia), but we only have
                    // an entry for "en-us", settle for that

                    var key = this.Keys
                                .Where(k => k.StartsWith(culturePrefix, System.StringComparison.OrdinalIgnoreCase))
                                .FirstOrDefault();

                    if (key != null)
                    {
                        value = this[key];
                        return true;
                    }
                }
            }

            // nothing to return
            return false;
        }
    }
}
