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
    [MatPrice]     [int] NULL,
    [BaseDomain] [nvarchar](max) NULL,
    [SpecialPrice] [int] NULL,
    [SpecialPriceDate] [datetime] NULL,
    [VatType] [nvarchar](100) NULL,
    [GrpSyncDate] [datetime] NULL,
    [MatSyncDate] [datetime] NULL,
    [ImgSyncDate] [datetime] NULL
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
    [BReSellType]   [uniqueidentifier] NULL,
    [bCustomers] [bit] NULL,
    [UnKnownMatID] [uniqueidentifier] NULL,
    [UnKnownMtName] [nvarchar](250) NULL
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
    [Name] [nvarchar](250) NULL,
    [Number] [int] NULL,
    [LatinName] [nvarchar](250) NULL,
    [Notes] [nvarchar](250) NULL,
    [ParentID] [uniqueidentifier] NULL,
    [Length] [float] NULL,
    [Width] [float] NULL,
    [Height] [float] NULL,
    [Weight] [float] NULL,
    [CostJobID] [uniqueidentifier] NULL,
    [AccID] [uniqueidentifier] NULL,
    [ExSMask1] [float] NULL,
    [ExSMask2] [float] NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE()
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
    [UpdatedAt] [datetime] NULL,
    [RegistrationNum] [nvarchar](100) NULL,
    [CustType]        [int] DEFAULT 0,
    [Telex] [nvarchar](250) NULL,
    [Phone1] [nvarchar](100) NULL,
    [Prefix] [nvarchar](250) NULL,
    [Nationality] [nvarchar](250) NULL,
    [Area] [nvarchar](250) NULL
);

CREATE TABLE [dbo].[mnrAcc] (
    [ID]        [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number]    [int] NULL,
    [Code]      [nvarchar](100) NULL,
    [Name]      [nvarchar](250) NULL,
    [ParentID]  [uniqueidentifier] NULL,
    [CustID]    [uniqueidentifier] NULL,
    [UpdatedAt] [datetime] NULL,
    [LatinName] [nvarchar](250) NULL,
    [Notes] [nvarchar](250) NULL,
    [FinalAccID] [uniqueidentifier] NULL,
    [Type] [int] NULL,
    [BudgetType] [int] NULL,
    [Budget] [float] NULL,
    [MatchDate] [datetime] NULL,
    [DeBIT] [float] NULL,
    [Credit] [float] NULL,
    [CurrencyID] [uniqueidentifier] NULL,
    [CurrencyVal] [float] NULL,
    [ActivityID] [uniqueidentifier] NULL,
    [NSons] [int] NULL,
    [UseFlage] [int] NULL,
    [Balanced] [int] NULL,
    [DirType] [int] NULL,
    [ExSMask1] [bigint] NULL,
    [ExSMask2] [bigint] NULL,
    [bEnterCostJob] [bit] NULL,
    [TaxAccID] [uniqueidentifier] NULL,
    [bUseTax] [bit] NULL,
    [bTaxFixed] [bit] NULL,
    [TaxValue] [float] NULL,
    [CreatedAt] [datetime] NULL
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
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE(),
    [NewCode] [nvarchar](100) NULL,
    [GrpID] [uniqueidentifier] NULL,
    [LatinName] [nvarchar](250) NULL,
    [Type] [int] NULL,
    [Shasseh] [int] NULL,
    [Spec] [nvarchar](250) NULL,
    [Company] [nvarchar](250) NULL,
    [Vendor] [nvarchar](250) NULL,
    [Quality] [nvarchar](250) NULL,
    [Provenance] [nvarchar](250) NULL,
    [Location] [nvarchar](250) NULL,
    [Length] [float] NULL,
    [Width] [float] NULL,
    [Height] [float] NULL,
    [Weight] [float] NULL,
    [Brand] [nvarchar](250) NULL,
    [Notes] [nvarchar](max) NULL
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
    [CustID]       [uniqueidentifier] NULL,
    [BillType]      [int] DEFAULT 1,
    [ExpenseType]   [nvarchar](100) NULL,
    [LinkID]        [uniqueidentifier] NULL,
    [QrCode]        [nvarchar](100) NULL,
    [EFaturaNumber] [nvarchar](max) NULL,
    [Profits] [float] NULL,
    [Status] [int] NULL,
    [BranchID] [uniqueidentifier] NULL,
    [Vendor] [nvarchar](250) NULL,
    [Class] [nvarchar](250) NULL,
    [Str1] [nvarchar](250) NULL,
    [Str2] [nvarchar](250) NULL,
    [Str3] [nvarchar](250) NULL,
    [Str4] [nvarchar](250) NULL,
    [Str5] [nvarchar](250) NULL,
    [Date1] [datetime] NULL,
    [Date2] [datetime] NULL,
    [Date3] [datetime] NULL,
    [InsuranceID] [uniqueidentifier] NULL,
    [InsurCardNum] [nvarchar](100) NULL,
    [InsurExpDate] [datetime] NULL,
    [InsurRate] [float] NULL,
    [InsurMaxVal] [float] NULL,
    [InsurClass] [nvarchar](100) NULL,
    [InsurNetwork] [nvarchar](100) NULL,
    [InsurNotes] [nvarchar](max) NULL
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
    [VATRatio]   [float] NULL,
    [SourceName] [nvarchar](250) NULL,
    [SourceCode] [nvarchar](100) NULL,
    [Extra] [float] NULL,
    [Bonus1] [float] NULL,
    [Bonus2] [float] NULL,
    [Bonus3] [float] NULL,
    [Bonus4] [float] NULL,
    [Bonus5] [float] NULL,
    [CostItem] [float] NULL,
    [Vendor] [nvarchar](250) NULL,
    [Length] [float] NULL,
    [Width] [float] NULL,
    [Height] [float] NULL,
    [Class] [nvarchar](250) NULL,
    [Cnt] [int] NULL,
    [RelNum] [int] NULL,
    [Status] [int] NULL,
    [ExpireDate] [datetime] NULL,
    [ProductDate] [datetime] NULL,
    [ProvideDate] [datetime] NULL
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
    [Notes]    [nvarchar](max) NULL,
    [mnrEntryID] [uniqueidentifier] NULL,
    [CurrencyID] [uniqueidentifier] NULL,
    [CurrencyVal] [float] NULL,
    [SalesmanID] [uniqueidentifier] NULL,
    [CostJobID] [uniqueidentifier] NULL,
    [ContraAccID] [uniqueidentifier] NULL,
    [Date] [datetime] NULL,
    [Class] [nvarchar](250) NULL,
    [Vendor] [nvarchar](250) NULL,
    [CurrencyVal2] [float] NULL,
    [ItemType] [int] NULL,
    [TaxType] [int] NULL,
    [Tax] [float] NULL,
    [EntityName] [nvarchar](250) NULL,
    [TaxNum] [nvarchar](250) NULL,
    [InvoiceNum] [nvarchar](250) NULL,
    [TaxAccID] [uniqueidentifier] NULL
);

-- ==== MDS ====

-- The tables the MDS sync exports (rows changed since the last export, by UpdatedAt), the login it
-- reads (mnrDistOptions, flag 2), and the ones it writes the bills MDS hands over into. mnrBill,
-- mnrBillItem and mnrBillDisc hold the columns MDS writes; other integrations write them too.
CREATE TABLE [dbo].[mnrDistQuiz] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number] [int] NULL,
    [Code] [nvarchar](250) NULL,
    [Name] [nvarchar](250) NULL,
    [LatinName] [nvarchar](250) NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE()
);
CREATE TABLE [dbo].[mnrDistQuizItem] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number] [int] NULL,
    [ParentID] [uniqueidentifier] NULL,
    [Question] [nvarchar](250) NULL,
    [QuestionType] [int] NULL
);
CREATE TABLE [dbo].[mnrDistMultiAnswer] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number] [int] NULL,
    [ParentID] [uniqueidentifier] NULL,
    [ParentItemID] [uniqueidentifier] NULL,
    [Answer] [nvarchar](250) NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE()
);
CREATE TABLE [dbo].[mnrAccItem] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [ParentID] [uniqueidentifier] NULL,
    [AccID] [uniqueidentifier] NULL,
    [Number] [float] NULL,
    [Value] [float] NULL,
    [Type] [int] NULL
);
CREATE TABLE [dbo].[mnrQuizVisitAnswer] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [VisitID] [uniqueidentifier] NULL,
    [QuizID] [uniqueidentifier] NULL,
    [QuesID] [uniqueidentifier] NULL,
    [QuestionType] [int] NULL,
    [Answer] [nvarchar](250) NULL,
    [AnswerID] [uniqueidentifier] NULL,
    [UserID] [uniqueidentifier] NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE()
);
CREATE TABLE [dbo].[mnrDistUnitQuiz] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number] [int] NULL,
    [DistUnitID] [uniqueidentifier] NULL,
    [QuizID] [uniqueidentifier] NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE()
);
CREATE TABLE [dbo].[mnrRackPortion] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [AccID] [uniqueidentifier] NULL,
    [UserID] [uniqueidentifier] NULL,
    [VisitID] [uniqueidentifier] NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE()
);
CREATE TABLE [dbo].[mnrRackPortionItem] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [ParentID] [uniqueidentifier] NULL,
    [CompanyID] [uniqueidentifier] NULL,
    [ContGrpID] [uniqueidentifier] NULL,
    [Percent] [float] NULL
);
CREATE TABLE [dbo].[mnrDistContGrp] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number] [int] NULL,
    [Code] [nvarchar](250) NULL,
    [Name] [nvarchar](250) NULL,
    [LatinName] [nvarchar](250) NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE()
);
CREATE TABLE [dbo].[mnrDistTerms] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number] [int] NULL,
    [OldName] [nvarchar](250) NULL,
    [NewName] [nvarchar](250) NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE()
);
CREATE TABLE [dbo].[mnrCurHistory] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [CurrencyID] [uniqueidentifier] NULL,
    [CurrencyVal] [float] NULL,
    [Date] [datetime] NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE()
);

-- mnrFileOption: the ERP's options; Number 65648 lists the languages (0 the basic one) as "ar,en,fr,tr" flags.
CREATE TABLE [dbo].[mnrFileOption] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number] [int] NULL,
    [Value] [int] NULL,
    [StrValue1] [nvarchar](250) NULL,
    [StrValue2] [nvarchar](250) NULL,
    [StrValue3] [nvarchar](250) NULL,
    [StrValue4] [nvarchar](250) NULL,
    [StrValue5] [nvarchar](250) NULL,
    [StrValue6] [nvarchar](250) NULL,
    [G1] [uniqueidentifier] NULL,
    [G2] [uniqueidentifier] NULL,
    [G3] [uniqueidentifier] NULL,
    [UserID] [uniqueidentifier] NULL,
    [iValue1] [int] NULL,
    [iValue2] [int] NULL,
    [iValue3] [int] NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE()
);
CREATE TABLE [dbo].[mnrUserObject] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number] [int] NULL,
    [UserID] [uniqueidentifier] NULL,
    [Object] [int] NULL,
    [TypeID] [uniqueidentifier] NULL,
    [Open] [int] NULL,
    [Add] [int] NULL,
    [Edit] [int] NULL,
    [Delete] [int] NULL,
    [Browse] [int] NULL,
    [PrINT] [int] NULL,
    [Type] [int] NULL,
    [BrowsPost] [int] NULL,
    [AddPost] [int] NULL,
    [EditPost] [int] NULL,
    [DeletePost] [int] NULL,
    [PrINTPost] [int] NULL,
    [Post] [int] NULL,
    [GenEntry] [int] NULL,
    [PostEntry] [int] NULL,
    [ReadPrice] [int] NULL,
    [ChangePrice] [int] NULL,
    [Sms] [int] NULL,
    [bCheck] [int] NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE()
);
CREATE TABLE [dbo].[mnrUsers] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number] [int] NULL,
    [Name] [nvarchar](250) NULL,
    [LName] [nvarchar](250) NULL,
    [Password] [nvarchar](250) NULL,
    [UID] [nvarchar](250) NULL,
    [Security] [bit] NULL,
    [Department] [nvarchar](250) NULL,
    [DepartmentManager] [nvarchar](250) NULL,
    [Address] [nvarchar](250) NULL,
    [EMail] [nvarchar](250) NULL,
    [MaxDisc] [float] NULL,
    [MinPrice] [int] NULL,
    [bDisable] [bit] NULL,
    [FirstName] [nvarchar](250) NULL,
    [LastName] [nvarchar](250) NULL,
    [Website] [nvarchar](250) NULL,
    [Organization] [nvarchar](250) NULL,
    [Responsibility] [nvarchar](250) NULL,
    [Phone1] [nvarchar](250) NULL,
    [Phone2] [nvarchar](250) NULL,
    [Mobile] [nvarchar](250) NULL,
    [SalesmanID] [uniqueidentifier] NULL,
    [bAudit] [bit] NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE()
);
CREATE TABLE [dbo].[mnrUserDiscSec] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [UserID] [uniqueidentifier] NULL,
    [TypeID] [uniqueidentifier] NULL,
    [MinPrice] [int] NULL,
    [MaxDisc] [float] NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE()
);

-- mnrImage: the pictures ImageExporter adds to the export archive (ImageType: 1 bmp ... 5 png ... 18 pdf).
CREATE TABLE [dbo].[mnrImage] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [ObjID] [uniqueidentifier] NULL,
    [ObjType] [int] NULL,
    [Number] [int] NULL,
    [Notes] [nvarchar](250) NULL,
    [ImageType] [int] NULL,
    [CreateDate] [datetime] NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE(),
    [Picture]   [varbinary](max) NULL
);
CREATE TABLE [dbo].[mnrDistSMS] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [UserName] [nvarchar](250) NULL,
    [Password] [nvarchar](250) NULL,
    [Msg] [nvarchar](250) NULL,
    [Sender] [nvarchar](250) NULL,
    [To] [nvarchar](250) NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE()
);
CREATE TABLE [dbo].[mnrGrpItem] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number] [float] NULL,
    [ParentID] [uniqueidentifier] NULL,
    [GrpID] [uniqueidentifier] NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE()
);
CREATE TABLE [dbo].[mnrCheckAcc] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [AccID] [uniqueidentifier] NULL,
    [UserID] [uniqueidentifier] NULL,
    [DeBIT] [float] NULL,
    [Credit] [float] NULL,
    [CurrencyID] [uniqueidentifier] NULL,
    [CurrencyVal] [float] NULL,
    [ToDate] [datetime] NULL,
    [Date] [datetime] NULL,
    [Notes] [nvarchar](250) NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE()
);
CREATE TABLE [dbo].[mnrDistUnitLocation] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [ObjID] [uniqueidentifier] NULL,
    [ObjType] [int] NULL,
    [Longitude] [float] NULL,
    [Latitude] [float] NULL,
    [Altitude] [float] NULL,
    [UserID] [uniqueidentifier] NULL,
    [Date] [datetime] NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE()
);
CREATE TABLE [dbo].[mdsversion] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Version] [int] NULL,
    [UDate] [nvarchar](250) NULL,
    [Msg] [nvarchar](250) NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE()
);
CREATE TABLE [dbo].[mnrDistPaths] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number] [float] NULL,
    [Name] [nvarchar](250) NULL,
    [LatinName] [nvarchar](250) NULL,
    [bHoliday] [int] NULL,
    [ExSMask1] [float] NULL,
    [ExSMask2] [float] NULL,
    [IsActive] [int] NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE()
);
CREATE TABLE [dbo].[mnrPay] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number] [int] NULL,
    [Date] [datetime] NULL,
    [Notes] [nvarchar](250) NULL,
    [CurrencyID] [uniqueidentifier] NULL,
    [CurrencyVal] [float] NULL,
    [PayTypeID] [uniqueidentifier] NULL,
    [AccID] [uniqueidentifier] NULL,
    [BranchID] [uniqueidentifier] NULL,
    [CostJobID] [uniqueidentifier] NULL,
    [SalesmanID] [uniqueidentifier] NULL,
    [UserID] [uniqueidentifier] NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE()
);
CREATE TABLE [dbo].[mnrPayTerm] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [ParentID] [uniqueidentifier] NULL,
    [Number] [int] NULL,
    [Val] [float] NULL,
    [Type] [int] NULL,
    [Cnt] [int] NULL,
    [Notes] [nvarchar](250) NULL,
    [UpdatedAt] [datetime] NULL DEFAULT GETDATE()
);
CREATE TABLE [dbo].[mnrAndBill] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Number] [int] NULL,
    [Date] [datetime] NULL,
    [BillTypeID] [uniqueidentifier] NULL,
    [CustID] [uniqueidentifier] NULL,
    [StoreID] [uniqueidentifier] NULL,
    [UserID] [uniqueidentifier] NULL,
    [Total] [float] NULL,
    [Notes] [nvarchar](250) NULL
);
CREATE TABLE [dbo].[mnrAndBillItem] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [ParentID] [uniqueidentifier] NULL,
    [Number] [int] NULL,
    [MatID] [uniqueidentifier] NULL,
    [Qty] [float] NULL,
    [Price] [float] NULL,
    [Notes] [nvarchar](250) NULL
);
CREATE TABLE [dbo].[mnrBillPay] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [mnrBillID] [uniqueidentifier] NULL,
    [PayTypeID] [uniqueidentifier] NULL,
    [Value] [float] NULL,
    [CurrencyID] [uniqueidentifier] NULL,
    [CurrencyVal] [float] NULL
);
CREATE TABLE [dbo].[mnrBillSN] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [mnrBillItemID] [uniqueidentifier] NULL,
    [MatID] [uniqueidentifier] NULL,
    [SN] [nvarchar](250) NULL
);
CREATE TABLE [dbo].[mnrSNStore] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [MatID] [uniqueidentifier] NULL,
    [StoreID] [uniqueidentifier] NULL,
    [SN] [nvarchar](250) NULL,
    [Qty] [float] NULL
);
CREATE TABLE [dbo].[mnrDistOptions] (
    [ID] [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [flag] [int] NULL,
    [username] [nvarchar](250) NULL,
    [password] [nvarchar](250) NULL
);

-- ==== DTTS ====
-- The track-and-trace account and address, branch accounts, the drug list and the packs of each
-- bill (Status 0 pending, 1 notified, 2 held back: drug not on the drug list). A pack's GLN is the
-- party its notification names: the receiver of a transfer, the sender of an accepted pack, the
-- GLN a sale carries.
CREATE TABLE [dbo].[mnrDTTSSetting] (
    [ID]        [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [URL]       [nvarchar](250) NULL,
    [bBranches] [bit] NULL,
    [Account]   [nvarchar](100) NULL,
    [Password]  [nvarchar](100) NULL
);

CREATE TABLE [dbo].[mnrDTTSStore] (
    [StoreID]  [uniqueidentifier] NOT NULL PRIMARY KEY,
    [GLN]      [nvarchar](13) NULL,
    [UserName] [nvarchar](100) NULL,
    [Password] [nvarchar](100) NULL
);

CREATE TABLE [dbo].[mnrAvailableDrug] (
    [ID]       [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [GTIN]     [nvarchar](14) NULL,
    [DrugName] [nvarchar](250) NULL
);

CREATE TABLE [dbo].[mnrDTTSBillItem] (
    [ID]                [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [BillID]            [uniqueidentifier] NULL,
    [Number]            [int] NULL,
    [BillType]          [int] NULL,
    [bInOut]            [int] NULL,
    [BillDate]          [datetime] NULL,
    [StoreID]           [uniqueidentifier] NULL,
    [GTIN]              [nvarchar](14) NULL,
    [SN]                [nvarchar](50) NULL,
    [BN]                [nvarchar](50) NULL,
    [XD]                [datetime] NULL,
    [GLN]               [nvarchar](13) NULL,
    [PatientNationalID] [bigint] NULL,
    [PrescriptionID]    [nvarchar](50) NULL,
    [DR]                [nvarchar](10) NULL,
    [Explanation]       [nvarchar](250) NULL,
    [Status]            [int] NOT NULL DEFAULT 0,
    [NotificationID]    [nvarchar](50) NULL
);

-- ==== ElbeviaWeb (replication) ====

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

-- ==== Syrian ====

-- mnrBill: BillType is the kind the tax service is told (2 expense, 5 returned, others sales); LinkID the bill
-- a return refers to; EFaturaNumber gets the tax verification text.





-- mnrBillTax: a bill's taxes (code and amount).
CREATE TABLE [dbo].[mnrBillTax] (
    [ID]      [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [BillID]  [uniqueidentifier] NOT NULL,
    [TaxCode] [nvarchar](50) NULL,
    [Value]   [float] NOT NULL DEFAULT 0
);

-- mnrBillIntegration: one row per bill and outside system (SystemFlag 4 Syrian tax service); Status 1 accepted.
-- mnrBillIntegration: each bill's result at an outside tax service (SystemFlag 5 = ZATCA).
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

-- ==== Vertex ====

-- The shop settings (address, token in TokenAPI, prices, VAT class, sync dates), import and export options;
-- tables other sections declare too get the columns the Vertex sync adds.

-- mnrVertexStore: the shop's stores by name and the ERP store their orders go to.
CREATE TABLE [dbo].[mnrVertexStore] (
    [ID]        [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Name]      [nvarchar](250) NULL,
    [mnrStorID] [uniqueidentifier] NULL
);

CREATE TABLE [dbo].[mnrVertexExport] (
    [ID]               [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [bGrpMat]          [bit] NULL,
    [bExpQty]          [bit] NULL,
    [bNewGrp]          [bit] NULL,
    [bNew]             [bit] NULL,
    [bUpdate]          [bit] NULL,
    [bExpImage]        [bit] NULL,
    [bEmptyMat]        [bit] NULL,
    [bConsumMat]       [bit] NULL,
    [bNewBranchGrpExp] [bit] NULL,
    [StoreName]        [nvarchar](250) NULL
);

-- mnrVertexGroup: the groups exported when not all are (bGrpMat 0).
CREATE TABLE [dbo].[mnrVertexGroup] (
    [ID]          [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [GrpID]       [uniqueidentifier] NULL,
    [GrpSyncDate] [datetime] NULL
);

CREATE TABLE [dbo].[mnrVertexCustmLang] (
    [ID]         [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [Lang]       [nvarchar](50) NULL,
    [VertexLang] [nvarchar](50) NULL,
    [LangNumber] [int] NULL,
    [Type]       [int] NULL
);

-- mnrMatPicture: the materials' pictures (ImageType 2 gif, 3 jpeg, 4 png, 5 tiff).
CREATE TABLE [dbo].[mnrMatPicture] (
    [ID]        [uniqueidentifier] NOT NULL DEFAULT NEWID() PRIMARY KEY,
    [ParentID]  [uniqueidentifier] NULL,
    [Picture]   [image] NULL,
    [ImageType] [int] NULL,
    [Notes]     [nvarchar](250) NULL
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


-- mnrBill gets a cleared invoice's QR in EFaturaNumber; a customer with a RegistrationNum (VAT number) gets standard invoices.

