/*
 * Startup-time user interface operations: panels for server settings, login, download settings and
 * messages, plus a progress window whose visibility, progress value and status text the caller
 * controls.
 */
namespace Leap.Timesheet.ObjectModel.Interface {
    public interface IStartupUIService {
        bool ShowLacServerSettingPanel();
        LoginResult ShowLogInPanel();
        int ShowDownloadSettingPanel();
        void ShowMessagePanel(string heading, string message);
        void UpdateProgressBar(int progress, string message);
        void SetProgressWindowVisible(bool visible);
    }
}
