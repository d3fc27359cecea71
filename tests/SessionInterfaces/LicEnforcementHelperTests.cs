/*
 * Checks how LicEnforcementHelper records licensed items per product and managed object in the
 * machine-wide licence-enforcement file, and how it adds them up. Computer collections report
 * lists of items, which are pooled across objects and counted by a function the caller gives.
 * Domains and OUs report plain counts, which are summed from the largest count of each name group.
 * Each test deletes its objects in finally, so a later run starts from zero.
 */
using System;
using System.Collections.Generic;
using sessioninterfaces;
using Xunit;

namespace Security.Tests.SessionInterfaces
{
    /// <summary>
    /// Works on the machine's licence-enforcement file, with product and object names of its own
    /// that each test removes again.
    /// </summary>
    public class LicEnforcementHelperTests
    {
        /// <summary>
        /// A new name on each run keeps these counts apart from those of real products and of
        /// earlier runs.
        /// </summary>
        private static readonly string Product = "SITEST-" + Guid.NewGuid().ToString("N");

        public LicEnforcementHelperTests()
        {
            // The product's setup makes the folder of the licence-enforcement file.
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"EllaVan\Modules"));
        }

        /// <summary>
        /// Counts each item name once, ignoring case, so "srv2" and "SRV2" are one.
        /// </summary>
        private static int Distinct(List<LicensedItem> items)
        {
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (LicensedItem item in items)
                names.Add(item.Name);
            return names.Count;
        }

        [Fact]
        public void ItemsOfAllObjectsArePooledForTheCounter()
        {
            string a = Product + "-a", b = Product + "-b";
            try
            {
                LicEnforcementHelper.UpdateActualItemsCount(Product, a, new List<LicensedItem> { new LicensedItem("srv1", "Server"), new LicensedItem("srv2", "Server") });
                LicEnforcementHelper.UpdateActualItemsCount(Product, b, new List<LicensedItem> { new LicensedItem("SRV2", "Server") });
                // The pool holds srv1, srv2 and SRV2: three items, but only two distinct names.
                Assert.Equal(3, LicEnforcementHelper.GetActualItemsForCompCollections(Product, items => items.Count));
                Assert.Equal(2, LicEnforcementHelper.GetActualItemsForCompCollections(Product, Distinct));

                // A second update of the same object replaces its items.
                LicEnforcementHelper.UpdateActualItemsCount(Product, a, new List<LicensedItem> { new LicensedItem("srv9", "Server") });
                // Object a now holds only srv9, so the pool is srv9 and SRV2.
                Assert.Equal(2, LicEnforcementHelper.GetActualItemsForCompCollections(Product, items => items.Count));
                // Items are kept per product, so another product name sees none of them.
                Assert.Equal(0, LicEnforcementHelper.GetActualItemsForCompCollections(Product + "-other", items => items.Count));
            }
            finally
            {
                LicEnforcementHelper.DeleteActualItemsForMO(a);
                LicEnforcementHelper.DeleteActualItemsForMO(b);
            }
            // Once both objects are deleted, the product has nothing left to count.
            Assert.Equal(0, LicEnforcementHelper.GetActualItemsForCompCollections(Product, items => items.Count));
        }

        [Fact]
        public void DomainsAddTheLargestCountOfEachPrefixGroup()
        {
            // The first two names share the part before "/" and form one group; the third is a
            // group of its own.
            string[] names = { Product + "a/x", Product + "a/y", Product + "b" };
            try
            {
                LicEnforcementHelper.UpdateActualItemsCount(Product, names[0], 50);
                LicEnforcementHelper.UpdateActualItemsCount(Product, names[1], 80);
                LicEnforcementHelper.UpdateActualItemsCount(Product, names[2], 30);
                // Group "a" counts max(50, 80) = 80 and group "b" counts 30, which gives 110.
                Assert.Equal(80 + 30, LicEnforcementHelper.GetActualItemsForDomainsOrOus(Product));

                LicEnforcementHelper.UpdateActualItemsCount(Product, names[1], 10);
                // Lowering y to 10 makes x the largest of its group: 50 + 30 = 80.
                Assert.Equal(50 + 30, LicEnforcementHelper.GetActualItemsForDomainsOrOus(Product));

                // Deleting ignores case and the product.
                LicEnforcementHelper.DeleteActualItemsForMO(names[2].ToUpperInvariant());
                Assert.Equal(50, LicEnforcementHelper.GetActualItemsForDomainsOrOus(Product));
            }
            finally
            {
                // Runs for every name, so the counts are removed even when an assertion above
                // fails.
                foreach (string name in names)
                    LicEnforcementHelper.DeleteActualItemsForMO(name);
            }
        }
    }
}
