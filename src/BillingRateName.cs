/*
 * Holds six billing rate names whose getters fall back to the letters A to F while a name is
 * unset. Populate fills the instance once from the data provider, and only when exactly one stored
 * record comes back. Built with an Application, the instance saves itself through that
 * application's data provider when the application raises Closing. IsNullOrEmpty reads the backing
 * fields rather than the getters, so it sees blanks that the getters hide.
 */
using System;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    public class BillingRateName : IPrimaryKey
    {
        #region Properties

        public bool IsDataLoaded { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// Each backing field starts empty, and its getter returns a single letter while the field
        /// is null or empty, so RateName01 to RateName06 never read as empty.
        /// </summary>
        private string _billingRateName01 = string.Empty;
        public string RateName01
        {
            get 
            {
                if (string.IsNullOrEmpty(_billingRateName01))
                {
                    return "A";
                }
                return _billingRateName01; 
            }
            set { _billingRateName01 = value; }
        }

        private string _billingRateName02 = string.Empty;
        public string RateName02
        {
            get 
            {
                if (string.IsNullOrEmpty(_billingRateName02))
                {
                    return "B";
                }

                return _billingRateName02; 
            }
            set { _billingRateName02 = value; }
        }

        private string _billingRateName03 = string.Empty;
        public string RateName03
        {
            get
            {
                if (string.IsNullOrEmpty(_billingRateName03))
                {
                    return "C";
                }

                return _billingRateName03;
            }
            set { _billingRateName03 = value; }
        }

        private string _billingRateName04 = string.Empty;
        public string RateName04
        {
            get
            {
                if (string.IsNullOrEmpty(_billingRateName04))
                {
                    return "D";
                }

                return _billingRateName04;
            }
            set { _billingRateName04 = value; }
        }

        private string _billingRateName05 = string.Empty;
        public string RateName05
        {
            get
            {
                if (string.IsNullOrEmpty(_billingRateName05))
                {
                    return "E";
                }

                return _billingRateName05;
            }
            set { _billingRateName05 = value; }
        }

        private string _billingRateName06 = string.Empty;
        public string RateName06
        {
            get
            {
                if (string.IsNullOrEmpty(_billingRateName06))
                {
                    return "F";
                }

                return _billingRateName06;
            }
            set { _billingRateName06 = value; }
        }

        #endregion
        #region Constructor

        /// <summary>
        /// Saving is tied to the Closing event here, so instances built with the parameterless
        /// constructor are never saved by this class.
        /// </summary>
        public BillingRateName(Application application)
        {
            // For Save
            application.Closing += OnClosing;
        }

        public BillingRateName()
        {

        }

        #endregion

        #region Methods

        public void Populate(DataProvider dataProvider)
        {
            // Runs at most once per instance: IsDataLoaded is set even when the fetch returns no
            // rows or several rows, so that load is not retried.
            if (!IsDataLoaded)
            {
                var brnList = dataProvider.Fetch<BillingRateName>();

                if (brnList != null && brnList.Count == 1)
                {
                    var brn = brnList[0];

                    Id = brn.Id;
                    // Copying goes through the fetched object's getters, so empty stored names
                    // arrive as letters; for example, an empty RateName03 becomes "C" in this
                    // instance's field, and IsNullOrEmpty then reports false.
                    RateName01 = brn.RateName01;
                    RateName02 = brn.RateName02;
                    RateName03 = brn.RateName03;
                    RateName04 = brn.RateName04;
                    RateName05 = brn.RateName05;
                    RateName06 = brn.RateName06;
                }
                IsDataLoaded = true;
            }
        }

        /// <summary>
        /// Event triggered when application level form has closing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClosing(object sender, EventArgs e)
        {
            try
            {
                var application = ((Application)sender);
                application.UpdateClosingScreenProgressBar(35, "Closing. Saving Billing Rate Names.....");

                // An exception from the cast, the progress update or the save is logged and
                // swallowed, so closing carries on.
                application.DataProvider.Save(this);
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Unable to Save Billing Rate Names configurations.", ex);
            }
        }
        #endregion

        public bool IsNullOrEmpty()
        {
            bool isEmpty = false;

            // True when any one of the six fields is null or empty, not only when all of them are.
            if (string.IsNullOrEmpty(_billingRateName01) || string.IsNullOrEmpty(_billingRateName02) ||
                string.IsNullOrEmpty(_billingRateName03) || string.IsNullOrEmpty(_billingRateName04) ||
                string.IsNullOrEmpty(_billingRateName05) || string.IsNullOrEmpty(_billingRateName06))
            {
                isEmpty = true;
            }

            return isEmpty;
        }
    }
}
