/*
 * Builds an audit-set XML file from a plain-text list of object masks. CreateMap reads
 * ComputerMasks.txt from the working directory in groups separated by blank lines and turns each
 * line into an ObjectMask with one property entry. It wraps each group in a RegistryGeneral
 * category, appends those categories to the audit set deserialized from AuditSet.GetAuditString,
 * and writes the result to Setup/1.txt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EllaVanLib.DataBase.FS;
using SCMLib.TaskInfo.Version2;

namespace SCMLib.EventAnalysis
{
    [Serializable]
    public class ObjectMask
    {
        [Serializable]
        public class PropertyEntry
        {
            public string propName;
            public string propValue;
        }
        
        public string objectName;
        public List<PropertyEntry> propertyList = new List<PropertyEntry>();
        public ObjectMask()
        {
        }

        public static void CreateMap()
        {
            StreamReader sr = new StreamReader(new FileStream("ComputerMasks.txt", FileMode.Open));

            List<AuditSet.Category> list = new List<AuditSet.Category>();
            AuditSet set = new AuditSet();
            set.Categories = list;

            while (!sr.EndOfStream)
            {
                List<ObjectMask> maskList = new List<ObjectMask>();

                // Reads one group; a blank line or the end of the file ends it. Two blank lines in
                // a row yield a category with no masks.
                while (true)
                {
                    string readLine = sr.ReadLine();
                    string[] words;

                    ObjectMask currentObjectMask;

                    if (readLine == null || readLine.Trim() == string.Empty)
                        break;

                    // A line such as "KEY:0x1" gives objectName "KEY" and propValue "0x1". Text
                    // after a second colon is dropped, and a line without a colon throws
                    // IndexOutOfRangeException at words[1].
                    words = readLine.Split(':');
                    currentObjectMask = new ObjectMask();
                    currentObjectMask.objectName = words[0];
                    currentObjectMask.propertyList = new List<PropertyEntry>();

                    PropertyEntry currentPropEntry = new PropertyEntry();
                    currentPropEntry.propName = "neverused";
                    currentPropEntry.propValue = words[1].Trim();
                    currentObjectMask.propertyList.Add(currentPropEntry);
                    maskList.Add(currentObjectMask);
                }

                AuditSet.Category cat = new AuditSet.Category();
                cat.flags = ReportFlags.RegistryGeneral;
                cat.masks = maskList;

                list.Add(cat);
            }

            sr.Close();

            AuditSet aSet = Funcs.XmlDeserialize<AuditSet>(AuditSet.GetAuditString());
            aSet.Categories.AddRange(set.Categories);
            System.IO.File.WriteAllText("Setup/1.txt", Funcs.XmlSerialize(aSet));
        }
    }
}
