using System;
using EllaVanLib.DataBase.FS;

namespace SCMLib.EventAnalysis.ObjectAccess
{
    /// <summary>
    /// An object-access event (open, access, close of a file or registry key) as the
    /// object-access filters pair them: events of one handle belong together.
    /// </summary>
    public interface IOaEvent
    {
        int EventId { get; set; }
        EventType EtValue { get; set; }
        DateTime Time { get; set; }
        string User { get; set; }
        string Domain { get; set; }
        string ObjectName { get; set; }
        string ObjectType { get; set; }
        long HandleId { get; set; }
        int RequestedMask { get; set; }
        int UsedMask { get; set; }

        /// <summary>When the handle was closed; DateTime.MaxValue while it is open.</summary>
        DateTime Closed { get; set; }
    }
}
