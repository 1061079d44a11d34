using DrateVex.Model.Interface;
using System;

namespace DrateVex.Model
{
    /// <summary>
    /// Helpers for location strings of the form "site:bin", split on the first colon. For example,
    /// "Main/North:A12" gives site "Main/North" and bin "A12".
    /// </summary>
    public static class LocationHelper
    {
        public const char LOCATION_SEPARATOR = ':';
        
        public static string GetSite(this IItemLocation loc)
        {
            var splat = loc.Location.Split(LOCATION_SEPARATOR);
            if (splat.Length > 0)
                return splat[0];
            return "";
        }
        public static string GetBin(this IItemLocation loc)
        {
            var splat = loc.Location.Split(LOCATION_SEPARATOR);
            if (splat.Length > 1)
                return splat[1];
            return "";
        }

        /// <summary>
        /// No check is made for a colon already inside site or bin. A colon in site would move the
        /// split point when the string is read back.
        /// </summary>
        public static string MakeLocation(string site, string bin)
        {
            return site + LOCATION_SEPARATOR + bin;
        }

        /// <summary>
        /// With no separator, the whole string is taken as the site. ExtractBin then returns "" for
        /// the same input.
        /// </summary>
        public static string ExtractSite(string w)
        {
            var i = w.IndexOf(LOCATION_SEPARATOR);
            if (i < 0)
                return w;
            return w.Substring(0, i);
        }
        
        public static string ExtractBin(string w)
        {
            var i = w.IndexOf(LOCATION_SEPARATOR);
            if (i < 0)
                return "";
            return w.Substring(i + 1);
        }
        
        /// <summary>
        /// True only when both strings have the same site text before their first colon. A location
        /// or w with no colon counts as all site. Example: "A/B:01" and "A/B:02" match; "A/B:01" and
        /// "A/BC:01" do not, because the prefix lengths differ.
        /// </summary>
        public static bool IsSameWarehouse(this IItemLocation loc, string w)
        {
            var i = loc.Location.IndexOf(LOCATION_SEPARATOR);
            var j = w.IndexOf(LOCATION_SEPARATOR);
            if (i == -1)
                i = loc.Location.Length;
            if (j == -1)
                j = w.Length;
            // If the prefix lengths differ the sites cannot be equal, so the character comparison
            // is skipped.
            if (j != i)
                return false;
            return System.String.Compare(loc.Location, 0, w, 0, i) == 0;
        }
    }
}
