/*
 * Produces snapshot records for a server's local users, local groups and group memberships.
 * GetData is a lazy iterator: it first buffers user accounts, then yields each group's membership
 * records followed by the group record, and finally yields the buffered users. A class matched by
 * the omit store is replaced by a single failed folder record. Enumeration errors go to the error
 * handler, and a trace is written when the handler returns true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Principal;
using EllaVanLib.DataBase.FS;

using SCMLib.DataCollecting;
using static SCMLib.DataCollecting.WMISnapShot;
using SCMLib.Properties;
using SCMLib.ServerAnalysis;

internal sealed class LocalAccountProvider : ServerInfoProvider
{
	private IIdentityTranslator identityTranslator;

	public LocalAccountProvider(ServerData serverData, ErrorHandler errorHandler, IOmitStore objOmitStore, SnapshotOptions snapshotOptions)
		: base(serverData, errorHandler, objOmitStore)
	{
		this.identityTranslator = snapshotOptions.IdentityTranslator;
	}

	public override void Init()
	{
	}

	public override string ToString()
	{
		return "@local accounts and groups@";
	}

	public override IEnumerable<RecordBuilder> GetData()
	{
		if (serverData.AccountDomainSid == serverData.PrimaryDomainSid)
			yield break;

		// Keyed by SID, so a SID that is seen twice keeps the last account. Users are yielded only
		// after all groups have been yielded.
		Dictionary<SecurityIdentifier, Win32_UserAccount> localAccounts = new Dictionary<SecurityIdentifier, Win32_UserAccount>();

		if (!IsObjMatchToOmit(Win32_UserAccount.Class))
		{
			try
			{
				foreach (Win32_UserAccount account in Win32_UserAccount.EnumLocalUsers(serverData, errorHandler))
				{
					localAccounts[account.SID] = account;
				}
			}
			catch (Exception ex)
			{
				string msg = string.Format(Resources.LocalUsersProvdierError, Environment.NewLine, ex.ToString(), serverData.ServerName);
				if (errorHandler(msg, GetVaildErrorCodeFromException(ex), new RecordBuilder(serverData.ServerName, ObjectType.szFOLDER_OBJ_TYPE, Win32_UserAccount.Class), ToString()))
				{
					Trace.TraceError(msg);
				}
			}
		}				
		else
		{
			var result = new RecordBuilder(serverData.ServerName, ObjectType.szFOLDER_OBJ_TYPE, Win32_UserAccount.Class);
			result.IsFailed = true;
			
			yield return result;
		}

		// Enumerate all groups on the local server
		if (!IsObjMatchToOmit(Win32_Group.Class))
		{
			foreach (Win32_Group @group in Win32_Group.EnumLocalGroups(serverData, ProcessUserException))
			{
				RecordBuilder model = @group;

				bool failed = IsObjMatchToOmit(model);
				model.IsFailed = failed;

				if (!failed)
				{
					if (!IsObjMatchToOmit(Win32_GroupUser.Class))
					{
						// The enumerator is driven by hand because MoveNext has to sit in a
						// try/catch, and C# does not allow yield return inside a try block that
						// has a catch.
						IEnumerator<Win32_Account> membersEnumerator = @group.GetMembers(ProcessGroupMembersException, identityTranslator).GetEnumerator();

						while (membersEnumerator != null)
						{
							bool hasMember;
							try
							{
								hasMember = membersEnumerator.MoveNext();
							}
							catch (Exception ex)
							{
								string msg = string.Format(Resources.EnumerateGroupMembersProviderError, Environment.NewLine, ex.ToString(), @group.Caption);
								if (errorHandler(string.Format(Resources.LocalGroupsProvdierError, ex.Message, @group.Caption), GetVaildErrorCodeFromException(ex), new RecordBuilder(serverData.ServerName, ObjectType.szFOLDER_OBJ_TYPE, Win32_UserAccount.Class), ToString()))
								{
									Trace.TraceError(msg);
								}
								// After a failed MoveNext the loop calls MoveNext again on the
								// same enumerator. It ends through the break below once MoveNext
								// returns false.
								continue;
							}

							if (!hasMember)
								break;

							RecordBuilder member = new Win32_GroupUser(@group, membersEnumerator.Current, serverData.ServerName);
							member.IsFailed = IsObjMatchToOmit(member);

							yield return member;
						}
					}
					else
					{
						var result = new RecordBuilder(serverData.ServerName, ObjectType.szFOLDER_OBJ_TYPE, Win32_GroupUser.Class);
						result.IsFailed = true;

						yield return result;
					}
				}

				// The group record comes after its membership records. It is yielded even when it
				// matched the omit store, flagged as failed.
				yield return model;
			}
		}
		else
		{
			var result = new RecordBuilder(serverData.ServerName, ObjectType.szFOLDER_OBJ_TYPE, Win32_Group.Class);
			result.IsFailed = true;

			yield return result;
		}

		foreach (Win32_UserAccount account in localAccounts.Values)
		{
			// Accounts not marked LocalAccount are buffered but never yielded.
			if (account.LocalAccount)
			{
				RecordBuilder model = account;
				model.IsFailed = IsObjMatchToOmit(model);
				yield return model;
			}
		}
	}

	public override string[] WMIClassList
	{
		get
		{
			return new string[] { Win32_UserAccount.Class, Win32_GroupUser.Class, Win32_Group.Class };
		}
	}

	/// <summary>
	/// Handles errors from group enumeration. Like ProcessGroupMembersException, it reports against
	/// a Win32_Group folder record and returns the handler's answer.
	/// </summary>
	bool ProcessUserException(string strErrorDescription, int iErrorCode)
	{
		return errorHandler(strErrorDescription, iErrorCode, new RecordBuilder(serverData.ServerName, ObjectType.szFOLDER_OBJ_TYPE, Win32_Group.Class), ToString());
	}

	bool ProcessGroupMembersException(string strErrorDescription, int iErrorCode)
	{
		return errorHandler(strErrorDescription, iErrorCode, new RecordBuilder(serverData.ServerName, ObjectType.szFOLDER_OBJ_TYPE, Win32_Group.Class), ToString());
	}
}
