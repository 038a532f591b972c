/*
 * Holds one matter category: its ids, short and long names and a deleted flag, with most setters
 * raising PropertyChanged. Through IEditableObject, BeginEdit snapshots all five fields,
 * CancelEdit restores them and EndEdit keeps the changes. ToString gives ShortName, so the short
 * name is what appears wherever a category is shown as text.
 */
using System.ComponentModel;

namespace Leap.Timesheet.ObjectModel
{
    public class MatterCategory : ItemBase, INotifyPropertyChanged, IEditableObject, IPrimaryKey
    {
        private int _id;
        private int _idOld;
        private int _externalId;
        private int _externalIdOld;
        private string _shortName = string.Empty;
        private string _shortNameOld = string.Empty;
        private string _longName = string.Empty;
        private string _longNameOld = string.Empty;
        private bool _isDeleted;
        private bool _isDeletedOld;
        private bool m_Editing;

        #region "Constructors"
        public MatterCategory()
        {
        }

        /// <summary>
        /// Sets the backing fields directly, so no PropertyChanged fires; Id is left at 0.
        /// </summary>
        public MatterCategory(int ExternalId, string ShortName, string LongName, bool IsDeleted)
        {
            this._externalId = ExternalId;
            this._shortName = ShortName;
            this._longName = LongName;
            this._isDeleted = IsDeleted;
        }
        #endregion

        #region "Interface Implementation"
        public event PropertyChangedEventHandler PropertyChanged;

        public int Id
        {
            get => _id;
            set
            {
                _id = value;
                FirePropertyChangedNotification(nameof(Id));
            }
        }

        public int ExternalId
        {
            get => _externalId;
            set
            {
                _externalId = value;
                FirePropertyChangedNotification(nameof(ExternalId));
            }
        }

        /// <summary>
        /// This setter raises no PropertyChanged, unlike the other properties here.
        /// </summary>
        public string ShortName
        {
            get => _shortName;
            set => _shortName = value;
        }

        public string LongName
        {
            get => _longName;
            set
            {
                _longName = value;
                FirePropertyChangedNotification(nameof(LongName));
            }
        }

        public bool IsDeleted
        {
            get => _isDeleted;
            set
            {
                _isDeleted = value;
                FirePropertyChangedNotification(nameof(IsDeleted));
            }
        }

        /// <summary>
        /// Fires on every set, even when the value is unchanged, provided there are subscribers.
        /// </summary>
        private void FirePropertyChangedNotification(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Takes a snapshot only when no edit is open, so repeated calls keep the first snapshot;
        /// the editing flag is set either way.
        /// </summary>
        void IEditableObject.BeginEdit()
        {
            if (m_Editing == false)
            {
                _idOld = _id;
                _externalIdOld = _externalId;
                _shortNameOld = _shortName;
                _longNameOld = _longName;
                _isDeletedOld = _isDeleted;
            }
            m_Editing = true;
        }

        /// <summary>
        /// Restores into the backing fields without raising PropertyChanged, and only if an edit
        /// was open; the editing flag is cleared in every case.
        /// </summary>
        void IEditableObject.CancelEdit()
        {
            if (m_Editing == true)
            {
                _id = _idOld;
                _externalId = _externalIdOld;
                _shortName = _shortNameOld;
                _longName = _longNameOld;
                _isDeleted = _isDeletedOld;
            }
            m_Editing = false;
        }

        void IEditableObject.EndEdit()
        {
            m_Editing = false;
        }
        #endregion

        #region Methods

        public override string ToString()
        {
            return ShortName;
        }
        #endregion


    }
}
