/*
 * Defines the editing actions for columns, user preferences, server settings and auto-text, and
 * creates the concrete implementation by reflection from a type named by string. The resolved
 * constructor is cached statically after the first successful lookup, and each CreateInstance call
 * then returns a new instance.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    public abstract class OptionsProvider
    {
        #region Static fields

        private static ConstructorInfo _contructor;

        #endregion

        #region Methods

        public abstract void EditColumns();
        public abstract void EditUserPreferences();
        public abstract void EditServerSettings();
        public abstract void EditAutoText();

        #endregion

        #region Methods

        internal static OptionsProvider CreateInstance()
        {
            if (_contructor == null)
            {
                try
                {
                    _contructor = ReflectionHelper.GetDefaultConstructor(
                        "Leap.Timesheet.Providers.OptionsProvider",
                        "Leap.Timesheet.Providers");
                }
                catch (Exception ex)
                {
                    // Lookup failures surface as one general exception with the cause as inner
                    // exception; the cache remains null, so the next call retries the lookup.
                    throw new Exception("Unable to load provider", ex);
                }
            }

            return (OptionsProvider)_contructor.Invoke(new object[] { });
        }

        #endregion
    }
}
