-- Tables of the ElbeviaWeb replication (Upgrade SQL Files, ElbeviaWebService).
-- Each table is its own batch: a table that is there already is passed over.

CREATE TABLE [dbo].[mnrRepSubscribers] (
    [ID]          [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Name]        [nvarchar](250) NULL,
    [FilePathOut] [nvarchar](500) NULL,
    [FilePathIn]  [nvarchar](500) NULL,
    [PointExport] [int] NULL,
    [failpoint]   [int] NULL
);
GO

CREATE TABLE [dbo].[mnrrepcurrentprop] (
    [ID]    [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [isrun] [bit] NULL
);
GO

CREATE TABLE [dbo].[mnrRepTblsRecActionExport] (
    [ID]        [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [TableName] [nvarchar](128) NULL,
    [RecID]     [uniqueidentifier] NULL,
    [Action]    [int] NULL,
    [Number]    [int] NULL
);
GO

CREATE TABLE [dbo].[mnrRepFileExported] (
    [ID]           [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Name]         [nvarchar](260) NULL,
    [Date]         [datetime] NULL,
    [SubscriberID] [uniqueidentifier] NULL
);
GO

CREATE TABLE [dbo].[mnrRepNextFileExport] (
    [ID]            [uniqueidentifier] NOT NULL PRIMARY KEY,
    [NextID]        [uniqueidentifier] NULL,
    [ToSubGUID]     [uniqueidentifier] NULL,
    [RepStartPoint] [int] NULL
);
GO

CREATE TABLE [dbo].[mnr_tmp_mnrRepNextFileExport] (
    [ID]            [uniqueidentifier] NOT NULL PRIMARY KEY,
    [NextID]        [uniqueidentifier] NULL,
    [ToSubGUID]     [uniqueidentifier] NULL,
    [RepStartPoint] [int] NULL
);
GO

CREATE TABLE [dbo].[mnrrepfileimported] (
    [ID]            [uniqueidentifier] NOT NULL PRIMARY KEY,
    [Date]          [datetime] NULL,
    [Name]          [nvarchar](260) NULL,
    [Flag]          [int] NULL,
    [subsecriberID] [uniqueidentifier] NULL
);
GO

CREATE TABLE [dbo].[mnrrepnextfileimport] (
    [ID]        [uniqueidentifier] NOT NULL,
    [Date]      [datetime] NULL,
    [SubGuid]   [uniqueidentifier] NULL,
    [ToSubGuid] [uniqueidentifier] NULL,
    [NextID]    [uniqueidentifier] NULL,
    [Dirty]     [int] NULL
);
GO
