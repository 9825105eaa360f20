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

-- ==== ElbeviaWeb (replication) ====

-- mnrImage: the pictures ImageExporter adds to the export archive (ImageType: 1 bmp ... 5 png ... 18 pdf).
CREATE TABLE [dbo].[mnrImage] (
    [ID]        [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Picture]   [varbinary](max) NULL,
    [ImageType] [int] NULL
);

CREATE TABLE [dbo].[mnrRepSubscribers] (
    [ID]          [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Name]        [nvarchar](250) NULL,
    [FilePathOut] [nvarchar](500) NULL,
    [FilePathIn]  [nvarchar](500) NULL,
    [PointExport] [int] NULL,
    [failpoint]   [int] NULL
);

CREATE TABLE [dbo].[mnrrepcurrentprop] (
    [ID]    [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [isrun] [bit] NULL
);

-- The change log the replication triggers write; Number counts up.
CREATE TABLE [dbo].[mnrRepTblsRecActionExport] (
    [ID]        [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [TableName] [nvarchar](128) NULL,
    [RecID]     [uniqueidentifier] NULL,
    [Action]    [int] NULL,
    [Number]    [int] NULL
);

CREATE TABLE [dbo].[mnrRepFileExported] (
    [ID]           [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Name]         [nvarchar](260) NULL,
    [Date]         [datetime] NULL,
    [SubscriberID] [uniqueidentifier] NULL
);

CREATE TABLE [dbo].[mnrRepNextFileExport] (
    [ID]            [uniqueidentifier] NOT NULL PRIMARY KEY,
    [NextID]        [uniqueidentifier] NULL,
    [ToSubGUID]     [uniqueidentifier] NULL,
    [RepStartPoint] [int] NULL
);

CREATE TABLE [dbo].[mnr_tmp_mnrRepNextFileExport] (
    [ID]            [uniqueidentifier] NOT NULL PRIMARY KEY,
    [NextID]        [uniqueidentifier] NULL,
    [ToSubGUID]     [uniqueidentifier] NULL,
    [RepStartPoint] [int] NULL
);

CREATE TABLE [dbo].[mnrrepfileimported] (
    [ID]            [uniqueidentifier] NOT NULL PRIMARY KEY,
    [Date]          [datetime] NULL,
    [Name]          [nvarchar](260) NULL,
    [Flag]          [int] NULL,
    [subsecriberID] [uniqueidentifier] NULL
);

CREATE TABLE [dbo].[mnrrepnextfileimport] (
    [ID]        [uniqueidentifier] NOT NULL,
    [Date]      [datetime] NULL,
    [SubGuid]   [uniqueidentifier] NULL,
    [ToSubGuid] [uniqueidentifier] NULL,
    [NextID]    [uniqueidentifier] NULL,
    [Dirty]     [int] NULL
);
