/*
 * Wraps one payload value in event arguments. The constructor rejects null, so Data and ToString
 * never have to handle a missing value.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
    public class DataEventArgs<TData> : EventArgs
    {
        TData data;
        public DataEventArgs(TData data)
        {
            if (data == null) {
                throw new ArgumentNullException("data");
            }
            this.data = data;
        }
        public TData Data
        {
            get { return data; }
        }
        public override String ToString()
        {
            return data.ToString();
        }
    }
}
