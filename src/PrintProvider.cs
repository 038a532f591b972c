/*
 * Defines memo-style printing for time entries and for cost recoveries as two overloads chosen by
 * the list's element type, each given printer settings and the field names to print. The concrete
 * printer is created by reflection from a type named by string, with the constructor cached
 * statically after the first successful lookup.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Reflection;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    public abstract class PrintProvider
    {
        #region Static fields

        /// <summary>
        /// Stays null until a lookup succeeds, so a failed lookup is retried on the next
        /// CreateInstance call.
        /// </summary>
        private static ConstructorInfo _contructor;

        #endregion

        #region Methods

        #region Time Entry

        public abstract void PrintMemoStyle(
            List<TimeEntry> timeEntries,
            PrinterSettings settings,
            IList<string> fields);

        #endregion

        #region Cost Recovery

        public abstract void PrintMemoStyle(
            List<CostRecovery> costRecoveries,
            PrinterSettings settings,
            IList<string> fields);

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Each call invokes the cached parameterless constructor and returns a new provider;
        /// lookup failures are rethrown with the cause as inner exception.
        /// </summary>
        internal static PrintProvider CreateInstance()
        {
            if (_contructor == null)
            {
                try
                {
                    _contructor = ReflectionHelper.GetDefaultConstructor(
                        "Leap.Timesheet.Providers.PrintProvider",
                        "Leap.Timesheet.Providers");
                }
                catch (Exception ex)
                {
                    throw new Exception("Unable to load provider", ex);
                }
            }

            return (PrintProvider)_contructor.Invoke(new object[] { });
        }

        #endregion
    }
}
