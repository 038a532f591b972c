using System;

using Leap.Timesheet.Common;

using System.Reflection;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Provider for Lacols data
    /// </summary>
    public abstract class LacolsDataProvider
    {
        /// <summary>
        /// Cached constructor of the provider type
        /// </summary>
        static ConstructorInfo _contructor;

        /// <summary>
        /// Address of the remote service
        /// </summary>
        protected string Address
        {
            get
            {
                return "http://203.0.113.10/4DSOAP";
            }
        }

        /// <summary>
        /// Security code sent to the remote service
        /// </summary>
        protected string SecurityCode
        {
            get
            {
                return "YOUR_SECURITY_CODE";
            }
        }


        /// <summary>
        /// Static constructor provide a single instance of a derived type
        /// based on configuration file
        /// </summary>
        /// <returns>A LacolsDataProvider object</returns>
        internal static LacolsDataProvider Instance()
        {
            // The constructor is looked up once and cached for the process; later calls only
            // invoke it, so each call still returns a new instance.
            if (_contructor == null)
            {
                try
                {
                    // The concrete provider is found by type and assembly name at run time, so
                    // renaming either breaks loading here, not at compile time.
                    _contructor = ReflectionHelper.GetDefaultConstructor
                                (
                                    "Leap.Timesheet.Providers.LacolsDataProvider"
                                    , "Leap.Timesheet.Providers"
                                );
                }
                catch (Exception ex)
                {
                    // Any lookup failure is rethrown with the cause kept as the inner exception,
                    // and the cache stays null so the next call tries again.
                    throw new Exception("Unable to load provider", ex);
                }
            }

            // The provider type must have a public parameterless constructor, because it is
            // invoked with an empty argument array.
            object[] parameters= new object[0];
            return (LacolsDataProvider)_contructor.Invoke
                            (
                                parameters as Object[]
                            );


        }

        /// <summary>
        /// Logs a timesheet error with remote error logging service
        /// </summary>
        /// <param name="errMsg">Application error massage to log</param>
        public abstract string LogTimesheetError(string errMsg);
    }
}
