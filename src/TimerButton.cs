/*
 * A toolbar button with a timer image that calls the application's StartStopTimeEntryTimer when
 * clicked. It shows only its image and binds the shortcut Ctrl+S. Its label and tooltip are fixed
 * text.
 */
using System.Windows.Forms;
using Leap.Timesheet.ObjectModel;

namespace Leap.Timesheet.ObjectModel
{
    #region Enums

    #endregion

    #region Expression

    #endregion

    #region Attribute

    #endregion

    #region Class

    public class TimerButton : ToolTipButton
    {
        #region Constructor

        /// <summary>
        /// Create a new instance of TimerButton that starts or stops the time entry timer.
        /// </summary>
        /// <param name="application"></param>
        public TimerButton(Application application)
            : base("Start/Stop Timer", ObjectModel.Image.Timer, application.StartStopTimeEntryTimer, "Start/Stop Timer (Ctrl+S)", true, true)
        {
            DisplayStyle = DisplayStyle.Image;
            // The key flags can be combined in either order; this equals Control | S.
            Keys = Keys.S | Keys.Control;
        }

        #endregion

        #region Properties

        #endregion

        #region Methods

        #endregion

        #region Static Methods

        #endregion

        #region Events

        #endregion
    }

    #endregion
}
