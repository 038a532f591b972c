/*
 * Fills a modal dialog from the application's shared server settings and, only when the user
 * confirms with OK, writes the trimmed firm code, address and user name back into that same
 * settings object, stores the password through its encrypt method and saves the settings through
 * the configuration provider.
 */
using System.Windows.Forms;
using Leap.Timesheet.ObjectModel;

namespace Leap.Timesheet.Providers
{
    /// <summary>
    /// Edits the firm code, the accounting server address and the online server's user name and
    /// password, and saves them. Cancel changes nothing.
    /// </summary>
    public class ServerSettingProvider : ObjectModel.ServerSettingProvider
    {
        public override DialogResult ShowServerSettingDialog()
        {
            ObjectModel.Application app = ObjectModel.Application.Instance;
            ServerSettings settings = app.ServerSettings;
            using (Form form = DialogHelper.NewForm("Server Settings", 320, 160))
            {
                TextBox firmCode = AddField(form, "firmCode", "Firm code:", settings.FirmCode, 12);
                TextBox address = AddField(form, "address", "Server address:", settings.Address, 42);
                TextBox userName = AddField(form, "userName", "User name:", settings.TimesheetServer.UserName, 72);
                // The box starts with the decrypted form of the stored password; masking it only
                // affects what is shown on screen.
                TextBox password = AddField(form, "password", "Password:", settings.TimesheetServer.UnencryptPassword, 102);
                password.UseSystemPasswordChar = true;
                DialogHelper.AddOkCancel(form);

                DialogResult result = DialogHelper.ShowDialog(form);
                // Returning before any assignment leaves the settings object exactly as loaded
                // when the dialog is cancelled or closed.
                if (result != DialogResult.OK)
                    return result;

                settings.FirmCode = firmCode.Text.Trim();
                settings.Address = address.Text.Trim();
                settings.TimesheetServer.UserName = userName.Text.Trim();
                // Unlike the other fields the password is not trimmed, so leading or trailing
                // spaces stay part of it.
                settings.TimesheetServer.EncryptPassword(password.Text);
                app.ConfigurationProvider.SaveServerSettings(settings);
                return result;
            }
        }

        /// <summary>
        /// top is the pixel row shared by the label and its box, and a null text gives an empty
        /// box.
        /// </summary>
        private static TextBox AddField(Form form, string name, string label, string text, int top)
        {
            DialogHelper.AddLabel(form, label, 12, top);
            var box = new TextBox { Name = name, Left = 120, Top = top, Width = 188, Text = text ?? string.Empty };
            form.Controls.Add(box);
            return box;
        }
    }
}
