using System;
using System.Collections.Generic;

namespace ClassLibrary
{
    /// <summary>
    /// The import options of a shop integration (Vertex, Salla): which records are imported, from
    /// when, and the ERP defaults the imported bills take.
    /// </summary>
    public class ImportData
    {
        public Guid UserID { get; set; }
        public Guid CustAcc { get; set; }
        public Guid FinalAccID { get; set; }
        public Guid ActivityID { get; set; }
        public bool bCustomers { get; set; }
        public bool bSellBill { get; set; }
        public bool bReturnBill { get; set; }
        public DateTime DateStartSync { get; set; }
        public Guid DefaultStore { get; set; }
        public Guid UnKnownMatID { get; set; }
        public string UnKnownMtName { get; set; } = "";
        public Guid CostjobID { get; set; }
        public Guid SellmanID { get; set; }
        public Guid BSellType { get; set; }
        public Guid BReSellType { get; set; }
        public List<MnrStoreRec> MnrStore_List { get; set; } = new List<MnrStoreRec>();
    }

    /// <summary>
    /// A shop store by its name in the shop, and the ERP store (mnrStore) its orders go to.
    /// </summary>
    public class MnrStoreRec
    {
        public string name { get; set; }
        public Guid? mnrStorID { get; set; }
    }

    /// <summary>
    /// A shop's settings in the ERP: its address and token, and how materials and prices map.
    /// VrtxMatRef: 0 upc, 1 Name, 2 Model, 3 sku; MnaraMatRef: 0 Code, 1 Name, 2 Model, 3 Barcode;
    /// MatPrice and SpecialPrice pick one of the material's price columns.
    /// </summary>
    public class SettingData
    {
        public string BaseDomain { get; set; } = "";
        public string Token { get; set; } = "";
        public int VrtxMatRef { get; set; }
        public int MnaraMatRef { get; set; }
        public int MatPrice { get; set; }
        public int SpecialPrice { get; set; }
        public DateTime SpecialPriceDate { get; set; }
        public string VatType { get; set; } = "";
    }

    /// <summary>
    /// An ERP bill type (mnrBillType) with the accounts its bills post to.
    /// </summary>
    public class BillType
    {
        public Guid ID { get; set; }
        public int Number { get; set; }
        public Guid DefAccID { get; set; }
        public Guid DefExtraAccID { get; set; }
        public Guid DefDiscAccID { get; set; }
        public bool IsPosted { get; set; }
        public bool? IsAutoEntry { get; set; }
    }
}

namespace ClassLibrary.GlobalModels
{
    public class MnrCurrency
    {
        public Guid ID { get; set; }
        public string Name { get; set; } = "";
        public double CurrencyVal { get; set; }
    }

    public class MnrMaterial
    {
        public Guid ID { get; set; }
        public int DefUnit { get; set; }
        public double? Qty1 { get; set; }
        public double? Qty2 { get; set; }
        public double? Qty3 { get; set; }
        public double? Qty4 { get; set; }
        public double? Qty5 { get; set; }
        public double Unit2Rate { get; set; }
        public double Unit3Rate { get; set; }
        public double Unit4Rate { get; set; }
        public double Unit5Rate { get; set; }
    }

    /// <summary>
    /// The e-mail settings kept as JSON in mnrFileInfo (SysType 3).
    /// </summary>
    public class MnrEmailSetting
    {
    }
}
