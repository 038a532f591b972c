/*
 * Declares the storage contract for column layouts, auto-text, server and user settings and
 * per-user worksheet lists, and creates the concrete implementation at run time from a type named
 * by string. Callers obtain an instance only through CreateInstance. The constructor lookup result
 * is kept in a static field shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    public abstract class ConfigurationProvider
    {
        #region Static fields

        /// <summary>
        /// Assigned only when the reflection lookup returns; if the lookup throws, the field stays
        /// null, so the next CreateInstance call tries the lookup again.
        /// </summary>
        private static ConstructorInfo _contructor;

        #endregion

        #region Methods

        public abstract List<Column> GetColumns(Columns parent);

        public abstract void SaveColumns();

        public abstract List<AutoText> LoadAutoText();

        public abstract void SaveAutoText(List<AutoText> items);

        public abstract ServerSettings GetServerSettings();

        public abstract void SaveServerSettings(ServerSettings serverSettings);

        public abstract UserSettings LoadUserSettings();

        public abstract void SaveUserSettings();

        #region Worksheet

        public abstract List<Int32> LoadWorksheets(Int32 userId);
        public abstract void SaveWorksheets(Int32 staffId, List<Int32> worksheetStaffIds);

        #endregion

        public abstract Version GetColoumnsVersion(String path);

        public abstract void DeleteColumnsFile(String path);

        public abstract List<Column> GetColumns(List<Column> colList, String path);

        public abstract void SaveColumns(Columns columns, String path);

        #endregion

        #region Properties

        public abstract String ColumnSettingsPath { get; }
        public abstract String CostRecoveryColumnSettingsPath { get; }

        #endregion

        #region Methods

        internal static ConfigurationProvider CreateInstance()
        {
            if (_contructor == null)
            {
                try
                {
                    _contructor = ReflectionHelper.GetDefaultConstructor(
                        "Leap.Timesheet.Providers.XmlConfigurationProvider",
                        "Leap.Timesheet.Providers");
                }
                catch (Exception ex)
                {
                    // The original failure is kept as the inner exception, so the cause of a
                    // failed type or assembly load stays visible to the caller.
                    throw new Exception("Unable to load provider", ex);
                }
            }

            // Invoking with an empty argument array needs a parameterless constructor, and each
            // call builds a new provider object rather than returning a shared one.
            return (ConfigurationProvider)_contructor.Invoke(new object[] { });
        }

        #endregion
    }
}
