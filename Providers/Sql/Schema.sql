-- The local database: one table per kept type. Statements end with ';'.
CREATE TABLE TimeEntry (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    ExternalId INT DEFAULT 0,
    StaffId INT DEFAULT 0,
    StaffEnteredById INT DEFAULT 0,
    MatterId INT DEFAULT 0,
    TaskId INT DEFAULT 0,
    InvoiceId INT DEFAULT 0,
    Description NVARCHAR(4000),
    Comments NVARCHAR(4000),
    DateStart DATETIME,
    TimeStart NVARCHAR(20),
    Elapsed INT DEFAULT 0,
    UnitLength INT DEFAULT 0,
    Rate NUMERIC(19,4) DEFAULT 0,
    Total NUMERIC(19,4) DEFAULT 0,
    IncludesTax BIT DEFAULT 0,
    IsBillable BIT DEFAULT 0,
    IsFirmTime BIT DEFAULT 0,
    IsDeleted BIT DEFAULT 0,
    IsHeld BIT DEFAULT 0,
    Version INT DEFAULT 0,
    VersionOnServer INT DEFAULT 0,
    Uuid UNIQUEIDENTIFIER,
    TsSeqNumber BIGINT DEFAULT 0,
    LacSeqNumber INT DEFAULT 0,
    InvoiceStatusSeqNumber INT DEFAULT 0,
    IsFixedFee BIT DEFAULT 0,
    HoursQuantity NUMERIC(19,4) DEFAULT 0
);

CREATE TABLE CostRecovery (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    ExternalId INT DEFAULT 0,
    StaffId INT DEFAULT 0,
    StaffEnteredById INT DEFAULT 0,
    MatterId INT DEFAULT 0,
    TaskId INT DEFAULT 0,
    Description NVARCHAR(4000),
    Comments NVARCHAR(4000),
    IncludesTax BIT DEFAULT 0,
    IsBillable BIT DEFAULT 0,
    IsHeld BIT DEFAULT 0,
    IsFirmCost BIT DEFAULT 0,
    DateStart DATETIME,
    Total NUMERIC(19,4) DEFAULT 0,
    Version INT DEFAULT 0,
    VersionOnServer INT DEFAULT 0,
    IsDeleted BIT DEFAULT 0,
    InvoiceId INT DEFAULT 0,
    TimeStart NVARCHAR(20),
    Each NUMERIC(19,4) DEFAULT 0,
    Quantity NUMERIC(19,4) DEFAULT 0,
    PersonalExpense NVARCHAR(50),
    PaymentMethodId INT DEFAULT 0,
    Uuid UNIQUEIDENTIFIER,
    TsSeqNumber BIGINT DEFAULT 0,
    LacSeqNumber INT DEFAULT 0,
    InvoiceStatusSeqNumber INT DEFAULT 0
);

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

CREATE TABLE Staff (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    ExternalId INT NOT NULL DEFAULT 0,
    FirstName NVARCHAR(255),
    LastName NVARCHAR(255),
    MiddleName NVARCHAR(255),
    UserName NVARCHAR(255),
    Password NVARCHAR(255),
    Initials NVARCHAR(50),
    BillRate1 NUMERIC(19,4) NOT NULL DEFAULT 0,
    BillRate2 NUMERIC(19,4) NOT NULL DEFAULT 0,
    BillRate3 NUMERIC(19,4) NOT NULL DEFAULT 0,
    BillRate4 NUMERIC(19,4) NOT NULL DEFAULT 0,
    BillRate5 NUMERIC(19,4) NOT NULL DEFAULT 0,
    BillRate6 NUMERIC(19,4) NOT NULL DEFAULT 0,
    DefaultBillRate INT NOT NULL DEFAULT 0,
    MachineName NVARCHAR(255),
    BudgetDailyBillHours FLOAT NOT NULL DEFAULT 0,
    BudgetDailyNonBillHours FLOAT NOT NULL DEFAULT 0,
    BudgetDailyRate NUMERIC(19,4) NOT NULL DEFAULT 0,
    IsDeleted BIT NOT NULL DEFAULT 0,
    StaffSecurity NTEXT
);

CREATE TABLE Client (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    ExternalId INT NOT NULL DEFAULT 0,
    ShortName NVARCHAR(255),
    LongName NVARCHAR(255),
    IsDeleted BIT NOT NULL DEFAULT 0,
    Phone1 NVARCHAR(50),
    Phone2 NVARCHAR(50),
    Phone3 NVARCHAR(50),
    Fax NVARCHAR(50),
    Email NVARCHAR(255)
);

CREATE TABLE Matter (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    ExternalId INT NOT NULL DEFAULT 0,
    ClientId INT NOT NULL DEFAULT 0,
    StaffResponsibleId INT NOT NULL DEFAULT 0,
    StaffActingId INT NOT NULL DEFAULT 0,
    FileNumber NVARCHAR(255),
    ShortDescription NVARCHAR(255),
    NickName NVARCHAR(255),
    EstimatedDisb NUMERIC(19,4) NOT NULL DEFAULT 0,
    EstimatedFees NUMERIC(19,4) NOT NULL DEFAULT 0,
    TrustAvailable NUMERIC(19,4) NOT NULL DEFAULT 0,
    DebtorsBalance NUMERIC(19,4) NOT NULL DEFAULT 0,
    UnbilledTime NUMERIC(19,4) NOT NULL DEFAULT 0,
    UnbilledDisb NUMERIC(19,4) NOT NULL DEFAULT 0,
    BilledFees NUMERIC(19,4) NOT NULL DEFAULT 0,
    IsArchived BIT NOT NULL DEFAULT 0,
    IsCompleted BIT NOT NULL DEFAULT 0,
    TypeId INT NOT NULL DEFAULT 0,
    CategoryId INT NOT NULL DEFAULT 0,
    State NVARCHAR(50),
    LeapDocumentsId INT NOT NULL DEFAULT 0,
    ClientShortName NVARCHAR(255),
    IsDeleted BIT NOT NULL DEFAULT 0,
    WarnForEstimates BIT NOT NULL DEFAULT 0,
    SpecialFeeType INT NOT NULL DEFAULT 0
);

CREATE TABLE MatterType (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    ExternalId INT NOT NULL DEFAULT 0,
    MatterCategoryId INT NOT NULL DEFAULT 0,
    Name NVARCHAR(255),
    State NVARCHAR(50),
    IsDeleted BIT NOT NULL DEFAULT 0
);

CREATE TABLE MatterCategory (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    ExternalId INT NOT NULL DEFAULT 0,
    ShortName NVARCHAR(255),
    LongName NVARCHAR(255),
    IsDeleted BIT NOT NULL DEFAULT 0
);

CREATE TABLE Task (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    ExternalId INT NOT NULL DEFAULT 0,
    Code NVARCHAR(50),
    Description NVARCHAR(4000),
    MatterCategoryId INT NOT NULL DEFAULT 0,
    MatterTypeId INT NOT NULL DEFAULT 0,
    ProfileId INT NOT NULL DEFAULT 0,
    IsBillable BIT NOT NULL DEFAULT 0,
    IsFirmTime BIT NOT NULL DEFAULT 0,
    IncludesTax BIT NOT NULL DEFAULT 0,
    RateNumber INT NOT NULL DEFAULT 0,
    RateValue NUMERIC(19,4) NOT NULL DEFAULT 0,
    DefaultQuantity NUMERIC(19,4) NOT NULL DEFAULT 0,
    Type INT NOT NULL DEFAULT 0,
    IsDeleted BIT NOT NULL DEFAULT 0,
    IsPersonalExpense BIT NOT NULL DEFAULT 0,
    IsSupplierOrder BIT NOT NULL DEFAULT 0,
    IsFixedFee BIT NOT NULL DEFAULT 0
);

CREATE TABLE Profile (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    ExternalId INT NOT NULL DEFAULT 0,
    Name NVARCHAR(255)
);

CREATE TABLE SpecialFee (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    ExternalId INT NOT NULL DEFAULT 0,
    Name NVARCHAR(255),
    UnitLength INT NOT NULL DEFAULT 0,
    StaffId INT NOT NULL DEFAULT 0,
    TaskId INT NOT NULL DEFAULT 0,
    BillingNumber INT NOT NULL DEFAULT 0,
    BillingRate NUMERIC(19,4) NOT NULL DEFAULT 0,
    Level INT NOT NULL DEFAULT 0
);

CREATE TABLE ClientSpecialFee (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    ExternalId INT NOT NULL DEFAULT 0,
    ClientId INT NOT NULL DEFAULT 0,
    MatterId INT NOT NULL DEFAULT 0,
    SpecialFeeId INT NOT NULL DEFAULT 0
);

CREATE TABLE PaymentMethod (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    ExternalId INT NOT NULL DEFAULT 0,
    Name NVARCHAR(255),
    MethodTypeId INT NOT NULL DEFAULT 0,
    MethodTypeName NVARCHAR(255)
);

CREATE TABLE BillingRateName (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    RateName01 NVARCHAR(255),
    RateName02 NVARCHAR(255),
    RateName03 NVARCHAR(255),
    RateName04 NVARCHAR(255),
    RateName05 NVARCHAR(255),
    RateName06 NVARCHAR(255)
);
