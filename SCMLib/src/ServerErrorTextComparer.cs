/*
 * Compares Error objects by Text, ignoring case by ordinal rules; a null Error equals nothing, not
 * even another null.
 */
using SCMLib.ServerSessions;
using System;
using System.Collections.Generic;

  sealed  class ServerErrorTextComparer : IEqualityComparer<Error>
  {
    public bool Equals(Error x, Error y)
    {
      if (x == null || y == null)
        return false;
      else
        return StringComparer.OrdinalIgnoreCase.Equals(x.Text, y.Text);
    }

    public int GetHashCode(Error obj)
    {
      return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Text);
    }
  }
