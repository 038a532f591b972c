/*
 * Hosts the timesheet web service on the local machine over basic HTTP and routes its callbacks to
 * a TimesheetServiceCallback bound to the given application. Start installs that callback and
 * stops any host left from an earlier start. It then takes the port from the
 * TimesheetWCFServicePort app setting, falling back to 8139, and builds one endpoint with raised
 * reader quotas. It also publishes metadata over HTTP GET and opens the host. Stop aborts or
 * closes the host and clears the field, so Start can be run again and every Start replaces the
 * previous host.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;
using Leap.SvcLib.Timesheet;
using Leap.Timesheet.Common;
using Binding = System.ServiceModel.Channels.Binding;

namespace Leap.Timesheet.ObjectModel
{
    internal sealed class TimeSheetWCFService
    {
        private readonly Application _application;
        private ServiceHost _serviceHost;

        public TimeSheetWCFService(Application application)
        {
            _application = application;
        }

        public void Start()
        {
            // Set outside the try, so the handler is installed even when building or opening the
            // host fails below.
            IServiceCallback.CallbackHandler = new TimesheetServiceCallback(_application);

            try
            {
                string sPort = "8139";
                
                // Releases any earlier host, and with it the port, before a new ServiceHost is
                // created for the same address.
                Stop();

                #region Get Port
                string port;
                try
                {
                    // A missing or empty setting keeps 8139. A failure while reading the
                    // configuration is logged and also keeps 8139.
                    port = ConfigurationManager.AppSettings["TimesheetWCFServicePort"];
                    if (!string.IsNullOrEmpty(port))
                    {
                        sPort = port;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError(string.Format("Unable to retreive the port number. Default {0} is used.", sPort), ex);
                }
                #endregion

                _serviceHost = new ServiceHost(typeof(TimesheetService));
                
                // The endpoint address is built from the local host alias, the chosen port and the
                // fixed path TimesheetService. The WSDL address below adds /WSDL to the same base.
                string sEndPointUrl = "http://" + Application.LocalHostAlias + ":" + sPort + "/TimesheetService";

                BasicHttpBinding rBinding = new BasicHttpBinding();
                // Exact makes the endpoint answer only for the host name in its address.
                rBinding.HostNameComparisonMode = HostNameComparisonMode.Exact;
                rBinding.Security.Transport.ProxyCredentialType = HttpProxyCredentialType.Windows;
                // With mode None, messages travel as plain HTTP with no transport or message
                // security.
                rBinding.Security.Mode = BasicHttpSecurityMode.None;

                // The same value is used for every reader quota and for MaxReceivedMessageSize, so
                // large request payloads are not rejected by the smaller default limits.
                XmlDictionaryReaderQuotas xmlDictionaryReaderQuotas = new XmlDictionaryReaderQuotas();
                xmlDictionaryReaderQuotas.MaxArrayLength = 4194304;
                xmlDictionaryReaderQuotas.MaxBytesPerRead = 4194304;
                xmlDictionaryReaderQuotas.MaxDepth = 4194304;
                xmlDictionaryReaderQuotas.MaxStringContentLength = 4194304;
                xmlDictionaryReaderQuotas.MaxNameTableCharCount = 4194304;

                rBinding.ReaderQuotas = xmlDictionaryReaderQuotas;
                rBinding.MaxReceivedMessageSize = 4194304;
                
                _serviceHost.AddServiceEndpoint(typeof(ITimesheetService), rBinding, sEndPointUrl);

                ServiceMetadataBehavior smb;
                // Metadata publishing is added only when no ServiceMetadataBehavior is already
                // present, so one supplied by configuration is left unchanged.
                smb = _serviceHost.Description.Behaviors.Find<ServiceMetadataBehavior>();

                if (smb == null)
                {
                    smb = new ServiceMetadataBehavior();

                    smb.HttpGetUrl = new Uri("http://" + Application.LocalHostAlias + ":" + sPort + "/TimesheetService/WSDL");
                    smb.HttpGetEnabled = true;

                    _serviceHost.Description.Behaviors.Add(smb);
                }

                // Errors from Open, such as the port already being in use, go to the catch below.
                // They are logged and not rethrown, so the application keeps running without the
                // service.
                _serviceHost.Open();

            }
            catch (Exception ex)
            {
                //Usually due to the port number is occupied by other applications
                LogHelper.LogError("Failed to start the Timesheet service", ex);
            }
        }

        public void Stop()
        {
            // A faulted host must be aborted because Close on a faulted communication object
            // throws. A host that is already closed is only dropped.
            if (_serviceHost == null) return;

            if (_serviceHost.State == CommunicationState.Faulted)
            {
                _serviceHost.Abort();
            }
            else if (_serviceHost.State != CommunicationState.Closed)
            {
                _serviceHost.Close();
            }
            _serviceHost = null;
        }
    }
}
