// Stand-in for Microsoft SQL Server (SQL Server can't be had here): the ElbeviaWeb replication
// procedures. Changes to the replicated tables are logged by triggers in mnrRepTblsRecActionExport
// (Number counts up); mnrPrcExeExportStart writes the rows changed since the subscriber's PointExport
// as one tab-separated file per table (ID first, binary columns left empty) into a plain RAR 4
// archive in the subscriber's out folder (Rar4.cs of the WinRAR stand-in) and records it.
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public sealed class ElbeviaWebProcedures : IProcedureModule
{
    const string SubscriberName = "ElbeviaWeb_Subsecriber";

    /// <summary>The ERP tables that replicate: every mnr table with an ID column, less the replication's own and the logs.</summary>
    static List<string> Tables(SqliteConnection db)
    {
        var names = new List<string>();
        using (var c = db.CreateCommand())
        {
            c.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' AND name LIKE 'mnr%' AND name NOT LIKE 'mnrRep%' AND name NOT LIKE 'mnr\\_tmp%' ESCAPE '\\' AND name NOT IN ('mnrFileInfo', 'mnrLogFile')";
            using var r = c.ExecuteReader();
            while (r.Read()) names.Add(r.GetString(0));
        }
        return names.Where(t => Columns(db, t).Any(col => col.Name.Equals("ID", StringComparison.OrdinalIgnoreCase))).ToList();
    }

    static List<(string Name, string Type)> Columns(SqliteConnection db, string table)
    {
        var cols = new List<(string, string)>();
        using var c = db.CreateCommand();
        c.CommandText = $"PRAGMA table_info(\"{table}\")";
        using var r = c.ExecuteReader();
        while (r.Read()) cols.Add((r.GetString(1), r.GetString(2)));
        return cols;
    }

    static void Raw(SqliteConnection db, string sql)
    {
        using var c = db.CreateCommand();
        c.CommandText = sql;
        c.ExecuteNonQuery();
    }

    const string NextNumber = "(SELECT IFNULL(MAX(Number), 0) + 1 FROM mnrRepTblsRecActionExport)";

    public void Register(ProcedureRegistry r)
    {
        // Replication bookkeeping: the one mnrrepcurrentprop row that a pass's updateIsRun clears.
        r.Procedure("mnrPrcInitTblMain", ctx =>
        {
            if (Convert.ToInt32(ctx.Scalar("SELECT COUNT(*) FROM mnrrepcurrentprop")) == 0)
                ctx.Execute("INSERT INTO mnrrepcurrentprop (ID, isrun) VALUES (NEWID(), 1)");
        });
        // The schema already holds the main tables' extra columns and the temporary tables.
        r.Procedure("mnrPrcExtraInitTblMain", ctx => { });
        r.Procedure("mnrPrcCreateTmpTblMain", ctx => { });
        r.Procedure("mnrPrcCreateTmpTblRep", ctx => ctx.Execute("DELETE FROM mnr_tmp_mnrRepNextFileExport"));
        // One trigger per replicated table and action (1 insert, 2 update, 3 delete).
        r.Procedure("mnrRepInitTblsTrigger", ctx =>
        {
            foreach (string t in Tables(ctx.Connection))
                foreach (var (action, when, row) in new[] { (1, "INSERT", "NEW"), (2, "UPDATE", "NEW"), (3, "DELETE", "OLD") })
                    Raw(ctx.Connection, $"CREATE TRIGGER IF NOT EXISTS \"mnrRep_{t}_{when}\" AFTER {when} ON \"{t}\" BEGIN " +
                        $"INSERT INTO mnrRepTblsRecActionExport (ID, TableName, RecID, Action, Number) VALUES (newid(), '{t}', {row}.ID, {action}, {NextNumber}); END");
        });
        // The ElbeviaWeb subscriber with its out and in folders beside the catalog's file.
        r.Procedure("mnrPrcAddSubsecriber", ctx =>
        {
            if (ctx.Scalar("SELECT ID FROM mnrRepSubscribers WHERE Name = @n", ("@n", SubscriberName)) != null)
                return;
            string dir = Path.Combine(ctx.Session.Server.DataDir, "Replication", ctx.Catalog);
            Directory.CreateDirectory(Path.Combine(dir, "Out"));
            Directory.CreateDirectory(Path.Combine(dir, "In", "received"));
            ctx.Execute("INSERT INTO mnrRepSubscribers (ID, Name, FilePathOut, FilePathIn, PointExport, failpoint) VALUES (NEWID(), @n, @o, @i, 0, 0)",
                ("@n", SubscriberName), ("@o", Path.Combine(dir, "Out")), ("@i", Path.Combine(dir, "In")));
        });
        // Every present row of the replicated tables goes into the next export.
        r.Procedure("mnrPrcWebSynchInitialize", ctx =>
        {
            foreach (string t in Tables(ctx.Connection))
                Raw(ctx.Connection, $"INSERT INTO mnrRepTblsRecActionExport (ID, TableName, RecID, Action, Number) SELECT newid(), '{t}', ID, 1, {NextNumber} + (ROW_NUMBER() OVER () - 1) FROM \"{t}\"");
        });
        // Data maintenance: empty text instead of NULL in the replicated tables' text columns.
        r.Procedure("MnrPrcCheckData_NulVal", ctx =>
        {
            foreach (string t in Tables(ctx.Connection))
                foreach (var col in Columns(ctx.Connection, t).Where(c => c.Type.Contains("CHAR", StringComparison.OrdinalIgnoreCase) || c.Type.Contains("TEXT", StringComparison.OrdinalIgnoreCase)))
                    Raw(ctx.Connection, $"UPDATE \"{t}\" SET \"{col.Name}\" = '' WHERE \"{col.Name}\" IS NULL");
        });
        r.Procedure("mnrPrcExeExportStart", ctx =>
        {
            var sub = ctx.Query("SELECT FilePathOut, PointExport FROM mnrRepSubscribers WHERE ID = @s", ("@s", ctx.Param<Guid>("Subscriber", 0)));
            if (sub.Rows.Count == 0)
                throw new SqlError(50000, "mnrPrcExeExportStart: no such subscriber.");
            Guid subscriber = ctx.Param<Guid>("Subscriber", 0);
            string outPath = (string)sub.Rows[0][0];
            int point = sub.Rows[0][1] == null ? 0 : Convert.ToInt32(sub.Rows[0][1]);
            var actions = ctx.Query("SELECT TableName, RecID, Number FROM mnrRepTblsRecActionExport WHERE Number > @p ORDER BY Number", ("@p", point));
            if (actions.Rows.Count == 0)
                return;
            var files = new List<KeyValuePair<string, byte[]>>();
            foreach (var table in actions.Rows.GroupBy(a => (string)a[0]))
            {
                var cols = Columns(ctx.Connection, table.Key).Where(c => !c.Type.Contains("BINARY", StringComparison.OrdinalIgnoreCase) && !c.Type.Equals("IMAGE", StringComparison.OrdinalIgnoreCase)).Select(c => c.Name).ToList();
                cols = cols.Where(c => c.Equals("ID", StringComparison.OrdinalIgnoreCase)).Concat(cols.Where(c => !c.Equals("ID", StringComparison.OrdinalIgnoreCase))).ToList();
                var text = new System.Text.StringBuilder();
                foreach (string id in table.Select(a => a[1]?.ToString().ToUpperInvariant()).Distinct())
                {
                    using var c = ctx.Connection.CreateCommand();
                    c.CommandText = $"SELECT {string.Join(", ", cols.Select(n => "\"" + n + "\""))} FROM \"{table.Key}\" WHERE ID = $id";
                    c.Parameters.AddWithValue("$id", id);
                    using var row = c.ExecuteReader();
                    if (row.Read())
                        text.Append(string.Join("\t", Enumerable.Range(0, cols.Count).Select(i => row.IsDBNull(i) ? "" : Convert.ToString(row.GetValue(i), System.Globalization.CultureInfo.InvariantCulture)))).Append("\r\n");
                    else
                        text.Append(id).Append("\r\n");   // deleted since: the ID alone
                }
                files.Add(new KeyValuePair<string, byte[]>(table.Key.ToLowerInvariant() + ".txt", System.Text.Encoding.UTF8.GetBytes(text.ToString())));
            }
            int last = Convert.ToInt32(actions.Rows[^1][2]);
            string name = $"{ctx.Catalog}_{last}.rar";
            Directory.CreateDirectory(outPath);
            Rar4.Add(Path.Combine(outPath, name), files);
            ctx.Execute("INSERT INTO mnrRepFileExported (ID, Name, Date, SubscriberID) VALUES (NEWID(), @n, GETDATE(), @s)", ("@n", name), ("@s", subscriber));
            ctx.Execute("UPDATE mnrRepSubscribers SET PointExport = @p WHERE ID = @s", ("@p", last), ("@s", subscriber));
            // The next file's chain row, in the shared table and in the subscriber's temporary copy.
            Guid chainId = Guid.NewGuid(), next = Guid.NewGuid();
            foreach (string table in new[] { "mnrRepNextFileExport", "mnr_tmp_mnrRepNextFileExport" })
            {
                ctx.Execute($"DELETE FROM {table} WHERE ToSubGUID = @s", ("@s", subscriber));
                ctx.Execute($"INSERT INTO {table} (ID, NextID, ToSubGUID, RepStartPoint) VALUES (@i, @n, @s, @p)", ("@i", chainId), ("@n", next), ("@s", subscriber), ("@p", last));
            }
        });
    }
}
