using System;
using System.Management;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// A WMI object whose class name can be given another value for the records made of it.
    /// </summary>
    public class EditableManagementObject : ManagementObject
    {
        private string className;

        public EditableManagementObject(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
            : base(scope, path, options)
        {
        }

        public string ClassName
        {
            get { return className ?? ClassPath.ClassName; }
            set { className = value; }
        }
    }
}
