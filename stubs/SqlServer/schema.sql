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

-- ==== Salla ====

-- mnrVertexSetting: the shop settings row; Salla keeps its OAuth2 tokens here and reads its material references and price column.
CREATE TABLE [dbo].[mnrVertexSetting] (
    [ID]           [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [TokenAPI]     [nvarchar](max) NULL,
    [RefreshToken] [nvarchar](max) NULL,
    [VrtxMatRef]   [int] NULL,
    [MnaraMatRef]  [int] NULL,
    [MatPrice]     [int] NULL
);

-- mnrVertexImport: the shop import options (Utility.GetMnrImport).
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
    [BReSellType]   [uniqueidentifier] NULL
);

-- mnrBillStatus: the Salla order statuses (slugs) imported; empty means invoices are imported.
CREATE TABLE [dbo].[mnrBillStatus] (
    [ID]     [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number] [int] NULL,
    [Slug]   [nvarchar](100) NULL
);

-- MnrApiPayMethod: the account each Salla payment method posts to.
CREATE TABLE [dbo].[MnrApiPayMethod] (
    [ID]     [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number] [int] NULL,
    [AccID]  [uniqueidentifier] NULL,
    [Slug]   [nvarchar](100) NULL
);

-- mnrBillType: bill types with their accounts; bIsInput bills bring goods in (returns, purchases, opening stock).
CREATE TABLE [dbo].[mnrBillType] (
    [ID]            [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number]        [int] NULL,
    [Name]          [nvarchar](250) NULL,
    [bIsInput]      [bit] NULL,
    [DefAccID]      [uniqueidentifier] NULL,
    [DefMatAccID]   [uniqueidentifier] NULL,
    [DefExtraAccID] [uniqueidentifier] NULL,
    [DefDiscAccID]  [uniqueidentifier] NULL,
    [DefVATAccID]   [uniqueidentifier] NULL,
    [bAutoPost]     [bit] NULL,
    [bAutoEntry]    [bit] NULL
);

CREATE TABLE [dbo].[mnrCurrency] (
    [ID]          [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Name]        [nvarchar](250) NULL,
    [ISOCode]     [nvarchar](10) NULL,
    [CurrencyVal] [float] NULL
);

CREATE TABLE [dbo].[mnrStore] (
    [ID]   [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Code] [nvarchar](100) NULL,
    [Name] [nvarchar](250) NULL
);

CREATE TABLE [dbo].[mnrCust] (
    [ID]        [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number]    [int] NULL,
    [Name]      [nvarchar](250) NULL,
    [LatinName] [nvarchar](250) NULL,
    [Suffix]    [nvarchar](250) NULL,
    [Mobile]    [nvarchar](100) NULL,
    [Email]     [nvarchar](250) NULL,
    [City]      [nvarchar](250) NULL,
    [Street]    [nvarchar](250) NULL,
    [Country]   [nvarchar](250) NULL,
    [Barcode]   [nvarchar](100) NULL,
    [CreatedAt] [datetime] NULL,
    [UpdatedAt] [datetime] NULL
);

CREATE TABLE [dbo].[mnrAcc] (
    [ID]        [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number]    [int] NULL,
    [Code]      [nvarchar](100) NULL,
    [Name]      [nvarchar](250) NULL,
    [ParentID]  [uniqueidentifier] NULL,
    [CustID]    [uniqueidentifier] NULL,
    [UpdatedAt] [datetime] NULL
);

-- mnrMaterial: materials, their units (rates to unit 1) and price columns (per unit 1..5, then single prices).
CREATE TABLE [dbo].[mnrMaterial] (
    [ID]        [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number]    [int] NULL,
    [Code]      [nvarchar](100) NULL,
    [Name]      [nvarchar](250) NULL,
    [Model]     [nvarchar](250) NULL,
    [Barcode1] [nvarchar](100) NULL, [Barcode2] [nvarchar](100) NULL, [Barcode3] [nvarchar](100) NULL, [Barcode4] [nvarchar](100) NULL, [Barcode5] [nvarchar](100) NULL,
    [DefUnit]   [int] NULL,
    [Unit2Rate] [float] NULL, [Unit3Rate] [float] NULL, [Unit4Rate] [float] NULL, [Unit5Rate] [float] NULL,
    [EndUser1] [float] NULL, [EndUser2] [float] NULL, [EndUser3] [float] NULL, [EndUser4] [float] NULL, [EndUser5] [float] NULL,
    [Whole1] [float] NULL, [Whole2] [float] NULL, [Whole3] [float] NULL, [Whole4] [float] NULL, [Whole5] [float] NULL,
    [Retail1] [float] NULL, [Retail2] [float] NULL, [Retail3] [float] NULL, [Retail4] [float] NULL, [Retail5] [float] NULL,
    [Export1] [float] NULL, [Export2] [float] NULL, [Export3] [float] NULL, [Export4] [float] NULL, [Export5] [float] NULL,
    [Import1] [float] NULL, [Import2] [float] NULL, [Import3] [float] NULL, [Import4] [float] NULL, [Import5] [float] NULL,
    [Dealer1] [float] NULL, [Dealer2] [float] NULL, [Dealer3] [float] NULL, [Dealer4] [float] NULL, [Dealer5] [float] NULL,
    [General1] [float] NULL, [General2] [float] NULL, [General3] [float] NULL, [General4] [float] NULL, [General5] [float] NULL,
    [Vendor1] [float] NULL, [Vendor2] [float] NULL, [Vendor3] [float] NULL, [Vendor4] [float] NULL, [Vendor5] [float] NULL,
    [SellPrice] [float] NULL, [LastSellPrice] [float] NULL, [LastPurchasePrice] [float] NULL, [AvgCostPrice] [float] NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE()
);

CREATE TABLE [dbo].[mnrBill] (
    [ID]           [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number]       [float] NULL,
    [Date]         [datetime] NULL,
    [AccCustID]    [uniqueidentifier] NULL,
    [AccCustName]  [nvarchar](max) NULL,
    [PayType]      [int] NULL,
    [AccAccountID] [uniqueidentifier] NULL,
    [CurrencyID]   [uniqueidentifier] NULL,
    [CurrencyVal]  [float] NULL,
    [Notes]        [nvarchar](max) NULL,
    [Total]        [float] NULL,
    [TotalItem]    [float] NULL,
    [TotalExtra]   [float] NULL,
    [TotalDisc]    [float] NULL,
    [ItemsExtra]   [float] NULL,
    [ItemsDisc]    [float] NULL,
    [StoreID]      [uniqueidentifier] NULL,
    [CostJobID]    [uniqueidentifier] NULL,
    [BillTypeID]   [uniqueidentifier] NULL,
    [ParentType]   [int] NULL,
    [SalesmanID]   [uniqueidentifier] NULL,
    [UserID]       [uniqueidentifier] NULL,
    [VAT]          [float] NULL,
    [TimeIn]       [datetime] NULL,
    [IsPosted]     [int] NULL,
    [TotalPaid]    [float] NULL,
    [EBillType]    [int] NULL,
    [Str6]         [nvarchar](250) NULL,
    [CustID]       [uniqueidentifier] NULL
);

CREATE TABLE [dbo].[mnrBillItem] (
    [ID]         [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [mnrBillID]  [uniqueidentifier] NULL,
    [Number]     [int] NULL,
    [MatID]      [uniqueidentifier] NULL,
    [StoreID]    [uniqueidentifier] NULL,
    [CostJobID]  [uniqueidentifier] NULL,
    [Qty1] [float] NULL, [Qty2] [float] NULL, [Qty3] [float] NULL, [Qty4] [float] NULL, [Qty5] [float] NULL,
    [Unit]       [int] NULL,
    [Price]      [float] NULL,
    [Disc]       [float] NULL,
    [Notes]      [nvarchar](max) NULL,
    [SalesmanID] [uniqueidentifier] NULL,
    [VAT]        [float] NULL,
    [VATRatio]   [float] NULL
);

CREATE TABLE [dbo].[mnrBillDisc] (
    [ID]          [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [mnrBillID]   [uniqueidentifier] NULL,
    [Number]      [int] NULL,
    [AccID]       [uniqueidentifier] NULL,
    [Disc]        [float] NULL,
    [Extra]       [float] NULL,
    [CurrencyID]  [uniqueidentifier] NULL,
    [CurrencyVal] [float] NULL,
    [Notes]       [nvarchar](max) NULL,
    [Vendor]      [nvarchar](250) NULL,
    [CostJobID]   [uniqueidentifier] NULL,
    [SalesmanID]  [uniqueidentifier] NULL
);

-- mnrEntry / mnrEntryItem: journal entries (mnrPrcBill_GenEntry writes a bill's entry).
CREATE TABLE [dbo].[mnrEntry] (
    [ID]          [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number]      [int] NULL,
    [Date]        [datetime] NULL,
    [BillID]      [uniqueidentifier] NULL,
    [CurrencyID]  [uniqueidentifier] NULL,
    [CurrencyVal] [float] NULL,
    [Debit]       [float] NULL,
    [Credit]      [float] NULL,
    [IsPosted]    [bit] NULL,
    [Notes]       [nvarchar](max) NULL
);

CREATE TABLE [dbo].[mnrEntryItem] (
    [ID]       [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [ParentID] [uniqueidentifier] NULL,
    [Number]   [int] NULL,
    [AccID]    [uniqueidentifier] NULL,
    [Debit]    [float] NULL,
    [Credit]   [float] NULL,
    [Notes]    [nvarchar](max) NULL
);

-- ==== Saudi ====
-- ZATCA_SETTING: one row, the CSR configuration (ENVIRONMENT 0 non-production, 1 simulation, 2 production),
-- the ZATCA API base URL and OTP, and the seller's address and CRN.
CREATE TABLE [dbo].[ZATCA_SETTING] (
    [ID] [int] NULL, [GENERATE_CERTIFICATE] [int] NULL, [ENVIRONMENT] [int] NULL, [IS_HOTEL] [int] NULL,
    [BASE_URL] [nvarchar](500) NULL, [OTP] [nvarchar](50) NULL,
    [COMMON_NAME] [nvarchar](250) NULL, [SERIAL_NUMBER] [nvarchar](250) NULL, [ORGANIZATION_IDENTIFIER] [nvarchar](50) NULL,
    [ORGANIZATION_UNIT_NAME] [nvarchar](250) NULL, [ORGANIZATION_NAME] [nvarchar](250) NULL, [COUNTRY_NAME] [nvarchar](10) NULL,
    [INVOICE_TYPE] [nvarchar](10) NULL, [LOCATION_ADDRESS] [nvarchar](250) NULL, [INDUSTRY_BUSINESS_CATEGORY] [nvarchar](250) NULL,
    [CRN] [nvarchar](50) NULL, [STREET_NAME] [nvarchar](250) NULL, [BUILDING_NUMBER] [nvarchar](20) NULL,
    [CITY_SUBDIVISION_NAME] [nvarchar](250) NULL, [CITY_NAME] [nvarchar](250) NULL, [POSTAL_ZONE] [nvarchar](20) NULL
);

-- ZATCA_EGS_DETAILS: the EGS unit: onboarding request id, last invoice counter and hash, key and production CSID.
CREATE TABLE [dbo].[ZATCA_EGS_DETAILS] (
    [REQUEST_ID] [nvarchar](100) NULL, [PIH_Content] [nvarchar](100) NULL, [LAST_ICV] [int] NULL,
    [PRIVATE_KEY] [nvarchar](max) NULL, [BINARY_SECURITY_TOKEN] [nvarchar](max) NULL, [SECRET] [nvarchar](250) NULL
);

-- mnrBillIntegration: each bill's result at an outside tax service (SystemFlag 5 = ZATCA).
CREATE TABLE [dbo].[mnrBillIntegration] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY, [Number] [int] NULL, [BillID] [uniqueidentifier] NULL,
    [Date] [datetime] NULL, [SystemFlag] [int] NULL, [BillApiResponse] [nvarchar](max) NULL, [Status] [int] NULL,
    [Response] [nvarchar](max) NULL, [BillType] [int] NULL, [StatusResponse] [nvarchar](250) NULL
);

ALTER TABLE mnrBill ADD [EFaturaNumber] [nvarchar](max) NULL;
ALTER TABLE mnrCust ADD [TaxNumber] [nvarchar](50) NULL;
