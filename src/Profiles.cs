/*
 * Keeps an in-memory list of Profile objects that Populate fills once from the DataProvider. Each
 * item save or delete is passed to the same provider after the base collection has handled it.
 * Lookups by Id or ExternalId scan the loaded items in order and return the first match, or null.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
    public class Profiles : ApplicationObjectCollection<Profile>
    {
        private readonly DataProvider _dataProvider;

        public bool IsDataLoaded { get; set; }

        public Profiles(DataProvider dataProvider)
        {
            if (dataProvider == null)
                throw new ArgumentNullException("dataProvider");

            _dataProvider = dataProvider;
        }

        /// <summary>
        /// The fetch runs only on the first call. The flag is set after AddRange, so if Fetch
        /// throws it stays false and the next call tries again.
        /// </summary>
        public void Populate()
        {
            if (IsDataLoaded)
                return;

            var items = _dataProvider.Fetch<Profile>();
            AddRange(items);
            IsDataLoaded = true;
        }

        protected override void OnItemDeleted(Profile item)
        {
            base.OnItemDeleted(item);
            _dataProvider.Delete(item);
        }

        protected override void OnItemSaved(Profile item)
        {
            base.OnItemSaved(item);
            _dataProvider.Save(item);
        }

        /// <summary>
        /// The search runs only over items already loaded, so it returns null before Populate has
        /// run.
        /// </summary>
        public Profile GetByExternalId(int externalId)
        {
            foreach (var item in this)
            {
                if (item.ExternalId == externalId)
                    return item;
            }
            return null;
        }

        public Profile GetById(int id)
        {
            foreach (var item in this)
            {
                if (item.Id == id)
                    return item;
            }
            return null;
        }
    }
}
