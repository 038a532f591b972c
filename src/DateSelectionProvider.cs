using System;

using Leap.Timesheet;
using Leap.Timesheet.Common;
namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// The depend interface is defined here. The actual depend class which implement this abstract property/method is in Leap.Timesheet.Providers namespace 
    /// to seperate out software layer. When there is a necessary to change the functionality of that particular depend class, you can easily replace the old
    /// one with the new one without affecting any other business methods.
    /// </summary>
    public abstract class DateSelectionProvider
    {
        /// <summary>
        /// Caches the constructor found by reflection, so the provider type is resolved only once.
        /// </summary>
        private static System.Reflection.ConstructorInfo _contructor = null;
        
        /// <summary>
        /// This method is needed for selecting the date.
        /// </summary>
        public abstract DateTime SelectDate();

        /// <summary>
        /// This method is needed for selecting the duration of date.
        /// </summary>
        public abstract DateTimeRange SelectDateRange();
        
        /// <summary>
        /// It is a static method which determines the actual instance inside the assembly for using the properties and methods which are needed for selecting date.
        /// </summary>
        internal static DateSelectionProvider CreateInstance()
        {
            if (_contructor == null)
            {
                try
                {
                    _contructor = ReflectionHelper.GetDefaultConstructor("Leap.Timesheet.Providers.DialogDateSelectionProvider", "Leap.Timesheet.Providers");
                }
                catch (Exception objException)
                {
                    throw new Exception("Unable to load provider", objException);
                }
            }

            // The constructor takes no parameters, so an empty argument array is passed.
            object[] parameters = new object[] { };

            return (DateSelectionProvider)_contructor.Invoke(parameters);
        }
    }
}
