/*
 * A toolbar print button with a printer image and a Ctrl+P shortcut. It is enabled only while the
 * active worksheet is a WorksheetStaff. It follows worksheet changes through the
 * WorksheetActivated event. The three constructors chain together, so the one-argument form prints
 * time entries silently and shows the tooltip "Print (Ctrl+P)".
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

    public class PrintButton : ToolTipButton
    {

        #region Constructor

        public PrintButton(Application application)
            : this(application, "Print", application.PrintTimeEntriesSilent, "Print (Ctrl+P)")
        {

        }

        public PrintButton(Application application, string desc, Action onClickHandler)
            : this(application, desc, onClickHandler, "Print")
        {

        }

        public PrintButton(Application application, string desc, Action onClickHandler, string toolTip)
            : base(desc, ObjectModel.Image.Printer, onClickHandler, toolTip, false, true)
        {
            DisplayStyle = DisplayStyle.Image;
            Keys = Keys.Control |  Keys.P ;

            // Sets the starting state from the worksheet active at construction; later changes
            // come through WorksheetActivated.
            Enabled = application.Worksheets.ActiveWorksheet is WorksheetStaff;

            // The button stays subscribed for as long as the application's worksheet collection
            // holds this handler.
            application.Worksheets.WorksheetActivated += WorksheetActivated;
        }

        #endregion

        #region Properties

        #endregion

        #region Methods

        private void WorksheetActivated(object sender, DataEventArgs<Worksheet> e)
        {
            Enabled = e.Data is WorksheetStaff;
        }



        #endregion

        #region Static Methods

        #endregion

        #region Events

        #endregion
    }

    #endregion
}
