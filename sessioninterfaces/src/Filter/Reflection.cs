/*
 * Tests an item's public property or field, named by a criterion, against the criterion's value.
 * A missing member or a null member value raises NullReferenceException, which ReflectiveFilter
 * reports as an invalid criterion.
 */
using System;
using System.Reflection;

namespace sessioninterfaces.Filter
{
    public static class Reflection<TClass>
    {
        public static bool IsAttributeSatisfying(TClass item, Expression expression)
        {
            object value;
            PropertyInfo property = typeof(TClass).GetProperty(expression.Property, BindingFlags.Public | BindingFlags.Instance);
            if (property != null)
                value = property.GetValue(item, null);
            else
            {
                FieldInfo field = typeof(TClass).GetField(expression.Property, BindingFlags.Public | BindingFlags.Instance);
                if (field == null)
                    throw new NullReferenceException("Member " + expression.Property + " not found.");
                value = field.GetValue(item);
            }
            IComparable comparable = value as IComparable;
            if (comparable == null)
                throw new NullReferenceException("Member " + expression.Property + " has no comparable value.");

            int result = comparable.CompareTo(expression.Value);
            switch (expression.Clause)
            {
                case FilterClause.Equals:
                    return result == 0;
                case FilterClause.IsNotEqualTo:
                    return result != 0;
                case FilterClause.Less:
                    return result < 0;
                case FilterClause.Greater:
                    return result > 0;
            }
            return false;
        }
    }
}
