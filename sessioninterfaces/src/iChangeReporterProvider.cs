/*
 * Defines the shared vocabulary of the change-auditing suite. It has enums for session providers,
 * parameter styles, session and runner statuses, report types, licensing and working modes. It
 * also has the interfaces that providers, sessions, report runners, computer lists, upgrade
 * helpers and subscription mailers implement. A session provider receives a repository path,
 * managed object and provider kind, then exposes its sessions and an init status. A report runner
 * receives two sessions, a report file path, a time window and provider data, and is then started
 * with Run and can be halted with Stop. The file holds only contracts and their fixed numeric
 * values.
 */
using System;
using System.Collections.Generic;

namespace sessioninterfaces
{
	/// <summary>
	/// Defines shared object
	/// </summary>
	public interface IFSSharedObject
	{
		/// <summary>
		/// Configured filename tag
		/// </summary>
		string Modification { get; set; }

		/// <summary>
		/// Configured fail tag
		/// </summary>
		string FailedModification { get; set; }
	}


	/// <summary>
	/// Application session enum.
	/// </summary>
	public enum eSessionProvider
	{
        /// <summary>
        /// Undefined
        /// </summary>
        undefined = 0,

		// Names other callers use for espADCR. Declared before it and hidden from XML so that
		// ToString and the XML text stay "espADCR" (ToString takes the middle of equal values).
		[System.Xml.Serialization.XmlIgnore] Directory = espADCR,
		[System.Xml.Serialization.XmlIgnore] psActiveDirectory = espADCR,

		/// <summary>
		/// Active Directory session.
		/// </summary>
		espADCR = 10,

		/// <summary>
		/// Active Directory group policy session.
		/// </summary>
		espGPCR = 20,

		/// <summary>
		/// Exchange session.
		/// </summary>
		espECR = 30,

		/// <summary>
		/// File system session.
		/// </summary>
		espFSCR = 40,

		/// <summary>
		/// Audit data reporter session.
		/// </summary>
		espSQLCR = 60,

		/// <summary>
		/// Written after espSQLCR but numbered 50. Every member has an explicit value, so source
		/// order does not matter, but stored or compared numbers must stay as they are.
		/// </summary>
		espIUT = 50,

		/// <summary>
		/// Event Manager session.
		/// </summary>
		espEventManager = 70,

		/// <summary>
		/// Pending computer reboot reporter
		/// </summary>
		espPen = 80,

		/// <summary>
		/// VMware Infrastructure session
		/// </summary>
		espVMI3 = 90,

        // Name other callers use for espSCM, declared on either side of it for the same reason.
        [System.Xml.Serialization.XmlIgnore] SCM = espSCM,

        /// <summary>
        /// Server and client collector
        /// </summary>
        espSCM = 100,

        [System.Xml.Serialization.XmlIgnore] SCUDProvider = espSCM
	}

	/// <summary>
	/// Provider parameter style.
	/// </summary>
	public enum ProviderParameterStyle
	{
		/// <summary>
		/// Name other callers use for the standard style (declared first so ToString stays ppsDefault).
		/// </summary>
		[System.Xml.Serialization.XmlIgnore] FreeParsing = ppsDefault,

		/// <summary>
		/// Standard style
		/// </summary>
		ppsDefault = 0,

		/// <summary>
		/// Computer Collection Style
		/// </summary>
		ppsCompCollection = 1,

		/// <summary>
		/// Computer Collection Style for Events
		/// </summary>
		ppsCompCollectionLog = 2,

		/// <summary>
		/// Standard style. Running from command line is hidden
		/// </summary>
		ppsDefaultHide = 3,

		/// <summary>
		/// Computer Collection Style for SQL
		/// </summary>
		ppsCompCollectionSQL = 4,

        /// <summary>
        /// Computer Collection Style for ELM
        /// </summary>
        ppsCompCollectionELM = 7,
	}

	/// <summary>
	/// Session status enum.
	/// </summary>
	public enum SessionStatus 
	{ 
		// Names other callers use; each shares the value of the status it means and is hidden
		// from XML, so stored sessions keep the ss names. Their places around the ss names keep
		// ToString on the ss names too (it takes the middle one of equal values).
		[System.Xml.Serialization.XmlIgnore] Success = ssSuccess,

		/// <summary>
		/// Success completed
		/// </summary>
		ssSuccess = 0, 

		[System.Xml.Serialization.XmlIgnore] Info = ssSuccess,
		[System.Xml.Serialization.XmlIgnore] Warning = ssWarning,

		/// <summary>
		/// Completed with warnings
		/// </summary>
		ssWarning = 1, 

		[System.Xml.Serialization.XmlIgnore] Error = ssError,
		[System.Xml.Serialization.XmlIgnore] Failure = ssError,

		/// <summary>
		/// Error occurred but the session object has been created
		/// </summary>
		ssError = 2, 

		/// <summary>
		/// Error occurred and the session object was not created
		/// </summary>
		ssFatalError = 3,

		/// <summary>
		/// Not yet known (before a result is set); callers count it as a failure
		/// </summary>
		Unknown = 4
	};

	/// <summary>
	/// Session report runner progress status.
	/// </summary>
	public enum SessionReportRunnerStatus
	{
		/// <summary>
		/// running
		/// </summary>
		rsRunning = 0,

		/// <summary>
		/// stopped
		/// </summary>
		rsStopped = 1,

		/// <summary>
		/// completed
		/// </summary>
		rsCompleted = 2,

		/// <summary>
		/// failed
		/// </summary>
		rsFailed = 3
	}

	/// <summary>
	/// Provider change reporter initialization status.
	/// </summary>
	public enum ProviderInitStatus
	{
		/// <summary>
		/// Name other callers use for psSuccess
		/// </summary>
		[System.Xml.Serialization.XmlIgnore] Success = psSuccess,

		/// <summary>
		/// success
		/// </summary>
		psSuccess = 0,

		/// <summary>
		/// error
		/// </summary>
		psError = 1,

		/// <summary>
		/// warning
		/// </summary>
		psWarning = 2
	};

	/// <summary>
	/// Reports type
	/// </summary>
	public enum ReportType
	{ 
		/// <summary>
		/// Changes
		/// </summary>
		Changes = 0, 

		/// <summary>
		/// Failure Changes
		/// </summary>
		FailtureChanges = 1, 

		/// <summary>
		/// Access
		/// </summary>
		Access = 2, 

		/// <summary>
		/// Failed
		/// </summary>
		Failed = 3, 

		/// <summary>
		/// Access and Failed
		/// </summary>
		AccessFailed = 4,

		/// <summary>
		/// Changes All
		/// </summary>
		ChangesAll = 5,

		/// <summary>
		/// None
		/// </summary>
		None = 6 
	};

	/// <summary>
	/// Directory open mode enum.
	/// </summary>
	public enum DirectoryMode
	{
		/// <summary>
		/// open mode
		/// </summary>
		Open = 0,

		/// <summary>
		/// open or create
		/// </summary>
		OpenOrCreate = 1
	}

    /// <summary>
    /// Localized product type
    /// </summary>
    public enum ELMSubProducts
    {
        /// <summary>
        /// Specialized Reports for NetApp
        /// </summary>
        spNLR = 71
    }

	/// <summary>
	/// name format
	/// </summary>
	/// <example>
	/// TitleCase: ADUsersandComputersReporter
	/// Regular: ADUsersAndComputersReporter
	/// </example>
	public enum NameFormat
	{ 
		/// <summary>
		/// Value 0, so a NameFormat field that is never assigned takes this format.
		/// </summary>
		TitleCase = 0, 

		/// <summary>
		/// Explicit values keep the numbers stable if members are reordered.
		/// </summary>
		Regular = 1 
	}

	/// <summary>
	/// provewr type defines mode of operation.
	/// </summary>
	public interface IChangeReporterSessionProvider
	{
		/// <summary>
		/// Receives the repository path, the managed object name and the provider kind that the
		/// listed sessions belong to.
		/// </summary>
		void Initialize(string strRepositaryPath, string strManagedObject, eSessionProvider pt);

		/// <summary>
		/// Receives the repository path and managed object again, together with the session to
		/// remove, instead of relying on the ones given to Initialize.
		/// </summary>
		void DeleteSession(string repositoryPath, string managedObject, IChangeReporterSession session);

		/// <summary>
		/// Returned as a mutable List&lt;T&gt; rather than a read-only view.
		/// </summary>
		List<IChangeReporterSession> Sessions { get; }

		/// <summary>
		/// Reports how initialisation ended. psError is 1 and psWarning is 2, so comparing the
		/// numbers does not rank severity.
		/// </summary>
		ProviderInitStatus Status { get; }
	}


	/// <summary>
	/// session represents abstruct auditing session: AD audit, file monitor or exchange audit
	/// </summary>
	public interface IChangeReporterSession
	{
		string Name { get; }

		/// <summary>
		/// Identifies the kind of auditing session with an eSessionProvider value, such as espFSCR
		/// (40) for a file system session.
		/// </summary>
		eSessionProvider Provider { get; }

		string Description { get; }

		/// <summary>
		/// One of only two settable members, so callers can change a session's outcome.
		/// ssFatalError means no session object was created, so a live session normally carries
		/// ssSuccess, ssWarning or ssError.
		/// </summary>
		SessionStatus Status { get; set; }

		/// <summary>
		/// Read-only text describing a failure; read it alongside Status.
		/// </summary>
		string ErrorText { get; }

		string ManagedObjectType { get; }

		/// <summary>
		/// ISession exposes a member with the same name that can be set.
		/// </summary>
		System.DateTime DateTimeGenerated { get; }

        /// <summary>
        /// Chooses how the session's parameters are presented. For example, ppsDefaultHide is the
        /// standard style with running from the command line hidden.
        /// </summary>
        ProviderParameterStyle ParameterStyle { get; }

		/// <summary>
		/// Untyped slot for provider-specific data. A reader must cast it to whatever type the
		/// provider stored there.
		/// </summary>
		object ProviderInnerObject { get; set; }
	}

	/// <summary>
	/// runner initialize itself for parsing firsh and second sessions and generate report to strReportFile.
	/// </summary>
	public interface IChangeReporterSessionReportRunner
	{
		/// <summary>
		/// firstSession and secondSession are the pair to compare, fromInterval to toInterval
		/// bounds the time window, and providerInnerData arrives as object, so the runner casts it
		/// to its provider's own type.
		/// </summary>
		void Initialize(IChangeReporterSession	firstSession, IChangeReporterSession secondSession, string strReportFilePath, DateTime fromInterval, DateTime toInterval, object providerInnerData);

		/// <summary>
		/// Produces the report at the path given to Initialize, so Initialize comes first.
		/// </summary>
		void Run();

		/// <summary>
		/// Ends a run in progress; rsStopped is the status that matches this.
		/// </summary>
		void Stop();

		/// <summary>
		/// Implementers must use this exact lower-case name to satisfy the contract.
		/// </summary>
		string errorText
		{
			get;
		}

		/// <summary>
		/// Moves through the SessionReportRunnerStatus values: rsRunning (0) while working, then
		/// rsStopped (1), rsCompleted (2) or rsFailed (3).
		/// </summary>
		SessionReportRunnerStatus Status
		{
			get;
		}
	};

	/// <summary>
	/// Indicates change reporter licensed provider
	/// </summary>
	public interface IChangeReporterProviderLicInfo
	{
		/// <summary>
		/// Product codes list
		/// </summary>
		string[] ProductCodes { get; }

		/// <summary>
		/// Licensed product name 
		/// </summary>
		string ProductName { get; }

		/// <summary>
		/// Product code in DB
		/// </summary>
		int DB_productCode { get; }

		/// <summary>
		/// Product code in license file
		/// </summary>
		string ProductCode { get; }

		/// <summary>
		/// DB version
		/// </summary>
		int DBversion { get; }

		/// <summary>
		/// External value
		/// </summary>
		object ExternalValue { get; }

		/// <summary>
		/// Database script name
		/// </summary>
		string DBScriptName { get; }
	}

	/// <summary>
	/// Provides info about computer Name, Description, Status, PathDump and ErrorText
	/// </summary>
	public interface IComputer
	{
		/// <summary>
		/// The name of computer
		/// </summary>
		string Name { get; set; }

		/// <summary>
		/// The description of computer
		/// </summary>
		string Description { get; set; }

		/// <summary>
		/// Status of processing this computer, (Ready|Success|Error)
		/// </summary>
		SessionStatus Status { get; set; }

		/// <summary>
		/// Error description if Status==Error
		/// </summary>
		string ErrorText { get; set; }

		/// <summary>
		/// The Path to Dump file.
		/// </summary>
		string PathDump { get; set; }
	}

	/// <summary>
	/// The provider should implement the interface
	/// </summary>
	public interface IComputerList
	{
		/// <summary>
		/// Returns list of computers were successfully processed on data collect step 
		/// </summary>
		List<IComputer> ComputerList { get; set; }
		/// <summary>
		/// Returns the selected server for reporting
		/// </summary>
		string SelectServer { get; set; }

		/// <summary>
		/// Returns the selected dump(Snapshot) file to report
		/// </summary>
		string SelectDump { get; set; }

		/// <summary>
		/// Managed object path
		/// </summary>
		string PathManagedObject { get; set; }
	}

	/// <summary>
	/// Defines common interface for console configuration storing process
	/// </summary>
	public interface IConsoleConfigurationSetup
	{
		/// <summary>
		/// Account name property
		/// </summary>
		string Account_Name { set; }
		/// <summary>
		/// Account password property
		/// </summary>
		string Account_Password { set; }

		/// <summary>
		/// Store configuration operation
		/// </summary>
		void ProcessStoringConfiguration();

		/// <summary>
		/// Remove configuration operation
		/// </summary>
		void Remove();
	}

	/// <summary>
	/// Provides installation settings of NCM product
	/// </summary>
	public interface INCMInstallationHelper
	{
		/// <summary>
		/// Path where repository data are stored
		/// </summary>
		string Configuration_Settings_RepositorySettings_StoreDataPath
		{
			// Read-only; implementers only report the path and never take it as input.
			get;
		}
	}

	/// <summary>
	/// Defines common interface for controlling NCM product
	/// </summary>
	public interface INCMProductUpgrageActions
	{
		/// <summary>
		/// Path of repository from previous installation
		/// </summary>
		string OldRepositaryPath
		{
			// Read-only location from the earlier installation. PerformCopyDumpsAndExtensions
			// takes a source path as its from_ argument.
			get;
		}

		/// <summary>
		/// Show the question about need to copy dumps
		/// </summary>
		bool NeedToAskUserAboutDumpCopying
		{
			// When true, the user is asked before dumps are copied.
			get;
		}

		/// <summary>
		/// Copy existing dumps and extensions from source path to destination
		/// </summary>
		/// <param name="from_">Source path</param>
		/// <param name="to_">Destination path</param>
		void PerformCopyDumpsAndExtensions(string from_, string to_);

		/// <summary>
		/// Inits common product params in common NCM registry
		/// </summary>
		/// <param name="MOName">Managed object name</param>
		/// <param name="OldApplicationInstallationPath">Installation path of previous application</param>
		void Init(string MOName, string OldApplicationInstallationPath);

		/// <summary>
		/// Stores new repository path and move profile
		/// </summary>
		/// <param name="new_repos">New repository path</param>
		void StoreNewRepositoryPathAndMoveProfile(string new_repos);

		/// <summary>
		/// Represent common behaviour for each product upgrade
		/// </summary>
		void PerformInstallAction();
	}

	/// <summary>
	/// Parts of schedule tasks names (Reports/subscriptions/updateDB)
	/// </summary>
	public interface IScheduleTasksNames
	{
		/// <summary>
		/// "MiddlePart" from DB
		/// </summary>
		string MiddlePart
		{
			// One of the parts a scheduled task name is built from; read-only.
			get;
		}

		/// <summary>
		/// Old task name can't be changed
		/// </summary>
		string OldTaskName
		{
			get;
		}

		/// <summary>
		/// Usually custom prefix string (e.g. "AD" for active directory)
		/// </summary>
		string LongTaskNameSuffix
		{
			get;
		}

		/// <summary>
		/// Provider parameter style depended from product
		/// </summary>
		ProviderParameterStyle providerParameterStyle
		{
			// Ties the task names to the parameter style of their product, for example
			// ppsCompCollectionSQL (4) for SQL.
			get;
		}

		/// <summary>
		/// Product type (e.g. ADCR, SQLCR)
		/// </summary>
		eSessionProvider providerEnum
		{
			// Uses the eSessionProvider values above, such as espADCR (10) or espSQLCR (60).
			get;
		}
	}

	/// <summary>
	/// Reports subscription mail parameters
	/// </summary>
	public interface ISubscriptionMailParameters
	{
		/// <summary>
		/// Managed object name
		/// </summary>
		string ManagedObjectName { get; }

		/// <summary>
		/// Path to subscription file
		/// </summary>
		string SubscriptionFilePath { get; }

		/// <summary>
		/// Target provider
		/// </summary>
		eSessionProvider Provider { get; }

		/// <summary>
		/// Target product name
		/// </summary>
		string ProductName { get; }

		/// <summary>
		/// Sender address
		/// </summary>
		string Sender { get; }

		/// <summary>
		/// Mail header
		/// </summary>
		string Header { get; }

		/// <summary>
		/// Mail footer
		/// </summary>
		string Footer { get; }
	}

	/// <summary>
	/// Provides an interface for sending subscribed reports
	/// </summary>
	public interface ISubscriptionMailer
	{
		/// <summary>
		/// Send subscribed reports to addressees
		/// </summary>
		/// <param name="serverParams">Specifies SMTP server parameters</param>
		/// <param name="mailParameters">Specifies mail sending options</param>
		/// <param name="warnings">Returns warnings occurred in a sending process</param>
		void SendSrsReports( EllaVanLib.SmtpServer serverParams, ISubscriptionMailParameters mailParameters, out string[] warnings );
	}

	/// <summary>
	/// License type enum
	/// </summary>
	public enum LicenseType
	{
		/// <summary>
		/// Unlicensed software which evaluated 7 days
		/// </summary>
		UnLicensed = 0,

		/// <summary>
		/// Software Licensed for little companies
		/// </summary>
		Free = 1,

		/// <summary>
		/// Software Licensed for Companies
		/// </summary>
		Commercial = 2,

		/// <summary>
		/// Software licensed for holdings
		/// </summary>
		Enterprise = 3,

		/// <summary>
		/// Software licensed by old generation license
		/// </summary>
		OldGeneration = 99,

		/// <summary>
		/// License has been cancelled
		/// </summary>
		Canceled = 100
	}

	/// <summary>
	/// Defines delegate of method calculates licensed items count
	/// </summary>
	/// <param name="items">Licensed items collection</param>
	/// <returns>Returns calculated value</returns>
	public delegate int LicensedItemsCounter( List<LicensedItem> items );

	/// <summary>
	/// Product working types
	/// </summary>
	public enum ProductWorkingType
	{
		/// <summary>
		/// Is used to work as a consumer of database filling by "Collectors"
		/// </summary>
		Viewer = 0,

		/// <summary>
		/// Is used to work as "Collector" only. For exporting data into DB please use "TransferDB"
		/// </summary>
		DataCollecting = 1,

		/// <summary>
		/// Is used to work only as utility to fill database (accepted by "Collectors").
		/// </summary>
		DBImporting = 2
	}
}
