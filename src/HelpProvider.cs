/*
 * Defines the about, shortcuts and help display actions and creates the concrete implementation
 * through reflection from a type and assembly named by string. The constructor lookup runs until
 * it succeeds once, is then cached in a static field, and every later CreateInstance call builds a
 * fresh object from it.
 */
using System;
using System.Reflection;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    public abstract class HelpProvider
    {
        #region Static fields

        private static ConstructorInfo _contructor;

        #endregion

        #region Methods

        public abstract void ShowAbout();
        public abstract void ShowShortcuts();
        public abstract void ShowHelp();

        #endregion

        #region Methods

        internal static HelpProvider CreateInstance()
        {
            if (_contructor == null)
            {
                try
                {
                    _contructor = ReflectionHelper.GetDefaultConstructor(
                        "Leap.Timesheet.Providers.HelpProvider",
                        "Leap.Timesheet.Providers");
                }
                catch (Exception ex)
                {
                    // A failed lookup is rethrown with the original exception as inner exception,
                    // and the cache stays null so a later call retries.
                    throw new Exception("Unable to load provider", ex);
                }
            }

            return (HelpProvider)_contructor.Invoke(new object[] { });
        }

        #endregion
    }
}
