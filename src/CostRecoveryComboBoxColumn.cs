using System;
using System.Collections.Generic;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Defines a column that contains a combo box that is a source for the gridview combo box. 
    /// </summary>
    public class CostRecoveryComboBoxColumn : CostRecoveryColumn
    {
        #region Events
        /// <summary>
        /// Raised only through SelectIndex. The index is passed through unchecked, so it can be
        /// outside the range of DataSource.
        /// </summary>
        public event EventHandler<DataEventArgs<Int32>> SelectedIndexChanged;
        #endregion Events

        #region Fields
        /// <summary>
        /// The list is stored by reference, so changes to the caller's list show up in DataSource.
        /// </summary>
        private readonly List<String> _dataSource;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initialize / Constructor for the instance of <see cref="CostRecoveryComboBoxColumn"/> object.
        /// </summary>
        /// <param name="parent">The object that contains <see cref="Column"/> collections.</param>
        public CostRecoveryComboBoxColumn(Columns parent, string key, String propertyName, String headerText, ColumnType columnType, ColumnAlignment alignment, Int32 width, List<String> datasource) : base(parent,key,propertyName,headerText,columnType,alignment,width)
        {
            _dataSource = datasource;
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Raises SelectedIndexChanged with the given index; this class keeps no selection state of
        /// its own.
        /// </summary>
        public void SelectIndex(Int32 index)
        {
            OnSelectedIndexChanged(index);
        }

        #endregion Methods

        #region Properties
        /// <summary>
        /// Gets the datasource for the combo box item.
        /// </summary>
        public virtual List<String> DataSource
        {
            get { return _dataSource; }
        }
        #endregion Properties

        #region Event Handlers
        private void OnSelectedIndexChanged(Int32 index)
        {
            if (SelectedIndexChanged != null)
                SelectedIndexChanged(this, new DataEventArgs<Int32>(index));
        }
        #endregion Event Handlers
    }
}
