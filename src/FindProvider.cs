using System;

using Leap.Timesheet;
using Leap.Timesheet.Common;
namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// The FindProvider help user to Find from the database(oData layer). It announces a list of abstract member methods and is responsible 
    /// for creating specific model to find Matter, Task, Staff and Payment method.
    /// </summary>
    public abstract class FindProvider
    {
        /// <summary>
        /// Caches the constructor found by reflection, so the provider type is looked up only once
        /// per process. A new instance is still created on every call.
        /// </summary>
        private static System.Reflection.ConstructorInfo _contructor = null;

        /// <summary>
        /// Finds the matter and return it.
        /// </summary>
        public abstract Matter FindMatter();

        /// <summary>
        /// Finds the matter, get string searchValue and return it.
        /// </summary>
        /// <param name="searchValue"></param>
        public abstract Matter FindMatter(string searchValue);

        /// <summary>
        /// Finds the task, prompt user to select task from the list.
        /// </summary>
        public abstract Task FindTask();

        /// <summary>
        /// Finds the task, get string searchValue and return it.
        /// </summary>
        public abstract Task FindTask(string searchValue);

        /// <summary>
        /// Finds the task, get related matter and return it.
        /// </summary>
        public abstract Task FindTask(Matter relatedMatter);

        /// <summary>
        /// Finds the task, get related matter and string search value, return the related task.
        /// </summary>
        public abstract Task FindTask(Matter relatedMatter, string searchValue);

        /// <summary>
        /// Finds the task, get related matter, current task and string search value, return the related task.
        /// </summary>
        public abstract Task FindTask(Matter relatedMatter, Task oCurrentTask, string searchValue);

        /// <summary>
        /// Finds the staff and return it.
        /// </summary>
        public abstract Staff FindStaff();

        /// <summary>
        /// Finds the staff, and exclude the Band3 staff working on the worksheet record from the list. 
        /// </summary>
        public abstract Staff FindStaff(bool excludeWorksheetStaff);

        /// <summary>
        /// Finds the payment method, get related string searchValue and return it.
        /// </summary>
        public abstract PaymentMethod FindPaymentMethod(string searchValue);


        /// <summary>
        /// Loads the dialog-based implementation by type name at run time, so the provider assembly
        /// must be present for this to work. If loading fails, the error is wrapped and rethrown.
        /// </summary>
        internal static FindProvider CreateInstance()
        {
            // There is no lock here. Two threads starting at the same time may both do the lookup,
            // which just repeats the same harmless work.
            if (_contructor == null)
            {
                try
                {
                    _contructor = ReflectionHelper.GetDefaultConstructor("Leap.Timesheet.Providers.DialogFindProvider", "Leap.Timesheet.Providers");
                }
                catch (Exception objException)
                {
                    // The original error is kept as the inner exception so its cause can still be
                    // seen.
                    throw new Exception("Unable to load provider", objException);
                }
            }

            object[] parameters = new object[] { };

            return (FindProvider)_contructor.Invoke(parameters);
        }

       
    }
}
