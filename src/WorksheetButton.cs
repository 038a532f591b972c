/*
 * A button bound to one worksheet: its caption starts as the worksheet's name, and clicking it
 * calls the worksheet's Activate. Its Tag holds the worksheet. Its text follows later renames
 * through the NameChanged event.
 */
using System;
using System.Windows.Forms;

namespace Leap.Timesheet.ObjectModel
{
    #region Enums

    #endregion

    #region Expression

    #endregion

    #region Attribute

    #endregion

    #region Class

    public class WorksheetButton : Button
    {
        #region Fields

        private readonly Worksheet _worksheet;

        #endregion

        #region Constructor

        /// <summary>
        /// Create a new instance of WorksheetButton that interact with a worksheet.
        /// </summary>
        /// <param name="worksheet"></param>
        public WorksheetButton(Worksheet worksheet)
            : base(worksheet.Name, worksheet.Activate)
        {
            _worksheet = worksheet;
            _worksheet.NameChanged += _worksheet_NameChanged;
            // Tag gives code that only holds the base Button type a way back to the worksheet.
            Tag = _worksheet;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get the associated worksheet
        /// </summary>
        public Worksheet Worksheet
        {
            get { return _worksheet; }
        }

        #endregion

        #region Methods

        #endregion

        #region Static Methods

        #endregion

        #region Events

        void _worksheet_NameChanged(object sender, EventArgs e)
        {
            // Reads the name again from the stored worksheet rather than from the sender.
            Text = Worksheet.Name;
        }

        #endregion
    }

    #endregion
}
