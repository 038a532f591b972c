/*
 * Holds a named profile with an id and an external id, raising PropertyChanged on each set and
 * supporting one level of BeginEdit, CancelEdit and EndEdit through snapshot fields.
 */
namespace Leap.Timesheet.ObjectModel
{
    #region using declarations
    using System;
    using System.ComponentModel;
    #endregion

    public class Profile : ItemBase, INotifyPropertyChanged, System.ComponentModel.IEditableObject, IPrimaryKey
    {
        #region PropertyChangedEventHandler (Event Handler)

        /// <summary>
        /// Occurs when [property changed].
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Fires the property changed notification.
        /// </summary>
        /// <param name="propName">Name of the prop.</param>
        private void FirePropertyChangedNotification(string propName)
        {
            // Raises nothing when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        #region IEditableObject Members
        private int _id = new Int32();
        /// <summary>
        /// Each Old field holds the value captured at BeginEdit, which CancelEdit restores.
        /// </summary>
        private int _idOld = new Int32();
        private string _name = string.Empty;
        private string _nameOld = string.Empty;
        private int _externalId = new Int32();
        private int _externalIdOld = new Int32();


        /// <summary>
        /// True from BeginEdit until EndEdit or CancelEdit.
        /// </summary>
        private bool m_Editing;

        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                FirePropertyChangedNotification("Id");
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
                FirePropertyChangedNotification("ExternalId");
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                FirePropertyChangedNotification("Name");
            }
        }

        void IEditableObject.BeginEdit()
        {
            // Only the first BeginEdit takes a snapshot; a second call before EndEdit keeps the
            // original values, so CancelEdit rolls back to the state before the first call.
            if (m_Editing == false)
            {
                _idOld = _id;
                _externalIdOld = _externalId;
                _nameOld = _name;
            }
            m_Editing = true;
        }

        void IEditableObject.CancelEdit()
        {
            if (m_Editing == true)
            {
                // Restores the backing fields directly, so no PropertyChanged is raised for the
                // rolled-back values.
                _id = _idOld;
                _externalId = _externalIdOld;
                _name = _nameOld;
            }
            m_Editing = false;
        }

        /// <summary>
        /// Keeps the current values; the snapshot is simply left in place.
        /// </summary>
        void IEditableObject.EndEdit()
        {
            m_Editing = false;
        }
        #endregion
        #region ToString (Override)
        public override string ToString()
        {
            // Returns Name, which starts as an empty string and is null only if null was assigned.
            return Name;
        }
        #endregion

    }
}
