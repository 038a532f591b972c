using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Cached matter categories, loaded once from the data provider. Deletes and saves are passed
    /// through to the provider.
    /// </summary>
    public class MatterCategories : ApplicationObjectCollection<MatterCategory>
    {
        private readonly DataProvider _dataProvider;

        public bool IsDataLoaded { get; set; }

        public MatterCategories(DataProvider dataProvider)
        {
            if (dataProvider == null)
                throw new ArgumentNullException("dataProvider");

            _dataProvider = dataProvider;
        }

        public void Populate()
        {
            // Loads only once. The flag is set after AddRange succeeds, so a failed fetch can be
            // retried.
            if (IsDataLoaded)
                return;

            List<MatterCategory> data = _dataProvider.Fetch<MatterCategory>();
            AddRange(data);
            IsDataLoaded = true;
        }

        #region Events

        protected override void OnItemDeleted(MatterCategory item)
        {
            base.OnItemDeleted(item);
            // The base handler runs before the category is removed from storage.
            _dataProvider.Delete<MatterCategory>(item);
        }
        protected override void OnItemSaved(MatterCategory item)
        {
            base.OnItemSaved(item);
            _dataProvider.Save<MatterCategory>(item);
        }

        #endregion

        #region Searchers

        /// <summary>
        /// Finds the matter category by id.
        /// </summary>
        /// <param name="id">The id to search.</param>
        /// <returns>Null, if nothing found.  MatterCategory, if found.</returns>
        public MatterCategory GetById(int id)
        {
            // Linear scan. The first match wins, and null is returned when nothing matches.
            foreach (MatterCategory category in this)
            {
                if (category.Id == id) return category;
            }
            return null;
        }

        /// <summary>
        /// Finds the MatterCategory by external id.
        /// </summary>
        /// <param name="externalId">The external id to search.</param>
        /// <returns>
        /// Null, if not found.
        /// The MatterCategory, if found. 
        /// </returns>
        public MatterCategory GetByExternalId(int externalId)
        {
            foreach (MatterCategory mc in this)
            {
                if (mc.ExternalId == externalId) return mc;
            }
            return null;
        } 
        #endregion

    }
}
