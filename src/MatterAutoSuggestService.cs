/*
 * Keeps two autocomplete caches over the active matters in Application.Instance.Matters. One is a
 * dictionary from a lowercased file number, short description or client name to the matters having
 * that value; the other is a string collection of those values as written. The static constructor
 * builds both the first time the class is touched and subscribes to Matters.Loaded, so each reload
 * calls Refresh and rebuilds them from a fresh snapshot of the collection. Refresh swaps in new
 * objects instead of editing the old ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Leap.Timesheet.ObjectModel
{
    public static class MatterAutoSuggestService
    {
        #region Private Variables

        /// <summary>
        /// The three fields share one key space, so a client name and a file number that lowercase
        /// alike land in the same list. For example, two matters for client "Smith" both sit under
        /// "smith".
        /// </summary>
        static Dictionary<string, List<Matter>> matterDictionary;
        static AutoCompleteStringCollection matterStringCollection;

        #endregion Private Variables

        #region Constructor

        static MatterAutoSuggestService()
        {
            matterDictionary = GetMatterDictionary();
            matterStringCollection = GetMatterStringCollection();

            // Subscribed only after both caches are built, and never removed.
            Application.Instance.Matters.Loaded += Matters_Loaded;
        }

        #endregion Constructor

        #region Private Methods

        private static void Matters_Loaded( object sender, EventArgs e )
        {
            Refresh();
        }

        #endregion Private Methods

        #region Public Properties

        /// <summary>
        /// Get the matter distionary whose key are started by matter code, matter description and matter client name.
        /// </summary>
        public static Dictionary<string, List<Matter>> MatterDictionary
        {
            get
            {
                // Callers get the dictionary object itself, so a reference taken before a Refresh
                // still points at the old snapshot.
                return matterDictionary;
            }
        }

        #endregion Public Properties

        #region Public Method

        /// <summary>
        /// Get matter string collection
        /// </summary>
        public static AutoCompleteStringCollection MatterStringCollection()
        {
            return matterStringCollection;
        }

        /// <summary>
        /// Refresh matter dictionary and string collection.
        /// </summary>
        public static void Refresh()
        {
            // Each builder takes its own ToList snapshot, and the old objects are replaced, not
            // cleared.
            matterDictionary = GetMatterDictionary();
            matterStringCollection = GetMatterStringCollection();
        }

        #endregion Public Method

        #region Helper Methods

        /// <summary>
        /// Get matter dictionary whose key are started by matter code, matter description and matter client name.
        /// </summary>
        private static Dictionary<string, List<Matter>> GetMatterDictionary()
        {
            Dictionary<string, List<Matter>> mDictionary = new Dictionary<string, List<Matter>>();
            // ToList copies the current matters, so the loop walks a fixed list.
            List<Matter> matters = Application.Instance.Matters.ToList();

            foreach ( Matter matter in matters )
            {
                // Inactive matters get no keys at all, so they never resolve through the
                // dictionary or appear as suggestions.
                if ( matter.IsActive )
                {
                    if ( !mDictionary.ContainsKey( matter.FileNumber.ToLower() ) )
                    {
                        mDictionary.Add( matter.FileNumber.ToLower(), new List<Matter>() );
                    }

                    // The == check in Exists stops a matter being added twice to one list. This
                    // happens when two of its own fields lowercase to the same key, e.g. a short
                    // description equal to the client name.
                    if ( !mDictionary[matter.FileNumber.ToLower()].Exists( delegate( Matter m )
                    {
                        return m == matter;
                    } ) )
                    {
                        mDictionary[matter.FileNumber.ToLower()].Add( matter );
                    }

                    if ( !mDictionary.ContainsKey( matter.ShortDescription.ToLower() ) )
                    {
                        mDictionary.Add( matter.ShortDescription.ToLower(), new List<Matter>() );
                    }

                    if ( !mDictionary[matter.ShortDescription.ToLower()].Exists( delegate( Matter m )
                    {
                        return m == matter;
                    } ) )
                    {
                        mDictionary[matter.ShortDescription.ToLower()].Add( matter );
                    }

                    if ( !mDictionary.ContainsKey( matter.ClientName.ToLower() ) )
                    {
                        mDictionary.Add( matter.ClientName.ToLower(), new List<Matter>() );
                    }

                    if ( !mDictionary[matter.ClientName.ToLower()].Exists( delegate( Matter m )
                    {
                        return m == matter;
                    } ) )
                    {
                        mDictionary[matter.ClientName.ToLower()].Add( matter );
                    }
                }
            }

            return mDictionary;
        }

        /// <summary>
        /// Get matter string collection
        /// </summary>
        private static AutoCompleteStringCollection GetMatterStringCollection()
        {
            AutoCompleteStringCollection mCollection = new AutoCompleteStringCollection();
            List<Matter> matters = Application.Instance.Matters.ToList();

            foreach ( Matter matter in matters )
            {
                // Same active filter as the dictionary, so both caches describe the same matters.
                if ( matter.IsActive )
                {
                    // Contains compares exactly, so "Smith" and "SMITH" both appear here although
                    // the dictionary folds them into one key.
                    if ( !mCollection.Contains( matter.FileNumber ) )
                    {   // don't contains
                        mCollection.Add( matter.FileNumber );
                    }

                    if ( !mCollection.Contains( matter.ShortDescription ) )
                    {   // don't contains
                        mCollection.Add( matter.ShortDescription );
                    }

                    if ( !mCollection.Contains( matter.ClientName ) )
                    {   // don't contains
                        mCollection.Add( matter.ClientName );
                    }
                }
            }

            return mCollection;
        }

        #endregion Helper Methods
    }
}
