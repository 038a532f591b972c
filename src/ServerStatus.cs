/*
 * Connection status: either offline or one of two server kinds, LAC or PTS.
 */
namespace Leap.Timesheet.ObjectModel {
    #region ServerType
    public enum ServerStatus {
        OFFLINE,
        LAC,
        PTS
    }
    #endregion
}
