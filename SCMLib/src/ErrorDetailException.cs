/*
 * Exception that carries one WmiObjectNode detail and a sequence of further nodes; both setters
 * are private, and each getter returns null until its setter runs.
 */
using System;
using System.Collections.Generic;

  /// <summary>
  /// Исключение, связанное с SCML. 
  /// </summary>
  sealed class ErrorDetailException : Exception
  {
    WmiObjectNode main_exc;
    IEnumerable<WmiObjectNode> aggregate_exc;

    public WmiObjectNode GetDetail()
    {
      return main_exc;
    }

    private void SetDetail(WmiObjectNode value)
    {
      main_exc = value;
    }

    public IEnumerable<WmiObjectNode> GetDetails()
    {
      return aggregate_exc;
    }

    private void SetDetails(IEnumerable<WmiObjectNode> value)
    {
      aggregate_exc = value;
    }

  }
