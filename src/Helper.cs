/*
 * Provides a numeric-string test and a process-wide cache of each type's public properties, keyed
 * by full type name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Leap.Timesheet.ObjectModel
{
    public static class Helper
    {
        public static bool IsNumeric(object expression)
        {
            double retNum;
            // NumberStyles.Any with invariant culture accepts "1,234.5" and "-3e2". A null
            // argument converts to an empty string and returns false.
            return Double.TryParse(Convert.ToString(expression), System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out retNum);
        }

        #region Cache Storage

        static private Dictionary<string, List<PropertyInfo>> cache = new Dictionary<string, List<PropertyInfo>>();

        /// <summary>
        /// Every call for a type returns the same cached list instance, so a caller that modifies
        /// it changes what later callers get.
        /// </summary>
        public static List<PropertyInfo> GetPropertyInfo(Type type)
        {
            if (cache.ContainsKey(type.FullName))
            {
                return cache[type.FullName];
            }
            else
            {
                List<PropertyInfo> propertyInfo = new List<PropertyInfo>(type.GetProperties());
                cache.Add(type.FullName, propertyInfo);
                return cache[type.FullName];
            }
        }

        #endregion
    }
}
