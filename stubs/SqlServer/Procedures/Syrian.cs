// Stand-in for Microsoft SQL Server (SQL Server can't be had here; the TDS protocol is Microsoft's open
// specification MS-TDS): the ERP procedure the Syrian e-invoicing sync calls, computed from the tables.
namespace SqlServerStandIn;

public sealed class SyrianProcedures : IProcedureModule
{
    public void Register(ProcedureRegistry r)
    {
        // mnrPrcSyrianGetBills_Stage2 @DateStartSync: the bills from that date on that the tax service has not
        // accepted (no mnrBillIntegration row with SystemFlag 4 and Status 1). Result set 1: one row per bill and
        // three of its taxes (a bill with more taxes repeats); result set 2: the items of those bills.
        r.Procedure("mnrPrcSyrianGetBills_Stage2", ctx =>
        {
            var bills = ctx.Query("SELECT b.ID, b.BillType, b.TotalItem, b.Number, b.LinkID, b.QrCode, cr.ISOCode, b.TimeIn, b.PayType, b.ExpenseType, c.Name, c.RegistrationNum, c.CustType " +
                "FROM mnrBill b LEFT JOIN mnrCurrency cr ON cr.ID = b.CurrencyID LEFT JOIN mnrCust c ON c.ID = b.CustID " +
                "WHERE b.Date >= @start AND NOT EXISTS (SELECT 1 FROM mnrBillIntegration i WHERE i.BillID = b.ID AND i.SystemFlag = 4 AND i.Status = 1) ORDER BY b.Date",
                ("@start", ctx.Param<DateTime>("DateStartSync", 0)));
            var taxes = ctx.Query("SELECT BillID, TaxCode, Value FROM mnrBillTax").Rows.ToLookup(t => ProcContext.ConvertTo<Guid>(t[0]));
            var items = ctx.Query("SELECT bi.mnrBillID, m.NewCode, bi.Qty1, bi.SourceName, bi.SourceCode FROM mnrBillItem bi LEFT JOIN mnrMaterial m ON m.ID = bi.MatID").Rows;

            var head = new ResultSet(new Column("BillID", "uniqueidentifier"), new Column("BillType", "int"), new Column("TotalItem", "float"), new Column("BNumber", "float"),
                new Column("LinkID", "uniqueidentifier"), new Column("QrCode", "nvarchar(100)"), new Column("ISOCode", "nvarchar(10)"), new Column("BTimeIn", "datetime"),
                new Column("PayType", "int"), new Column("ExpenseType", "nvarchar(100)"), new Column("CustName", "nvarchar(250)"), new Column("RegistrationNum", "nvarchar(100)"),
                new Column("CustType", "int"));
            for (int i = 1; i <= 3; i++)
            {
                head.Columns.Add(new Column("Tax" + i + "Code", "nvarchar(50)"));
                head.Columns.Add(new Column("Tax" + i + "Value", "float"));
            }
            var ids = new HashSet<Guid>();
            foreach (var b in bills.Rows)
            {
                var id = ProcContext.ConvertTo<Guid>(b[0]);
                ids.Add(id);
                var billTaxes = taxes[id].ToList();
                for (int start = 0; start == 0 || start < billTaxes.Count; start += 3)
                {
                    var row = b.Take(12).Append(b[12] ?? 0).ToList();
                    for (int i = start; i < start + 3; i++)
                    {
                        row.Add(i < billTaxes.Count ? billTaxes[i][1] : null);
                        row.Add(i < billTaxes.Count ? billTaxes[i][2] : null);
                    }
                    head.AddRow(row.ToArray());
                }
            }
            var lines = new ResultSet(new Column("BillID", "uniqueidentifier"), new Column("mtNewCode", "nvarchar(100)"), new Column("BNumber", "float"),
                new Column("SourceName", "nvarchar(250)"), new Column("SourceCode", "nvarchar(100)"));
            foreach (var item in items.Where(item => ids.Contains(ProcContext.ConvertTo<Guid>(item[0]))))
                lines.AddRow(item);
            ctx.Return(head);
            ctx.Return(lines);
        });
    }
}
