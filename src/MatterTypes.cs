/*
 * Holds the matter types as an in-memory collection that Populate fills once from the data
 * provider. Lookups scan the whole list, and each save or delete reported by the base collection
 * is written back through the same provider. The provider passed to the constructor is the only
 * data source, and a null one is rejected.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
    public class MatterTypes : ApplicationObjectCollection<MatterType>
    {

        private DataProvider _dataProvider;

        #region constructor

        public MatterTypes(DataProvider dataProvider)
        {
            if (dataProvider == null)
                throw new ArgumentNullException("dataProvider");
            _dataProvider = dataProvider;
        }

        #endregion;

        #region public

        public void Populate()
        {
            // Once loaded, further calls return without fetching again. The flag is public, so
            // callers can also set or clear it.
            if (IsDataLoaded) return;

            var matterTypes = _dataProvider.Fetch<MatterType>();

            AddRange(matterTypes);
            IsDataLoaded = true;
        }

        #endregion

        #region NHibernate methods
        protected override void OnItemDeleted(MatterType item)
        {
            base.OnItemDeleted(item);
            // The base collection does its own handling first, then the deletion is persisted. A
            // provider exception reaches the caller.
            _dataProvider.Delete<MatterType>(item);
        }

        protected override void OnItemSaved(MatterType item)
        {
            base.OnItemSaved(item);
            _dataProvider.Save<MatterType>(item);
        }

        #endregion

        #region get methods

        // we get the object whose external ID matches the
        // one passed as param in here
        public MatterType GetByExternalId(int externalId)
        {
            foreach (MatterType matterType in this)
            {
                if (matterType.ExternalId == externalId)
                    return matterType;
            }
            // Unlike the lookups in Matters, a miss here returns null, so callers must check for
            // it.
            return null;
        }

        public MatterType GetById(int id)
        {
            foreach (MatterType matterType in this)
            {                                   
                if (matterType.Id == id)
                    return matterType;
            }
            return null;
        }

        #endregion

        public bool IsDataLoaded { get; set; }
    }
}
