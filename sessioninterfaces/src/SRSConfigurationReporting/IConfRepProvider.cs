/*
 * Describes the data model and workflow for storing configuration snapshots in a database. A
 * session carries a date. A property value ties a session, object type, object GUID and property
 * to one string value, and a change wraps one such value with a ChangeType. The workflow lists,
 * adds and deletes sessions. It also saves a snapshot's values or a list of changes, and reads
 * back the values stored for one object GUID in one session.
 */
using System;
using System.Collections.Generic;
using EllaVanLib.DataBase;

namespace sessioninterfaces.SRSConfigurationReporting
{
    #region lookup interfaces

    public interface IConfRepObjectType
    {
        string ObjectTypeName { get; set; }
    }

    public interface IConfRepObjectProperty
    {
        string ObjectPropertyName { get; set; }
    }
    #endregion lookup

    /// <summary>
    /// IConfRepSession
    /// </summary>
    public interface IConfRepSession
    {
        DateTime SessionDate { get; set; }
    }
    /// <summary>
    /// IConfRepObject
    /// </summary>
    public interface IConfRepObject
    {
        IConfRepSession Session { get; set; }
        string ObjectType { get; set; }
        string ObjectName { get; set; }
        string ObjectGUID { get; set; }
        string ObjectPath { get; set; }
    };

    public interface IConfRepChanges
    {
        ChangeType ObjectChangeType { get; set; }
        IConfRepPropertyValue Value { get; set; }
    };

    /// <summary>
    /// IConfRepPropertyValue
    /// </summary>
    public interface IConfRepPropertyValue
    {
        IConfRepSession Session { get; set; }
        IConfRepObjectType ObjectType { get; set; }
        string ObjectGUID { get; set; }
        IConfRepObjectProperty ObjectProperty { get; set; }
        string Value { get; set; }
    };

	/// <summary>
	/// IConfRepGeneralWorkflow
	/// </summary>
    public interface IConfRepGeneralWorkflow
    {
        List<IConfRepSession> GetAvailableSessions();
        void SaveSnapshotToDB(IConfRepSession Session, List<IConfRepPropertyValue> ObjectsList);
        void SaveChangesToDB(List<IConfRepChanges> ChangedObjectsList);
        void DeleteSession(IConfRepSession Session);
        void AddSession(IConfRepSession Session);
        /// <summary>
        /// Looks up values by GUID within a single session, so the same object in two sessions
        /// gives two separate lists.
        /// </summary>
        List<IConfRepPropertyValue> GetObjectInfo(IConfRepSession Session, string ObjectGUID);
    };
}
