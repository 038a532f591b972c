/*
 * Models a task that timesheet rows refer to. It holds a code and description, billing flags and
 * rates, and an integer Type that separates time-entry from cost-recovery tasks. It also holds
 * optional matter category, matter type and profile ids, whose objects are looked up through
 * Application.Instance on every read. IsRelevant uses those ids to decide whether the task applies
 * to a given matter. Parse turns typed text into a task through
 * TaskAutosuggestService.TaskDictionary, narrows duplicate codes by the selected view bar, and
 * hands cases that are still ambiguous to the FindProvider; blank or unmatched text yields the
 * shared Task.Empty object rather than null.
 */
using System;
using System.Collections.Generic;

namespace Leap.Timesheet.ObjectModel
{
    public class Task : ItemBase, IFormattable, IPrimaryKey
    {
        #region private fields

        int _id;
        int _externalId;
        string _code;
        string _description;
        /// <summary>
        /// A value of 0 or below means IsRelevant does not limit the task to a matter category, and
        /// the MatterCategory setter writes 0 for null.
        /// </summary>
        int _matterCategoryId;
        int _matterTypeId;
        bool _isDeleted;
        /// <summary>
        /// 0 means no profile; the Profile setter writes 0 for null.
        /// </summary>
        int _profileId;
        bool _isBillable;
        bool _isFirmTime;
        bool _includesTax;
        int _rateNumber;
        decimal _rateValue;
        decimal _defaultQuantity;

        /// <summary>
        /// 0 marks a time-entry task and any positive value a cost-recovery task; a negative value
        /// counts as neither.
        /// </summary>
        int _type;

        bool _isPersonalExpense;
        bool _isFixedFee;
        bool m_IsSupplierOrder;

        #endregion

        #region public properties

        public bool IsFixedFee
        {
            get { return _isFixedFee; }
            set { _isFixedFee = value; }
        }

        public decimal DefaultQuantity
        {
            get { return _defaultQuantity; }
            set { _defaultQuantity = value; }
        }

        public int Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public int ExternalId
        {
            get { return _externalId; }
            set { _externalId = value; }
        }

        public string Code
        {
            get { return _code; }
            set { _code = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public int MatterCategoryId
        {
            get { return _matterCategoryId; }
            set { _matterCategoryId = value; }
        }

        public int MatterTypeId
        {
            get { return _matterTypeId; }
            set { _matterTypeId = value; }
        }

        public bool IsDeleted
        {
            get { return _isDeleted; }
            set { _isDeleted = value; }
        }

        public int ProfileId
        {
            get { return _profileId; }
            set { _profileId = value; }
        }

        public bool IsBillable
        {
            get { return _isBillable; }
            set { _isBillable = value; }
        }

        public bool IsFirmTime
        {
            get { return _isFirmTime; }
            set { _isFirmTime = value; }
        }

        public bool IncludesTax
        {
            get { return _includesTax; }
            set { _includesTax = value; }
        }

        public int RateNumber
        {
            get { return _rateNumber; }
            set { _rateNumber = value; }
        }

        public decimal RateValue
        {
            get { return _rateValue; }
            set { _rateValue = value; }
        }

        public bool IsPersonalExpense
        {
            get { return _isPersonalExpense; }
            set { _isPersonalExpense = value; }
        }

        public bool IsSupplierOrder
        {
            get { return m_IsSupplierOrder; }
            set { m_IsSupplierOrder = value; }
        }
        #endregion

        #region Public Properties

        public bool HasBillingRateNumber
        {
            // A rate number of 0 or below counts as absent.
            get { return RateNumber > 0; }
        }

        public bool HasBillingRateValue
        {
            get { return RateValue > 0M; }
        }

        public bool IsCostRecoveryTask
        {
            get { return Type > 0; }
        }

        public bool IsTimeEntryTask
        {
            get { return Type == 0; }
        }

        #endregion Public Properties

        #region extenal properties

        public Profile Profile
        {
            get
            {
                // Looked up again on every read, so changes to ProfileId show up at once.
                return Application.Instance.Profiles.GetById( ProfileId );
            }

            set
            {
                if ( value != null )
                {
                    ProfileId = value.Id;
                }
                else
                {
                    ProfileId = 0;
                }
            }
        }

        public bool IsRelevant( Matter matter )
        {
            if ( matter == null )  //not yet set, dont care
            {
                return true;
            }

            if ( MatterCategoryId <= 0 && MatterTypeId <= 0 )    //for all matters
            {
                return true;
            }

            // Take a matter with category 3 and type 7: a task with category 3 and type 7, or with
            // category 3 and no type, qualifies. A task with category 3 and type 8, or with type 7
            // and no category, does not.
            if ( matter.CategoryId > 0 && matter.TypeId > 0 )    //both category and type set
            {
                return ( MatterTypeId == matter.TypeId && MatterCategoryId == matter.CategoryId ) ||
                        ( MatterTypeId <= 0 && MatterCategoryId == matter.CategoryId );
            }


            // Here the matter lacks a type or a category. A matter with category 3 and no type
            // accepts any task with category 3, whatever its type, while a matter without a
            // category accepts only the all-matter tasks handled above.
            return ( matter.CategoryId > 0 && matter.TypeId <= 0 && MatterCategoryId == matter.CategoryId );
        }

        public MatterCategory MatterCategory
        {
            get
            {
                return Application.Instance.MatterCategories.GetById( MatterCategoryId );
            }

            set
            {
                if ( value != null )
                {
                    MatterCategoryId = value.Id;
                }
                else
                {
                    MatterCategoryId = 0;
                }
            }
        }

        public string MatterCategoryName
        {
            get
            {
                // Shows "All" whenever the category lookup returns null, matching IsRelevant's
                // treatment of a task with no category; the lookup runs twice per read.
                if ( MatterCategory != null )
                {
                    return MatterCategory.ShortName;
                }
                else
                    return "All";
            }
        }

        public MatterType MatterType
        {
            get
            {
                return Application.Instance.MatterTypes.GetById( MatterTypeId );
            }

            set
            {
                if ( value != null )
                {
                    MatterTypeId = value.Id;
                }
                else
                {
                    MatterTypeId = 0;
                }
            }
        }

        public string MatterTypeName
        {
            get
            {
                if ( MatterType != null )
                {
                    return MatterType.Name;
                }
                else
                    return "All";
            }
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Every field is lowercased here but searchText is not, so callers must pass lowercase
        /// text: "adv" can match a code "ADV", but "ADV" never can. An empty string matches at
        /// once, since IndexOf returns 0 for it.
        /// </summary>
        public bool ContainsText( string searchText )
        {
            if ( this.Description.ToLower().IndexOf( searchText ) != -1 )
            {
                return true;
            }

            if ( this.Code.ToLower().IndexOf( searchText ) != -1 )
            {
                return true;
            }

            // Category and type names are searched only when the lookups find an object.
            if ( MatterCategory != null && MatterCategory.ShortName.ToLower().IndexOf( searchText ) != -1 )
            {
                return true;
            }

            if ( MatterType != null && MatterType.Name.ToLower().IndexOf( searchText ) != -1 )
            {
                return true;
            }

            return false;
        }

        public string ToString( string format, IFormatProvider formatProvider )
        {
            // Only the exact, case-sensitive format "Code" gives the bare code. Any other format,
            // null included, gives code and description, e.g. "T1:Phone call", and formatProvider
            // is ignored.
            if ( format == "Code" )
            {
                return this.Code;
            }
            else
            {
                return string.Format( "{0}:{1}", this.Code, this.Description );
            }
        }

        #endregion

        #region Static Methods

        private static Task _empty;
        public static Task Empty
        {
            get
            {
                // Created on first read and shared afterwards, so every caller receives the same
                // object.
                if ( _empty == null )
                {
                    _empty = new Task();
                    _empty.Id = 0;
                    _empty.ExternalId = 0;
                }

                return _empty;
            }
        }

        public static bool IsNullOrEmpty( Task task )
        {
            // Parse returns Empty rather than null for blank or unresolved text, so callers check
            // its result with this.
            return ( task == null || task == Task.Empty );
        }

        public static Task Parse( string value )
        {
            if ( string.IsNullOrEmpty( value ) )
            {
                return Task.Empty;
            }
            else
            {
                string taskCode = value;

                // Only the lookup is lowercased, so "ADV" and "adv" find the same entry. The
                // dictionary holds no deleted tasks, so a deleted task's code falls through to
                // Empty.
                if ( TaskAutosuggestService.TaskDictionary.ContainsKey( taskCode.ToLower() ) )
                {
                    List<Task> tasks = TaskAutosuggestService.TaskDictionary[taskCode.ToLower()];

                    if ( tasks.Count == 1 )
                    {
                        return tasks[0];
                    }
                    else if ( tasks.Count > 1 )
                    {
                        // Duplicate codes are narrowed by which view bar is selected, compared as
                        // an exact string.
                        if ( Application.Instance.SelectedViewBar.Equals( "Cost Recoveries" ) )
                        {
                            List<Task> costRecoveryTasks = GetTasksByType( tasks, Types.CostRecovery );

                            if ( costRecoveryTasks.Count == 1 )
                            {
                                return costRecoveryTasks[0];
                            }
                            else if ( costRecoveryTasks.Count > 1 )
                            {
                                // Still ambiguous: the find provider gets the active cost-recovery
                                // row's matter, its current task and the typed text, and its
                                // answer is returned as is.
                                return Application.Instance.FindProvider.FindTask( ( ( IMatter ) Application.Instance.CostRecoveryActiveRow ).Matter, ( ( CostRecovery ) Application.Instance.CostRecoveryActiveRow ).Task, value );
                            }
                        }
                        else
                        {
                            List<Task> timeEntryTasks = GetTasksByType( tasks, Types.TimeEntry );

                            if ( timeEntryTasks.Count == 1 )
                            {
                                return timeEntryTasks[0];
                            }
                            else if ( timeEntryTasks.Count > 1 )
                            {
                                // Same hand-off for time entries, using the active time-entry row.
                                return Application.Instance.FindProvider.FindTask( ( ( IMatter ) Application.Instance.ActiveRow ).Matter, ( ( TimeEntry ) Application.Instance.ActiveRow ).Task, value );
                            }
                        }
                    }
                }
            }

            // Also reached when filtering leaves no task of the wanted kind, e.g. two time-entry
            // tasks sharing a code while the Cost Recoveries view is selected.
            return Task.Empty;
        }

        private static List<Task> GetTasksByType( List<Task> tList, Types type )
        {
            // Keeps the input order and returns a new list, empty when nothing matches.
            List<Task> result = new List<Task>();

            foreach ( Task task in tList )
            {
                // Cost recovery matches any positive Type; other kinds match the Type field exactly against the enum value.
                if ( type == Types.CostRecovery ? task.IsCostRecoveryTask : task.Type == ( int ) type )
                {
                    result.Add( task );
                }
            }

            return result;
        }

        #endregion
    }
}
