/*
 * Runs the client's local database end to end through BusinessLogic, DOHelper, SqlCeDataProvider,
 * Patch and XmlConfigurationProvider. It saves rows, reads them back and checks the filters and
 * upserts along the way. Every test works on one database file under a temporary folder, and the
 * application object is shared. For this reason, each instance clears and recreates the database
 * first, and the assembly attribute turns off parallel runs. Layout lists the schema so the patch
 * test can compare a damaged database with a freshly created one.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Reflection;
using Leap.Timesheet.Client.Core;
using Leap.Timesheet.Client.Data;
using Leap.Timesheet.Client.Data.BusinessObjects;
using Leap.Timesheet.Common;
using Leap.Timesheet.ObjectModel;
using Leap.Timesheet.Providers;
using NHibernate.Criterion;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Leap.Timesheet.Tests
{
    /// <summary>
    /// The local database in a temporary folder: the application data folder follows XDG_CONFIG_HOME under Mono.
    /// </summary>
    public class LocalDatabaseTests
    {
        /// <summary>
        /// A static constructor runs before the first instance constructor, so the variable is set
        /// before any test touches the database.
        /// </summary>
        static LocalDatabaseTests()
        {
            // The "N" format gives 32 hex digits without hyphens, which makes a unique folder
            // name, so separate runs never share a database.
            string folder = Path.Combine(Path.GetTempPath(), "data-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts on an emptied and
        /// re-created database.
        /// </summary>
        public LocalDatabaseTests()
        {
            var provider = new SqlCeDataProvider();
            provider.ClearDatabase();
            provider.InitialiseDatabase();
        }

        /// <summary>
        /// The time part is deliberate: a range given as bare dates must still find a row saved at
        /// 14:30.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 3, 10, 14, 30, 0);

        /// <summary>
        /// Firm time, deleted and invoice are left at values that keep the row eligible for
        /// incomplete reads, and tests change one of them to exclude it.
        /// </summary>
        private static TimeEntryEntity Entry(int staffId, int matterId, int taskId, string description)
        {
            return new TimeEntryEntity
            {
                Uuid = Guid.NewGuid(), StaffId = staffId, MatterId = matterId, TaskId = taskId, Description = description,
                DateStart = Day, Rate = 250.5m, Total = 125.25m, IsFirmTime = false, IsDeleted = false, InvoiceId = 0
            };
        }

        private static CostRecoveryEntity Cost(int staffId, int matterId, decimal total)
        {
            return new CostRecoveryEntity
            {
                Uuid = Guid.NewGuid(), StaffId = staffId, MatterId = matterId, Total = total, DateStart = Day,
                IsFirmCost = false, IsDeleted = false, InvoiceId = 0
            };
        }

        [Fact]
        public void SavedEntriesComeBackByDateRangeForTheirStaffOnly()
        {
            int entryId = BusinessLogic.SaveTimeEntry(Entry(7, 3, 4, "drafting"));
            int costId = BusinessLogic.SaveCostRecovery(Cost(7, 3, 12.5m));
            // A save returns the row's key, which is positive once the row is stored.
            Assert.True(entryId > 0 && costId > 0);

            // Both bounds are midnight of the same day, yet the 14:30 entry is found, so the upper
            // bound covers that whole day.
            TimeEntryEntity entry = BusinessLogic.GetTimeEntriesByDateRange(Day.Date, Day.Date, 7).Single();
            Assert.Equal(entryId, entry.Id);
            Assert.Equal("drafting", entry.Description);
            Assert.Equal(250.5m, entry.Rate);
            Assert.Equal(Day, entry.DateStart);
            // The upper bound is exactly 14:30, the entry's own time, which shows that the bound
            // is inclusive.
            Assert.Equal(12.5m, BusinessLogic.GetCostRecoveriesByDateRange(Day.AddDays(-1), Day, 7).Single().Total);

            // The same day read for staff 8 is empty, which shows both reads filter by staff.
            Assert.Empty(BusinessLogic.GetTimeEntriesByDateRange(Day.Date, Day.Date, 8));
            Assert.Empty(BusinessLogic.GetCostRecoveriesByDateRange(Day.Date, Day.Date, 8));
            Assert.Empty(BusinessLogic.GetTimeEntriesByDateRange(Day.AddDays(1), Day.AddDays(5), 7));
        }

        [Fact]
        public void EntrySavedTwiceWithOneUuidStaysOneRowWithTheSecondValues()
        {
            TimeEntryEntity first = Entry(7, 3, 4, "first");
            int id = BusinessLogic.SaveTimeEntry(first);
            TimeEntryEntity second = Entry(7, 3, 4, "second");
            // The second entity reuses the first one's Uuid, so the save matches on it.
            second.Uuid = first.Uuid;

            // The same id comes back, so the second save updated the row instead of adding one;
            // Single on the next line confirms there is only one.
            Assert.Equal(id, BusinessLogic.SaveTimeEntry(second));
            Assert.Equal("second", BusinessLogic.GetTimeEntriesByDateRange(Day, Day, 7).Single().Description);
            Assert.Equal("second", BusinessLogic.GetTimeEntry(first.Uuid.Value).Description);
        }

        [Fact]
        public void IncompleteReadsReturnOnlyIncompleteRows()
        {
            BusinessLogic.SaveTimeEntry(Entry(7, 3, 4, "complete"));
            // Matter 0 and task 0 stand for a missing matter or task.
            BusinessLogic.SaveTimeEntry(Entry(7, 0, 4, "no matter"));
            BusinessLogic.SaveTimeEntry(Entry(7, 3, 0, "no task"));
            // Firm time with no matter is not incomplete, because it is absent from both expected
            // lists.
            TimeEntryEntity firmTime = Entry(7, 0, 4, "firm time");
            firmTime.IsFirmTime = true;
            BusinessLogic.SaveTimeEntry(firmTime);
            // Deleted and invoiced rows are left out even though they lack both matter and task.
            TimeEntryEntity deleted = Entry(7, 0, 0, "deleted");
            deleted.IsDeleted = true;
            BusinessLogic.SaveTimeEntry(deleted);
            TimeEntryEntity invoiced = Entry(7, 0, 0, "invoiced");
            invoiced.InvoiceId = 9;
            BusinessLogic.SaveTimeEntry(invoiced);

            // The result is sorted because only membership is asserted, not the read order.
            Func<bool, string[]> incomplete = taskRequired => BusinessLogic
                .GetIncompleteTimeEntriesByDateRange(Day, Day, taskRequired).Select(e => e.Description).OrderBy(d => d).ToArray();
            Assert.Equal(new[] { "no matter", "no task" }, incomplete(true));
            // When tasks are not required, a missing task no longer makes an entry incomplete.
            Assert.Equal(new[] { "no matter" }, incomplete(false));

            BusinessLogic.SaveCostRecovery(Cost(7, 3, 10m));
            BusinessLogic.SaveCostRecovery(Cost(7, 0, 10m));
            BusinessLogic.SaveCostRecovery(Cost(7, 3, 0m));
            // The cost with no matter and the cost with a zero total are incomplete, giving totals
            // 0 and 10. The complete (3, 10) cost is left out, and this read takes no staff
            // argument.
            Assert.Equal(new[] { 0m, 10m }, BusinessLogic.GetIncompleteCostRecoveriesByDateRange(Day, Day)
                .Select(c => c.Total.Value).OrderBy(t => t).ToArray());
        }

        [Fact]
        public void PendingSynchroniseRowIsFoundByUuidAndGoneAfterDelete()
        {
            var uuid = Guid.NewGuid();
            DOHelper.Save(new TimeEntryPendingSynchroniseEntity { Uuid = uuid, ExternalId = 5, LastSynchronisedDateTime = Day });
            // The second row has no LastSynchronisedDateTime, so a row without that date must save
            // too; it is also the one row left at the end.
            DOHelper.Save(new TimeEntryPendingSynchroniseEntity { Uuid = Guid.NewGuid(), ExternalId = 6 });

            // The NHibernate criterion filters on the mapped Uuid property, so only the first row
            // is found.
            TimeEntryPendingSynchroniseEntity found = DOHelper.GetTimeEntryPendingSynchronise(Restrictions.Eq("Uuid", uuid)).Single();
            Assert.Equal(5, found.ExternalId);
            DOHelper.Delete(found);

            Assert.Empty(DOHelper.GetTimeEntryPendingSynchronise(Restrictions.Eq("Uuid", uuid)));
            Assert.Single(DOHelper.GetAllTimeEntryPendingSynchronise());
        }

        [Fact]
        public void MatterSavedThroughTheProviderIsFetchedWithItsFieldsAndGoneAfterDelete()
        {
            var provider = new SqlCeDataProvider();
            var matter = new Matter { ExternalId = 41, ClientId = 2, FileNumber = "M-0041", ShortDescription = "Lease", EstimatedFees = 1500.75m, IsArchived = true, SpecialFeeType = 3 };
            provider.Save(matter);
            // The first Save assigns the new key to the object itself.
            Assert.True(matter.Id > 0);
            matter.Nickname = "lease";
            // Saving again after setting Nickname updates the row, so Fetch finds one matter
            // carrying the new value.
            provider.Save(matter);

            Matter fetched = provider.Fetch<Matter>().Single();
            // Comparing two arrays checks every field in one assert, including the decimal and
            // bool round trips.
            Assert.Equal(new object[] { matter.Id, 41, 2, "M-0041", "Lease", "lease", 1500.75m, true, 3 },
                new object[] { fetched.Id, fetched.ExternalId, fetched.ClientId, fetched.FileNumber, fetched.ShortDescription, fetched.Nickname, fetched.EstimatedFees, fetched.IsArchived, fetched.SpecialFeeType });

            provider.Delete(fetched);
            Assert.Empty(provider.Fetch<Matter>());
        }

        /// <summary>
        /// Returns every column as "Table.Column". The list is sorted, so two layouts compare equal
        /// whatever order the schema query returns.
        /// </summary>
        private static List<string> Layout()
        {
            var layout = new List<string>();
            using (var connection = new SqlCeConnection("Data Source=" + DOHelper.DatabasePath))
            {
                connection.Open();
                using (var command = new SqlCeCommand("SELECT TABLE_NAME, COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS", connection))
                using (SqlCeDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        layout.Add(reader.GetValue(0) + "." + reader.GetValue(1));
                    }
                }
            }
            layout.Sort();
            return layout;
        }

        [Fact]
        public void PatchFromAnOlderVersionBacksUpAndBringsTheDatabaseToTheCurrentLayout()
        {
            Application application = Application.Instance;
            // This snapshot is the layout InitialiseDatabase created in the constructor.
            List<string> current = Layout();
            // Dropping five tables and three columns mimics a database left by an older version.
            application.DataProvider.ExecuteSqlCommands(new[]
            {
                "DROP TABLE PaymentMethod", "DROP TABLE SpecialFee", "DROP TABLE ClientSpecialFee",
                "DROP TABLE TimeEntryPendingSynchronise", "DROP TABLE FirmDetail", "ALTER TABLE Task DROP COLUMN IsSupplierOrder",
                "ALTER TABLE Task DROP COLUMN IsFixedFee", "ALTER TABLE Matter DROP COLUMN SpecialFeeType"
            });
            // This guards the final check: without a real difference, equality after patching
            // would prove nothing.
            Assert.NotEqual(current, Layout());

            // An older stored version makes the patch treat the database as needing its fixes.
            application.ServerSettings.LastOpenedVersionNumber = "1.3.0";
            // What ServerSettings.Loaded does at start-up: Patch reads the stored version.
            typeof(Patch).GetMethod("Initialise", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(application.Patch, null);
            application.Patch.RunPatch();

            Assert.Equal(current, Layout());
            // Each of the three fixes is preceded by its own copy, none overwriting the one before.
            Assert.Equal(3, Directory.GetFiles(GeneralUtilities.ApplicationDataDirectory, Path.GetFileNameWithoutExtension(DOHelper.DatabasePath) + "_*.sdf").Length);
            // After patching, the stored version is the running product version.
            Assert.Equal(System.Windows.Forms.Application.ProductVersion, application.ServerSettings.LastOpenedVersionNumber);
        }

        [Fact]
        public void ColumnsUserSettingsAndWorksheetsSavedComeBackInANewProvider()
        {
            Application application = Application.Instance;
            // Builds the three known columns. It is called with a Columns parent for saving and
            // with null for loading, so both sides describe the same catalogue.
            Func<Columns, List<Column>> catalogue = parent => new List<Column>
            {
                new TextBoxColumn(parent, ColumnSource.RATE, "Rate", "Rate", ColumnType.CurrencyTextBoxColumn, ColumnAlignment.Right, 60),
                new TextBoxColumn(parent, ColumnSource.UNITS, "Units", "Units", ColumnType.NumericTextBoxColumn, ColumnAlignment.Right, 60),
                new TextBoxColumn(parent, ColumnSource.VALUE, "Total", "Value", ColumnType.CurrencyTextBoxColumn, ColumnAlignment.Right, 60)
            };
            var columns = new Columns(application);
            List<Column> shown = catalogue(columns);
            // Only Value and Rate are shown, in that order, and Units is left out, so the load
            // must keep both the subset and the order.
            columns.AddRange(new List<Column> { shown[2], shown[0] });
            // Width and highlight are changed so that both are shown to persist.
            shown[2].Width = 111;
            shown[0].HighlightWhenEntered = true;
            string path = Path.Combine(GeneralUtilities.ApplicationDataDirectory, "test-columns.xml");

            // A second provider is used for loading, so every value read back comes from the files
            // and not from the saving object.
            var saving = new XmlConfigurationProvider();
            saving.SaveColumns(columns, path);
            application.UserSettings.CacheDays = 17;
            saving.SaveUserSettings();
            saving.SaveWorksheets(3, new List<int> { 5, 8 });
            // Worksheets are stored per key, and saving key 4 does not overwrite key 3.
            saving.SaveWorksheets(4, new List<int> { 9 });

            var loading = new XmlConfigurationProvider();
            List<Column> loaded = loading.GetColumns(catalogue(null), path);
            // The loaded list keeps the saved order and width, and Units is absent.
            Assert.Equal(new[] { "Value:111:False", "Rate:60:True" }, loaded.Select(c => c.Key + ":" + c.Width + ":" + c.HighlightWhenEntered));
            // The columns file records the product version it was written with.
            Assert.Equal(new Version(System.Windows.Forms.Application.ProductVersion), loading.GetColoumnsVersion(path));
            Assert.Equal(17, loading.LoadUserSettings().CacheDays);
            Assert.Equal(new[] { 5, 8 }, loading.LoadWorksheets(3));
            Assert.Equal(new[] { 9 }, loading.LoadWorksheets(4));
            // A key that was never saved gives null, not an empty list.
            Assert.Null(loading.LoadWorksheets(6));
        }
    }
}
