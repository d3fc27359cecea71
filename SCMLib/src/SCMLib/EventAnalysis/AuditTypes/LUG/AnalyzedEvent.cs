/*
 * Maps account-management events to changes of local users and groups. A legacy id (6xx) and its
 * newer counterpart (47xx) share a case. AnalyzeEvent chooses the object type (Resources.U for
 * users, Resources.GUP for groups), a path built by FormatGroupPath, the change type and, where
 * relevant, a detail. BuildLugChanges then packs these into SCChangeElem values: four for a rename
 * event and one for any other event. BuildLugChanges rewrites objectTypeValue and objectPath as it
 * builds the rename entries, so what ObjectPath returns depends on whether it has run.
 */
using System;
using System.Collections.Generic;
using EllaVanLib.DataBase.SC;
using SCMLib.DataCollecting;
using SCMLib.EventAnalysis.ObjectAccess;
using SCMLib.Properties;

namespace SCMLib.EventAnalysis.AuditTypes.LUG
{
    [Serializable]
    internal sealed class AnalyzedEvent : AnalyzedEventBase<AccountEventParserBase>
    {
        public AnalyzedEvent(AccountEventParserBase ee) : base(ee)
        {
        }

        /// <summary>
        /// Set only by AnalyzeEvent and BuildLugChanges; it stays null for the ids that only break.
        /// </summary>
        private string objectPath;
        protected override void AnalyzeEvent()
        {
            switch (someEvent.EventId)
            {
                // These ids set nothing here, so for them ObjectPath returns null and the type and
                // change type keep whatever values they already had.
                case 625:
                case 626:
                case 629:
                case 631:
                case 632:
                case 633:
                case 634:
                case 640:
                case 641:
                case 685:
                case 4721:
                case 4722:
                case 4725:
                case 4727:
                case 4728:
                case 4729:
                case 4730:
                case 4736:
                case 4737:
                case 4781:
                    break;
                // Group created: the group path is built from the target name, with Create.
                case 4731:
                case 635:
                    {
                        objectTypeValue = Resources.GUP;
                        objectPath = FormatGroupPath(Resources.TargetMemberAdd, someEvent.GetTargetName());
                        this.changeTypeValue = EllaVanLib.DataBase.ChangeType.Create;
                    }
                    break;
                // Group changed: same group path, with Modify.
                case 639:
                case 4735:
                    {
                        objectTypeValue = Resources.GUP;
                        objectPath = FormatGroupPath(Resources.TargetMemberAdd, someEvent.GetTargetName());
                        this.changeTypeValue = EllaVanLib.DataBase.ChangeType.Modify;
                    }
                    break;
                // Group deleted: same group path, with Remove.
                case 638:
                case 4734:
                    {
                        objectTypeValue = Resources.GUP;
                        objectPath = FormatGroupPath(Resources.TargetMemberAdd, someEvent.GetTargetName());
                        this.changeTypeValue = EllaVanLib.DataBase.ChangeType.Remove;
                    }
                    break;
                // User created: the path uses Resources.UserHeader with the target name.
                case 624:
                case 4720:
                    {
                        objectTypeValue = Resources.U;
                        objectPath = FormatGroupPath(Resources.UserHeader, someEvent.GetTargetName());
                        this.changeTypeValue = EllaVanLib.DataBase.ChangeType.Create;
                    }
                    break;
                // User changed, with Modify.
                case 642:
                case 4738:
                    {
                        objectTypeValue = Resources.U;
                        objectPath = FormatGroupPath(Resources.UserHeader, someEvent.GetTargetName());
                        this.changeTypeValue = EllaVanLib.DataBase.ChangeType.Modify;
                    }
                    break;
                // User deleted, with Remove.
                case 630:
                case 4726:
                    {
                        objectTypeValue = Resources.U;
                        objectPath = FormatGroupPath(Resources.UserHeader, someEvent.GetTargetName());
                        this.changeTypeValue = EllaVanLib.DataBase.ChangeType.Remove;
                    }
                    break;
                // Member added to a group: a Member detail with no old value and the member's name
                // as the new value.
                case 636:
                case 4732:
                    {
                        objectTypeValue = Resources.GUP;
                        objectPath = FormatGroupPath(Resources.TargetMemberAdd, someEvent.GetTargetName());
                        this.changeTypeValue = EllaVanLib.DataBase.ChangeType.Modify;
                        EllaVanLib.DataBase.SC.SCChangeDetails details = new EllaVanLib.DataBase.SC.SCChangeDetails();
                        details.strPropName =  Resources.Member;
                        details.strOldVal = null;
                        details.strNewVal = someEvent.GetMemberName();
                        details.when = someEvent.Time;
                        AddDetails(details);
                    }
                    break;
                // Member removed: the member's name moves to the old value and the new value is
                // null.
                case 637:
                case 4733:
                    {
                        objectTypeValue = Resources.GUP;
                        objectPath = FormatGroupPath(Resources.TargetMemberAdd, someEvent.GetTargetName());
                        this.changeTypeValue = EllaVanLib.DataBase.ChangeType.Modify;
                        EllaVanLib.DataBase.SC.SCChangeDetails details = new EllaVanLib.DataBase.SC.SCChangeDetails();
                        details.strPropName =  Resources.Member;
                        details.strOldVal = someEvent.GetMemberName();
                        details.strNewVal = null;
                        details.when = someEvent.Time;
                        AddDetails(details);
                    }
                    break;
                // Password change: the UserPassword detail carries only the time, with no old or
                // new value.
                case 627:
                case 4723:
                    {
                        objectTypeValue = Resources.U;
                        objectPath = FormatGroupPath(Resources.UserHeader, someEvent.GetTargetName());
                        changeTypeValue = EllaVanLib.DataBase.ChangeType.Modify;
                        EllaVanLib.DataBase.SC.SCChangeDetails details = new EllaVanLib.DataBase.SC.SCChangeDetails();
                        details.strPropName =  Resources.UserPassword;
                        details.when = someEvent.Time;
                        DetailsList.Add(details);
                    }
                    break;
                // Password reset: recorded the same way as a change, as a UserPassword detail with
                // only a time.
                case 628:
                case 4724:
                    {
                        objectTypeValue = Resources.U;
                        objectPath = FormatGroupPath(Resources.UserHeader, someEvent.GetTargetName());
                        changeTypeValue = EllaVanLib.DataBase.ChangeType.Modify;
                        EllaVanLib.DataBase.SC.SCChangeDetails details = new EllaVanLib.DataBase.SC.SCChangeDetails();
                        details.strPropName =  Resources.UserPassword;
                        details.when = someEvent.Time;
                        DetailsList.Add(details);
                    }
                    break;
            }
        }
        public override string ObjectPath
        {
            get
            {
                return objectPath;
            }

        }

        /// <summary>
        /// Fills Resources.ResourceDomainFormat with the header text and, as its second argument,
        /// the account or group name passed in.
        /// </summary>
        string FormatGroupPath(string resourceType, string domain)
        {
            return string.Format(Resources.ResourceDomainFormat, resourceType, domain);
        }

        public List<EllaVanLib.DataBase.SC.SCChangeElem> BuildLugChanges()
        {
            List<SCChangeElem> list = new List<SCChangeElem>();
            EllaVanLib.DataBase.SC.SCChangeElem changeElem = new EllaVanLib.DataBase.SC.SCChangeElem();
            // The who-changed key is "Domain", then the delimiter, then "User", unescaped.
            string objWhoChanged = Funcs.UnescapeString(someEvent.Domain + SCMLib.Properties.Resources.DomainUserDelimiter + someEvent.User);
            // For a password change the target account is credited instead of the event's user.
            if (someEvent.EventId == 627 || someEvent.EventId == 4723)//password change
            {
                objWhoChanged = Funcs.UnescapeString(someEvent.GetTargetDomain() + SCMLib.Properties.Resources.DomainUserDelimiter + someEvent.GetTargetName());
            }
            changeElem.hWhoChanged[objWhoChanged] = someEvent.Time;
            changeElem.strObjectPath = Funcs.UnescapeString(ObjectPath);
            changeElem.ctChangeType = ChangeTypeValue;
            changeElem.strObjectType = ObjectTypeValue;

            changeElem.when = someEvent.Time;
            changeElem.arrDetails.AddRange(DetailsList);
            // Rename: the list holds four elements in this order: old name as user, old name as
            // group, new name as user, new name as group. The old-name elements carry Create and
            // the new-name elements carry Remove. Each element is a DeepCopy, so the details are
            // carried over to all four.
            if (someEvent.EventId == 4781 || someEvent.EventId == 685)//name change
            {
                SCChangeElem changeElemForOld = Funcs.DeepCopy(changeElem);
                changeElemForOld.ctChangeType = EllaVanLib.DataBase.ChangeType.Create;
                // After DeepCopy, this assignment makes the copy share changeElem's who-changed
                // table rather than hold its own.
                changeElemForOld.hWhoChanged = changeElem.hWhoChanged;
                changeElemForOld.when = changeElem.when;
                objectTypeValue = Resources.U;
                // Overwrites the fields that ObjectTypeValue and ObjectPath read, so the next two
                // lines pick up the user path for the old name.
                objectPath = FormatGroupPath(Resources.UserHeader, someEvent.GetTargetName());
                changeElemForOld.strObjectType = ObjectTypeValue;
                changeElemForOld.strObjectPath = Funcs.UnescapeString( ObjectPath);
                list.Add(changeElemForOld);

                // A fresh copy keeps the element already added unchanged while its type and path
                // are switched to the group form.
                changeElemForOld = Funcs.DeepCopy(changeElemForOld);
                objectTypeValue = Resources.GUP;
                objectPath = FormatGroupPath(Resources.TargetMemberAdd, someEvent.GetTargetName());
                changeElemForOld.strObjectType = ObjectTypeValue;
                changeElemForOld.strObjectPath = Funcs.UnescapeString(ObjectPath);
                list.Add(changeElemForOld);

                SCChangeElem changeElemForNew = Funcs.DeepCopy(changeElem);
                changeElemForNew.ctChangeType = EllaVanLib.DataBase.ChangeType.Remove;
                changeElemForNew.hWhoChanged = changeElem.hWhoChanged;
                changeElemForNew.when = changeElem.when;
                objectTypeValue = Resources.U;
                objectPath = FormatGroupPath(Resources.UserHeader, someEvent.GetNewTargetName());
                changeElemForNew.strObjectType = ObjectTypeValue;
                changeElemForNew.strObjectPath = Funcs.UnescapeString(ObjectPath);
                list.Add(changeElemForNew);

                changeElemForNew = Funcs.DeepCopy(changeElemForNew);
                objectTypeValue = Resources.GUP;
                // After this line, ObjectPath returns the group path for the new name until the
                // fields are set again.
                objectPath = FormatGroupPath(Resources.TargetMemberAdd, someEvent.GetNewTargetName());
                changeElemForNew.strObjectType = ObjectTypeValue;
                changeElemForNew.strObjectPath = Funcs.UnescapeString(ObjectPath);
                list.Add(changeElemForNew);
            }
            else
            {
                // Every other event gives exactly one element.
                list.Add(changeElem);
            }
            return list;
        }
    }
}
