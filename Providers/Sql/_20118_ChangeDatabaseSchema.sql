-- 2.0.118: fixed-fee tasks, failed online synchronisations and the firm's details.
ALTER TABLE Task ADD IsFixedFee BIT NOT NULL DEFAULT 0;
CREATE TABLE TimeEntryPendingSynchronise (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Uuid UNIQUEIDENTIFIER,
    ExternalId INT,
    LacSeqNumber INT,
    TsSeqNumber INT,
    LastSynchronisedDateTime DATETIME
);
CREATE TABLE FirmDetail (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    FirmCode INT,
    UserName NVARCHAR(255),
    Password NVARCHAR(255),
    LacDatabaseGuid NVARCHAR(255),
    LacMacAddress NVARCHAR(255),
    Portability BIT NOT NULL DEFAULT 0,
    IsLockedOut BIT NOT NULL DEFAULT 0,
    IsResynch BIT NOT NULL DEFAULT 0,
    ResynchDate DATETIME
);
