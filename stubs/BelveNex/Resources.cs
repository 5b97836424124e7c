// Stand-in for the outside library BelveNex.Resources.AMTA (not available here): its shared
// string and the readable names of enumeration values.
using System;
using System.Text.RegularExpressions;

namespace BelveNex.Resources.AMTA
{
    public static class R
    {
        public static string LicensesAppliedKeyFailure
        {
            get { return "The licence key could not be applied."; }
        }
    }

    /// <summary>
    /// Makes readable text from an enumeration field's name.
    /// </summary>
    public static class LocalizedEnumConverter
    {
        public static string GetLocalizedFieldName(Enum value)
        {
            string words = Regex.Replace(value.ToString(), "([a-z0-9])([A-Z])", "$1 $2").Replace('_', ' ');
            words = Regex.Replace(words, " +", " ").Trim();
            return char.ToUpper(words[0]) + words.Substring(1).ToLower();
        }

        /// <summary>
        /// The readable name, followed by the item's name where one is given.
        /// </summary>
        public static string GetLocalizedFieldName(Enum value, string name)
        {
            if (string.IsNullOrEmpty(name))
                return GetLocalizedFieldName(value);
            return string.Format("{0}: {1}", GetLocalizedFieldName(value), name);
        }
    }
}
