using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace SydeLix.MultiFamily
{
    static class Extensions
    {
        /// <summary>
        /// Uses a fixed pattern rather than the culture's short date, so 5 March 2024 gives
        /// "2024-03-05".
        /// </summary>
        public static string ToShortDateStringInvariant(this DateTime date)
        {
            return date.ToString(@"yyyy-MM-dd");
        }

        /// <summary>
        /// The AM/PM designator comes first and the hour is 12-hour without padding, so 14:05 gives
        /// "PM 2:05" under an English culture; the designator text follows the current culture.
        /// </summary>
        public static string ToShortTimeStringInvariant(this DateTime time)
        {
            return time.ToString(@"tt h:mm");
        }

        /// <summary>
        /// Converts to UTC before applying the sortable pattern so the appended Z holds; a value
        /// whose Kind is Unspecified is treated as local time by ToUniversalTime.
        /// </summary>
        public static string Toiso8601(this DateTime time)
            => time.ToUniversalTime().ToString("s") + "Z";

        /// <summary>
        /// Day of month plus abbreviated weekday, e.g. "05 (Tue)".
        /// </summary>
        public static string ToDayWeek(this DateTime time)
            => time.ToString("dd (ddd)");

        public static IEnumerable<T> OrEmptyIfNull<T>(this IEnumerable<T> source)
            => source ?? Enumerable.Empty<T>();

        /// <summary>
        /// The IList overload is picked for list arguments; both copy the elements into a new
        /// collection, so later changes to the source are not seen.
        /// </summary>
        public static ObservableCollection<T> ToObservableCollection<T>(this IList<T> source)
        {
            return new ObservableCollection<T>(source);
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }
        
        /// <summary>
        /// Writes the format StringToBitList reads: [0, 3, 12] becomes "List [ 0, 3, 12 ]" and [7]
        /// becomes "List [ 7 ]"; a null or empty list yields an empty string.
        /// </summary>
        public static string BitListToString<T>(this List<T> bits)
        {
            if (bits == null) return string.Empty;

            var builder = new StringBuilder();

            for (int i = 0; i < bits.Count; i++)
            {
                // The first item opens the bracket and the last closes it; a lone item does both
                // here.
                if (i == 0)
                {
                    builder.Append("List [ " + bits[i].ToString());
                    if (bits.Count == 1) builder.Append(" ]");
                }
                else if (i == bits.Count - 1)
                {
                    builder.Append(", " + bits[i].ToString() + " ]");
                }
                else
                {
                    builder.Append(", " + bits[i].ToString());
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns null for null input or whenever a step throws, so callers cannot tell a
        /// malformed string from a null one.
        /// </summary>
        public static List<T> StringToBitList<T>(this string source)
        {
            if (source == null)
                return null;
            try
            {
                // ex) List [ 0, 3, 4, 5, 12 ]
                var results = new List<T>();

                int startIndex = source.IndexOf("[");
                int endIndex = source.IndexOf("]");

                // Takes the text between the first "[" and the first "]"; "List [ 0, 3 ]" splits
                // into "0" and " 3", and numeric parsing accepts the leading space. For "List [ ]"
                // the only piece is "", which a numeric T cannot convert, so null is returned.
                foreach (var str in source.Substring(startIndex + 1, endIndex - 1 - startIndex).Trim().Split(','))
                {
                    results.Add((T)Convert.ChangeType(str, typeof(T)));
                }
                return results;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Maps each role to its localized resource text; any other value gives an empty string.
        /// </summary>
        public static string ToDisplay(this Enums.RoleType type)
        {
            switch (type)
            {
                case Enums.RoleType.MASTER:
                    return MultiFamily.Properties.Resources.Admin;
                case Enums.RoleType.MANAGER:
                    return MultiFamily.Properties.Resources.Manager;
                case Enums.RoleType.HOUSEKEEPING:
                    return MultiFamily.Properties.Resources.Housekeeping;
                case Enums.RoleType.MANAGER_MOBILEKEY:
                    return MultiFamily.Properties.Resources.ManagerMobileKey;
                case Enums.RoleType.DOORLOCK_SETTING:
                    return MultiFamily.Properties.Resources.DoorLockSetting;
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Scans the enum's public fields, skipping those without a Description, and returns the
        /// first whose description matches; with no match it returns the zero value, which may not
        /// be a named member.
        /// </summary>
        public static TEnum GetEnum<TEnum>(this string description, bool ignoreCase = true) where TEnum : Enum
        {
            foreach (System.Reflection.FieldInfo fieldInfo in typeof(TEnum).GetFields())
            {
                DescriptionAttribute attribute
                    = Attribute.GetCustomAttribute(fieldInfo,
                        typeof(DescriptionAttribute)) as DescriptionAttribute;
                if (attribute != null)
                {
                    if (String.Equals(attribute.Description, description, ignoreCase == true ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
                    {
                        return (TEnum)fieldInfo.GetValue(null);
                    }
                }
            }
            return default(TEnum);
        }

        /// <summary>
        /// Falls back to the member name when no Description is present, so GetEnum will not map
        /// that result back unless a description equals the name.
        /// </summary>
        public static string GetDescription<TEnum>(this TEnum source) where TEnum : Enum
        {
            DescriptionAttribute[] attributes = (DescriptionAttribute[])source.GetType().GetField(source.ToString()).
                              GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes != null && attributes.Length > 0 ? attributes[0].Description : source.ToString();
        }
    }
}
