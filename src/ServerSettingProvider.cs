/*
 * Builds the server-settings dialog provider from a class found by name through reflection.
 * CreateInstance caches its ConstructorInfo in a static field and invokes it on every call for a
 * new instance.
 */
using System;
using System.Reflection;
using Leap.Timesheet.Common;
using System.Windows.Forms;

namespace Leap.Timesheet.ObjectModel
{
    public abstract class ServerSettingProvider
    {
        static ConstructorInfo _contructor;

        /// <summary>
        /// SynchroniserFactory treats Cancel from this dialog as refusal and creates no LTS
        /// synchroniser.
        /// </summary>
        public abstract DialogResult ShowServerSettingDialog();

        internal static ServerSettingProvider CreateInstance()
        {
            if ( null == _contructor )
            {
                try
                {
                    _contructor = ReflectionHelper.GetDefaultConstructor( "Leap.Timesheet.Providers.ServerSettingProvider", "Leap.Timesheet.Providers" );
                }
                catch ( Exception ex )
                {
                    throw new Exception( "Unable to load provider", ex );
                }
            }

            Object[] args = new Object[] { };
            return ( ServerSettingProvider ) _contructor.Invoke( args );
        }
    }
}
