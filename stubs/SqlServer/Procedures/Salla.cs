// Stand-in for Microsoft SQL Server (SQL Server can't be had here; the TDS protocol is Microsoft's open
// specification MS-TDS): the ERP procedures the Salla sync calls, worked out from its callers.
namespace SqlServerStandIn;

public sealed class SallaProcedures : IProcedureModule
{
    public void Register(ProcedureRegistry r)
    {
        // mnrPrcBill_GenEntry @BillID, @EntryGuid, @PostEntry: the bill's journal entry. A sale debits the
        // paying account with the total and the discount account with the discount, and credits the goods, the
        // extras and the VAT to the bill type's accounts; an input bill (a return) does the opposite.
        r.Procedure("mnrPrcBill_GenEntry", ctx =>
        {
            Guid billId = ctx.Param<Guid>("BillID", 0), entryId = ctx.Param<Guid>("EntryGuid", 1);
            var bill = ctx.Query("SELECT b.Date, b.AccAccountID, b.Total, b.TotalItem, b.TotalExtra, b.ItemsDisc, b.VAT, b.CurrencyID, b.CurrencyVal, b.Notes, " +
                                 "t.bIsInput, t.DefMatAccID, t.DefExtraAccID, t.DefDiscAccID, t.DefVATAccID FROM mnrBill b JOIN mnrBillType t ON t.ID = b.BillTypeID WHERE b.ID = @id", ("@id", billId));
            if (bill.Rows.Count == 0)
                throw new SqlError(50000, $"Bill {billId} has no bill type.");
            object[] b = bill.Rows[0];
            double Amount(int i) => ProcContext.ConvertTo<double>(b[i]);
            bool input = ProcContext.ConvertTo<bool>(b[10]);
            var lines = new (object Acc, double Value, bool Debit)[] { (b[1], Amount(2), true), (b[11], Amount(3), false), (b[12], Amount(4), false), (b[13], Amount(5), true), (b[14], Amount(6), false) }
                .Where(l => l.Value != 0).Select(l => (l.Acc, l.Value, Debit: l.Debit != input)).ToList();
            ctx.Execute("INSERT INTO mnrEntry (ID, Number, Date, BillID, CurrencyID, CurrencyVal, Debit, Credit, IsPosted, Notes) " +
                        "SELECT @id, ISNULL(MAX(Number), 0) + 1, @date, @bill, @cur, @val, @debit, @credit, @post, @notes FROM mnrEntry",
                ("@id", entryId), ("@date", b[0]), ("@bill", billId), ("@cur", b[7]), ("@val", b[8]), ("@debit", lines.Where(l => l.Debit).Sum(l => l.Value)),
                ("@credit", lines.Where(l => !l.Debit).Sum(l => l.Value)), ("@post", ctx.Param<int>("PostEntry", 2) != 0), ("@notes", b[9]));
            for (int i = 0; i < lines.Count; i++)
                ctx.Execute("INSERT INTO mnrEntryItem (ID, ParentID, Number, AccID, Debit, Credit, Notes) VALUES (@id, @entry, @n, @acc, @debit, @credit, @notes)",
                    ("@id", Guid.NewGuid()), ("@entry", entryId), ("@n", i + 1), ("@acc", lines[i].Acc), ("@debit", lines[i].Debit ? lines[i].Value : 0),
                    ("@credit", lines[i].Debit ? 0 : lines[i].Value), ("@notes", b[9]));
            ctx.RowCount = lines.Count + 1;
        });

        // mnrPrcIntSalla @UpdateDate: the materials changed on or after the date (the material itself, or a bill
        // that holds it). Result 1: MatCode, MatQty = goods in less goods out over the stores, in the default
        // unit. Result 2: mtCode, mtDefUnit and every price column as mt<column>.
        r.Procedure("mnrPrcIntSalla", ctx =>
        {
            var since = ("@d", (object)ctx.Param<DateTime>("UpdateDate", 0));
            const string changed = " FROM mnrMaterial m WHERE m.UpdatedAt >= @d OR m.ID IN (SELECT i.MatID FROM mnrBillItem i JOIN mnrBill b ON b.ID = i.mnrBillID WHERE b.Date >= @d) ORDER BY m.Code";
            ctx.Return(ctx.Query("SELECT m.Code AS MatCode, ISNULL((SELECT SUM(CASE WHEN t.bIsInput = 1 THEN i.Qty1 ELSE -i.Qty1 END) FROM mnrBillItem i " +
                                 "JOIN mnrBill b ON b.ID = i.mnrBillID JOIN mnrBillType t ON t.ID = b.BillTypeID JOIN mnrStore s ON s.ID = i.StoreID WHERE i.MatID = m.ID), 0) / " +
                                 "(CASE WHEN m.DefUnit = 2 AND m.Unit2Rate > 0 THEN m.Unit2Rate WHEN m.DefUnit = 3 AND m.Unit3Rate > 0 THEN m.Unit3Rate " +
                                 "WHEN m.DefUnit = 4 AND m.Unit4Rate > 0 THEN m.Unit4Rate WHEN m.DefUnit = 5 AND m.Unit5Rate > 0 THEN m.Unit5Rate ELSE 1 END) AS MatQty" + changed, since));
            var prices = new[] { "EndUser", "Whole", "Retail", "Export", "Import", "Dealer", "General", "Vendor" }.SelectMany(p => Enumerable.Range(1, 5).Select(n => p + n))
                .Concat(new[] { "SellPrice", "LastSellPrice", "LastPurchasePrice", "AvgCostPrice" });
            ctx.Return(ctx.Query("SELECT m.Code AS mtCode, m.DefUnit AS mtDefUnit, " + string.Join(", ", prices.Select(p => $"m.{p} AS mt{p}")) + changed, since));
        });
    }
}
