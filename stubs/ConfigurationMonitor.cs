/*
 * Stand-in for the outside console's plug-in contract (SCCR.ConfigurationMonitor): the interface a
 * configuration-monitor plug-in implements and the server and settings objects the console hands it.
 * Only the members the plug-ins call are here.
 */
using System;
using System.Collections.Generic;
using EllaVanLib.DataBase.SC;

namespace SCCR.ConfigurationMonitor
{
    /// <summary>
    /// A server the console asks a plug-in to look at.
    /// </summary>
    public class TaskServer
    {
        public string Name;

        public TaskServer(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// One of the console's settings for a plug-in (the plug-ins here read none of them).
    /// </summary>
    public class ConfigurationSettings
    {
    }

    /// <summary>
    /// What the console calls on a configuration-monitor plug-in.
    /// </summary>
    public interface IConfigurationMonitor
    {
        void CollectInformation(List<TaskServer> Servers, List<ConfigurationSettings> settings, string BasePath);

        SCChanges CollectInformation(TaskServer Server, List<ConfigurationSettings> settings, string BasePath, DateTime ScanTime, DateTime CompareTime);

        SCChanges CollectInformation(TaskServer Server, List<ConfigurationSettings> settings, string BasePath);

        void SaveToDB(SCChanges Changes, DateTime ScanTime, string Prefix, string WriteSqlServer);

        List<ConfigurationSettings> ShowSettingsDialog(List<ConfigurationSettings> settings);

        List<ConfigurationSettings> ShowSettingsDialog();
    }
}
