/*
 * Holds fixed tables of audit policy categories and their subcategories, each identified by a
 * GUID, and answers index, name and GUID lookups over them. The static constructor fills every
 * table once: nine categories, each with its own subcategory list, then a flattened subcategory
 * list in category order, a subcategory-to-category map, display names, and three per-OS subsets
 * of the flattened list. Instances carry no state, so callers create one freely and all of them
 * share the static tables. Index lookups go through the per-OS lists, while the name lookups
 * always use the full flattened list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using EllaVanLib;
using EllaVanLib.Audit;
using Microsoft.Win32;
using SCMLib.DataCollecting;
using SCMLib.Win32Api;

namespace SCMLib
{
    public class AuditPolicyList
    {
        // Власные категории
        private static List<Guid> winSecCategories;
        // Мини-категории для 2008
        private static List<Guid> winSecSubcategory2008;
        // Мини-категории для 2008 R2
        private static List<Guid> winSecSubcategory2008R2;
        // Мини-категории для 2012
        private static List<Guid> winSecSubcategory2012;
        // Имена власных категорий
        private static List<string> winSecCategoryNames;
        // Мини-категории
        private static List<Guid> winSecSubcategory;
        // Имена мини-категорий
        private static List<string> winSecSubcategoryNames;


        // Ассоциативный массив для перевода мини-политик к категориям
        private static Dictionary<Guid, Guid> winSecCategorys;
        /// <summary>
        /// Maps each category GUID to its own subcategory list; these lists are the source from
        /// which the flattened list and the reverse map are built.
        /// </summary>
        private static Dictionary<Guid, List<Guid>> winSecCategoriesList;

        static AuditPolicyList()
        {
            winSecCategories = new List<Guid>();
            winSecCategoryNames = new List<string>();
            winSecCategoriesList = new Dictionary<Guid, List<Guid>>();

            winSecSubcategory = new List<Guid>();
            winSecCategorys = new Dictionary<Guid, Guid>();


            // Each category block adds the GUID to winSecCategories and its name to
            // winSecCategoryNames at the same position, so the two lists stay index-aligned.
            // Dictionary.Add would throw if a category GUID were repeated.
            Guid logon = new Guid("{161422ba-080f-11d3-9321-0000f8752c9e}");
            winSecCategories.Add(logon);
            winSecCategoryNames.Add("Process Tracking");

            // The order of GUIDs inside each list fixes their index in the flattened list, and
            // through it their index in every per-OS list.
            winSecCategoriesList.Add(logon, new List<Guid>(new Guid[] {
				new Guid("{161422bb-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422bc-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422c2-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{13b81b84-2a01-4c0f-82df-3b894147741d}"),
				new Guid("{13b81b85-2a01-4c0f-82df-3b894147741d}")
			}));

            Guid objectAccess = new Guid("{161422b6-080f-11d3-9321-0000f8752c9e}");
            winSecCategories.Add(objectAccess);
            winSecCategoryNames.Add("Object Access");

            winSecCategoriesList.Add(objectAccess, new List<Guid>(new Guid[] 
			{
				new Guid("{161422b7-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422be-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422c4-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422c5-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{16142418-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{1614241b-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422b9-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{16142420-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422bd-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{1614241a-080f-11d3-9321-0000f8752c9e}")
			}));

            Guid privilegeUser = new Guid("{161422ea-080f-11d3-9321-0000f8752c9e}");
            winSecCategories.Add(privilegeUser);
            winSecCategoryNames.Add("Privilege Use");

            winSecCategoriesList.Add(privilegeUser, new List<Guid>(new Guid[] 
			{
				new Guid("{1614241f-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{1614241c-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422c1-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422c8-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{00010000-0000-0000-0000-000000000000}"),
				new Guid("{161422eb-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422ed-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{1614244c-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422f5-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422cf-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422cd-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422ce-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422d0-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{13b81b92-2a01-4c0f-82df-3b894147741d}")
			}));

            // Системные события
            Guid system = new Guid("{161422c9-080f-11d3-9321-0000f8752c9e}");
            winSecCategories.Add(system);
            winSecCategoryNames.Add("System Events");

            winSecCategoriesList.Add(system, new List<Guid>(new Guid[] 
			{
				new Guid("{161422cc-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422d2-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422d4-080f-11d3-9321-0000f8752c9e}")
			}));

            Guid accLogon = new Guid("{161422cb-080f-11d3-9321-0000f8752c9e}");
            winSecCategories.Add(accLogon);
            winSecCategoryNames.Add("Account Logon Events");

            winSecCategoriesList.Add(accLogon, new List<Guid>(new Guid[] 
			{
				new Guid("{161422d6-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422d8-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422dc-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422de-080f-11d3-9321-0000f8752c9e}")
			}));

            // Управление учетными записями
            Guid accManage = new Guid("{161422db-080f-11d3-9321-0000f8752c9e}");
            winSecCategories.Add(accManage);
            winSecCategoryNames.Add("Account Management");

            winSecCategoriesList.Add(accManage, new List<Guid> {
				new Guid( "{161422e0-080f-11d3-9321-0000f8752c9e}" ),  
				new Guid( "{161422e2-080f-11d3-9321-0000f8752c9e}" ),  
				new Guid( "{161422e4-080f-11d3-9321-0000f8752c9e}" ),  
				new Guid( "{161422e6-080f-11d3-9321-0000f8752c9e}" ),  
				new Guid( "{161422e8-080f-11d3-9321-0000f8752c9e}" ),  
				new Guid( "{161422f0-080f-11d3-9321-0000f8752c9e}" )  
			});

            // Вход/выход
            Guid logonLogoff = new Guid("{161422e9-080f-11d3-9321-0000f8752c9e}");
            winSecCategories.Add(logonLogoff);
            winSecCategoryNames.Add("Logon Events");

            winSecCategoriesList.Add(logonLogoff, new List<Guid>(new Guid[] 
			{
				new Guid("{161422f3-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422f2-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422e7-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422f4-080f-11d3-9321-0000f8752c9e}"), 
				new Guid("{161422ec-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422ef-080f-11d3-9321-0000f8752c9e}")
			}));

            // Изменение политики
            Guid policyChange = new Guid("{161422f2-080f-11d3-9321-0000f8752c9e}");
            winSecCategories.Add(policyChange);
            winSecCategoryNames.Add("Policy Change");

            winSecCategoriesList.Add(policyChange, new List<Guid>(new Guid[] 
			{
				new Guid("{161422f6-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422f9-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422fc-080f-11d3-9321-0000f8752c9e}"),
				new Guid("{161422f7-080f-11d3-9321-0000f8752c9e}")
			}));

            Guid acsDsAccess = new Guid("{0cce923b-69ae-11d9-bed3-505054503030}");
            winSecCategories.Add(acsDsAccess);
            winSecCategoryNames.Add("Directory Service Access");

            winSecCategoriesList.Add(acsDsAccess, new List<Guid>(new Guid[] 
			{
				new Guid("{13b81b81-2a01-4c0f-82df-3b894147741d}"),
				new Guid("{13b81b8e-2a01-4c0f-82df-3b894147741d}"),
				new Guid("{13b81b91-2a01-4c0f-82df-3b894147741d}"),
				new Guid("{13b81b87-2a01-4c0f-82df-3b894147741d}")
			}));

            // Заполняется общий список мини-категорий и их привязка к категориям
            foreach (Guid category in winSecCategories)
            {
                // Walking the categories in insertion order makes the flattened list the
                // concatenation of the per-category lists: 5 + 10 + 14 + 3 + 4 + 6 + 6 + 4 + 4 =
                // 56 entries. For example, the first Object Access subcategory lands at index 5.
                winSecSubcategory.AddRange(winSecCategoriesList[category]);
                // The indexer assignment, unlike Add, does not throw when a subcategory is listed
                // under two categories; the later category wins.
                foreach (Guid subcategory in winSecCategoriesList[category])
                    winSecCategorys[subcategory] = category;
            }

            // Имена мини-категорий по умолчанию совпадают с их Guid
            winSecSubcategoryNames = new List<string>();
            // Guid.ToString() gives the lowercase hyphenated form without braces. A subcategory
            // without a resolved name can therefore be found by name only through that exact form.
            foreach (Guid subcategory in winSecSubcategory)
                winSecSubcategoryNames.Add(subcategory.ToString());

            // Five subcategories get resolved names in place of their GUID text. IndexOf finds
            // each of them only because every one of these GUIDs is in the flattened list; a
            // missing GUID would give index -1, and the indexer would throw.
            winSecSubcategoryNames[winSecSubcategory.IndexOf(new Guid("{1614241c-080f-11d3-9321-0000f8752c9e}"))] = StringResolver.axq(1787406412);
            winSecSubcategoryNames[winSecSubcategory.IndexOf(new Guid("{1614244c-080f-11d3-9321-0000f8752c9e}"))] = StringResolver.axq(1787406461);
            winSecSubcategoryNames[winSecSubcategory.IndexOf(new Guid("{00010000-0000-0000-0000-000000000000}"))] = StringResolver.axq(1787410327);
            winSecSubcategoryNames[winSecSubcategory.IndexOf(new Guid("{161422e7-080f-11d3-9321-0000f8752c9e}"))] = StringResolver.axq(1787410358);
            winSecSubcategoryNames[winSecSubcategory.IndexOf(new Guid("{161422f3-080f-11d3-9321-0000f8752c9e}"))] = StringResolver.axq(1787410390);

            // Списки мини-категорий для версий ОС
            winSecSubcategory2012 = new List<Guid>(winSecSubcategory);
            // Each older list is a copy of the newer one with some subcategories removed. The 2012
            // list keeps all 56, the 2008 R2 list drops three to leave 53, and the 2008 list drops
            // one more to leave 52. The copies keep the remaining order, so later entries shift
            // down one index for each entry removed before them.
            winSecSubcategory2008R2 = new List<Guid>(winSecSubcategory2012);
            winSecSubcategory2008R2.Remove(new Guid("{1614241a-080f-11d3-9321-0000f8752c9e}"));
            winSecSubcategory2008R2.Remove(new Guid("{161422d0-080f-11d3-9321-0000f8752c9e}"));
            winSecSubcategory2008R2.Remove(new Guid("{13b81b92-2a01-4c0f-82df-3b894147741d}"));
            winSecSubcategory2008 = new List<Guid>(winSecSubcategory2008R2);
            winSecSubcategory2008.Remove(new Guid("{161422ce-080f-11d3-9321-0000f8752c9e}"));
        }


        // Получает максимальный индекс транзитной категории для операционной системы
        public int GetMaxSubcategoryIndex(AuditPolVersion apv)
        {
            // Last valid index of the per-OS list: 55 for Nt62, 52 for Nt61 and 51 for Nt60.
            // Callers loop up to and including this index.
            return GetCorrectList(apv).Count - 1;
        }

        // Получает Guid категории по порядковому номеру
        public Guid GetCategoryByIndex(int offset)
        {
            // Indexes the shared category list directly; an offset outside 0–8 throws
            // ArgumentOutOfRangeException.
            return GetCategoryList()[offset];
        }

        // Получает Guid транзитной категории для заданной ОС по порядковому номеру
        public Guid GetSubcategoryByIndex(AuditPolVersion apv, int offset)
        {
            // Removed entries shift the ones after them, so the same offset can give different
            // GUIDs for Nt60 and Nt62.
            return GetCorrectList(apv)[offset];
        }

        // Получает список категорий
        public List<Guid> GetCategoryList()
        {
            // Returns the shared static list itself, not a copy, so any change a caller makes is
            // seen by every instance and by every later lookup.
            return winSecCategories;
        }

        // Получает список транзитных категорий для заданной ОС
        private List<Guid> GetCorrectList(AuditPolVersion a)
        {
            AuditPolVersion apv = a;
            // Any AuditPolVersion other than Nt60, Nt61 or Nt62 throws here, and so does every
            // caller: GetMaxSubcategoryIndex and GetSubcategoryByIndex.
            switch (apv)
            {
                case AuditPolVersion.Nt60:
                    return winSecSubcategory2008;
                case AuditPolVersion.Nt61:
                    return winSecSubcategory2008R2;
                case AuditPolVersion.Nt62:
                    return winSecSubcategory2012;

                default:
                    throw new ArgumentOutOfRangeException(string.Format("ERROR_INVALID_AUDIT_POLICY_VERSION ({0})", a));
            }
        }

        // Имя транзитной категории по её Guid
        public string GetSubcategoryNameBySubcategory(Guid guid)
        {
            // Looks the GUID up in the full flattened list, not in a per-OS list. An unknown GUID
            // gives IndexOf -1, and the indexer then throws ArgumentOutOfRangeException.
            return winSecSubcategoryNames[winSecSubcategory.IndexOf(guid)];
        }

        // Гуид транзитной категории по имени
        public Guid GetSubcategoryBySubcategoryName(string name)
        {
            // Reverse of the name lookup. Names must match exactly, including case, and an unnamed
            // subcategory matches only its Guid.ToString() text.
            return winSecSubcategory[winSecSubcategoryNames.IndexOf(name)];
        }

        // Имя власной категории
        public string GetCategoryNameByCategory(Guid guid)
        {
            // The two category lists are index-aligned, so the GUID's position picks its name; an
            // unknown GUID throws.
            return winSecCategoryNames[winSecCategories.IndexOf(guid)];
        }

        // Гуид категории по имени
        public Guid GetCategoryByCategoryName(string name)
        {
            // The name must match exactly; an unknown name gives index -1, which throws
            // ArgumentOutOfRangeException.
            return winSecCategories[winSecCategoryNames.IndexOf(name)];
        }

        // Гуид категории по транзитной категории
        public Guid GetCategoryBySubcategory(Guid subcat)
        {
            // Uses the reverse map built in the static constructor. A GUID that is not a
            // subcategory throws KeyNotFoundException rather than returning a default.
            return winSecCategorys[subcat];
        }

        /// <summary>
        /// Unlike the other lookups, this one never throws for an unknown GUID; it only checks
        /// whether the GUID is in the category list.
        /// </summary>
        public bool IsCategory(Guid category)
        {
            return winSecCategories.Contains(category);
        }

    }
}
