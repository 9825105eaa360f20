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
