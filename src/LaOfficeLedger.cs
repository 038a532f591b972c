/*
 * Defines the XML shapes for office ledger data: a wrapper holding an array of items, and the item
 * itself. Each item carries a matter id, a type, a date, a reference, a payee or payor, a
 * description, disbursement and debtors debit and credit amounts, and an invoice finalised value.
 * Items appear as repeated OfficeLedger_Item elements directly under OfficeLedger_Multi, with no
 * extra wrapper.
 */
using System;
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
    #region Collection containing serval LaOfficeLedger objects

    [XmlRoot("OfficeLedger_Multi")]
    public class LaOfficeLedgerMultiple
    {
        /// <summary>
        /// The array starts empty, so OfficeLedgers returns an empty array rather than null until
        /// it is assigned.
        /// </summary>
        private LaOfficeLedger[] _officeLedgers = new LaOfficeLedger[] { };

        [XmlElement(typeof(LaOfficeLedger), ElementName = "OfficeLedger_Item")]
        public LaOfficeLedger[] OfficeLedgers
        {
            get { return _officeLedgers; }
            set { _officeLedgers= value; }
        }
    }

    #endregion

    #region LaOfficeLedger objet containing Office Ledger Item

    [XmlRoot("OfficeLedger_Item")]
    public class LaOfficeLedger
    {
        [XmlElement("OLI_CodeUnique")]
        public int ExternalId { get; set; }

        [XmlElement("OLI_UpdateSeqNum")]
        public int SeqNumber { get; set; }

        [XmlElement("OLI_AbsSeqNum")]
        public int AbsoluteSeqNumber { get; set; }

        /// <summary>
        /// Deleted is kept as the raw integer from the XML, and nothing in this class interprets
        /// it.
        /// </summary>
        [XmlElement("OLI_Deleted")]
        public int Deleted { get; set; }

        [XmlElement("OLI_Matter_CU")]
        public int MatterId { get; set; }

        [XmlElement("OLI_Item_Type")]
        public string Type { get; set; }

        /// <summary>
        /// The date is kept as a string, so its format is whatever the XML contains.
        /// </summary>
        [XmlElement("OLI_Date")]
        public string Date { get; set; }

        [XmlElement("OLI_Reference")]
        public string Reference { get; set; }

        [XmlElement("OLI_PayeePayor")]
        public string PayeePayor { get; set; }

        [XmlElement("OLI_Description")]
        public string Description { get; set; }

        /// <summary>
        /// The amounts are decimals, which XmlSerializer reads in the culture-invariant XML number
        /// format.
        /// </summary>
        [XmlElement("OLI_Disb_DR")]
        public decimal DisbursementDebit { get; set; }

        [XmlElement("OLI_Disb_CR")]
        public decimal DisbursementCredit { get; set; }

        [XmlElement("OLI_Debtors_DR")]
        public decimal DebtorsDebit { get; set; }

        [XmlElement("OLI_Debtors_CR")]
        public decimal DebtorsCredit { get; set; }

        [XmlElement("OLI_Invoice_Finalised")]
        public decimal InvoiceFinalised { get; set; }
    }

    #endregion
}
