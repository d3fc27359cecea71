/*
 * Restricts a profile entry to the Windows-computer platform and to name, file-path or Active
 * Directory sources. It expands the source into serverList on first use and reuses that list on
 * later calls.
 */
using System;
using System.Collections.Generic;
using sessioninterfaces;
using sessioninterfaces.ComputerCollectionTypes;

namespace SCMLib.TaskInfo.Version2
{
    /// <summary>
    /// A profile entry for Windows computers: one computer name, a text file of names, or the
    /// computers of an Active Directory domain or site.
    /// </summary>
    [Serializable]
    public class WindowsEntry : BaseEntry
    {
        public WindowsEntry()
        {
        }

        public WindowsEntry(DiscoverySharedObject dso)
            : base(dso)
        {
        }

        protected override List<Platform> ValidPlatforms
        {
            // Builds a new one-item list on every read, so a caller that changes the list does not
            // change the entry.
            get { return new List<Platform>(new Platform[] { GetPredefinedPlatfomById(PredefinedPlatform.WindowsComputer) }); }
        }

        protected override bool IsValidSource(SharedObjectSource sos)
        {
            return sos is NameSource || sos is FilePathSource || sos is ADSource;
        }

        protected override void InitList()
        {
            // The list is built only once; while isListInit is set, later calls return straight
            // away.
            if (isListInit)
                return;
            SharedObjectSource source = ObjectSource;
            // A source that is neither a name nor a file path is read as ADSource, the only other
            // kind IsValidSource accepts.
            if (source is NameSource)
                serverList = new List<string>(new string[] { ((NameSource)source).Name });
            else if (source is FilePathSource)
                serverList = ((FilePathSource)source).GetItems(true, false);
            else
                serverList = ((ADSource)source).GetComputers();
            isListInit = true;
        }
    }
}
