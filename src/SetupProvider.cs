using System;

using Leap.Timesheet;
using Leap.Timesheet.Common;
namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// This class is just only used to setup the LA Server, these methods don't have any relation with the timesheet client application.
    /// </summary>
    public abstract class SetupProvider
    {
        /// <summary>
        /// The resolved constructor is cached, so reflection runs only on the first CreateInstance.
        /// </summary>
        private static System.Reflection.ConstructorInfo _contructor = null;

        public abstract void ClearServerSettings();

        public abstract bool IsClearSettingsRequested
        {
            get;
        }

        public abstract void SetupLaServerSettings();
      
        //Factory method to create instance of actual configuration setting implentation of the configuration setting prvider interface
        internal static SetupProvider CreateInstance()
        {
            if (_contructor == null)
            {
                try
                {
                    _contructor = ReflectionHelper.GetDefaultConstructor("Leap.Timesheet.Providers.SetupProvider", "Leap.Timesheet.Providers");
                }
                catch (Exception objException)
                {
                    throw new Exception("Unable to load provider", objException);
                }
            }

            // The constructor takes no parameters, so an empty argument array is passed.
            object[] parameters = new object[] { };

            return (SetupProvider)_contructor.Invoke(parameters);
        }

        
    }
}
