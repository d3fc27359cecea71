/*
 * Merges parsed event log lines into changes found by comparison, copying who made each change and
 * when. ProcessEventLogs indexes the changes by path, feeds each valid log line through
 * CompareChanges, DoCompare and SaveFieldValueChanges, and then resolves SIDs in afr() details.
 * The caller's changes list is modified in place.
 */
using System.Collections.Generic;

using SCMLib;
using SCMLib.EventAnalysis.AuditTypes.LUG;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;
using SCMLib.EventAnalysis.Streams;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Version0;
using SCMLib.TaskInfo.Version2;

internal sealed class ServerChangeAnalyzer
{
	readonly string localRepository;
	readonly ServerSession session;
	readonly SidResolver sidResolver;

	/// <summary>
	/// Scratch set reused by every SaveFieldValueChanges call. It is cleared before each refill, so
	/// it holds only the current event's details.
	/// </summary>
	readonly SCMLib.EventAnalysis.Streams.HashSet<SCChangeDetails> arrDetails = new SCMLib.EventAnalysis.Streams.HashSet<SCChangeDetails>(new ChangeDetailsComparer());

	/// <summary>
	/// The path comparer puts changes for the same path into one list, and an event uses that list
	/// to find the changes it belongs to.
	/// </summary>
	readonly Dictionary<SCChangeElem, List<ExtChange>> mapChange2Event = new Dictionary<SCChangeElem, List<ExtChange>>(new SCChangeElemPathComparer());

	public ServerChangeAnalyzer(ServerSession session, string localRepository, SidResolver sidResolver)
	{
		this.session = session;
		this.localRepository = localRepository;
		this.sidResolver = sidResolver;
	}

	public void ProcessEventLogs(List<EventLogFile> logFiles, List<ExtChange> changes)
	{
		foreach (ExtChange extChange in changes)
		{
			List<ExtChange> value;
			if (!mapChange2Event.TryGetValue(extChange.Change, out value))
			{
				value = new List<ExtChange>();
				mapChange2Event[extChange.Change] = value;
			}

			value.Add(extChange);
		}

		var paths = new List<string>();

		foreach (EventLogFile logFile in logFiles)
		{
			paths.Add(Funcs.Combine(localRepository, logFile.FileName));
		}

		AdevtReader reader = new AdevtReader(paths);

		foreach (string line in reader)
		{
			AccountEventParserBase alEvent = new PrimaryEventParser();
			alEvent.SetLine(line);

			// Each line is tried first with PrimaryEventParser, then with AccountEventParser, and
			// is skipped when neither accepts it.
			if (!alEvent.isValidEvent())
			{
				alEvent = new AccountEventParser();
				alEvent.SetLine(line);
				if (!alEvent.isValidEvent())
					continue;
			}

			AnalyzedEvent analyzedEvent = new AnalyzedEvent(alEvent);
			
			List<SCChangeElem> changesFromEvent = analyzedEvent.BuildLugChanges();				
			// Events with these four IDs never merge into existing changes. When the account and
			// primary domain SIDs differ, the first change built from the event is appended as a
			// new LUG change. Appended changes are not indexed, but FillCommonInfo still processes
			// them.
			if (alEvent.EventId == 627 || alEvent.EventId == 628 || alEvent.EventId == 4723 || alEvent.EventId == 4724)
			{
				if (!object.Equals(session.Node.ServerData.AccountDomainSid, session.Node.ServerData.PrimaryDomainSid))
				{
					ExtChange extChange = new ExtChange();

					extChange.Change = changesFromEvent[0];

					extChange.Audit = (AuditType)ReportFlags.LUG;

					changes.Add(extChange);
				}

				continue;
			}

			CompareChanges(changesFromEvent);
		}

		FillCommonInfo(changes);
	}

	/// <summary>
	/// The <paramref name="changesFromEvent"/> contains only partly filled changes (change type, change details). They need to be merged with the ones per change server.
	/// </summary>
	void CompareChanges(List<SCChangeElem> changesFromEvent)
	{
		foreach (SCChangeElem eventFromEventLog in changesFromEvent)
		{
			List<ExtChange> extChanges;

			// An event whose path matches no indexed change is ignored.
			if (!mapChange2Event.TryGetValue(eventFromEventLog, out extChanges))
			{
				extChanges = new List<ExtChange>();
			}

			foreach (ExtChange extChange in extChanges)
			{
				DoCompare(eventFromEventLog, extChange);
			}
		}
	}

	private void DoCompare(SCChangeElem eventFromEventLog, ExtChange extChange)
	{
		SCChangeElem tsCommon = extChange.Change;

		// A stored DELETED change accepts only DELETED events, using the event time. A CREATED
		// change accepts DELETED events through the detail check, and CREATED events replace its
		// authors. A MODIFIED change accepts only MODIFIED events.
		switch (tsCommon.ctChangeType)
		{
			case ChangeType.DELETED:
				{
					if (eventFromEventLog.ctChangeType == ChangeType.DELETED)
					{
						SaveFieldValueChanges(eventFromEventLog, tsCommon, true);
					}

					break;
				}

			case ChangeType.CREATED:
				{
					if (eventFromEventLog.ctChangeType == ChangeType.DELETED)
						SaveFieldValueChanges(eventFromEventLog, tsCommon, false);

					if (eventFromEventLog.ctChangeType == ChangeType.CREATED)
					{
						tsCommon.hWhoChanged.Clear();

						// The time is copied inside this loop, so an event with no authors clears
						// hWhoChanged but leaves when unchanged.
						foreach (string key in eventFromEventLog.hWhoChanged.Keys)
						{
							tsCommon.hWhoChanged[key] = eventFromEventLog.hWhoChanged[key];

							tsCommon.when = eventFromEventLog.when;
						}
					}

					break;
				}
			case ChangeType.MODIFIED:
				{
					if (eventFromEventLog.ctChangeType != ChangeType.MODIFIED)
						break;

					tsCommon.hWhoChanged.Clear();

					foreach (string key in eventFromEventLog.hWhoChanged.Keys)
					{
						tsCommon.hWhoChanged[key] = eventFromEventLog.hWhoChanged[key];

						tsCommon.when = eventFromEventLog.when;
					}

					break;
				}
		}
	}

	void SaveFieldValueChanges(SCChangeElem src, SCChangeElem dest, bool useExactTime)
	{
		// dest must hold at least one detail. When the event has details, dest's first detail must
		// be found among them by ChangeDetailsComparer, or nothing is copied. When the event has
		// none, an afr() change is left untouched.
		if (src.arrDetails.Count > 0)
		{
			arrDetails.Clear();

			foreach (SCChangeDetails scChangeDetails in src.arrDetails)
			{
				arrDetails.Put(scChangeDetails);
			}

			SCChangeDetails eventDetail = (SCChangeDetails)dest.arrDetails[0];
			if (arrDetails.Contains(eventDetail))
			{
				SCChangeDetails eventDetail2 = arrDetails.Get(eventDetail);

				// Account name changes are taken only when both values match
				if (eventDetail.strPropName == LocalizedStrings.afr() && (eventDetail.strNewVal != eventDetail2.strNewVal || eventDetail.strOldVal != eventDetail2.strOldVal))
				{
					return;
				}
			}
			else
			{
				return;
			}
		}
		else
		{
			SCChangeDetails eventDetail = (SCChangeDetails)dest.arrDetails[0];
			if (eventDetail.strPropName == LocalizedStrings.afr())
			{
				return;
			}
		}

		foreach (string who in src.hWhoChanged.Keys)
		{
			// Count is read on each pass. For example, with useExactTime false and an empty dest,
			// the first of two authors sets when, and the second sees Count 1 and leaves it.
			if (dest.hWhoChanged.Count == 0 || useExactTime)
			{
				dest.when = src.when;
			}

			dest.hWhoChanged[who] = src.hWhoChanged[who];
		}
	}

	void FillCommonInfo(ExtChange extChange)
	{
		// Payload must be null or an IDictionary<string, string>, or this cast throws. The map
		// supplies SID-to-trustee values that are tried before sidResolver.
		var map = (IDictionary<string, string>)extChange.Payload;

		foreach (SCChangeDetails cid in extChange.Change.arrDetails)
		{
			if (cid.strPropName == LocalizedStrings.afr())
			{
				cid.strNewVal = ResolveSid(map, cid.strNewVal);
				cid.strOldVal = ResolveSid(map, cid.strOldVal);
			}
		}
	}

	private void FillCommonInfo(IEnumerable<ExtChange> changes)
	{
		foreach (ExtChange extChange in changes)
			FillCommonInfo(extChange);
	}

	private string ResolveSid(IDictionary<string, string> postProcessingContext, string sid)
	{
		if (sid == null)
			return null;

		string trusteeValue;

		// sidResolver runs only when the map is null, lacks the SID or holds null for it. A trace
		// is written only when the resolver fails and LastError is set, and the method returns
		// whatever trusteeValue then holds.
		if ((postProcessingContext == null || !postProcessingContext.TryGetValue(sid, out trusteeValue) || trusteeValue == null) && !sidResolver.ResolveSid(sid, out trusteeValue) && sidResolver.LastError != null)
		{
			Tracer.TraceFormatInfo(LUGUtils.TrusteeResolvedWithError, sid, sidResolver.LastError);
		}

		return trusteeValue;
	}
}
