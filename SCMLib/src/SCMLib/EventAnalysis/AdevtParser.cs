/*
 * Turns the permission text found in audit events into numeric access masks, with one parser for
 * file access and one for registry access. It also splits a line delimited by '#' and '~' into
 * key/value pairs. Both mask parsers split on " , ", trim each part and OR together the flag of
 * every label they recognize. Order and repeats therefore do not matter, and unknown labels add
 * nothing.
 */
using System;
using EllaVanLib.Data;
using EllaVanLib.Data.CrossBarViewColumns;
using EllaVanLib.Data.SnapshotBasedViews;
using EllaVanLib.DataBase.AD;
using EllaVanLib.DataBase.AD.GP;
using EllaVanLib.DataBase.Common;
using EllaVanLib.DataBase.SCPreAudit;
using SCMLib.AuditConfigurator;
using SCMLib.DataCollecting;
using SCMLib.EventCollecting;

namespace SCMLib.EventAnalysis {
    public class AdevtParser {
        /// <summary>
        /// Example: "Delete , Synchronize" gives DELETE | SYNCHRONIZE; an empty string, or one with
        /// no known labels, gives 0.
        /// </summary>
        public int ParseFileAccess(string accessMaskString) {
            // Starts at 0 and only gains bits, so the result is the union of all recognized
            // rights.
            int retValue = 0;

            // The separator must be exactly space, comma, space; text joined with a bare comma
            // stays one part, matches no case and contributes nothing.
            string[] strSeparators = new string[] { " , " };
            string[] strPermissions = accessMaskString.Split(strSeparators, StringSplitOptions.None);
            foreach (string strPermission in strPermissions) {
                string trimmedPermission = Funcs.TrimEmptyChars(strPermission);
                // Labels are compared with exact, case-sensitive equality, so "Read Data | List
                // folder" would not match. A label containing '|' names the file and folder
                // meanings of one right and sets a single flag.
                switch (trimmedPermission) {
                    case "Write data | Add file":
                        retValue |= (int)Win32Unicode.ACCESS_MASK.WRITE;
                        break;
                    case "Append data | Create subfolder":
                        retValue |= (int)Win32Unicode.ACCESS_MASK.APPEND;
                        break;
                    case "Write extended attributes":
                        retValue |= (int)Win32Unicode.ACCESS_MASK.WRITE_EA;
                        break;
                    case "Write attributes":
                        retValue |= (int)Win32Unicode.ACCESS_MASK.WRITE_ATTRIBUTES;
                        break;
                    case "Modify Permissions":
                        retValue |= (int)Win32Unicode.ACCESS_MASK.WRITE_DAC;
                        break;
                    case "Take ownership":
                        retValue |= (int)Win32Unicode.ACCESS_MASK.WRITE_OWNER;
                        break;
                    case "Special permissions":
                        retValue |= (int)Win32Unicode.ACCESS_MASK.ACCESS_SYSTEM_SECURITY;
                        break;
                    case "Delete":
                        retValue |= (int)Win32Unicode.ACCESS_MASK.DELETE;
                        break;
                    case "Synchronize":
                        retValue |= (int)Win32Unicode.ACCESS_MASK.SYNCHRONIZE;
                        break;
                    case "Read data | List folder":
                        retValue |= (int)Win32Unicode.ACCESS_MASK.READ;
                        break;
                    case "Read attributes":
                        retValue |= (int)Win32Unicode.ACCESS_MASK.READ_ATTRIBUTES;
                        break;
                    case "Read permissions":
                        retValue |= (int)Win32Unicode.ACCESS_MASK.READ_CONTROL;
                        break;
                    case "Read extended attributes":
                        retValue |= (int)Win32Unicode.ACCESS_MASK.READ_EA;
                        break;
                    default:
                        break;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Works like ParseFileAccess but maps registry labels to REGSAM flags. The labels differ
        /// from the file ones, for example "Read Control" here versus "Read permissions" for files,
        /// so text for one kind gives wrong or missing bits in the other parser.
        /// </summary>
        public int ParseRegistryAccess(string accessMaskString) {
            int retValue = 0;

            string[] strSeparators = new string[] { " , " };
            string[] strPermissions = accessMaskString.Split(strSeparators, StringSplitOptions.None);
            foreach (string strPermission in strPermissions) {
                // Each part is trimmed before matching, so extra spaces around a label do not stop
                // it from matching.
                string trimmedPermission = Funcs.TrimEmptyChars(strPermission);
                switch (trimmedPermission) {
                    case "Delete":
                        retValue |= (int)DataCollecting.REGSAM.DELETE;
                        break;
                    case "Read Control":
                        retValue |= (int)DataCollecting.REGSAM.READ_CONTROL;
                        break;
                    case "Modify Permissions":
                        retValue |= (int)DataCollecting.REGSAM.WRITE_DAC;
                        break;
                    case "Take ownership":
                        retValue |= (int)DataCollecting.REGSAM.WRITE_OWNER;
                        break;
                    case "Synchronize":
                        retValue |= (int)DataCollecting.REGSAM.SYNCHRONIZE;
                        break;
                    case "Special permissions":
                        retValue |= (int)DataCollecting.REGSAM.ACCESS_SYSTEM_SECURITY;
                        break;
                    case "Query value":
                        retValue |= (int)DataCollecting.REGSAM.KEY_QUERY_VALUE;
                        break;
                    case "Set value":
                        retValue |= (int)DataCollecting.REGSAM.KEY_SET_VALUE;
                        break;
                    case "Create Subkey":
                        retValue |= (int)DataCollecting.REGSAM.KEY_CREATE_SUB_KEY;
                        break;
                    case "Enumerate Subkeys":
                        retValue |= (int)DataCollecting.REGSAM.KEY_ENUMERATE_SUB_KEYS;
                        break;
                    case "Notify":
                        retValue |= (int)DataCollecting.REGSAM.KEY_NOTIFY;
                        break;
                    case "Create Link":
                        retValue |= (int)DataCollecting.REGSAM.KEY_CREATE_LINK;
                        break;
                    default:
                        break;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Splits on '#' into pairs and each pair on '~' into key and value. Parts with no '~' or
        /// with more than one are dropped, and a repeated key keeps its last value. Example:
        /// "a~1#b~2#c#a~3" gives a=3 and b=2, and "c" is ignored.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> ParseAdevt(string line) {
            System.Collections.Generic.Dictionary<string, string> resultDictionary = new System.Collections.Generic.Dictionary<string, string>();
            string[] split = line.Split('#');
            foreach (string str in split) {
                string[] split2 = str.Split('~');
                if (split2.Length == 2)
                    resultDictionary[split2[0]] = split2[1];
            }
            return resultDictionary;

        }

    }
}
