/*
 * Holds an XML-serialized array of request items plus a current request key. The key can also be
 * read as a Guid. Lookups go through Items, which builds a dictionary ordered by OrderNumber on
 * each read. MaxOrderNumber, ContainKey and ContainResponse all work from that dictionary rather
 * than from the raw array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel.DataObjects
{
    // Description	: To hold each XML code section as a class object in Memory
    [Serializable]
    [XmlRoot("RequestItems")]
    public sealed class RequestItems
    {
        #region Fields

        /// <summary>
        /// Starts as an empty array; the setter can still assign null, and Items treats null as
        /// empty.
        /// </summary>
        private RequestItem[] m_RequestItems = new RequestItem[]{};
        private string m_CurrentKey = string.Empty;
        #endregion

        #region Class Member Declarations

        /// <summary>
        ///  Get/Set the current key of the current main item.
        /// </summary>
        [XmlAttribute(AttributeName = "CurrentRequestId")]
        public string CurrentKey
        {
            get { return m_CurrentKey; }
            set { m_CurrentKey = value; }
        }

        /// <summary>
        ///  Get the current key of the current main item as a Guid.
        /// </summary>
        [XmlIgnore]
        public Guid CurrentRequestId
        {
            // Returns Guid.Empty when CurrentKey is null, empty or not a parsable GUID, such as
            // "abc"; the parse exception is swallowed.
            get
            {
                Guid lGuid = Guid.Empty;
                try
                {
                    if (!string.IsNullOrEmpty(m_CurrentKey))
                    {
                        lGuid = new Guid(m_CurrentKey);
                    }
                }
                catch
                {
                    lGuid = Guid.Empty;
                }

                return lGuid;
            }
        }

        /// <summary>
        /// Gets or sets all the items of the request info.
        /// </summary>
        [XmlElement(typeof(RequestItem), ElementName = "RequestItem")]
        public RequestItem[] RequestItemList
        {
            get { return m_RequestItems; }
            set { m_RequestItems = value; }
        }

        /// <summary>
        /// Get a sorted List of request items with the order number as the key.
        /// </summary>
        [XmlIgnore]
        public SortedDictionary<int, RequestItem> Items
        {
            get
            {
                // A fresh dictionary is built on every read, so it reflects the current
                // RequestItemList and changing it does not change the array.
                SortedDictionary<int, RequestItem> lstOfRequestItems = new SortedDictionary<int, RequestItem>();

                if (m_RequestItems != null)
                {
                    for (int i = 0; i < m_RequestItems.Length; i++)
                    {
                        RequestItem lstInf = m_RequestItems.ElementAt(i);

                        if (lstInf != null)
                        {
                            // The first item wins for a repeated OrderNumber: for order numbers 3,
                            // 1, 3 the keys are 1 and 3, and the second item with 3 is left out.
                            if (!lstOfRequestItems.ContainsKey(lstInf.OrderNumber))
                            {
                                lstOfRequestItems.Add(lstInf.OrderNumber, lstInf);
                            }
                        }
                    }
                }

                return lstOfRequestItems;
            }
        }

        /// <summary>
        /// Highest OrderNumber among non-null items, or 0 when there are none; for example, it is 3
        /// for order numbers 1 and 3.
        /// </summary>
        [XmlIgnore]
        public int MaxOrderNumber
        {
            get
            {
                int orderNumber = 0;
                SortedDictionary<int, RequestItem> lstOfRequestItems = Items;

                if (lstOfRequestItems != null)
                {
                    if (lstOfRequestItems.Count > 0)
                    {
                        orderNumber = lstOfRequestItems.Keys.Max();
                    }
                }

                return orderNumber;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Check if already contain this key.
        /// </summary>
        /// <param name="sKey">The Unit Reference Number of RequestItem</param>
        /// <returns></returns>
        public bool ContainKey(string sKey)
        {
            bool bValue = false;
            try
            {
                // Scans in ascending OrderNumber, so an item dropped as a duplicate order number
                // is never matched; each Items access here rebuilds the dictionary.
                if (Items != null && Items.Count > 0)
                {
                    bool bFindIt = false;
                    int i = 0;
                    // The loop stops on a UUID match, which returns true, or once the index
                    // reaches the count, which returns false; an exception also leaves false.
                    while (bFindIt == false)
                    {
                        if (i >= Items.Count)
                        {
                            bFindIt = true;
                        }
                        else
                        {
                            RequestItem lTmp = Items.ElementAt(i).Value;
                            if (lTmp != null)
                            {
                                if (lTmp.UUID == sKey)
                                {
                                    bFindIt = true;
                                    bValue = true;
                                }
                            }
                        }
                        i++;
                    }
                }
            }
            catch
            { }

            return bValue;
        }

        /// <summary>
        /// Check if already contain the match replied
        /// </summary>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public bool ContainResponse(string sKey)
        {
            bool bValue = false;
            try
            {
                if (Items != null && Items.Count > 0)
                {
                    bool bFindIt = false;
                    int i = 0;
                    while (bFindIt == false)
                    {
                        if (i >= Items.Count)
                        {
                            bFindIt = true;
                        }
                        else
                        {
                            RequestItem lTmp = Items.ElementAt(i).Value;
                            if (lTmp != null)
                            {
                                // Same scan as ContainKey, but AppSource must also equal
                                // "Accounting" exactly, with matching case.
                                if (lTmp.UUID == sKey && lTmp.AppSource == "Accounting")
                                {
                                    bFindIt = true;
                                    bValue = true;
                                }
                            }
                        }
                        i++;
                    }
                }
            }
            catch
            { }

            return bValue;
        }
        #endregion
    }
}
