-- Portal database schema, major version 2 (SchemaChecker.ExpectedPortalMajorVersion).
-- The tables and columns the repositories of Valvabex.Portal name. Run with sqlcmd against an empty
-- database: sqlcmd -S <server> -d Portal -i PortalSchema.sql
-- The login DatabaseContext.DefaultLogin (PortalLogin) with DefaultPassword is made by the database
-- administrator; its password stays the placeholder of DatabaseContext.DefaultPassword.

CREATE TABLE dbo.SchemaChange (
    SchemaChangeID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PortalVersion INT NOT NULL,
    PortalRevision INT NOT NULL,
    ScriptName NVARCHAR(260) NOT NULL,
    DateApplied DATETIME NOT NULL DEFAULT GETDATE()
);

CREATE TABLE dbo.Assay (
    AssayID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    Name NVARCHAR(255) NOT NULL,
    Analyte NVARCHAR(255) NOT NULL,
    Units NVARCHAR(50) NOT NULL
);

CREATE TABLE dbo.Target (
    AssayID UNIQUEIDENTIFIER NOT NULL REFERENCES dbo.Assay(AssayID),
    Name NVARCHAR(255) NOT NULL
);

CREATE TABLE dbo.ConcentrationDataSet (
    ConcentrationDataSetID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    AssayID UNIQUEIDENTIFIER NOT NULL REFERENCES dbo.Assay(AssayID),
    CreatedDate DATETIME NOT NULL
);

CREATE TABLE dbo.SampleConcentration (
    SampleConcentrationID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    ConcentrationDataSetID UNIQUEIDENTIFIER NOT NULL REFERENCES dbo.ConcentrationDataSet(ConcentrationDataSetID),
    SampleID NVARCHAR(255) NOT NULL,
    IsDeactivated BIT NOT NULL DEFAULT 0,
    Notes NVARCHAR(MAX) NULL
);

CREATE TABLE dbo.ConcentrationData (
    SampleConcentrationID UNIQUEIDENTIFIER NOT NULL REFERENCES dbo.SampleConcentration(SampleConcentrationID),
    Target NVARCHAR(255) NOT NULL,
    Concentration FLOAT NOT NULL
);

CREATE TABLE dbo.Run (
    RunID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    InstrumentSerialNumber NVARCHAR(100) NULL,
    UserName NVARCHAR(255) NULL,
    RunType INT NOT NULL,
    RunState INT NOT NULL,
    StartDate DATE NOT NULL,
    StartTime TIME NOT NULL,
    EndDate DATE NOT NULL,
    EndTime TIME NOT NULL,
    ProcessingMethodName NVARCHAR(255) NULL,
    VariantName NVARCHAR(255) NULL
);

CREATE TABLE dbo.SampleRecord (
    SampleRecordID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    RunID UNIQUEIDENTIFIER NOT NULL REFERENCES dbo.Run(RunID),
    SampleID NVARCHAR(255) NULL,
    KitCatalogNumber NVARCHAR(100) NULL,
    KitLotNumber NVARCHAR(100) NULL,
    KitExpirationDate DATETIME NULL,
    IsTracked BIT NOT NULL DEFAULT 0
);

CREATE TABLE dbo.SampleRecordPosition (
    SampleRecordID UNIQUEIDENTIFIER NOT NULL REFERENCES dbo.SampleRecord(SampleRecordID),
    PositionType INT NOT NULL, -- 0 input, 1 output
    LabwareType INT NOT NULL,
    LabwareBarcode NVARCHAR(255) NULL,
    DeckIndex NVARCHAR(50) NULL,
    SampleBarcode NVARCHAR(255) NULL,
    SampleIndex INT NOT NULL,
    Notes NVARCHAR(MAX) NULL,
    Concentration FLOAT NULL,
    Dilution FLOAT NULL,
    Volume FLOAT NULL,
    Tag NVARCHAR(255) NULL,
    SampleType NVARCHAR(100) NULL
);

CREATE TABLE dbo.VariantVariable (
    RunID UNIQUEIDENTIFIER NOT NULL REFERENCES dbo.Run(RunID),
    VariableName NVARCHAR(128) NOT NULL,
    VariableValue NVARCHAR(MAX) NULL,
    VariableType INT NOT NULL
);

CREATE TABLE dbo.TipTypeCount (
    RunID UNIQUEIDENTIFIER NOT NULL REFERENCES dbo.Run(RunID),
    TipType NVARCHAR(100) NOT NULL,
    TipCount INT NOT NULL
);

CREATE TABLE dbo.SampleReportTemplate (
    SampleReportTemplateID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    Name NVARCHAR(255) NOT NULL,
    ModifiedDate DATETIME NOT NULL,
    ExportType INT NOT NULL,
    ExportFolder NVARCHAR(260) NOT NULL
);

CREATE TABLE dbo.SampleReportTemplateVariableType (
    SampleReportTemplateID UNIQUEIDENTIFIER NOT NULL REFERENCES dbo.SampleReportTemplate(SampleReportTemplateID),
    RunTypeID INT NOT NULL,
    SampleReportVariableTypeID INT NOT NULL
);

INSERT INTO dbo.SchemaChange (PortalVersion, PortalRevision, ScriptName, DateApplied)
VALUES (2, 0, 'PortalSchema.sql', GETDATE());
