-- Tables of the Salla integration (Upgrade SQL Files, SallaService).
-- Each table is its own batch: a table that is there already is passed over.

CREATE TABLE [dbo].[mnrVertexSetting] (
    [ID]           [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [TokenAPI]     [nvarchar](max) NULL,
    [RefreshToken] [nvarchar](max) NULL,
    [VrtxMatRef]   [int] NULL,
    [MnaraMatRef]  [int] NULL,
    [MatPrice]     [int] NULL,
    [BaseDomain] [nvarchar](max) NULL,
    [SpecialPrice] [int] NULL,
    [SpecialPriceDate] [datetime] NULL,
    [VatType] [nvarchar](100) NULL,
    [GrpSyncDate] [datetime] NULL,
    [MatSyncDate] [datetime] NULL,
    [ImgSyncDate] [datetime] NULL
);
GO

CREATE TABLE [dbo].[mnrVertexImport] (
    [ID]            [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [UserID]        [uniqueidentifier] NULL,
    [CustAcc]       [uniqueidentifier] NULL,
    [bSellBill]     [bit] NULL,
    [bReturnBill]   [bit] NULL,
    [DateStartSync] [datetime] NULL,
    [DefaultStore]  [uniqueidentifier] NULL,
    [CostjobID]     [uniqueidentifier] NULL,
    [SellmanID]     [uniqueidentifier] NULL,
    [BSellType]     [uniqueidentifier] NULL,
    [BReSellType]   [uniqueidentifier] NULL,
    [bCustomers] [bit] NULL,
    [UnKnownMatID] [uniqueidentifier] NULL,
    [UnKnownMtName] [nvarchar](250) NULL
);
GO

CREATE TABLE [dbo].[mnrBillStatus] (
    [ID]     [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number] [int] NULL,
    [Slug]   [nvarchar](100) NULL
);
GO

CREATE TABLE [dbo].[MnrApiPayMethod] (
    [ID]     [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number] [int] NULL,
    [AccID]  [uniqueidentifier] NULL,
    [Slug]   [nvarchar](100) NULL
);
GO
