/*
 * Plain data classes that hold values and have no behaviour of their own. They nest in a few
 * trees. VertexBill holds Product lines, and each Product may point to a ProductVar with up to
 * four VarItem entries. VrtxProductRec holds its store quantities, categories, texts and special
 * prices as lists. ElbeviaBill holds BillItemRec lines and EntryItem extra or discount rows. Every
 * list property starts as an empty list, so a new object can be iterated at once without a null
 * check. Nothing is shared between instances and no call order applies.
 */
using System;
using System.Collections.Generic;

namespace VertexIntClassLibrary
{
    // The Vertex shop's records as its integration API sends and receives them, and the ERP records
    // the Vertex sync builds from them.

    public class Lang
    {
        public Guid ID { get; set; }
        public string Code { get; set; }
    }

    public class Customer
    {
        /// <summary>
        /// ID and AccID are plain Guids, so an unset one reads as Guid.Empty. That is also the
        /// value Utility.IsCustFound returns when no customer matches, so an unset ID and a missing
        /// customer look the same.
        /// </summary>
        public Guid ID { get; set; }
        public int Number { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CustGrpName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Company { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string CountryName { get; set; }
        public string RegionName { get; set; }
        public Guid AccID { get; set; }
    }

    public class VrtxCurrency
    {
    }

    public class VertexBill
    {
        public Guid ID { get; set; }
        /// <summary>
        /// Number is text here, unlike the int Number of ElbeviaBill and BillItemRec, so a shop
        /// number that is not digits cannot go straight into those.
        /// </summary>
        public string Number { get; set; }
        public DateTime cDate { get; set; }
        public string StoreName { get; set; }
        public Guid StoreId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Telephone { get; set; }
        public string Email { get; set; }
        public Guid CustID { get; set; }
        public string CurrencySymbole { get; set; }
        public Guid CurrencyID { get; set; }
        public double CurrencyVal { get; set; }
        public double TotalShp { get; set; }
        public double TotalVat { get; set; }
        /// <summary>
        /// Total is nullable, so a missing total stays null rather than reading as 0. ElbeviaBill's
        /// Total starts at 0 instead.
        /// </summary>
        public double? Total { get; set; }
        /// <summary>
        /// ListProduct and ProductList are two separate lists, each started empty. Filling one
        /// leaves the other empty, so a reader must use the same list the writer filled.
        /// </summary>
        public List<Product> ListProduct { get; set; } = new List<Product>();
        public List<Product> ProductList { get; set; } = new List<Product>();
    }

    public class Product
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string Upc { get; set; }
        public string Model { get; set; }
        public string Sku { get; set; }
        public string VrtMatName { get; set; }
        public bool IsMatFound { get; set; }
        /// <summary>
        /// ProductVarId and the ProductVar reference are set independently: the Guid defaults to
        /// Guid.Empty and the reference to null. Setting one does not fill the other.
        /// </summary>
        public Guid ProductVarId { get; set; }
        public ProductVar ProductVar { get; set; }
        public double Qty { get; set; }
        public double Price { get; set; }
        public double VAT { get; set; }
        /// <summary>
        /// Height, Width and Length are nullable like the dimensions of BillItemRec, so an absent
        /// size can pass through as null rather than 0.
        /// </summary>
        public double? Height { get; set; }
        public double? Width { get; set; }
        public double? Length { get; set; }
        public int DefUnit { get; set; }
        /// <summary>
        /// Unit2Rate to Unit5Rate are plain doubles and default to 0 when not set.
        /// </summary>
        public double Unit2Rate { get; set; }
        public double Unit3Rate { get; set; }
        public double Unit4Rate { get; set; }
        public double Unit5Rate { get; set; }
    }

    public class ProductVar
    {
        public string Sku { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Var1 to Var4 are each null until assigned, so any of them may be missing and each must
        /// be checked before its ItemName is read.
        /// </summary>
        public VarItem Var1 { get; set; }
        public VarItem Var2 { get; set; }
        public VarItem Var3 { get; set; }
        public VarItem Var4 { get; set; }
    }

    public class VarItem
    {
        public string ItemName { get; set; }
    }

    public class VrtxProduct
    {
        /// <summary>
        /// Holds the same four values as Product's Upc, Sku, Model and Name, under lowercase
        /// property names.
        /// </summary>
        public string upc { get; set; }
        public string sku { get; set; }
        public string model { get; set; }
        public string name { get; set; }
    }

    public class VertxCategory
    {
        /// <summary>
        /// ID is nullable, so "no ID" is null here, unlike the Guid.Empty of the non-nullable IDs
        /// elsewhere in this file.
        /// </summary>
        public Guid? ID { get; set; }
        public string Name { get; set; }
    }

    public class StoreRec
    {
        public List<StoreItem> ItemList { get; set; } = new List<StoreItem>();
    }

    public class StoreItem
    {
        public Guid? ID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Two levels of lists: Data holds StoreRec entries and each of those holds its own StoreItem
    /// list. Both levels start empty, so an empty result iterates without error.
    /// </summary>
    public class StoreFilterResult
    {
        public List<StoreRec> Data { get; set; } = new List<StoreRec>();
    }

    public class Condition
    {
        /// <summary>
        /// All three texts are null unless set; nothing here checks or restricts Operation.
        /// </summary>
        public string PropertyId { get; set; }
        public string Operation { get; set; }
        public string Value { get; set; }
    }

    public class VatClassFilterResult
    {
        /// <summary>
        /// Same shape as StoreFilterResult but one level deep: each TitleItem pairs an ID with a
        /// Title.
        /// </summary>
        public List<TitleItem> Data { get; set; } = new List<TitleItem>();
    }

    public class TitleItem
    {
        public Guid ID { get; set; }
        public string Title { get; set; }
    }

    public class Itemrec
    {
    }

    public class GroupRec
    {
        public Guid ID { get; set; }
        /// <summary>
        /// ParentID is nullable, so a group without a parent can be told apart from one whose
        /// parent is Guid.Empty.
        /// </summary>
        public Guid? ParentID { get; set; }
        public string Name { get; set; }
        public string VertexName { get; set; }
        public string LatinName { get; set; }
        public string Code { get; set; }
    }

    public class VrtxCategoryRec
    {
        public Guid? Id { get; set; }
        public Guid? ParentId { get; set; }
        public string Code { get; set; }
        public bool Top { get; set; }
        /// <summary>
        /// Items carries the texts. Each ItemsRec has its own LangID, which is Guid.Empty when not
        /// set, since it is not nullable.
        /// </summary>
        public List<ItemsRec> Items { get; set; } = new List<ItemsRec>();
    }

    public class ItemsRec
    {
        public string Name { get; set; }
        public string PartName { get; set; }
        public string Description { get; set; }
        public Guid? ParentID { get; set; }
        public Guid LangID { get; set; }
    }

    public class VrtxProductRec
    {
        public Guid? ID { get; set; }
        /// <summary>
        /// Nearly every scalar here is nullable, so an unset value stays null. Price is the
        /// exception: it is a plain double and reads as 0 when not set.
        /// </summary>
        public double? Qty { get; set; }
        public string Barcode { get; set; }
        public int? Type { get; set; }
        public string Shasseh { get; set; }
        public string Sku { get; set; }
        public string Ean { get; set; }
        public string Jan { get; set; }
        public string Isbn { get; set; }
        public string Mpn { get; set; }
        public string Location { get; set; }
        public string Upc { get; set; }
        public string Model { get; set; }
        public double Price { get; set; }
        public Guid? VatClassId { get; set; }
        public Guid? StockStatusId { get; set; }
        public Guid? ManufactId { get; set; }
        public double? Length { get; set; }
        public double? Width { get; set; }
        public double? Height { get; set; }
        public double? Weight { get; set; }
        /// <summary>
        /// FieldName and FieldValue are a loose name and value pair of text. UpdateQty uses the
        /// same pair, and ImagesRec a similar FldName and FldValue.
        /// </summary>
        public string FieldName { get; set; }
        public string FieldValue { get; set; }
        public List<ProductStore> ListStore { get; set; } = new List<ProductStore>();
        public List<ProductCategory> ListProductCategory { get; set; } = new List<ProductCategory>();
        public List<ItemsRec> ListProductItem { get; set; } = new List<ItemsRec>();
        /// <summary>
        /// The special-price rows keep StartDate and EndDate as strings, not DateTime. Nothing here
        /// parses them, so their format is whatever the sender gives.
        /// </summary>
        public List<MwsproductSpecial> ListProductSpecial { get; set; } = new List<MwsproductSpecial>();
    }

    public class ProductStore
    {
        /// <summary>
        /// Both ID and Qty are nullable. This type fills VrtxProductRec.ListStore and
        /// UpdateQty.StoreList alike.
        /// </summary>
        public Guid? ID { get; set; }
        public double? Qty { get; set; }
    }

    public class ProductCategory
    {
        public Guid? CategoryId { get; set; }
    }

    public class MwsproductSpecial
    {
        public Guid? ParentId { get; set; }
        public double Price { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
    }

    public class UpdateQty
    {
        public Guid? ID { get; set; }
        public string FieldName { get; set; }
        public string FieldValue { get; set; }
        /// <summary>
        /// StoreList starts empty, so an UpdateQty with no stores added carries an empty list, not
        /// null.
        /// </summary>
        public List<ProductStore> StoreList { get; set; } = new List<ProductStore>();
    }

    public class UpdateProductVar
    {
    }

    public class ImagesRec
    {
        public Guid ParentId { get; set; }
        /// <summary>
        /// Type, OpType and ImageType are plain ints that default to 0 when not set.
        /// </summary>
        public int Type { get; set; }
        public int OpType { get; set; }
        public int ImageType { get; set; }
        public string FldName { get; set; }
        public string FldValue { get; set; }
        /// <summary>
        /// Each BufferRec pairs raw bytes with a FileName. Buffer stays null until set, and the
        /// list itself starts empty.
        /// </summary>
        public List<BufferRec> BufferList { get; set; } = new List<BufferRec>();
    }

    public class BufferRec
    {
        public byte[] Buffer { get; set; }
        public string FileName { get; set; }
    }

    /// <summary>
    /// The export options (mnrVertexExport): what a pass sends to the shop and from which store.
    /// </summary>
    public class ExportData
    {
        public Guid ID { get; set; }
        /// <summary>
        /// Every flag is a plain bool and starts false, so only the options set to true are on.
        /// </summary>
        public bool bGrpMat { get; set; }
        public bool bExpQty { get; set; }
        public bool bNewGrp { get; set; }
        public bool bNew { get; set; }
        public bool bUpdate { get; set; }
        public bool bExpImage { get; set; }
        public bool bEmptyMat { get; set; }
        public bool bConsumMat { get; set; }
        public bool bNewBranchGrpExp { get; set; }
        /// <summary>
        /// StoreName starts as "" rather than null, so it can be compared or concatenated without a
        /// null check unless null is assigned.
        /// </summary>
        public string StoreName { get; set; } = "";
    }

    /// <summary>
    /// A shop language and the ERP name it takes (mnrVertexCustmLang): Type 0 the name, else the latin name.
    /// </summary>
    public class CustomLang
    {
        public Guid ID { get; set; }
        public string Lang { get; set; }
        public string VertexLang { get; set; }
        /// <summary>
        /// LangNumber and Type are plain ints and default to 0, which by the summary above selects
        /// the name rather than the latin name.
        /// </summary>
        public int LangNumber { get; set; }
        public int Type { get; set; }
    }

    public class Language
    {
        public string Type { get; set; }
        public string Code { get; set; }
    }

    /// <summary>
    /// An ERP bill (mnrBill) built from a shop order; the texts default to "" as the insert sends them.
    /// </summary>
    public class ElbeviaBill
    {
        public Guid ID { get; set; }
        public int Number { get; set; }
        public DateTime Date { get; set; }
        public DateTime TimeIn { get; set; }
        public Guid BillTypeID { get; set; }
        public int ParentType { get; set; }
        public int EBillType { get; set; }
        public Guid CustID { get; set; }
        /// <summary>
        /// CustID and AccCustID are separate Guids, and AccCustName is the text kept alongside the
        /// latter. Each defaults independently, to Guid.Empty and "".
        /// </summary>
        public Guid AccCustID { get; set; }
        public string AccCustName { get; set; } = "";
        public Guid AccID { get; set; }
        public Guid StoreID { get; set; }
        public Guid CurrencyID { get; set; }
        public double CurrencyVal { get; set; }
        public Guid CostJobID { get; set; }
        public Guid UserID { get; set; }
        public int PayType { get; set; }
        public Guid SalesmanID { get; set; }
        public Guid BranchID { get; set; }
        public int IsPosted { get; set; }
        public string Notes { get; set; } = "";
        /// <summary>
        /// Total, TotalItem and ItemsExtra are nullable yet start at 0, so they are null only when
        /// null is assigned explicitly.
        /// </summary>
        public double? Total { get; set; } = 0;
        public double? TotalItem { get; set; } = 0;
        public double TotalExtra { get; set; }
        public double TotalDisc { get; set; }
        public double? ItemsExtra { get; set; } = 0;
        public double ItemsDisc { get; set; }
        public double Profits { get; set; }
        public int Status { get; set; }
        public double VAT { get; set; }
        public double TotalPaid { get; set; }
        public string Vendor { get; set; } = "";
        public string Class { get; set; } = "";
        public string str1 { get; set; } = "";
        public string str2 { get; set; } = "";
        public string str3 { get; set; } = "";
        public string str4 { get; set; } = "";
        public string str5 { get; set; } = "";
        public string str6 { get; set; } = "";
        public Guid InsuranceID { get; set; }
        public string InsurCardNum { get; set; } = "";
        public double InsurRate { get; set; }
        public double InsurMaxVal { get; set; }
        public string InsurClass { get; set; } = "";
        public string InsurNetwork { get; set; } = "";
        public string InsurNotes { get; set; } = "";
        public Guid DefExtraAccID { get; set; }
        public Guid DefDiscAccID { get; set; }
        /// <summary>
        /// Both child lists start empty. A bill with no lines or no extra and discount rows still
        /// has non-null lists.
        /// </summary>
        public List<BillItemRec> BillItemList { get; set; } = new List<BillItemRec>();
        public List<EntryItem> ExtraDiscList { get; set; } = new List<EntryItem>();
    }

    /// <summary>
    /// One mnrBillItem line.
    /// </summary>
    public class BillItemRec
    {
        public Guid ID { get; set; }
        public Guid mnrBillID { get; set; }
        public int Number { get; set; }
        public Guid MatID { get; set; }
        public Guid StoreID { get; set; }
        public Guid CostJobID { get; set; }
        public Guid SalesmanID { get; set; }
        public Guid CurrencyID { get; set; }
        public double CurrencyVal { get; set; }
        /// <summary>
        /// BillQty and Unit are ints, while the five quantities Qty1 to Qty5 are doubles.
        /// </summary>
        public int BillQty { get; set; }
        public int Unit { get; set; }
        public double Qty1 { get; set; }
        public double Qty2 { get; set; }
        public double Qty3 { get; set; }
        public double Qty4 { get; set; }
        public double Qty5 { get; set; }
        public double Price { get; set; }
        public double Disc { get; set; }
        public double Extra { get; set; }
        public double Bonus1 { get; set; }
        public double Bonus2 { get; set; }
        public double Bonus3 { get; set; }
        public double Bonus4 { get; set; }
        public double Bonus5 { get; set; }
        public double CostItem { get; set; }
        public double VAT { get; set; }
        public double VATRatio { get; set; }
        /// <summary>
        /// The dimensions are nullable, matching those of Product, so an absent size stays null.
        /// </summary>
        public double? Length { get; set; }
        public double? Width { get; set; }
        public double? Height { get; set; }
        /// <summary>
        /// Unlike ElbeviaBill, these texts have no "" default and stay null unless set.
        /// </summary>
        public string Notes { get; set; }
        public string Vendor { get; set; }
        public string Class { get; set; }
        public int Cnt { get; set; }
        public int RelNum { get; set; }
        public int Status { get; set; }
    }

    /// <summary>
    /// One extra or discount row of a bill (mnrBillDisc): Debit is the discount, Credit the extra.
    /// </summary>
    public class EntryItem
    {
        public int Number { get; set; }
        public Guid AccID { get; set; }
        /// <summary>
        /// Debit and Credit are plain doubles that default to 0, so a row with only one side set
        /// leaves the other at 0.
        /// </summary>
        public double Debit { get; set; }
        public double Credit { get; set; }
        public Guid CurrencyID { get; set; }
        public double CurrencyVal { get; set; }
        /// <summary>
        /// Notes has no default and stays null unless set.
        /// </summary>
        public string Notes { get; set; }
    }
}
