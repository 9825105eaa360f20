-- Stand-in for Microsoft SQL Server (SQL Server can't be had here; the TDS protocol is Microsoft's open
-- specification MS-TDS): the ERP database's tables and columns that the project's code reads and writes,
-- in SQL Server's own type names. Applied to every new catalog (one SQLite file per Initial Catalog).
-- Each integration appends its own section below (-- ==== <Integration> ====); statements end with ';' or GO.

-- ==== Shared (002_ClassLibrary) ====

-- FileInfoInserter: the ELBEVIA_SYNCH version row (and other file-info rows the ERP keeps).
CREATE TABLE [dbo].[mnrFileInfo] (
    [ID]      [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Value]   [nvarchar](max) NULL,
    [Type]    [nvarchar](100) NULL,
    [SysType] [int] NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE()
);

-- mnrLogFile: the ERP's audit log, written by the Vertex, Salla and MDS syncs (columns as their INSERTs name them).
CREATE TABLE [dbo].[mnrLogFile] (
    [ID]        [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [UserID]    [uniqueidentifier] NULL,
    [DID]       [int] NULL,
    [LogTime]   [datetime] NULL,
    [Computer]  [nvarchar](250) NULL,
    [SysUser]   [nvarchar](250) NULL,
    [Type]      [int] NULL,
    [SubType]   [int] NULL,
    [RecID]     [uniqueidentifier] NULL,
    [RecNum]    [nvarchar](250) NULL,
    [RecTypeID] [uniqueidentifier] NULL,
    [FromDate]  [datetime] NULL,
    [ToDate]    [datetime] NULL,
    [CustID]    [uniqueidentifier] NULL,
    [AccID]     [uniqueidentifier] NULL,
    [GrpID]     [uniqueidentifier] NULL,
    [MatID]     [uniqueidentifier] NULL,
    [CostID]    [uniqueidentifier] NULL,
    [SellManID] [uniqueidentifier] NULL,
    [StoreID]   [uniqueidentifier] NULL,
    [Notes]     [nvarchar](max) NULL,
    [Guid1]     [nvarchar](50) NULL,
    [Guid2]     [nvarchar](50) NULL,
    [Guid3]     [nvarchar](50) NULL,
    [Guid4]     [nvarchar](50) NULL,
    [Str1]      [nvarchar](250) NULL,
    [Str2]      [nvarchar](250) NULL,
    [Str3]      [nvarchar](250) NULL,
    [Str4]      [nvarchar](250) NULL,
    [UpdatedAt] [datetime] NULL
);

-- mnrGrp: material groups (tree by ParentID); mnrSysFnGetGrpParents walks it.
CREATE TABLE [dbo].[mnrGrp] (
    [ID]        [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number]    [int] NULL,
    [Name]      [nvarchar](250) NULL,
    [LatinName] [nvarchar](250) NULL,
    [Code]      [nvarchar](100) NULL,
    [Notes]     [nvarchar](max) NULL,
    [ParentID]  [uniqueidentifier] NULL,
    [Type]      [int] NULL,
    [ExSMask1]  [bigint] NULL,
    [ExSMask2]  [bigint] NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE()
);

-- ==== Syrian ====

-- Bills (BillType 2 expense, 5 returned, others sales); EFaturaNumber gets the tax verification text.
CREATE TABLE [dbo].[mnrBill] (
    [ID]            [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number]        [nvarchar](100) NULL,
    [BillType]      [int] NOT NULL DEFAULT 1,
    [Date]          [datetime] NULL,
    [Total]         [float] NULL,
    [PayType]       [nvarchar](50) NULL,
    [ExpenseType]   [nvarchar](100) NULL,
    [LinkID]        [uniqueidentifier] NULL,
    [QrCode]        [nvarchar](100) NULL,
    [CurrencyID]    [uniqueidentifier] NULL,
    [CustID]        [uniqueidentifier] NULL,
    [EFaturaNumber] [nvarchar](max) NULL
);

CREATE TABLE [dbo].[mnrBillItem] (
    [ID]         [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [BillID]     [uniqueidentifier] NOT NULL,
    [MatID]      [uniqueidentifier] NULL,
    [Qty]        [float] NOT NULL DEFAULT 0,
    [SourceName] [nvarchar](250) NULL,
    [SourceCode] [nvarchar](100) NULL
);

CREATE TABLE [dbo].[mnrBillTax] (
    [ID]      [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [BillID]  [uniqueidentifier] NOT NULL,
    [TaxCode] [nvarchar](50) NULL,
    [Value]   [float] NOT NULL DEFAULT 0
);

CREATE TABLE [dbo].[mnrMat] (
    [ID]      [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [NewCode] [nvarchar](100) NULL
);

CREATE TABLE [dbo].[mnrCust] (
    [ID]              [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Name]            [nvarchar](250) NULL,
    [RegistrationNum] [nvarchar](100) NULL,
    [CustType]        [int] NOT NULL DEFAULT 0
);

CREATE TABLE [dbo].[mnrCurrency] (
    [ID]      [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [ISOCode] [nvarchar](10) NULL
);

-- One row per bill and outside system (SystemFlag 4 Syrian tax service); Status 1 accepted.
CREATE TABLE [dbo].[mnrBillIntegration] (
    [ID]              [uniqueidentifier] NOT NULL PRIMARY KEY,
    [Number]          [int] NULL,
    [BillID]          [uniqueidentifier] NULL,
    [Date]            [datetime] NULL,
    [SystemFlag]      [int] NULL,
    [BillApiResponse] [nvarchar](max) NULL,
    [Status]          [int] NULL,
    [Response]        [nvarchar](max) NULL,
    [BillType]        [int] NULL,
    [StatusResponse]  [nvarchar](250) NULL
);
