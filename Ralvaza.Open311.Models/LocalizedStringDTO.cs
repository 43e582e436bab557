/*
 * A map from culture name to text, with lookup that falls back from the requested culture to a
 * default culture and then to any entry.
 */
namespace Ralvaza.Open311.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    [Serializable]
    public class LocalizedStringDTO : Dictionary<string, string>
    {
        public LocalizedStringDTO()
            : base()
        {
        }

        /// <summary>
        /// A null source gives an empty instance. The keys of a source dictionary are already
        /// unique, so Add does not meet a duplicate.
        /// </summary>
        public LocalizedStringDTO(IDictionary<string, string> dic)
        {
            if (dic == null)
            {
                return;
            }

            foreach (var kv in dic)
            {
                this.Add(kv.Key, kv.Value);
            }
        }

        /// <summary>
        /// Empty strings also raise ArgumentNullException, not just null.
        /// </summary>
        public LocalizedStringDTO(string cultureName, string value)
        {
            if (string.IsNullOrEmpty(cultureName))
            {
                throw new ArgumentNullException(nameof(cultureName));
            }

            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException(nameof(value));
            }

            this.Add(cultureName, value);
        }

        /// <summary>
        /// Order: target culture, then default culture, then whichever key the dictionary
        /// enumerates first. An empty map gives string.Empty. For example, with { "de": "Hallo" },
        /// asking for "fr" with default "en" returns "Hallo".
        /// </summary>
        public string GetLocalized(string targetCultureName, string defaultCultureName)
        {
            if (this.Count <= 0)
            {
                return string.Empty;
            }

            string result;
            if (this.TryGetLocalized(targetCultureName, out result))
            {
                return result;
            }

            if (this.TryGetLocalized(defaultCultureName, out result))
            {
                return result;
            }

            return this[this.Keys.First()];
        }

        /// <summary>
        /// Matching goes in three steps: the exact key (case-sensitive), then the first two
        /// characters as a key, then the first key that starts with those two characters, ignoring
        /// case. For example, "fr-CA" with keys { "en", "fr-FR" } fails the first two steps and
        /// returns the "fr-FR" text.
        /// </summary>
        private bool TryGetLocalized(string culture, out string value)
        {
            value = null;
            if (string.IsNullOrEmpty(culture))
            {
                return false;
            }

            if (this.TryGetValue(culture, out value))
            {
                return true;
            }

            // Names of two characters or fewer stop here, so "fr" does not match a "fr-FR" key.
            if (culture.Length <= 2)
            {
                return false;
            }

            var culturePrefix = culture.Substring(0, 2);
            // This key lookup is case-sensitive, unlike the prefix search below.
            if (this.TryGetValue(culture.Substring(0, 2), out value))
            {
                return true;
            }

            // When several keys share the prefix, the first in enumeration order wins.
            var matchingKey = this.Keys.Where(k => k.StartsWith(culturePrefix, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            value = matchingKey != null ? this[matchingKey] : null;

            return matchingKey != null;
        }
    }
}
