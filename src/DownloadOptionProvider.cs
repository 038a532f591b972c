/*
 * Creates the download-option dialog provider from a class found by name through reflection.
 * CreateInstance caches its ConstructorInfo in a static field and invokes it with no arguments on
 * every call, so each call returns a new instance.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    public abstract class DownloadOptionProvider
    {
        static ConstructorInfo _contructor;
        public abstract DialogResult ShowDownloadOptionDialog();

        internal static DownloadOptionProvider CreateInstance()
        {
            if ( null == _contructor )
            {
                try
                {
                    _contructor = ReflectionHelper.GetDefaultConstructor( "Leap.Timesheet.Providers.DownloadOptionProvider", "Leap.Timesheet.Providers" );
                }
                catch ( Exception ex )
                {
                    // If the lookup fails, the cache stays null, so the next call tries the lookup
                    // again.
                    throw new Exception( "Unable to load provider", ex );
                }
            }

            Object[] args = new Object[] { };
            return ( DownloadOptionProvider ) _contructor.Invoke( args );
        }
    }
}
