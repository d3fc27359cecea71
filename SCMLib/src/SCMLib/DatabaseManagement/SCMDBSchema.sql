IF OBJECT_ID(N'SCC_Events', N'U') IS NULL
CREATE TABLE SCC_Events (
    EventID INT IDENTITY(1,1) PRIMARY KEY,
    EventType INT NOT NULL,
    HaspId NVARCHAR(255) NULL,
    EventTime DATETIME NOT NULL,
    JobStatus INT NOT NULL,
    ServerName NVARCHAR(255) NOT NULL);
IF OBJECT_ID(N'SCC_ChangeList', N'U') IS NULL
CREATE TABLE SCC_ChangeList (
    RecordID INT IDENTITY(1,1) PRIMARY KEY,
    EventType INT NOT NULL,
    EventID INT NOT NULL REFERENCES SCC_Events(EventID) ON DELETE CASCADE,
    ObjectPath NVARCHAR(1023) NOT NULL,
    ObjectType NVARCHAR(254) NULL,
    ChangeType INT NOT NULL,
    ChangedBy NVARCHAR(254) NULL,
    DomainController NVARCHAR(254) NULL,
    WhenChanged DATETIME NULL);
IF OBJECT_ID(N'SCC_ChangeLogDetails', N'U') IS NULL
CREATE TABLE SCC_ChangeLogDetails (
    DetailID INT IDENTITY(1,1) PRIMARY KEY,
    RecordID INT NOT NULL REFERENCES SCC_ChangeList(RecordID) ON DELETE CASCADE,
    PropertyName NVARCHAR(254) NULL,
    AdditionalInfo NVARCHAR(1023) NULL,
    OldValue NTEXT NULL,
    NewValue NTEXT NULL,
    Multivalued INT NOT NULL);
IF OBJECT_ID(N'SCC_JobLog', N'U') IS NULL
CREATE TABLE SCC_JobLog (
    JobLogID INT IDENTITY(1,1) PRIMARY KEY,
    JobID NVARCHAR(1023) NULL,
    JobName NVARCHAR(255) NULL,
    StepName NVARCHAR(255) NULL,
    StepID INT NULL,
    LoggedAt DATETIME NOT NULL DEFAULT GETUTCDATE());
IF OBJECT_ID(N'SCC_InsertJobInfo', N'P') IS NULL
EXEC(N'CREATE PROCEDURE SCC_InsertJobInfo @vcJobID NVARCHAR(1023), @vcJobName NVARCHAR(255), @vcStepName NVARCHAR(255), @nxStepID INT
AS
BEGIN
    INSERT INTO SCC_JobLog (JobID, JobName, StepName, StepID) VALUES (@vcJobID, @vcJobName, @vcStepName, @nxStepID);
    RETURN SCOPE_IDENTITY();
END');
IF OBJECT_ID(N'SCC_RemoveOldEvents', N'P') IS NULL
EXEC(N'CREATE PROCEDURE SCC_RemoveOldEvents @dtClearBefore DATETIME, @numRowsRemoved INT, @vcServerName NVARCHAR(255)
AS
BEGIN
    DELETE TOP (@numRowsRemoved) FROM SCC_Events WHERE ServerName = @vcServerName AND EventTime < @dtClearBefore;
END');
