/*
 * Orders errors by server name ignoring case, then by severity with higher enum values first, then
 * by time from earliest to latest.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.ServerSessions
{
    public class ErrorComparer : IComparer<Error>
    {
        public int Compare(Error err1, Error err2)
        {
            int ret = StringComparer.OrdinalIgnoreCase.Compare(err1.ServerName, err2.ServerName);

            if (ret == 0)
            {
                ret = ((Enum)err1.Severity).CompareTo(err2.Severity) * -1;

                if (ret == 0)
                {
                    ret = err1.Time.CompareTo(err2.Time);
                }
            }
            
            return ret;
        }
    }
}
