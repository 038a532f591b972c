/*
 * Keeps the client special-fee links in memory and answers lookups over them by linear scan.
 * Populate fills the collection once from the data provider, and saves and deletes made through
 * the base collection are passed on to the same provider. GetByTimeEntry works differently: it
 * reads the matter's own special fees, then filters and orders them for the entry's staff and
 * task.
 */
#region Using Directives
using System;
using System.Collections.Generic;
#endregion


namespace Leap.Timesheet.ObjectModel
{
    public class ClientSpecialFees : ApplicationObjectCollection<ClientSpecialFee>
    {
        #region Fields
        private readonly DataProvider _dataProvider;
        #endregion

        #region Properties
        public bool IsDataLoaded { get; set; }
        #endregion

        #region Constructors
        public ClientSpecialFees(DataProvider dataProvider)
        {
            // Null is rejected here because every populate, save and delete goes through the
            // provider.
            if (dataProvider == null)
            {
                throw new System.ArgumentNullException("dataProvider");
            }
            _dataProvider = dataProvider;
        }
        #endregion

        #region Public methods
        public void Populate()
        {
            // The flag is set after a fetch, so repeated calls add no duplicates; setting
            // IsDataLoaded to false from outside makes the next call fetch and append again.
            if (IsDataLoaded)
                return;

            List<ClientSpecialFee> clientSpecialFees = _dataProvider.Fetch<ClientSpecialFee>();
            AddRange(clientSpecialFees);
            IsDataLoaded = true;
        }
        #endregion

        #region Protected Methods
        protected override void OnItemSaved(ClientSpecialFee item)
        {
            base.OnItemSaved(item);

            _dataProvider.Save(item);
        }

        protected override void OnItemDeleted(ClientSpecialFee item)
        {
            base.OnItemDeleted(item);

            _dataProvider.Delete(item);
        }
        #endregion

        #region Methods
        public ClientSpecialFee GetById(int id)
        {
            foreach (ClientSpecialFee fee in this)
                if (fee.Id == id) return fee;
            return null;
        }

        public ClientSpecialFee GetByExternalId(int externalId)
        {
            foreach (ClientSpecialFee fee in this)
                if (fee.ExternalId == externalId) return fee;
            return null;
        }

        public List<SpecialFee> GetByClientId(int clientId)
        {
            List<SpecialFee> specialFees = new List<SpecialFee>();
            // Links whose SpecialFee does not resolve are skipped, so the result can be shorter
            // than the matching links, and it is empty rather than null when nothing matches.
            foreach (ClientSpecialFee fee in this)
                if (fee.ClientId == clientId && fee.SpecialFee != null) specialFees.Add(fee.SpecialFee);
            return specialFees;
        }

        public List<SpecialFee> GetByMatterId(int matterId)
        {
            List<SpecialFee> specialFees = new List<SpecialFee>();
            foreach (ClientSpecialFee fee in this)
                if (fee.MatterId == matterId && fee.SpecialFee != null) specialFees.Add(fee.SpecialFee);
            return specialFees;
        }

        public List<ClientSpecialFee> GetBySpecialFeeId(int specialFeeId)
        {
            List<ClientSpecialFee> fees = new List<ClientSpecialFee>();
            foreach (ClientSpecialFee fee in this)
                if (fee.SpecialFeeId == specialFeeId)
                    fees.Add(fee);
            return fees;
        }

        internal List<SpecialFee> GetByTimeEntry(TimeEntry timeEntry)
        {
            Matter matter = timeEntry.Matter;
            if (matter == null) return null;

            Staff staff = timeEntry.Staff;
            Task task = timeEntry.Task;

            List<SpecialFee> fees = matter.SpecialFees;
            if (fees == null) return null;

            // FindAll builds a new list, so this filter and the sort below leave the matter's list
            // untouched. A fee applies when it has no staff or the entry's staff, and an empty
            // task per Task.IsNullOrEmpty or the entry's task.
            fees = fees.FindAll(delegate(SpecialFee fee)
                    {
                        return (fee.Staff == staff || fee.Staff == null) &&
                               (fee.Task == task || Task.IsNullOrEmpty(fee.Task));
                    }
            );

            if (fees.Count == 0) return null;

            // Sorts ascending by Level: levels 3, 1, 2 come back as 1, 2, 3.
            fees.Sort(delegate(SpecialFee x, SpecialFee y)
            {
                return x.Level - y.Level;
            });

            return fees;
        }

        #endregion
    }
}
