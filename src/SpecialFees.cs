#region Imports

using System;
using System.Collections.Generic;
using System.Xml.Serialization;

#endregion

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Cached list of billing rules, filled once from the data provider. Deletes and saves on the
    /// list are passed through to the provider.
    /// </summary>
    public class SpecialFees : ApplicationObjectCollection<SpecialFee>
    {
        private readonly DataProvider _dataProvider;

        public bool IsDataLoaded { get; set; }

        public SpecialFees(DataProvider dataProvider)
        {
            if (dataProvider == null)
                throw new ArgumentNullException("dataProvider");

            _dataProvider = dataProvider;
        }

        public void Populate()
        {
            // Repeated calls do nothing once loaded. Setting IsDataLoaded back to false makes the
            // next call fetch and add the rows again.
            if (IsDataLoaded)
                return;

            List<SpecialFee> data = _dataProvider.Fetch<SpecialFee>();
            AddRange(data);
            // Set only after AddRange returns, so a failed fetch leaves the flag false and a later
            // call retries.
            IsDataLoaded = true;
        }

        #region Events

        protected override void OnItemDeleted(SpecialFee item)
        {
            base.OnItemDeleted(item);
            // The base handler runs first; only then is the row removed from storage.
            _dataProvider.Delete<SpecialFee>(item);
        }
        protected override void OnItemSaved(SpecialFee item)
        {
            base.OnItemSaved(item);
            _dataProvider.Save<SpecialFee>(item);
        }

        #endregion

        #region Searchers

        /// <summary>
        /// Finds the SpecialFee by id.
        /// </summary>
        /// <param name="id">The id to search.</param>
        /// <returns>
        /// Null, if there is nothing found.  A SpecialFee, if found.
        /// </returns>
        public SpecialFee GetById(int id)
        {
            // Linear scan. If ids repeat, the first match in list order wins.
            foreach (SpecialFee sf in this)
            {
                if (sf.Id == id) return sf;
            }
            return null;
        }

        /// <summary>
        /// Finds the SpecialFee by external id.
        /// </summary>
        /// <param name="externalId">The external id to search.</param>
        /// <returns>
        /// Null, if not found.
        /// The SpecialFee, if found. 
        /// </returns>
        public SpecialFee GetByExternalId(int externalId)
        {
            foreach (SpecialFee sf in this)
            {
                if (sf.ExternalId == externalId) return sf;
            }
            return null;
        }

        /// <summary>
        /// Finds the special fees by staff.
        /// </summary>
        /// <param name="staffId">The staff id to search.</param>
        /// <returns>
        ///All the valid staff special billing rules.
        /// </returns>
        public List<SpecialFee> GetByStaffId(int staffId)
        {
            // Returns an empty list, never null, when nothing matches. Rules with StaffId 0 are
            // returned only when staffId is 0.
            List<SpecialFee> staffFees = new List<SpecialFee>();
            foreach (SpecialFee sf in this)
            {
                if (sf.StaffId == staffId)
                {
                    staffFees.Add(sf);
                }
            }
            return staffFees;
        }

        #endregion

    }
}
