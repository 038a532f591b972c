/*
 * Keeps the in-memory list of payment methods, loading it once from the data provider and passing
 * saves and deletes through to that provider after the base collection handles them.
 */
using System.Collections.Generic;

namespace Leap.Timesheet.ObjectModel
{
    public class PaymentMethods : ApplicationObjectCollection<PaymentMethod>
    {
        private readonly DataProvider _dataProvider;

        public bool IsDataLoaded { get; set; }

        public PaymentMethods(DataProvider dataProvider)
        {
            _dataProvider = dataProvider;
        }

        /// <summary>
        /// Loads at most once while IsDataLoaded is true; the flag is set only after the fetched
        /// items are added, so a failed fetch leaves it false and a later call tries again.
        /// </summary>
        public void Populate()
        {
            if (IsDataLoaded)
                return;

            List<PaymentMethod> paymentMethods = _dataProvider.Fetch<PaymentMethod>();
            this.AddRange(paymentMethods);

            IsDataLoaded = true;
        }


        protected override void OnItemDeleted(PaymentMethod item)
        {
            base.OnItemDeleted(item);
            _dataProvider.Delete(item);
        }

        protected override void OnItemSaved(PaymentMethod item)
        {
            base.OnItemSaved(item);
            _dataProvider.Save(item);
        }

        /// <summary>
        /// Linear scan that returns the first method with a matching id, or null when none matches;
        /// GetById below works the same way on Id.
        /// </summary>
        public PaymentMethod GetByExternalId(int externalId)
        {
            foreach (PaymentMethod pm in this)
            {
                if (pm.ExternalId == externalId)
                    return pm;
            }
            return null;
        }

        public PaymentMethod GetById(int id)
        {
            foreach (PaymentMethod pm in this)
            {
                if (pm.Id == id)
                    return pm;
            }
            return null;
        }
    }
}
