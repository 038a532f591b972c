namespace Leap.Timesheet.Client.Data.Base
{
    /// <summary>
    /// Base of the entities kept in the local database; holds the row id.
    /// </summary>
    public abstract class BusinessBase<T>
    {
        public virtual T Id { get; set; }
    }
}
