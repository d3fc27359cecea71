/*
 * Filters sessions by their members through ReflectiveFilter, e.g. Status equals ssSuccess.
 */
using System;
using sessioninterfaces.Filter;
using sessioninterfaces.Sessions;

namespace sessioninterfaces.Session
{
    /// <summary>
    /// Holds one ReflectiveFilter, typed to the session type and SessionCollection, for its whole
    /// lifetime and passes AddFilter and Filter to it unchanged, so each Filter call uses the same
    /// filter object that earlier AddFilter calls set up.
    /// </summary>
    public class SessionFilter<TClass> where TClass : ISession
    {
        private readonly ReflectiveFilter<TClass, SessionCollection<TClass>> _filter = new ReflectiveFilter<TClass, SessionCollection<TClass>>();

        public void AddFilter(string property, IComparable value, FilterClause clause, FilterOperand operand)
        {
            _filter.AddFilter(property, value, clause, operand);
        }

        public SessionCollection<TClass> Filter(SessionCollection<TClass> sessions)
        {
            return _filter.Filter(sessions);
        }
    }
}
