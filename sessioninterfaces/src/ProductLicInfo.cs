/*
 * The licence-enforcement record of one product for one managed object: either a plain count of
 * audited items or the items themselves, whose number is then the count.
 */
using System;
using System.Collections.Generic;

namespace sessioninterfaces
{
    [Serializable]
    public class ProductLicInfo
    {
        private string _productCode;
        private string _managedObjectName;
        private int _actualItemsCount;
        private List<LicensedItem> _actualItems = new List<LicensedItem>();

        public ProductLicInfo(string productCode, string managedObjectName, int actualItemsCount)
        {
            _productCode = productCode;
            _managedObjectName = managedObjectName;
            _actualItemsCount = actualItemsCount;
        }

        public ProductLicInfo(string productCode, string managedObjectName, List<LicensedItem> items)
        {
            _productCode = productCode;
            _managedObjectName = managedObjectName;
            ActualItems = items;
        }

        public string ProductCode
        {
            get { return _productCode; }
        }

        public string ManagedObjectName
        {
            get { return _managedObjectName; }
        }

        public int ActualItemsCount
        {
            get { return _actualItemsCount; }
            set { _actualItemsCount = value; }
        }

        /// <summary>
        /// Setting the items also sets the count to their number.
        /// </summary>
        public List<LicensedItem> ActualItems
        {
            get { return _actualItems; }
            set
            {
                _actualItems = value ?? new List<LicensedItem>();
                _actualItemsCount = _actualItems.Count;
            }
        }
    }
}
