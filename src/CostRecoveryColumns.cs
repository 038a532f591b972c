/*
 * Builds and saves the set of cost-recovery grid columns. When authentication is reported, it
 * loads the saved column layout from the configuration provider, or a fixed default of ten columns
 * if none is saved, and then raises Loaded. On closing it writes the layout back, but only after
 * loading has happened. HiddenColumns reports which cost-recovery columns are not currently in the
 * collection, and CompulsoryColumns names two fixed keys.
 */
using System;
using System.Collections.Generic;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    public class CostRecoveryColumns : Columns
    {
        #region Constructors

        public CostRecoveryColumns(Application application)
            : base(application)
        {
        }

        #endregion Constructors

        #region EventHandlers

        protected override void OnAuthenticated(Object sender, EventArgs e)
        {
            //Load disbursements
            this.Application.StartupUI.UpdateProgressBar(67, "Loading Cost Recoveries...");

            //Check if the previous settings of columns exists
            List<Column> retrievedColumns = this.Application.ConfigurationProvider.GetColumns(
                                                ColumnSource.GetAllCostRecoveryColumns(this), ColumnSettingsPath);

            // OnClosing saves only while this flag is true; here it is set before the columns are
            // added.
            IsCostRecoveryColumnsLoaded = true;

            // A saved layout with at least one column is used; an empty result falls back to
            // DefaultColumnSetup.
            if (retrievedColumns.Count > 0)
                AddRange(retrievedColumns);
            else
                AddRange(DefaultColumnSetup);

            // Raised after the columns are in place, so Loaded subscribers can read the full set.
            OnLoaded();
        }

        protected override void OnClosing(Object sender, EventArgs e)
        {
            try
            {
                this.Application.UpdateClosingScreenProgressBar(35, "Closing. Saving CostRecovery Column Settings.....");
                //Save Data
                if (IsCostRecoveryColumnsLoaded)
                {
                    // Saves the collection held by Application.CostRecoveryColumns, which is not
                    // necessarily this instance, to the cost-recovery settings path.
                    this.Application.ConfigurationProvider.SaveColumns(this.Application.CostRecoveryColumns,
                                                                  ColumnSettingsPath);
                }
            }
            catch (Exception ex)
            {
                // Any failure while saving is logged and not rethrown, so closing continues.
                LogHelper.LogError("CostRecoveryColumn:OnClosing() - Error", ex);
            }
        }

        #endregion EventHandlers

        #region Properties
        public override List<Column> DefaultColumnSetup
        {
            get
            {
                //MatterNumber, Client, Matter, TaskCode, Description, Quantity, Each, Value, Reimburse, Payment
                List<Column> allCostRecoveryColumns = ColumnSource.GetAllCostRecoveryColumns(this);

                // Ten columns in display order, each taken from the full cost-recovery set by key
                // with the width given here, for example Reimburse at 160 and TaskCode at 54. A
                // new list is built every time this is read.
                return new List<Column>
                           {
                               ColumnSource.GetColumn(allCostRecoveryColumns, "MatterNumber", 100),
                               ColumnSource.GetColumn(allCostRecoveryColumns, "Client", 100),
                               ColumnSource.GetColumn(allCostRecoveryColumns, "Matter", 117),
                               ColumnSource.GetColumn(allCostRecoveryColumns, "TaskCode", 54),
                               ColumnSource.GetColumn(allCostRecoveryColumns, "Description", 100),
                               ColumnSource.GetColumn(allCostRecoveryColumns, "Quantity", 54),
                               ColumnSource.GetColumn(allCostRecoveryColumns, "Each", 54),
                               ColumnSource.GetColumn(allCostRecoveryColumns, "Value", 58),
                               ColumnSource.GetColumn(allCostRecoveryColumns, "Reimburse", 160),
                               ColumnSource.GetColumn(allCostRecoveryColumns, "Payment", 112)
                           };
            }
        }

        public override List<String> CompulsoryColumns
        {
            get { return new List<String> { "Each", "Quantity" }; }
        }

        public override List<String> HiddenColumns
        {
            get
            {
                // Starts from every cost-recovery column key and removes the key of each column
                // currently in the collection. With the ten defaults loaded, only keys outside
                // those ten are left.
                List<String> hidden = ColumnSource.GetAllColumnKeys(ColumnSource.GetAllCostRecoveryColumns(this));

                foreach (Column column in this)
                {
                    if (hidden.Contains(column.Key))
                        hidden.Remove(column.Key);
                }

                return hidden;
            }
        }
        private String ColumnSettingsPath
        {
            get { return this.Application.ConfigurationProvider.CostRecoveryColumnSettingsPath; }
        }

        public Boolean IsCostRecoveryColumnsLoaded { get; set; }
        #endregion Properties
    }
}
