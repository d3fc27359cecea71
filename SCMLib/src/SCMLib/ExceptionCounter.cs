/*
 * Counts occurrences against a fixed limit; IsFilled is true once the count reaches the limit, so
 * a limit of 0 starts filled.
 */
using System;

namespace SCMLib
{
    public class ExceptionCounter<T> where T : Exception
    {
        T error;
        uint limit;
        uint cnt = 0;

        public ExceptionCounter(uint limit)
        {
            this.limit = limit;
        }

        uint Count()
        {
            return cnt;
        }

        public bool IsFilled
        {
            get {
                return (cnt >= limit);
            }
        }

        /// <summary>
        /// Mutates and returns the same instance rather than a copy.
        /// </summary>
        public static ExceptionCounter<T> operator ++(ExceptionCounter<T> ec)
        {
            ec.cnt++;
            return ec;
        }
    }
}
