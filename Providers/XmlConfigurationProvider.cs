/*
 * Keeps the program's settings as XML files: column layouts, auto text, user settings and saved
 * worksheet lists in GeneralUtilities.ApplicationDataDirectory, and server settings at the path
 * the application object gives. Every load goes through Read, which logs and returns null for an
 * unreadable file and returns null for a missing one, so callers must handle null rather than
 * exceptions. Every save goes through Write, which replaces the whole file. A column file holds
 * only the key, width and highlight flag of each column, and these are turned back into Column
 * objects by looking each key up in a supplied list. The worksheets file keeps one entry per user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Leap.Timesheet.Common;
using Leap.Timesheet.ObjectModel;

namespace Leap.Timesheet.Providers
{
    /// <summary>
    /// Keeps the configuration as XML files in the application data directory.
    /// </summary>
    public class XmlConfigurationProvider : ConfigurationProvider
    {
        public XmlConfigurationProvider()
        {
        }

        #region Paths

        /// <summary>
        /// Both column paths are public, so the path-taking overloads can serve the time-entry and
        /// cost-recovery layouts alike.
        /// </summary>
        public override string ColumnSettingsPath
        {
            get { return Path.Combine(GeneralUtilities.ApplicationDataDirectory, "columns.xml"); }
        }

        public override string CostRecoveryColumnSettingsPath
        {
            get { return Path.Combine(GeneralUtilities.ApplicationDataDirectory, "costRecoveryColumns.xml"); }
        }

        private static string AutoTextPath
        {
            get { return Path.Combine(GeneralUtilities.ApplicationDataDirectory, "autoText.xml"); }
        }

        private static string UserSettingsPath
        {
            get { return Path.Combine(GeneralUtilities.ApplicationDataDirectory, "userSettings.xml"); }
        }

        private static string WorksheetsPath
        {
            get { return Path.Combine(GeneralUtilities.ApplicationDataDirectory, "worksheets.xml"); }
        }

        #endregion

        #region Columns

        public override List<Column> GetColumns(Columns parent)
        {
            // Resolves the saved layout against every column the parent offers.
            return GetColumns(ColumnSource.GetAllColumns(parent), ColumnSettingsPath);
        }

        /// <summary>
        /// The result follows the order in the file. Settings whose key ColumnSource.GetColumn does
        /// not resolve are left out, and a missing or unreadable file gives an empty list, not
        /// null.
        /// </summary>
        public override List<Column> GetColumns(List<Column> colList, string path)
        {
            var result = new List<Column>();
            ColumnSettings settings = Read<ColumnSettings>(path);
            if (settings != null)
            {
                foreach (ColumnSetting setting in settings.Columns)
                {
                    Column column = ColumnSource.GetColumn(colList, setting.Key, setting.Width, setting.HighlightWhenEntered);
                    if (column != null)
                    {
                        result.Add(column);
                    }
                }
            }
            return result;
        }

        public override void SaveColumns()
        {
            SaveColumns(Application.Instance.Columns, ColumnSettingsPath);
        }

        /// <summary>
        /// Stores each column's key, width and highlight flag in order, stamped with the program's version.
        /// </summary>
        public override void SaveColumns(Columns columns, string path)
        {
            // The version written is System.Windows.Forms.Application.ProductVersion, which
            // GetColoumnsVersion reads back to tell which program version wrote the file.
            var settings = new ColumnSettings
            {
                Version = System.Windows.Forms.Application.ProductVersion,
                Columns = new List<ColumnSetting>()
            };
            foreach (Column column in columns)
            {
                settings.Columns.Add(new ColumnSetting { Key = column.Key, Width = column.Width, HighlightWhenEntered = column.HighlightWhenEntered });
            }
            Write(path, settings);
        }

        /// <summary>
        /// The version the columns file was written by; 0.0 when there is none to read.
        /// </summary>
        public override Version GetColoumnsVersion(string path)
        {
            ColumnSettings settings = Read<ColumnSettings>(path);
            Version version;
            if (settings == null || !Version.TryParse(settings.Version, out version))
            {
                return new Version(0, 0);
            }
            return version;
        }

        public override void DeleteColumnsFile(string path)
        {
            // A missing file is not an error; only an actual deletion is logged.
            if (File.Exists(path))
            {
                File.Delete(path);
                LogHelper.LogInfo("XmlConfigurationProvider.DeleteColumnsFile() - Deleted " + path);
            }
        }

        #endregion

        #region AutoText

        public override List<AutoText> LoadAutoText()
        {
            // Returns null, not an empty list, when the file is missing or unreadable.
            return Read<List<AutoText>>(AutoTextPath);
        }

        public override void SaveAutoText(List<AutoText> items)
        {
            Write(AutoTextPath, items);
        }

        #endregion

        #region Settings

        public override ServerSettings GetServerSettings()
        {
            return Read<ServerSettings>(Application.Instance.ServerSettingsPath);
        }

        public override void SaveServerSettings(ServerSettings serverSettings)
        {
            Write(Application.Instance.ServerSettingsPath, serverSettings);
        }

        public override UserSettings LoadUserSettings()
        {
            return Read<UserSettings>(UserSettingsPath);
        }

        public override void SaveUserSettings()
        {
            // Saves the application's current UserSettings object; nothing is passed in.
            Write(UserSettingsPath, Application.Instance.UserSettings);
        }

        #endregion

        #region Worksheet

        /// <summary>
        /// The staff ids of the worksheets the user had open; null when none were saved for the user.
        /// </summary>
        public override List<int> LoadWorksheets(int userId)
        {
            WorksheetSettings settings = Read<WorksheetSettings>(WorksheetsPath);
            if (settings == null)
            {
                return null;
            }
            // If the file has several entries for the id, the first wins; SaveWorksheets keeps
            // only one per id.
            UserWorksheets user = settings.Users.FirstOrDefault(u => u.UserId == userId);
            return user == null ? null : user.StaffIds;
        }

        public override void SaveWorksheets(int staffId, List<int> worksheetStaffIds)
        {
            // The whole file is read so that other users' entries survive the rewrite. An
            // unreadable file starts again empty, which drops them.
            WorksheetSettings settings = Read<WorksheetSettings>(WorksheetsPath) ?? new WorksheetSettings();
            // The user's earlier entry is replaced, not merged. A copy of the list is stored, so
            // later changes to the caller's list do not alter the saved settings.
            settings.Users.RemoveAll(u => u.UserId == staffId);
            settings.Users.Add(new UserWorksheets { UserId = staffId, StaffIds = new List<int>(worksheetStaffIds) });
            Write(WorksheetsPath, settings);
        }

        #endregion

        #region Files

        /// <summary>
        /// The object kept in the file; null when the file is missing or cannot be read.
        /// </summary>
        private static T Read<T>(string path) where T : class
        {
            // A missing file returns null at once, without logging an error.
            if (!File.Exists(path))
            {
                return null;
            }
            try
            {
                // Any exception, such as one from malformed XML, is logged and turned into null,
                // so a damaged file is treated like a missing one.
                return XmlHelper.GetXmlConfiguration<T>(path);
            }
            catch (Exception ex)
            {
                LogHelper.LogError("XmlConfigurationProvider - Unable to read " + path, ex);
                return null;
            }
        }

        private static void Write<T>(string path, T value)
        {
            // Overwrites the whole file. Unlike in Read, an exception such as a missing directory
            // reaches the caller.
            File.WriteAllText(path, XmlHelper.Serialize(value));
        }

        #endregion

        #region File formats

        /// <summary>
        /// Serialises as a Columns element with a Version attribute and one Column element per
        /// column, carrying Key, Width and HighlightWhenEntered as attributes.
        /// </summary>
        [XmlRoot("Columns")]
        public class ColumnSettings
        {
            [XmlAttribute]
            public string Version { get; set; }

            /// <summary>
            /// The initialiser gives an empty list when a file has no Column elements.
            /// </summary>
            [XmlElement("Column")]
            public List<ColumnSetting> Columns { get; set; } = new List<ColumnSetting>();
        }

        public class ColumnSetting
        {
            [XmlAttribute]
            public string Key { get; set; }

            [XmlAttribute]
            public int Width { get; set; }

            [XmlAttribute]
            public bool HighlightWhenEntered { get; set; }
        }

        /// <summary>
        /// Serialises as a Worksheets element with one User element per user; each carries a UserId
        /// attribute and StaffId child elements.
        /// </summary>
        [XmlRoot("Worksheets")]
        public class WorksheetSettings
        {
            [XmlElement("User")]
            public List<UserWorksheets> Users { get; set; } = new List<UserWorksheets>();
        }

        public class UserWorksheets
        {
            [XmlAttribute]
            public int UserId { get; set; }

            [XmlElement("StaffId")]
            public List<int> StaffIds { get; set; } = new List<int>();
        }

        #endregion
    }
}
