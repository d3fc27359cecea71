/*
 * Defines a session's lifecycle state and the members every session shares: a generation time and
 * a status that can both be set, and a provider kind.
 */
using System;

namespace sessioninterfaces.Sessions
{
    /// <summary>
    /// Session state
    /// </summary>
    public enum SessionState
    {
        /// <summary>
        /// on load
        /// </summary>
        Loaded = 0,

        /// <summary>
        /// on changed
        /// </summary>
        Changed = 1,

        /// <summary>
        /// on remove
        /// </summary>
        Removed = 2,

        /// <summary>
        /// on add
        /// </summary>
        Added = 3,
    }

    /// <summary>
    /// Session inteface contains common session parameters definition
    /// </summary>
    public interface ISession
    {
		DateTime DateTimeGenerated { get; set; }

		SessionStatus Status { get; set; }

		/// <summary>
		/// Get-only through this interface, unlike the other two members.
		/// </summary>
		eSessionProvider Provider { get; }
	}
}
