/*
 * One filter criterion: a member name, the value to compare it with and the comparison.
 */
using System;

namespace sessioninterfaces.Filter
{
    public class Expression
    {
        public Expression(string property, IComparable value, FilterClause clause)
        {
            Property = property;
            Value = value;
            Clause = clause;
        }

        public string Property { get; private set; }
        public IComparable Value { get; private set; }
        public FilterClause Clause { get; private set; }
    }
}
