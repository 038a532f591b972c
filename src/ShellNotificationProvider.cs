using System;

using Leap.Timesheet;
using Leap.Timesheet.Common;
using System.Windows.Forms;
namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// ShellNotification provider is an interface for adding the ability to show warning/information message. The implementation of this interface is in Assembly Leap.Timesheet.Providers,
    /// structured with the namespace of Leap.Timesheet.Providers. Although the current implementation is used by window.Forms.MessageBox, you can still convert it to WPF message box
    /// if there is a necessary.
    /// </summary>
    public abstract class ShellNotificationProvider
    {
        /// <summary>
        /// The resolved constructor is cached, so the type is looked up only once.
        /// </summary>
        private static System.Reflection.ConstructorInfo _contructor = null;

        public abstract void GiveWarning(string message, string title);
        public abstract bool GetConfirmation(string question,string title);
        public abstract void GiveInformation(string message, string title);
        /// <summary>
        /// Returns the WinForms DialogResult, so implementations stay tied to System.Windows.Forms.
        /// </summary>
        public abstract DialogResult GiveYesNoWarning(string message, string title);

        /// <summary>
        /// Creates a new message-box provider on each call. If loading fails, the error is rethrown
        /// as "Unable to load provider" with the cause kept as the inner exception.
        /// </summary>
        internal static ShellNotificationProvider CreateInstance()
        {
            if (_contructor == null)
            {
                try
                {
                    _contructor = ReflectionHelper.GetDefaultConstructor("Leap.Timesheet.Providers.MessageBoxNotificationProvider", "Leap.Timesheet.Providers");
                }
                catch (Exception ex)
                {
                    throw new Exception("Unable to load provider", ex);
                }
            }

            object[] parameters = new object[] { };

            return (ShellNotificationProvider)_contructor.Invoke(parameters);
        }
    }
}
