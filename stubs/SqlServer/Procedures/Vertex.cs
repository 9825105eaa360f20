// Stand-in for Microsoft SQL Server (SQL Server can't be had here; the TDS protocol is Microsoft's open
// specification MS-TDS): the ERP procedures the Vertex sync calls, worked out from its callers.
namespace SqlServerStandIn;

public sealed class VertexProcedures : IProcedureModule
{
    private const string EmptyId = "'00000000-0000-0000-0000-000000000000'";

    public void Register(ProcedureRegistry r)
    {
        // mnrPrcMatSearch @MatID: the material's default unit and unit rates.
        r.Procedure("mnrPrcMatSearch", ctx => ctx.Return(ctx.Query(
            "SELECT ISNULL(DefUnit, 1) AS DefUnit, ISNULL(Unit2Rate, 0) AS Unit2Rate, ISNULL(Unit3Rate, 0) AS Unit3Rate, ISNULL(Unit4Rate, 0) AS Unit4Rate, " +
            "ISNULL(Unit5Rate, 0) AS Unit5Rate FROM mnrMaterial WHERE ID = @id", ("@id", ctx.Param<Guid>("MatID", 0)))));

        // mnrPrcAPIExportData: what the shop is sent, in up to three result sets. 1 (not for a quantity run, only with
        // @NewGrp): the groups, all of them with @bGrpMat, else those listed in mnrVertexGroup. 2: the materials of those
        // groups, one row per store (only the store named @StoreID when given) with the stock there in the default unit
        // (goods in less goods out), without empty stock unless @bEmptyMat; Mat_Reference is the field the shop knows the
        // material by (mnrVertexSetting.VrtxMatRef: 0 upc = Barcode1, 1 name, 2 model, 3 sku = code). 3 (with @bExpImage,
        // not for a quantity run): the pictures of those materials.
        r.Procedure("mnrPrcAPIExportData", ctx =>
        {
            bool qtyRun = ctx.Param<int>("ExpQty") != 0;
            var all = ("@all", (object)ctx.Param<int>("bGrpMat"));
            const string inGroups = "(@all <> 0 OR {0} IN (SELECT GrpID FROM mnrVertexGroup))";
            if (!qtyRun && ctx.Param<int>("NewGrp") != 0)
                ctx.Return(ctx.Query("SELECT g.ID, ISNULL(g.ParentID, " + EmptyId + ") AS ParentID, g.Name, ISNULL(g.LatinName, '') AS LatinName, ISNULL(g.Code, '') AS Code, " +
                                     "CAST(CASE WHEN g.ParentID IS NULL OR g.ParentID = " + EmptyId + " THEN 1 ELSE 0 END AS bit) AS bTop FROM mnrGrp g " +
                                     "WHERE " + string.Format(inGroups, "g.ID") + " ORDER BY g.Number", all));
            int matRef = ProcContext.ConvertTo<int>(ctx.Scalar("SELECT TOP 1 VrtxMatRef FROM mnrVertexSetting"));
            string reference = new[] { "m.Barcode1", "m.Name", "m.Model", "m.Code" }[matRef is >= 0 and <= 3 ? matRef : 1];
            var prices = new[] { "EndUser", "Whole", "Retail", "Export", "Import", "Dealer", "General", "Vendor" }.SelectMany(p => Enumerable.Range(1, 5).Select(n => p + n))
                .Concat(new[] { "SellPrice", "LastSellPrice", "LastPurchasePrice", "AvgCostPrice" });
            string texts = string.Join(", ", new[] { "LatinName", "Spec", "Company", "Vendor", "Quality", "Provenance", "Location" }.Select(c => $"ISNULL(m.{c}, '') AS mt{c}"));
            string sizes = string.Join(", ", new[] { "Length", "Width", "Height", "Weight" }.Select(c => $"m.{c} AS mt{c}"));
            ctx.Return(ctx.Query("SELECT * FROM (SELECT m.ID AS mtID, ISNULL(m.DefUnit, 1) AS mtDefUnit, ISNULL((SELECT SUM(CASE WHEN t.bIsInput = 1 THEN i.Qty1 ELSE -i.Qty1 END) " +
                                 "FROM mnrBillItem i JOIN mnrBill b ON b.ID = i.mnrBillID JOIN mnrBillType t ON t.ID = b.BillTypeID WHERE i.MatID = m.ID AND i.StoreID = s.ID), 0) / " +
                                 "(CASE WHEN m.DefUnit = 2 AND m.Unit2Rate > 0 THEN m.Unit2Rate WHEN m.DefUnit = 3 AND m.Unit3Rate > 0 THEN m.Unit3Rate " +
                                 "WHEN m.DefUnit = 4 AND m.Unit4Rate > 0 THEN m.Unit4Rate WHEN m.DefUnit = 5 AND m.Unit5Rate > 0 THEN m.Unit5Rate ELSE 1 END) AS Qty, " +
                                 "ISNULL(m.Barcode1, '') AS mtBarcode, ISNULL(m.Type, 0) AS mtType, ISNULL(m.Shasseh, 0) AS mtShasseh, s.Name AS VertexStoreName, m.Code AS mtCode, " +
                                 string.Join(", ", prices.Select(p => $"ISNULL(m.{p}, 0) AS mt{p}")) + ", g.Name AS GrpName, m.GrpID, m.Name AS mtName, " + texts + ", " +
                                 "ISNULL(m.Barcode1, '') AS Vertex_UPC, ISNULL(m.Model, '') AS Vertex_Model, ISNULL(m.Brand, '') AS Brand, " + sizes + ", " +
                                 "ISNULL(" + reference + ", '') AS Mat_Reference, ISNULL(m.Notes, '') AS Description " +
                                 "FROM mnrMaterial m JOIN mnrGrp g ON g.ID = m.GrpID CROSS JOIN mnrStore s WHERE (@store = '' OR s.Name = @store) AND " +
                                 string.Format(inGroups, "m.GrpID") + ") x WHERE @empty <> 0 OR x.Qty > 0 ORDER BY x.mtCode",
                all, ("@store", ctx.Param<string>("StoreID") ?? ""), ("@empty", ctx.Param<int>("bEmptyMat"))));
            if (!qtyRun && ctx.Param<int>("bExpImage") != 0)
                ctx.Return(ctx.Query("SELECT p.ParentID, p.Picture, ISNULL(p.ImageType, 0) AS ImageType, ISNULL(" + reference + ", '') AS Mat_Reference, ISNULL(p.Notes, '') AS Notes " +
                                     "FROM mnrMatPicture p JOIN mnrMaterial m ON m.ID = p.ParentID WHERE " + string.Format(inGroups, "m.GrpID") + " ORDER BY p.ParentID", all));
        });
    }
}
