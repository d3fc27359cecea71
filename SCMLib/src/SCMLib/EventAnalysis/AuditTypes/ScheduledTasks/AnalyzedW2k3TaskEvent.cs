/*
 * Turns a file access event on a scheduled task file into a task change record. AnalyzeEvent sets
 * the object type, shortens the task name when the file sits in the task folder with the job
 * extension, and classifies the access mask. ConvertToChange then copies those results, the user
 * and the time into one change element without details. ObjectPath and ConvertToChange read
 * taskName, which stays null until AnalyzeEvent sets it.
 */
using System;
using EllaVanLib.DataBase.SC;
using SCMLib.EventAnalysis.ObjectAccess;
using SCMLib.Properties;
using System.IO;

namespace SCMLib.EventAnalysis.AuditTypes.ScheduledTasks
{
    [Serializable]
    public class AnalyzedW2k3TaskEvent:AnalyzedEventBase<FileEvent>
    {
        public AnalyzedW2k3TaskEvent(FileEvent ee) : base(ee)
        {
        }

        protected string taskName = null;
        
        protected override void AnalyzeEvent()
        {
            objectTypeValue = Resources.TS;
            taskName = Funcs.UnescapeString(someEvent.ObjectName);
            // Path calls can throw on malformed names; the exception is only traced, and taskName
            // keeps the full unescaped path.
            try
            {
                DirectoryInfo parentInfo = Directory.GetParent(taskName);
                string parentName = null;
                if (parentInfo != null)
                {
                    parentName = parentInfo.Name;
                    var extension = Path.GetExtension(taskName);
                    // Example: a path ending in a folder named ParentTaskFolderName and a file
                    // Backup with JobTaskFileExtension becomes just "Backup"; the same extension
                    // in any other folder keeps the full path.
                    if (string.Equals(parentName, Resources.ParentTaskFolderName, StringComparison.OrdinalIgnoreCase)
                        && 
                        string.Equals(extension, Resources.JobTaskFileExtension, StringComparison.OrdinalIgnoreCase))
                    {
                        taskName = Path.GetFileNameWithoutExtension(taskName);
                    }
                }
            }
            catch (Exception exc)
            {
                Tracer.TraceFormatInfo("Exception at Path.GetParent('{0}'): {1} ", taskName, exc);
            }

            // Write flags are tested before delete flags, so a mask holding both is recorded as
            // Modify; a zero mask leaves ChangeTypeValue unchanged.
            if (Funcs.HasAnyOfFlags((Win32Unicode.ACCESS_MASK)someEvent.EffectiveMask, Win32Unicode.ACCESS_MASK.APPEND,
                Win32Unicode.ACCESS_MASK.WRITE, Win32Unicode.ACCESS_MASK.WRITE_EA, Win32Unicode.ACCESS_MASK.WRITE_ATTRIBUTES, 
                Win32Unicode.ACCESS_MASK.WRITE_DAC, Win32Unicode.ACCESS_MASK.WRITE_OWNER))
            {
                this.ChangeTypeValue = EllaVanLib.DataBase.ChangeType.Modify;
            }
            else if (Funcs.HasAnyOfFlags((Win32Unicode.ACCESS_MASK)someEvent.EffectiveMask, Win32Unicode.ACCESS_MASK.DELETE, Win32Unicode.ACCESS_MASK.DELETE_CHILD))
            {
                this.ChangeTypeValue = EllaVanLib.DataBase.ChangeType.Remove;
            }
            else if (someEvent.EffectiveMask != 0)
            {
                ChangeTypeValue = EllaVanLib.DataBase.ChangeType.Open;
            }
        }
        public override string ObjectPath
        {
            get
            {
                // Yields paths such as "<ObjectTypeValue>://Backup"; a null taskName formats as an
                // empty name.
                return string.Format("{0}://{1}", ObjectTypeValue, this.taskName);
            }
        }
        public SCChangeElem ConvertToChange()
        {
            EllaVanLib.DataBase.SC.SCChangeElem changeElem = new EllaVanLib.DataBase.SC.SCChangeElem();
            string objWhoChanged = Funcs.UnescapeString(someEvent.Domain + SCMLib.Properties.Resources.DomainUserDelimiter + someEvent.User);
            changeElem.hWhoChanged[objWhoChanged] = someEvent.Time;
            changeElem.strObjectPath = ObjectPath;
            changeElem.ctChangeType = ChangeTypeValue;
            changeElem.strObjectType = ObjectTypeValue;

            changeElem.when = someEvent.Time;

            return changeElem;
        }
    }
}
