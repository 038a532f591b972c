/*
 * Holds the Task list, which Populate fetches once from the DataProvider, and writes saved or
 * deleted tasks back through it after the base collection handles them. Lookups by id and external
 * id return null before loading and Task.Empty when nothing matches. Lookup by code also works
 * without loading.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
    public class Tasks : ApplicationObjectCollection<Task>
    {
        private readonly DataProvider _dataProvider;

        public bool IsDataLoaded { get; set; }

        public Tasks(DataProvider dataProvider)
        {
            if (dataProvider == null)
                throw new ArgumentNullException("dataProvider");

            _dataProvider = dataProvider;
        }

        public void Populate()
        {
            if (IsDataLoaded)
                return;

            var items = _dataProvider.Fetch<Task>();

            AddRange(items);
            OnLoaded();
            // The flag is set last, after OnLoaded, so a failed fetch leaves it false and Populate
            // can run again.
            IsDataLoaded = true;
        }

        protected override void OnItemSaved(Task item)
        {
            base.OnItemSaved(item);
            _dataProvider.Save(item);
        }

        protected override void OnItemDeleted(Task item)
        {
            base.OnItemDeleted(item);
            _dataProvider.Delete(item);
        }

        public Task GetById(int id)
        {
        	if (!IsDataLoaded)
        		return null;

        	Task result = Task.Empty;
            // The loop does not stop at a hit, so with duplicate ids the last match wins; for ids
            // 5, 7, 5, GetById(5) returns the third item.
            foreach (Task item in this)
            {
                if (item.Id == id)
                    result = item;
            }
            return result;
        }

        public Task GetByExternalId(int externalId)
        {
            if (!IsDataLoaded)
                return null;

            Task result = Task.Empty;
            foreach (Task item in this)
            {
                if (item.ExternalId == externalId)
                    result = item;
            }
            return result;
        }

        public Task GetByTaskCode(string code)
        {
            // A null or empty code gives Task.Empty rather than null, the same result as a code
            // with no match.
            if (string.IsNullOrEmpty(code))
                return Task.Empty;

            foreach (Task item in this)
            {
                // Both codes are lower-cased, so "ab" finds an item coded "AB".
                if (item.Code.ToLower() == code.ToLower())
                    return item;
            }
            return Task.Empty;
        }
    }
}
