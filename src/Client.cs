/*
 * Holds one client's identifiers, names and contact details as bindable properties, and every
 * setter stores the value and then raises PropertyChanged with that property's name. Each editable
 * field has a twin ending in Old: BeginEdit copies current values into the twins, CancelEdit
 * copies them back, and EndEdit keeps the current values, so a binding grid can roll back a row.
 * Special fees are not stored here but looked up by the current Id on every read.
 */
using System.ComponentModel; // INotifyPropertyChanged and IEditableObject
using Leap.Timesheet.ObjectModel;
using Leap.Timesheet.Client.Data;
using System.Collections.Generic;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
   /// <summary>
   /// IEditableObject is implemented explicitly, so BeginEdit, CancelEdit and EndEdit are reachable
   /// only through an IEditableObject reference, as data-binding code uses them.
   /// </summary>
   public class Client : ItemBase, INotifyPropertyChanged, IEditableObject, IPrimaryKey
   {
      public Client()
      {
      }

      #region IPrimayKey implementation

      private int _id;
      private int _idOld;
      private int _externalId;
      private int _externalIdOld;
      private bool _isDeleted;
      private bool _isDeletedOld;

      #endregion

      #region INotifyPropertyChanged implementation

      public event PropertyChangedEventHandler PropertyChanged;

      #endregion

      #region Primary key fields

      public int Id
      {
         get
         {
            return _id;
         }
         set
         {
            _id = value;
            FirePropertyChangedNotification( "Id" );
         }
      }

      public int ExternalId
      {
         get
         {
            return _externalId;
         }
         set
         {
            _externalId = value;
            FirePropertyChangedNotification( "ExternalId" );
         }
      }

      #endregion

      #region Data related fields

      /// <summary>
      /// String fields start as string.Empty so a new object's getters return non-null text; the
      /// setters still accept any value, null included.
      /// </summary>
      private string _shortName = string.Empty;
      private string _shortNameOld = string.Empty;
      private string _longName = string.Empty;
      private string _longNameOld = string.Empty;
      private string _phone1 = string.Empty;
      private string _phone1Old = string.Empty;
      private string _phone2 = string.Empty;
      private string _phone2Old = string.Empty;
      private string _phone3 = string.Empty;
      private string _phone3Old = string.Empty;
      private string _fax = string.Empty;
      private string _faxOld = string.Empty;
      private string _email = string.Empty;
      private string _emailOld = string.Empty;

      internal List<SpecialFee> SpecialFees
      {
         get
         {
            // Queried afresh on each access and keyed by the current Id, so after Id changes the
            // same property yields a different client's fees.
            return Application.Instance.ClientSpecialFees.GetByClientId( Id );
         }
      }
      public string ShortName
      {
         get
         {
            return _shortName;
         }
         set
         {
            // Notification is raised even when the new value equals the old one, and the same
            // holds for every setter here.
            _shortName = value;
            FirePropertyChangedNotification( "ShortName" );
         }
      }

      public string LongName
      {
         get
         {
            return _longName;
         }
         set
         {
            _longName = value;
            FirePropertyChangedNotification( "LongName" );
         }
      }

      public bool IsDeleted
      {
         get
         {
            return _isDeleted;
         }
         set
         {
            _isDeleted = value;
            FirePropertyChangedNotification( "IsDeleted" );
         }
      }

      public string Phone1
      {
         get
         {
            return _phone1;
         }
         set
         {
            _phone1 = value;
            FirePropertyChangedNotification( "Phone1" );
         }
      }

      public string Phone2
      {
         get
         {
            return _phone2;
         }
         set
         {
            _phone2 = value;
            FirePropertyChangedNotification( "Phone2" );
         }
      }

      public string Phone3
      {
         get
         {
            return _phone3;
         }
         set
         {
            _phone3 = value;
            FirePropertyChangedNotification( "Phone3" );
         }
      }

      public string Fax
      {
         get
         {
            return _fax;
         }
         set
         {
            _fax = value;
            FirePropertyChangedNotification( "Fax" );
         }
      }

      public string Email
      {
         get
         {
            return _email;
         }
         set
         {
            _email = value;
            FirePropertyChangedNotification( "Email" );
         }
      }

      #endregion

      #region FirePropertyChangedNotification
      private void FirePropertyChangedNotification( string propName )
      {
         // With no subscribers the event is null and nothing is raised. The name passed must match
         // the property name exactly, or bindings listening for that property will not refresh.
         if (PropertyChanged != null)
         {
            PropertyChanged( this, new PropertyChangedEventArgs( propName ) );
         }
      }
      #endregion

      #region IEditableObject implementation

      private bool m_Editing = false;

      void IEditableObject.BeginEdit()
      {
         // A second BeginEdit while already editing leaves the first snapshot intact, so a later
         // CancelEdit returns to the values from before the first call.
         if (m_Editing == false)
         {
            _idOld = _id;
            _externalIdOld = _externalId;
            _shortNameOld = _shortName;
            _longNameOld = _longName;
            _isDeletedOld = _isDeleted;
            _phone1Old = _phone1;
            _phone2Old = _phone2;
            _phone3Old = _phone3;
            _faxOld = _fax;
            _emailOld = _email;
         }

         m_Editing = true;
      }

      void IEditableObject.CancelEdit()
      {
         // Outside an edit the Old fields hold a stale snapshot or the initial defaults, so
         // restoring is skipped. Restores write the backing fields directly, so no PropertyChanged
         // is raised for the rolled-back values.
         if (m_Editing == true)
         {
            _id = _idOld;
            _externalId = _externalIdOld;
            _shortName = _shortNameOld;
            _longName = _longNameOld;
            _isDeleted = _isDeletedOld;
            _phone1 = _phone1Old;
            _phone2 = _phone2Old;
            _phone3 = _phone3Old;
            _fax = _faxOld;
            _email = _emailOld;
         }

         m_Editing = false;
      }

      void IEditableObject.EndEdit()
      {
         // Committing needs no copying: the fields already hold the edited values, and the
         // snapshot sits unused until the next BeginEdit.
         m_Editing = false;
      }

      #endregion
   }
}
