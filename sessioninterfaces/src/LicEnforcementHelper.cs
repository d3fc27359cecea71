/*
 * Keeps per-product, per-managed-object counts of audited items in one binary file under the
 * common application data folder, and totals them for license checks. Every public method loads
 * the whole list through LoadLicInfoFile and changes or filters it in memory. Updates and deletes
 * then write the whole list back through SaveLicInfoFile. A machine-wide named mutex is held only
 * while each single read or write runs. Reading goes through LicInfoBinder, which rejects types
 * outside a fixed allowed set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace sessioninterfaces
{
    /// <summary>
    /// Methods to manage license enforcement data
    /// </summary>
    public static class LicEnforcementHelper
    {
        /// <summary>
        /// The file is shared by every user on the machine because it sits in the common
        /// application data folder. If the subfolder is missing, opening the file for writing
        /// throws, and SaveLicInfoFile only traces the error.
        /// </summary>
        private static string licenseEnforcementInfoFile = 
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"EllaVan\Modules\LicInfo.bin");
        /// <summary>
        /// The mutex is named, so every process that opens this name shares it, and it starts
        /// unowned. Load and save both wait on it, so file reads and writes from different
        /// processes do not overlap.
        /// </summary>
        private static System.Threading.Mutex mutex = new Mutex(false, "LICENSE_ENF_MUTEX");

        /// <summary>
        /// Count total licensed items for specified domain object collections
        /// </summary>
        /// <param name="productCode"></param>
        /// <returns></returns>
        public static int GetActualItemsForDomainsOrOus (string productCode)
        {
            List<ProductLicInfo> licInfo = LoadLicInfoFile(productCode);

            int result = 0;
            // Each pass takes the first remaining entry and cuts its decoded name at the first '/'
            // to get a prefix. It gathers every entry whose decoded name starts with that prefix
            // (ordinal, ignoring case), adds the group's largest count, and removes the group. The
            // first entry always matches its own prefix, so the list shrinks and the loop ends.
            // Example: a/x=50, a/y=80, b=30 gives 80 for a plus 30 for b, total 110. A name such
            // as ab/z would join the a group.
            while (licInfo.Count > 0)
            {
                string collectionObjPrefix = Shared_Methods.ConvertEncodedManObjNameToNormal(licInfo[0].ManagedObjectName);
                int i = collectionObjPrefix.IndexOf('/');

                collectionObjPrefix = i > -1
                    ? collectionObjPrefix.Substring(0, i)
                    : collectionObjPrefix;

                List<ProductLicInfo> li =
                    licInfo.FindAll(delegate(ProductLicInfo info) { return Shared_Methods.ConvertEncodedManObjNameToNormal(info.ManagedObjectName).StartsWith(collectionObjPrefix, StringComparison.OrdinalIgnoreCase); });

                // search subdomains with duplicate names
                int num = 0;
                // Taking the maximum rather than the sum means a group adds only its largest count
                // once.
                foreach (ProductLicInfo info in li)
                {
                    num = info.ActualItemsCount > num
                        ? info.ActualItemsCount
                        : num;
                    // Removing from licInfo during this loop is allowed because li is the separate
                    // list that FindAll returned.
                    licInfo.Remove(info);
                }
                result += num;
            }

            return result;
        }

        /// <summary>
        /// Count total licensed items for specified computer collections
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="counter">A method that implements counting logic</param>
        /// <returns></returns>
        public static int GetActualItemsForCompCollections(string productCode, LicensedItemsCounter counter)
        {
            List<ProductLicInfo> licInfo = LoadLicInfoFile(productCode);
            List<LicensedItem> lic = new List<LicensedItem>();
            // Pools the items of every entry for this product and leaves the counting rule, such
            // as merging equal items, to counter.
            foreach (ProductLicInfo info in licInfo)
                lic.AddRange(info.ActualItems);
            // When the product has no entries, counter still receives an empty list.
            return counter(lic);
        }

        /// <summary>
        /// Update information about licensed items using a simple counting of all items
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="managedObjectName"></param>
        /// <param name="actualItemsCount"></param>
        public static void UpdateActualItemsCount(string productCode, string managedObjectName, int actualItemsCount)
        {
            // The unfiltered list is needed because the whole file is rewritten; loading only this
            // product would drop every other product on save.
            List<ProductLicInfo> licInfo = LoadLicInfoFile();
            bool bItemFound = false;
            foreach (ProductLicInfo info in licInfo)
            {
                // Both keys are compared ordinally and case-sensitively, and only the first
                // matching entry is updated.
                if (info.ProductCode.Equals(productCode, StringComparison.Ordinal) &&
                    info.ManagedObjectName.Equals(managedObjectName, StringComparison.Ordinal))
                {
                    info.ActualItemsCount = actualItemsCount;
                    bItemFound = true;
                    break;
                }
            }
            // A product/object pair not found in the file is appended as a new entry.
            if (!bItemFound)
                licInfo.Add(new ProductLicInfo(productCode, managedObjectName, actualItemsCount));
            SaveLicInfoFile(licInfo);
        }

        /// <summary>
        /// Update information about licensed items, if some items are the same they will be counted as one
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="managedObjectName"></param>
        /// <param name="items"></param>
        public static void UpdateActualItemsCount(string productCode, string managedObjectName, List<LicensedItem> items)
        {
            List<ProductLicInfo> licInfo = LoadLicInfoFile();
            bool bItemFound = false;
            foreach (ProductLicInfo info in licInfo)
            {
                if (info.ProductCode.Equals(productCode, StringComparison.Ordinal) &&
                    info.ManagedObjectName.Equals(managedObjectName, StringComparison.Ordinal))
                {
                    // The list passed in replaces the stored items and is what gets serialized on
                    // save.
                    info.ActualItems = items;
                    bItemFound = true;
                    break;
                }
            }
            if (!bItemFound)
                licInfo.Add(new ProductLicInfo(productCode, managedObjectName, items));
            SaveLicInfoFile(licInfo);
        }

        /// <summary>
        /// Deletes information on number of audited objects stored for the specified managed object
        /// </summary>
        /// <param name="managedObjectName"></param>
        public static void DeleteActualItemsForMO (string managedObjectName)
        {
            List<ProductLicInfo> licInfo;

            licInfo = LoadLicInfoFile();
            
            // Unlike the updates, this ignores the product code and compares with the current
            // culture, ignoring case, so the object's entries under every product are removed.
            licInfo.RemoveAll(delegate(ProductLicInfo info) { return info.ManagedObjectName.Equals(managedObjectName, StringComparison.CurrentCultureIgnoreCase); });

            SaveLicInfoFile(licInfo);
                
        }

        /// <summary>
        /// Returns an empty list when the file is missing or cannot be read or deserialized; errors
        /// are only traced, so callers cannot tell a failed read from an empty file.
        /// </summary>
        private static List<ProductLicInfo> LoadLicInfoFile()
        {
            List<ProductLicInfo> licInfo = new List<ProductLicInfo>();

            BinaryFormatter formatter = new BinaryFormatter();
            // The binder decides which types the stream may create while reading.
            formatter.Binder = new LicInfoBinder();

            try
            {
                mutex.WaitOne();

                if (File.Exists(licenseEnforcementInfoFile))
                {
                    using (FileStream fs = File.Open(licenseEnforcementInfoFile, FileMode.Open, FileAccess.Read))
                    {
                        // The cast requires the root object to be a List<ProductLicInfo>; any
                        // other root throws and ends in the catch, leaving the empty list.
                        licInfo = (List<ProductLicInfo>)formatter.Deserialize(fs);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Could not load license info from file: {0}", ex);
            }
            finally
            {
                mutex.ReleaseMutex();
            }
            return licInfo;
        }

        /// <summary>
        /// FileMode.Create truncates any existing file, so the given list becomes the whole file
        /// contents. Failures are traced and not rethrown, so callers carry on as if the save
        /// worked.
        /// </summary>
        private static void SaveLicInfoFile(List<ProductLicInfo> licInfo)
        {
            BinaryFormatter formatter = new BinaryFormatter();

            try
            {
                mutex.WaitOne();

                using (FileStream fs = File.Open(licenseEnforcementInfoFile, FileMode.Create, FileAccess.Write))
                {
                    formatter.Serialize(fs, licInfo);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Could not save license info to file: {0}", ex);
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Filters by exact ordinal product code; of the methods shown, only the two read-only
        /// totals use it.
        /// </summary>
        private static List<ProductLicInfo> LoadLicInfoFile(string productCode)
        {
            List<ProductLicInfo> licInfo = LoadLicInfoFile();
            licInfo = licInfo.FindAll(delegate(ProductLicInfo info) { return info.ProductCode.Equals(productCode, StringComparison.Ordinal); });
            return licInfo;
        }

        /// <summary>
        /// Restricts deserialization of the license info file to the expected types
        /// </summary>
        private sealed class LicInfoBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves the name without throwing and checks an array's element type. It allows
            /// types from the assemblies of ProductLicInfo and LicensedItem, primitives, enums,
            /// string, DateTime and the core library's System.Collections.Generic types such as
            /// List&lt;T&gt;. Any other type, or a name that does not resolve, throws
            /// SerializationException, which LoadLicInfoFile catches and traces.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                Type checkedType = type != null && type.IsArray ? type.GetElementType() : type;
                if (checkedType != null &&
                    (checkedType.Assembly == typeof(ProductLicInfo).Assembly || checkedType.Assembly == typeof(LicensedItem).Assembly ||
                     checkedType.IsPrimitive || checkedType.IsEnum || checkedType == typeof(string) || checkedType == typeof(DateTime) ||
                     (checkedType.Assembly == typeof(object).Assembly && checkedType.Namespace == "System.Collections.Generic")))
                    return type;
                throw new SerializationException("Unexpected type in license info file: " + typeName);
            }
        }
    }
}
