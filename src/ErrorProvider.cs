/*
 * Builds the error-report provider from a class found by name through reflection. CreateInstance
 * keeps its ConstructorInfo in a static field after the first lookup and invokes it on every call,
 * giving callers a fresh instance for SendErrorReport.
 */
using System;
using System.Reflection;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    public abstract class ErrorProvider
    {
        static ConstructorInfo _contructor;
        public abstract void SendErrorReport( string errMsg );

        internal static ErrorProvider CreateInstance()
        {
            if ( null == _contructor )
            {
                try
                {
                    _contructor = ReflectionHelper.GetDefaultConstructor( "Leap.Timesheet.Providers.DialogErrorProvider", "Leap.Timesheet.Providers" );
                }
                catch ( Exception ex )
                {
                    throw new Exception( "Unable to load provider", ex );
                }
            }

            Object[] args = new Object[] { };
            return ( ErrorProvider ) _contructor.Invoke( args );
        }
    }
}
