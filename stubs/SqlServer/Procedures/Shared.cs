// Stand-in for Microsoft SQL Server (SQL Server can't be had here; the TDS protocol is Microsoft's open
// specification MS-TDS): system procedures and functions, and the ERP functions the shared code needs.
namespace SqlServerStandIn;

public sealed class SharedProcedures : IProcedureModule
{
    public void Register(ProcedureRegistry r)
    {
        // sp_addextendedproperty @name, @value[, level types/names]: a database-level property (sys.extended_properties)
        r.Procedure("sp_addextendedproperty", ctx =>
        {
            string name = ctx.Param<string>("name", 0) ?? throw new SqlError(15600, "An invalid parameter or option was specified for procedure 'sp_addextendedproperty'.");
            if (ctx.Scalar("SELECT COUNT(*) FROM sys.extended_properties WHERE class = 0 AND name = @n", ("@n", name)) is int c && c > 0)
                throw new SqlError(15233, $"Property cannot be added. Property '{name}' already exists for '{ctx.Catalog}'.");
            ctx.Execute("INSERT INTO sys.extended_properties (class, major_id, minor_id, name, value) VALUES (0, 0, 0, @n, @v)",
                ("@n", name), ("@v", ctx.Param<object>("value", 1)));
        });
        r.Procedure("sp_updateextendedproperty", ctx =>
        {
            string name = ctx.Param<string>("name", 0);
            if (ctx.Execute("UPDATE sys.extended_properties SET value = @v WHERE class = 0 AND name = @n", ("@n", name), ("@v", ctx.Param<object>("value", 1))) == 0)
                throw new SqlError(15217, $"Property cannot be updated or deleted. Property '{name}' does not exist for '{ctx.Catalog}'.");
        });
        r.Procedure("sp_dropextendedproperty", ctx =>
        {
            string name = ctx.Param<string>("name", 0);
            if (ctx.Execute("DELETE FROM sys.extended_properties WHERE class = 0 AND name = @n", ("@n", name)) == 0)
                throw new SqlError(15217, $"Property cannot be updated or deleted. Property '{name}' does not exist for '{ctx.Catalog}'.");
        });
        // sp_databases: DATABASE_NAME, DATABASE_SIZE, REMARKS
        r.Procedure("sp_databases", ctx =>
        {
            var rs = new ResultSet(new Column("DATABASE_NAME", "sysname"), new Column("DATABASE_SIZE", "int"), new Column("REMARKS", "varchar(254)"));
            foreach (var n in ctx.Session.Server.CatalogNames())
            {
                var f = ctx.Session.Server.FileOf(n);
                rs.AddRow(n, File.Exists(f) ? (int)(new FileInfo(f).Length / 1024) : 0, null);
            }
            ctx.Return(rs);
        });
        // fn_listextendedproperty(name, level0type, level0name, ...): database-level properties (objtype, objname, name, value)
        r.Function("fn_listextendedproperty", ctx =>
        {
            var rs = ctx.Query("SELECT CAST(NULL AS nvarchar(128)) AS objtype, CAST(NULL AS nvarchar(128)) AS objname, name, value FROM sys.extended_properties " +
                               "WHERE class = 0 AND (@n IS NULL OR name = @n)", ("@n", ctx.Arg<string>(0)));
            rs.Columns[0].Type = SqlType.NVarChar(128); rs.Columns[1].Type = SqlType.NVarChar(128);
            return rs;
        });
        // mnrSysFnGetGrpParents(GrpID): the chain of parent group IDs of a group (mnrGrp.ParentID upwards), nearest first;
        // the top group's ParentID (NULL or the empty GUID) ends the chain and is included when it is the empty GUID.
        r.Function("mnrSysFnGetGrpParents", ctx =>
        {
            var rs = new ResultSet(new Column("ID", "uniqueidentifier"), new Column("Level", "int"));
            var id = ctx.Arg<Guid?>(0);
            var seen = new HashSet<Guid>();
            int level = 1;
            while (id is Guid g && g != Guid.Empty && seen.Add(g))
            {
                var parent = ctx.Scalar("SELECT ParentID FROM mnrGrp WHERE ID = @id", ("@id", g));
                if (parent == null) break;
                var pg = ProcContext.ConvertTo<Guid>(parent);
                rs.AddRow(pg, level++);
                id = pg;
            }
            return rs;
        });
    }
}
