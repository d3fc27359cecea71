/*
 * The filter criteria in the order they were added, each with the operand that joins it.
 */
using System.Collections;
using System.Collections.Generic;

namespace sessioninterfaces.Filter
{
    public class Expressions : IEnumerable<KeyValuePair<Expression, FilterOperand>>
    {
        private readonly List<KeyValuePair<Expression, FilterOperand>> _items = new List<KeyValuePair<Expression, FilterOperand>>();

        public void Add(Expression expression, FilterOperand operand)
        {
            _items.Add(new KeyValuePair<Expression, FilterOperand>(expression, operand));
        }

        /// <summary>
        /// Adds a criterion joined with And.
        /// </summary>
        public void Add(Expression expression)
        {
            Add(expression, FilterOperand.And);
        }

        public int Count()
        {
            return _items.Count;
        }

        public IEnumerator<KeyValuePair<Expression, FilterOperand>> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
