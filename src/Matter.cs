/*
 * Represents one matter held in memory for timesheet entry. Its identifiers, estimates and
 * balances are properties that raise PropertyChanged on every set, so bound views can refresh.
 * Related client, staff, type and category objects are never stored: each is looked up afresh from
 * the Application.Instance collections by its stored id, and assigning one stores only its Id, or
 * 0 for null. Editing follows the IEditableObject cycle: BeginEdit snapshots most fields into
 * their Old twins, CancelEdit copies them back and EndEdit keeps the new values. Static helpers
 * supply a shared Empty matter, test for it, and turn typed text into a matter through the
 * auto-suggest dictionary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace Leap.Timesheet.ObjectModel
{
    public class Matter : ItemBase, INotifyPropertyChanged, IEditableObject, IPrimaryKey, IFormattable
    {
        /// <summary>
        /// BeginEdit copies each field that has an Old twin into that twin, and CancelEdit restores
        /// the field from it; outside an open edit the twins hold nothing meaningful.
        /// </summary>
        private int _id;
        private int _idOld;
        private int _externalId;
        private int _externalIdOld;
        private int _clientId;
        private int _clientIdOld;
        /// <summary>
        /// Has no Old twin, so CancelEdit leaves it unchanged; it is read by ClientName and
        /// ContainsText.
        /// </summary>
        private string _clientShortName = string.Empty;
        private int _staffResponsibleId;
        private int _staffResponsibleIdOld;
        private int _staffActingId;
        private int _staffActingIdOld;
        private string _fileNumber = string.Empty;
        private string _fileNumberOld = string.Empty;
        private string _shortDescription = string.Empty;
        private string _shortDescriptionOld = string.Empty;
        private string _nickname = string.Empty;
        private string _nicknameOld = string.Empty;
        private decimal _estimatedDisb;
        private decimal _estimatedDisbOld;
        private decimal _estimatedFees;
        private decimal _estimatedFeesOld;
        private decimal _trustAvailable;
        private decimal _trustAvailableOld;
        private decimal _debtorsBalance;
        private decimal _debtorsBalanceOld;
        private decimal _unbilledTime;
        private decimal _unbilledTimeOld;
        private decimal _unbilledDisb;
        private decimal _unbilledDisbOld;
        private decimal _billedFees;
        private decimal _billedFeesOld;
        private bool _isDeleted;
        private bool _isDeletedOld;
        private bool _isArchived;
        private bool _isArchivedOld;
        private bool _isCompleted;
        private bool _isCompletedOld;
        private int _typeId;
        private int _typeIdOld;
        private int _categoryId;
        private int _categoryIdOld;
        private string _state = string.Empty;
        private string _stateOld = string.Empty;
        private int _leapDocumentsId;
        private int _leapDocumentsIdOld;
        /// <summary>
        /// True between BeginEdit and EndEdit or CancelEdit; it stops a second BeginEdit from
        /// overwriting the first snapshot.
        /// </summary>
        private bool _editing;
        /// <summary>
        /// WarnForEstimates and SpecialFeeType are outside the edit snapshot, so a cancelled edit
        /// keeps whatever was set during it.
        /// </summary>
        private bool _warnForEstimates;
        private int _specialFeeType;

        #region Interface implementation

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

        public int ClientId
        {
            get => _clientId;
            set
            {
                _clientId = value;
                FirePropertyChangedNotification(nameof(ClientId));
            }
        }

        /// <summary>
        /// Unlike the neighbouring properties, this setter raises no PropertyChanged notification.
        /// </summary>
        public string ClientShortName
        {
            get => _clientShortName;
            set => _clientShortName = value;
        }

        public int StaffResponsibleId
        {
            get => _staffResponsibleId;
            set
            {
                _staffResponsibleId = value;
                FirePropertyChangedNotification(nameof(StaffResponsibleId));
            }
        }

        public int StaffActingId
        {
            get => _staffActingId;
            set
            {
                _staffActingId = value;
                FirePropertyChangedNotification(nameof(StaffActingId));
            }
        }

        public string FileNumber
        {
            get => _fileNumber;
            set
            {
                _fileNumber = value;
                FirePropertyChangedNotification(nameof(FileNumber));
            }
        }

        public string ShortDescription
        {
            get => _shortDescription;
            set
            {
                _shortDescription = value;
                FirePropertyChangedNotification(nameof(ShortDescription));
            }
        }

        public string Nickname
        {
            get => _nickname;
            set
            {
                _nickname = value;
                FirePropertyChangedNotification(nameof(Nickname));
            }
        }

        public decimal BilledFees
        {
            get => _billedFees;
            set
            {
                _billedFees = value;
                FirePropertyChangedNotification(nameof(BilledFees));
            }
        }

        public decimal EstimatedDisb
        {
            get => _estimatedDisb;
            set
            {
                _estimatedDisb = value;
                FirePropertyChangedNotification(nameof(EstimatedDisb));
            }
        }

        public decimal EstimatedFees
        {
            get => _estimatedFees;
            set
            {
                _estimatedFees = value;
                FirePropertyChangedNotification(nameof(EstimatedFees));
            }
        }

        public decimal TrustAvailable
        {
            get => _trustAvailable;
            set
            {
                _trustAvailable = value;
                FirePropertyChangedNotification(nameof(TrustAvailable));
            }
        }

        public decimal DebtorsBalance
        {
            get => _debtorsBalance;
            set
            {
                _debtorsBalance = value;
                FirePropertyChangedNotification(nameof(DebtorsBalance));
            }
        }

        public decimal UnbilledTime
        {
            get => _unbilledTime;
            set
            {
                _unbilledTime = value;
                FirePropertyChangedNotification(nameof(UnbilledTime));
            }
        }

        public decimal UnbilledDisb
        {
            get => _unbilledDisb;
            set
            {
                _unbilledDisb = value;
                FirePropertyChangedNotification(nameof(UnbilledDisb));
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

        public bool IsArchived
        {
            get => _isArchived;
            set
            {
                _isArchived = value;
                FirePropertyChangedNotification(nameof(IsArchived));
            }
        }

        public bool IsCompleted
        {
            get => _isCompleted;
            set
            {
                _isCompleted = value;
                FirePropertyChangedNotification(nameof(IsCompleted));
            }
        }

        public int TypeId
        {
            get => _typeId;
            set
            {
                _typeId = value;
                FirePropertyChangedNotification(nameof(TypeId));
            }
        }

        public int CategoryId
        {
            get => _categoryId;
            set
            {
                _categoryId = value;
                FirePropertyChangedNotification(nameof(CategoryId));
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

        public int LeapDocumentsId
        {
            get => _leapDocumentsId;
            set
            {
                _leapDocumentsId = value;
                FirePropertyChangedNotification(nameof(LeapDocumentsId));
            }
        }

        public bool WarnForEstimates
        {
            get => _warnForEstimates;
            set
            {
                _warnForEstimates = value;
                FirePropertyChangedNotification(nameof(WarnForEstimates));
            }
        }

        public int SpecialFeeType
        {
            get => _specialFeeType;
            set
            {
                _specialFeeType = value;
                FirePropertyChangedNotification(nameof(SpecialFeeType));
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the named property when there are subscribers; it fires on
        /// every set, even when the new value equals the old one.
        /// </summary>
        private void FirePropertyChangedNotification(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Copies each field that has an Old twin into it and marks the object as editing; a call
        /// while already editing returns at once, so the values from the first BeginEdit stay the
        /// restore point.
        /// </summary>
        void IEditableObject.BeginEdit()
        {
            if (_editing) return;

            _idOld = _id;
            _externalIdOld = _externalId;
            _clientIdOld = _clientId;
            _staffResponsibleIdOld = _staffResponsibleId;
            _staffActingIdOld = _staffActingId;
            _fileNumberOld = _fileNumber;
            _shortDescriptionOld = _shortDescription;
            _nicknameOld = _nickname;
            _estimatedDisbOld = _estimatedDisb;
            _estimatedFeesOld = _estimatedFees;
            _trustAvailableOld = _trustAvailable;
            _debtorsBalanceOld = _debtorsBalance;
            _unbilledTimeOld = _unbilledTime;
            _unbilledDisbOld = _unbilledDisb;
            _billedFeesOld = _billedFees;
            _isDeletedOld = _isDeleted;
            _isArchivedOld = _isArchived;
            _isCompletedOld = _isCompleted;
            _typeIdOld = _typeId;
            _categoryIdOld = _categoryId;
            _stateOld = _state;
            _leapDocumentsIdOld = _leapDocumentsId;

            _editing = true;
        }

        /// <summary>
        /// Restores every snapshotted field straight into its backing field, so no PropertyChanged
        /// is raised for the reverted values; does nothing when no edit is open.
        /// </summary>
        void IEditableObject.CancelEdit()
        {
            if (!_editing) return;

            _id = _idOld;
            _externalId = _externalIdOld;
            _clientId = _clientIdOld;
            _staffResponsibleId = _staffResponsibleIdOld;
            _staffActingId = _staffActingIdOld;
            _fileNumber = _fileNumberOld;
            _shortDescription = _shortDescriptionOld;
            _nickname = _nicknameOld;
            _estimatedDisb = _estimatedDisbOld;
            _estimatedFees = _estimatedFeesOld;
            _trustAvailable = _trustAvailableOld;
            _debtorsBalance = _debtorsBalanceOld;
            _unbilledTime = _unbilledTimeOld;
            _unbilledDisb = _unbilledDisbOld;
            _billedFees = _billedFeesOld;
            _isDeleted = _isDeletedOld;
            _isArchived = _isArchivedOld;
            _isCompleted = _isCompletedOld;
            _typeId = _typeIdOld;
            _categoryId = _categoryIdOld;
            _state = _stateOld;
            _leapDocumentsId = _leapDocumentsIdOld;
            _editing = false;
        }

        /// <summary>
        /// Ends the edit keeping the current values; the snapshot fields keep their old contents
        /// until the next BeginEdit overwrites them.
        /// </summary>
        void IEditableObject.EndEdit()
        {
            _editing = false;
        }
        #endregion

        public event EventHandler Assigned;

        /// <summary>
        /// Raises Assigned with empty event args when there are subscribers; being internal, only
        /// code in this assembly can raise it.
        /// </summary>
        internal void OnAssigned()
        {
            if (Assigned != null)
            {
                Assigned.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// A matter counts as active only when it is neither archived nor deleted; IsCompleted
        /// plays no part.
        /// </summary>
        public bool IsActive => !IsArchived && !IsDeleted;

        /// <summary>
        /// Resolved on each read from Application.Instance.MatterTypes by TypeId; setting null
        /// stores 0 in TypeId, otherwise the type's Id, and either way PropertyChanged is raised
        /// for TypeId.
        /// </summary>
        public MatterType Type
        {
            get => Application.Instance.MatterTypes.GetById(TypeId);

            set
            {
                if (value != null)
                    TypeId = value.Id;
                else
                    TypeId = 0;
            }
        }

        /// <summary>
        /// Client is looked up by ClientId; when it does not resolve, the result is an empty string
        /// instead of a phone number.
        /// </summary>
        public string Phone1 => Client == null
            ? string.Empty
            : Client.Phone1;

        /// <summary>
        /// Same id-backed pattern as Type, using Application.Instance.MatterCategories and
        /// CategoryId.
        /// </summary>
        public MatterCategory Category
        {
            get => Application.Instance.MatterCategories.GetById(CategoryId);

            set
            {
                if (value != null)
                    CategoryId = value.Id;
                else
                    CategoryId = 0;
            }
        }

        /// <summary>
        /// Resolved from Application.Instance.StaffMembers by StaffResponsibleId; setting null
        /// stores 0.
        /// </summary>
        public Staff StaffResponsible
        {
            get => Application.Instance.StaffMembers.GetById(StaffResponsibleId);

            set
            {
                if (value != null)
                    StaffResponsibleId = value.Id;
                else
                    StaffResponsibleId = 0;
            }
        }

        /// <summary>
        /// Gives the responsible staff member's Username, or an empty string when the id does not
        /// resolve.
        /// </summary>
        public string StaffResponsibleName => StaffResponsible == null
            ? string.Empty
            : StaffResponsible.Username;

        /// <summary>
        /// Returns ShortDescription alone; the IFormattable overload below selects other fields.
        /// </summary>
        public override string ToString()
        {
            return ShortDescription;
        }

        /// <summary>
        /// Resolved from Application.Instance.StaffMembers by StaffActingId, which is kept
        /// separately from StaffResponsibleId; setting null stores 0.
        /// </summary>
        public Staff StaffActing
        {
            get => Application.Instance.StaffMembers.GetById(StaffActingId);

            set
            {
                if (value != null)
                    StaffActingId = value.Id;
                else
                    StaffActingId = 0;
            }
        }


        /// <summary>
        ///Amount of EstimatedFees left that hasn't been billed or tracked already
        /// </summary>
        public decimal EstimatedBalance
        {
            get
            {
                if (this.EstimatedFees <= 0)
                {
                    // Return zero if no estimate was made.
                    return 0;
                }
                // Disbursement amounts are not subtracted. Example: EstimatedFees 1000, BilledFees
                // 300 and UnbilledTime 200 give 500; with UnbilledTime 900 the result is -200,
                // which IsExceedEstimatedFees reports.
                return this.EstimatedFees - this.BilledFees - this.UnbilledTime;
            }
        }

        /// <summary>
        /// Matches searchText as a plain substring against the lowercased file number, short
        /// description and cached client short name, then against the resolved client's short and
        /// long names. searchText itself is not lowercased, so text containing uppercase letters
        /// cannot match. Returns false when nothing matches, including when ClientId does not
        /// resolve to a client.
        /// </summary>
        public bool ContainsText(string searchText)
        {
            if (FileNumber.ToLower().Contains(searchText)) return true;
            if (ShortDescription.ToLower().Contains(searchText)) return true;
            if (ClientShortName.ToLower().Contains(searchText)) return true;
            var client = Client;
            if (client == null) return false;
            if (client.ShortName.ToLower().Contains(searchText)) return true;
            if (client.LongName.ToLower().Contains(searchText)) return true;
            return false;
        }

        /// <summary>
        /// Looked up on every read from Application.Instance.Clients by ClientId; setting null
        /// stores 0, and setting a client does not update ClientShortName.
        /// </summary>
        public Client Client
        {
            get => Application.Instance.Clients.GetById(ClientId);

            set
            {
                if (value == null)
                {
                    ClientId = 0;
                }
                else
                {
                    ClientId = value.Id;
                }
            }
        }

        /// <summary>
        /// Returns the cached ClientShortName field, not a name read from the resolved Client.
        /// </summary>
        public string ClientName => _clientShortName;

        /// <summary>
        /// Empty string when ClientId does not resolve to a client.
        /// </summary>
        public string ClientLongName => Client == null
            ? string.Empty
            : Client.LongName;

        /// <summary>
        /// Only matters with a positive fee estimate can warn. The result is true when the
        /// remaining balance falls below the server's WarnWithinAmount, or when the balance as a
        /// rounded whole percentage of the estimate is at or below WarnWithinPercent. Example:
        /// estimate 1000, balance 150, WarnWithinAmount 100 and WarnWithinPercent 20: 150 is not
        /// below 100, but the percentage is 15, which is at most 20, so the result is true.
        /// </summary>
        public bool IsApproachingCompletion
        {
            get
            {
                if (EstimatedFees > 0)
                {
                    if (EstimatedBalance < Application.Instance.ServerSettings.WarnWithinAmount)
                        return true;
                    // The EstimatedFees > 0 check above keeps this from dividing by zero.
                    // Convert.ToInt32 rounds to the nearest integer and sends halves to the even
                    // neighbour, so 12.5 becomes 12.
                    int percentage = Convert.ToInt32(EstimatedBalance * 100 / EstimatedFees);
                    if (percentage <= Application.Instance.ServerSettings.WarnWithinPercent)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// True only when an estimate exists and billed fees plus unbilled time exceed it.
        /// </summary>
        public bool IsExceedEstimatedFees => EstimatedFees > 0 && EstimatedBalance < 0;

        /// <summary>
        /// Gets the collection of special fees for this matter
        ///  from either the client or from the matter
        /// </summary>
        internal List<SpecialFee> SpecialFees
        {
            get
            {
                // SpecialFeeType selects the source. 0 uses the client's list, or null when the
                // client does not resolve; 1 looks up fees recorded against this matter's Id; 2
                // means none; any other value throws InvalidDataException naming the value and the
                // file number.
                switch (SpecialFeeType)
                {
                    case 0: // special fee for client
                        if (this.Client == null)
                            return null;
                        return this.Client.SpecialFees;
                    case 1: // special fee for matter
                        return Application.Instance.ClientSpecialFees.GetByMatterId(Id);
                    case 2: // no special fee
                        return null;
                    default:
                        throw new InvalidDataException(string.Format("Unexpected SpecialFeeType {0} (File number: {1})",
                          this.SpecialFeeType, this.FileNumber));
                }
            }
        }

        #region Static
        /// <summary>
        /// Created on the first read of Empty and then shared by every caller, so changes made to
        /// that instance are seen everywhere Empty is used.
        /// </summary>
        static Matter _empty = null;

        /// <summary>
        /// Is the matter parameter null or empty
        /// </summary>
        /// <param name="matter"></param>
        /// <returns>True if the matter is empty</returns>
        public static bool IsNullOrEmpty(Matter matter)
        {
            if (matter == null) return true;
            // A matter is empty when both ids are 0 and the description has no characters; the
            // Empty instance passes this test.
            return matter.Id == 0 &&
                matter.ExternalId == 0 &&
                !(matter.ShortDescription.Length > 0);
        }

        /// <summary>
        /// Gets an instance of an Empty value.
        /// </summary>
        public static Matter Empty
        {
            get
            {
                if (_empty == null)
                {
                    _empty = new Matter
                    {
                        Id = 0,
                        ExternalId = 0,
                        ShortDescription = ""
                    };
                }
                return _empty;
            }
        }

        /// <summary>
        /// Null or empty text yields Empty. Otherwise the text is lowercased and looked up in the
        /// auto-suggest dictionary. A key holding exactly one matter returns that matter, a key
        /// holding any other count hands the original text to the find provider, and an unknown key
        /// yields Empty.
        /// </summary>
        public static Matter Parse(string value)
        {
            if (string.IsNullOrEmpty(value))
                return Empty;

            string searchFor = value;
            if (MatterAutoSuggestService.MatterDictionary.
                  ContainsKey(searchFor.ToLower()))
            {
                List<Matter> matterList =
                    MatterAutoSuggestService.MatterDictionary[searchFor.ToLower()];
                if (matterList.Count == 1)
                {
                    return matterList[0];
                }

                return Application.Instance.FindProvider.FindMatter(value);
            }
            return Empty;

        }

        /// <summary>
        /// A null or empty format defers to the base class's ToString, not this class's override.
        /// Otherwise the format must exactly match Client, Description or FileNumber, with case
        /// counting, and anything else throws FormatException. The formatProvider is ignored.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
            {
                return base.ToString();
            }

            if (format == "Client")
            {
                return ClientName;
            }

            if (format == "Description")
            {
                return ShortDescription;
            }

            if (format == "FileNumber")
            {
                return FileNumber;
            }
            throw new FormatException(string.Format("Invalid format string: '{0}'.", format));
        }
        #endregion
    }
}
