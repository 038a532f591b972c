/*
 * Preference record read from and written to XML under the root LEAPAccounting_Prefs. Its publish
 * flags and ports decide whether the connection settings are valid and which web service address
 * to use. IsValid gates WebserviceAddress, and both build on the two per-mode checks. A publish
 * flag counts as on only when it is greater than zero, so negative values read as off.
 */
using System;
using System.Xml.Serialization;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel {
	[XmlRoot("LEAPAccounting_Prefs")]
	public class LaLocalSettings {

		#region Accounting Preference
		[XmlElement("Firm_CodeUnique")]
		public int FirmCode { get; set; }

		[XmlElement("Server_TCPIP_IPAddress")]
		public string IPAddress { get; set; }

		[XmlElement("WebServer_PortNumber")]
		public int PortNumber { get; set; }

		[XmlElement("WebServer_PortNumber_Clients")]
		public int PortNumberClient { get; set; }

		[XmlElement("WebServer_PublishOnServer")]
		public int PublishOnServer { get; set; }

		[XmlElement("WebServer_PublishOnClients")]
		public int PublishOnClient { get; set; }

		[XmlElement("CurrentUser")]
		public string CurrentUser { get; set; }

		[XmlElement("Pref_LoginOnStartup")]
		public bool Pref_LoginOnStartup { get; set; }

		#endregion

		#region Connection Settings

		#region Getters

		public bool IsServerConnection {
			get {
				return (PublishOnServer > 0);
			}
		}
		public bool IsSingleUserConnection {
			get {
				return (PublishOnClient > 0);
			}
		}

		public string WebserviceAddress {
			get {
				// Invalid settings give an empty address. The server branch runs when the server
				// settings are valid, or when the IP is empty. An empty IP passes IsValid only
				// with both flags on and PortNumberClient > 0. Example: both flags 1, no IP and
				// PortNumberClient 8080 give the local host alias on port 8080.
				if ( !this.IsValid ) { return string.Empty; }
				else if( this.IsServerConnection && ( string.IsNullOrEmpty(this.IPAddress) || this.IsServerConnectionValid ) ) {
					if( string.IsNullOrEmpty(this.IPAddress) ) {
						return GeneralUtilities.Get4DAddress(Application.LocalHostAlias, this.PortNumberClient.ToString());
					}
					else {
						return GeneralUtilities.Get4DAddress(this.IPAddress, this.PortNumber.ToString());
					}
				}
				else if( this.IsSingleUserConnection ) {
					// Reached when the server flag is off, or when an IP is set but PortNumber is
					// not positive.
					return GeneralUtilities.Get4DAddress(Application.LocalHostAlias, this.PortNumberClient.ToString());
				}
				return string.Empty;
			}
		}

		#endregion

		#region valid check

		public bool IsValid {
			get {
				// A non-positive FirmCode fails whatever the flags say; with both flags on, either
				// mode being valid is enough.
				if( this.FirmCode <= 0 ) return false;
				else if( this.IsServerConnection && this.IsSingleUserConnection ) {
					return ( this.IsServerConnectionValid || this.IsSingleUserConnectionValid );
				}
				else if( this.IsServerConnection ) {
					return this.IsServerConnectionValid;
				}
				else if( this.IsSingleUserConnection ) {
					return this.IsSingleUserConnectionValid;
				}
				else {
					return false;
				}
			}
		}
		public bool IsServerConnectionValid {
			get {
				return ( ( PortNumber > 0 ) && ( !String.IsNullOrEmpty(IPAddress) ) );
			}
		}

		public bool IsSingleUserConnectionValid {
			get {
				return (PortNumberClient > 0);
			}
		}
		#endregion
		#endregion
	}
}
