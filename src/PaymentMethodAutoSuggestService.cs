/*
 * Caches payment-method names for autocomplete: a dictionary from a lowercased name to the payment
 * methods bearing it, and a string collection of the distinct names as written. Both are built
 * from Application.Instance.PaymentMethods and rebuilt together by Refresh. Unlike the matter
 * cache, nothing is filtered out, so every payment method is indexed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// The private constructor holds the Loaded subscription, and one instance is created by the
    /// static initialisers. The static caches are filled by the field initialisers, the Loaded
    /// handler and explicit Refresh calls.
    /// </summary>
    public sealed class PaymentMethodAutoSuggestService
    {
        #region Construtor

        private PaymentMethodAutoSuggestService()
        {
            // Nothing unsubscribes this handler, so the event keeps the single instance reachable.
            Application.Instance.PaymentMethods.Loaded += new EventHandler( PaymentMethods_Loaded );
        }

        #endregion Construtor

        #region Event Handlers

        private void PaymentMethods_Loaded( object sender, EventArgs e )
        {
            // Refresh is static, so the instance serves only as the event target.
            Refresh();
        }

        #endregion Event Handlers

        #region Public Methods

        /// <summary>
        /// Refresh the payment method dictionary and string collection
        /// </summary>
        public static void Refresh()
        {
            // New objects replace the old ones, so a dictionary or collection obtained before this
            // call keeps the earlier contents.
            _paymentMethodDictionary = GetPaymentMethodDictionary();
            _paymentMethodStringCollection = GetPaymentMethodsStringCollection();
        }

        #endregion Public Methods

        #region Public Properties

        public static Dictionary<string, List<PaymentMethod>> PaymentMethodDictionary
        {
            get { return _paymentMethodDictionary; }
            // Whatever is assigned here, null included, lasts only until the next Refresh or
            // Loaded event.
            set { _paymentMethodDictionary = value; }
        }

        /// <summary>
        /// Get payment method string collection
        /// </summary>
        /// <returns>payment method string collection</returns>
        public static AutoCompleteStringCollection PaymentMethodStringCollection()
        {
            return _paymentMethodStringCollection;
        }

        #endregion Public Properties

        #region Static methods

        private static Dictionary<string, List<PaymentMethod>> GetPaymentMethodDictionary()
        {
            var paymentMethodDictionary = new Dictionary<string, List<PaymentMethod>>();
            List<PaymentMethod> paymentMethods = Application.Instance.PaymentMethods.ToList();

            foreach ( PaymentMethod paymentMethod in paymentMethods )
            {
                // Names that differ only in case share a key: "Cash" and "cash" both go into the
                // list under "cash".
                if ( !paymentMethodDictionary.ContainsKey( paymentMethod.Name.ToLower() ) )
                {
                    paymentMethodDictionary.Add( paymentMethod.Name.ToLower(), new List<PaymentMethod>() );
                }

                // The == check keeps one entry per payment method when the source list yields the
                // same one twice.
                if ( !paymentMethodDictionary[paymentMethod.Name.ToLower()].Exists( delegate( PaymentMethod t )
                {
                    return t == paymentMethod;
                } ) )
                {
                    paymentMethodDictionary[paymentMethod.Name.ToLower()].Add( paymentMethod );
                }
            }

            return paymentMethodDictionary;
        }

        /// <summary>
        /// Find all the payment method string available in the database
        /// </summary>
        private static AutoCompleteStringCollection GetPaymentMethodsStringCollection()
        {
            var paymentMethodStringCollection = new AutoCompleteStringCollection();
            List<PaymentMethod> paymentMethods = Application.Instance.PaymentMethods.ToList();

            foreach ( PaymentMethod paymentMethod in paymentMethods )
            {
                // Contains compares exactly, so "Cash" and "cash" both stay here even though the
                // dictionary merges them.
                if ( !paymentMethodStringCollection.Contains( paymentMethod.Name ) )
                {   // don't contains
                    paymentMethodStringCollection.Add( paymentMethod.Name );
                }
            }

            return paymentMethodStringCollection;
        }

        #endregion

        #region Private variables

        private static Dictionary<string, List<PaymentMethod>> _paymentMethodDictionary = GetPaymentMethodDictionary();

        private static AutoCompleteStringCollection _paymentMethodStringCollection = GetPaymentMethodsStringCollection();
        /// <summary>
        /// C# runs static field initialisers in textual order, so both caches are built before this
        /// constructor subscribes to Loaded.
        /// </summary>
        private static readonly PaymentMethodAutoSuggestService _instance = new PaymentMethodAutoSuggestService();

        #endregion // private variables
    }
}
