/*
 * Holds one matter type: its ids, the id of its category, a name, a state and a deleted flag, with
 * setters that raise PropertyChanged. The same IEditableObject cycle as the other model classes
 * lets a grid snapshot the six fields on BeginEdit, restore them on CancelEdit and keep them on
 * EndEdit. The category itself is not stored; MatterCategory resolves MatterCategoryId through
 * Application.Instance.MatterCategories on each read.
 */
using System.ComponentModel;

namespace Leap.Timesheet.ObjectModel
{
    public class MatterType : ItemBase, IEditableObject, INotifyPropertyChanged, IPrimaryKey
    {
        private int _id;
        private int _idOld;
        private int _externalId;
        private int _externalIdOld;
        private int _matterCategoryId;
        private int _matterCategoryIdOld;
        private string _name = string.Empty;
        private string _nameOld = string.Empty;
        private string _state = string.Empty;
        private string _stateOld = string.Empty;
        private bool _isDeleted;
        private bool _isDeletedOld;
        private bool m_Editing;

        public MatterType()
        {
        }


        /// <summary>
        /// Assigns the backing fields directly, so no PropertyChanged fires; Id stays 0.
        /// </summary>
        public MatterType(int ExternalId, int MatterCategoryId, string Name, string State, bool IsDeleted)
        {
            this._externalId = ExternalId;
            this._matterCategoryId = MatterCategoryId;
            this._name = Name;
            _state = State;
            this._isDeleted = IsDeleted;
        }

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

        public int MatterCategoryId
        {
            get => _matterCategoryId;
            set
            {
                _matterCategoryId = value;
                FirePropertyChangedNotification(nameof(MatterCategoryId));
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                FirePropertyChangedNotification(nameof(Name));
            }
        }

        public string State
        {
            get => _state;
            set
            {
                _state = value;
                FirePropertyChangedNotification(nameof(State));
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

        private void FirePropertyChangedNotification(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// The snapshot is taken only on the first call of an edit, so nested calls keep the
        /// original values.
        /// </summary>
        void IEditableObject.BeginEdit()
        {
            if (m_Editing == false)
            {
                _idOld = _id;
                _externalIdOld = _externalId;
                _matterCategoryIdOld = _matterCategoryId;
                _nameOld = _name;
                _stateOld = _state;
                _isDeletedOld = _isDeleted;
            }
            m_Editing = true;
        }

        /// <summary>
        /// Writes the snapshot back into the backing fields without notifications; with no open
        /// edit nothing is restored, but the flag is still cleared.
        /// </summary>
        void IEditableObject.CancelEdit()
        {
            if (m_Editing == true)
            {
                _id = _idOld;
                _externalId = _externalIdOld;
                _matterCategoryId = _matterCategoryIdOld;
                _name = _nameOld;
                _state = _stateOld;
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
        /// <summary>
        /// Setting null stores 0 in MatterCategoryId; otherwise the category's Id is stored, and
        /// PropertyChanged is raised for MatterCategoryId in both cases.
        /// </summary>
        public MatterCategory MatterCategory
        {
            get => Application.Instance.MatterCategories.GetById(MatterCategoryId);

            set
            {
                if (value != null)
                    MatterCategoryId = value.Id;
                else
                    MatterCategoryId = 0;
            }
        }

        /// <summary>
        /// Name is what appears wherever the type is converted to text.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
        #endregion
    }


}
