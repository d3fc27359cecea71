/*
 * Flags a computer's roles. The values are powers of two so roles combine; for example,
 * DomainControllers | MemberServers is 3.
 */
using System;
using System.Xml.Serialization;

namespace sessioninterfaces.ComputerCollectionTypes
{
    /// <summary>
    /// This types identifies computer type.
    /// A Computer can be a member of one, two or all three of these type.
    /// </summary>
    [Serializable]
    [Flags]
    public enum ComputerType
    {
        None = 0,
        DomainControllers = 1,
        MemberServers = 2,
        Workstations = 4
    }
}
