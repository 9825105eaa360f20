// Stand-in for Microsoft SQL Server (SQL Server can't be had here; the TDS protocol is Microsoft's open
// specification MS-TDS): catalogs as SQLite files, sessions, transactions, and T-SQL run on SQLite.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public sealed class Server
{
    public string User = "sa", Password = "StandIn-Pass1", DataDir, SchemaPath, Name = "STANDIN";
    public ProcedureRegistry Procedures;
    public long NextTranId;
    public static readonly string[] SystemDbs = { "master", "tempdb", "model", "msdb" };
    readonly object catalogLock = new();

    public string FileOf(string catalog) => Path.Combine(DataDir, catalog + ".db");

    public List<string> CatalogNames()
    {
        var names = new List<string>(SystemDbs);
        foreach (var f in Directory.GetFiles(DataDir, "*.db").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
        {
            var n = Path.GetFileNameWithoutExtension(f);
            if (!names.Contains(n, StringComparer.OrdinalIgnoreCase)) names.Add(n);
        }
        return names;
    }

    /// <summary>The catalog's name as stored (case-insensitive match), creating it with schema.sql when asked; null if absent.</summary>
    public string Resolve(string name, bool create)
    {
        name = name.Trim().Trim('[', ']');
        if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.Contains(".."))
            throw new SqlError(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
        lock (catalogLock)
        {
            var existing = Directory.GetFiles(DataDir, "*.db").Select(Path.GetFileNameWithoutExtension)
                .FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (existing != null) return existing;
            var sys = SystemDbs.FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (sys == null && !create) return null;
            CreateCatalog(sys ?? name, sys == null);
            return sys ?? name;
        }
    }

    void CreateCatalog(string name, bool withSchema)
    {
        string file = FileOf(name), tmp = file + ".new";
        if (File.Exists(tmp)) File.Delete(tmp);
        using (var db = OpenFile(tmp))
        {
            using (var c = db.CreateCommand()) { c.CommandText = "PRAGMA journal_mode=WAL"; c.ExecuteNonQuery(); }
            using var s = new Session(this, db, name);
            s.RunScript("CREATE TABLE sys_extended_properties (class int DEFAULT 0, major_id int DEFAULT 0, minor_id int DEFAULT 0, name nvarchar(128) NOT NULL, value nvarchar(max))");
            if (withSchema && File.Exists(SchemaPath)) s.RunScript(File.ReadAllText(SchemaPath));
        }
        SqliteConnection.ClearAllPools();
        File.Move(tmp, file);
        Console.WriteLine($"created catalog {name}");
    }

    public SqliteConnection Open(string catalog) => OpenFile(FileOf(catalog));

    static SqliteConnection OpenFile(string file)
    {
        var db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false, DefaultTimeout = 60 }.ToString());
        db.Open();
        using (var c = db.CreateCommand()) { c.CommandText = "PRAGMA busy_timeout=60000; PRAGMA case_sensitive_like=OFF;"; c.ExecuteNonQuery(); }
        Functions.Register(db);
        return db;
    }
}

/// <summary>T-SQL built-in functions that SQLite lacks.</summary>
static class Functions
{
    static string D(DateTime d) => d.ToString(SqlValues.DateFormat, CultureInfo.InvariantCulture);
    static DateTime P(object o) => o is string s ? SqlValues.ParseDate(s) : (DateTime)SqlValues.Convert(o, SqlType.DateTime);

    public static void Register(SqliteConnection db)
    {
        db.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant(), isDeterministic: false);
        // NEWSEQUENTIALID here returns a random GUID, the same as NEWID, unlike SQL Server, where
        // successive values increase.
        db.CreateFunction("newsequentialid", () => Guid.NewGuid().ToString().ToUpperInvariant(), isDeterministic: false);
        db.CreateFunction("getdate", () => D(DateTime.Now), isDeterministic: false);
        db.CreateFunction("sysdatetime", () => D(DateTime.Now), isDeterministic: false);
        db.CreateFunction("getutcdate", () => D(DateTime.UtcNow), isDeterministic: false);
        db.CreateFunction("len", (string s) => s == null ? (long?)null : s.TrimEnd(' ').Length);
        // DATALENGTH here counts two bytes per character for every string and gives 8 for any
        // non-string, non-binary value, unlike SQL Server, which counts one byte per varchar
        // character and gives the type's real size, such as 4 for an int.
        db.CreateFunction("datalength", (object o) => o switch { null => (long?)null, string s => s.Length * 2, byte[] b => b.Length, _ => 8 });
        db.CreateFunction("left", (string s, long n) => s == null ? null : s.Substring(0, (int)Math.Min(n, s.Length)));
        db.CreateFunction("right", (string s, long n) => s == null ? null : s.Substring(s.Length - (int)Math.Min(n, s.Length)));
        db.CreateFunction("charindex", (string f, string s) => f == null || s == null ? (long?)null : s.IndexOf(f, StringComparison.OrdinalIgnoreCase) + 1);
        db.CreateFunction("charindex", (string f, string s, long st) => f == null || s == null ? (long?)null : s.IndexOf(f, (int)Math.Clamp(st - 1, 0, s.Length), StringComparison.OrdinalIgnoreCase) + 1);
        // A negative count gives an empty string in this stub, unlike SQL Server, where REPLICATE
        // with a negative count returns NULL.
        db.CreateFunction("replicate", (string s, long n) => s == null ? null : string.Concat(Enumerable.Repeat(s, (int)Math.Max(0, n))));
        // A negative count gives an empty string in this stub, unlike SQL Server, where SPACE with
        // a negative count returns NULL.
        db.CreateFunction("space", (long n) => new string(' ', (int)Math.Max(0, n)));
        db.CreateFunction("year", (object d) => d == null ? (long?)null : P(d).Year);
        db.CreateFunction("month", (object d) => d == null ? (long?)null : P(d).Month);
        db.CreateFunction("day", (object d) => d == null ? (long?)null : P(d).Day);
        // For day, week, hour, minute, second and millisecond the fraction of n is kept, so
        // dateadd('day', 1.5, d) adds 36 hours. SQL Server truncates the number to an integer
        // first and adds one day.
        db.CreateFunction("dateadd", (string part, double n, object d) => d == null ? null : D(DateAdd(part, n, P(d))));
        db.CreateFunction("datediff", (string part, object a, object b) => a == null || b == null ? (long?)null : DateDiff(part, P(a), P(b)));
        db.CreateFunction("datepart", (string part, object d) => d == null ? (long?)null : DatePart(part, P(d)));
        db.CreateFunction("isdate", (object d) => { try { return d != null && P(d) != default ? 1L : 0L; } catch { return 0L; } });
        db.CreateFunction("sql_cast_datetime", (object d) => d == null ? null : D(P(d)));
    }

    /// <summary>
    /// The parts dy, y and dayofyear map to "day" here, so DATEPART(dy, '2020-02-01') gives 1, the
    /// day of the month. SQL Server returns 32, the day of the year.
    /// </summary>
    static string Part(string p) => p.ToLowerInvariant() switch
    {
        "yy" or "yyyy" or "year" => "year", "qq" or "q" or "quarter" => "quarter", "mm" or "m" or "month" => "month",
        "dd" or "d" or "day" or "dy" or "y" or "dayofyear" => "day", "wk" or "ww" or "week" => "week", "hh" or "hour" => "hour",
        "mi" or "n" or "minute" => "minute", "ss" or "s" or "second" => "second", "ms" or "millisecond" => "millisecond",
        "dw" or "weekday" => "weekday", var x => x,
    };

    static DateTime DateAdd(string part, double n, DateTime d) => Part(part) switch
    {
        "year" => d.AddYears((int)n), "quarter" => d.AddMonths(3 * (int)n), "month" => d.AddMonths((int)n), "week" => d.AddDays(7 * n),
        "hour" => d.AddHours(n), "minute" => d.AddMinutes(n), "second" => d.AddSeconds(n), "millisecond" => d.AddMilliseconds(n), _ => d.AddDays(n),
    };

    /// <summary>
    /// Hours, minutes, seconds and weeks come from the floor of the elapsed time, so 10:59 to 11:01
    /// gives 0 hours. SQL Server's DATEDIFF counts boundaries crossed and gives 1.
    /// </summary>
    static long DateDiff(string part, DateTime a, DateTime b) => Part(part) switch
    {
        "year" => b.Year - a.Year, "quarter" => (b.Year - a.Year) * 4 + (b.Month - 1) / 3 - (a.Month - 1) / 3,
        "month" => (b.Year - a.Year) * 12 + b.Month - a.Month, "week" => (long)Math.Floor((b.Date - a.Date).TotalDays / 7),
        "hour" => (long)Math.Floor((b - a).TotalHours), "minute" => (long)Math.Floor((b - a).TotalMinutes),
        "second" => (long)Math.Floor((b - a).TotalSeconds), "millisecond" => (long)(b - a).TotalMilliseconds,
        _ => (long)(b.Date - a.Date).TotalDays,
    };

    /// <summary>
    /// The weekday is fixed at Sunday = 1 and SET DATEFIRST is ignored, unlike SQL Server, where
    /// the value depends on the DATEFIRST setting.
    /// </summary>
    static long DatePart(string part, DateTime d) => Part(part) switch
    {
        "year" => d.Year, "quarter" => (d.Month - 1) / 3 + 1, "month" => d.Month, "day" => d.Day, "hour" => d.Hour,
        "minute" => d.Minute, "second" => d.Second, "millisecond" => d.Millisecond, "weekday" => (long)d.DayOfWeek + 1,
        "week" => CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Sunday), _ => d.DayOfYear,
    };
}

/// <summary>One login's state: the open catalog, the transaction, and the execution of batches, RPCs and TM requests.</summary>
public sealed partial class Session : IDisposable
{
    public readonly Server Server;
    public SqliteConnection Db;
    public string Catalog, User;
    public int TranCount, Spid;
    long tranId;
    public bool NoCount;
    readonly List<string> tempTables = new();
    readonly HashSet<string> attached = new(StringComparer.OrdinalIgnoreCase);
    readonly HashSet<string> savepoints = new(StringComparer.OrdinalIgnoreCase);
    int tempSeq;

    string loginCatalog;

    /// <summary>The RESETCONNECTION flag of a pooled connection's next request: back to the login's catalog and options.</summary>
    public void Reset(bool rollback)
    {
        NoCount = false;
        if (rollback && TranCount > 0) { try { Exec("ROLLBACK"); } catch { } TranCount = 0; }
        if (TranCount == 0 && !string.Equals(Catalog, loginCatalog, StringComparison.OrdinalIgnoreCase))
        {
            Db.Dispose(); attached.Clear(); tempTables.Clear();
            Db = Server.Open(loginCatalog); Catalog = loginCatalog;
        }
    }

    public Session(Server server, string user, string catalog, int spid)
    {
        Server = server; User = user; Spid = spid;
        // A login naming an absent catalog creates it here with the schema script, unlike SQL
        // Server, which refuses the login when the database does not exist.
        Catalog = loginCatalog = server.Resolve(catalog, create: true);
        Db = server.Open(Catalog);
    }

    /// <summary>A session over an already open connection (used to build a new catalog).</summary>
    public Session(Server server, SqliteConnection db, string catalog) { Server = server; Db = db; Catalog = catalog; User = server.User; }

    public void Dispose()
    {
        try { if (TranCount > 0) Exec("ROLLBACK"); } catch { }
        Db?.Dispose(); Db = null;
    }

    void Exec(string sql) { using var c = Db.CreateCommand(); c.CommandText = sql; c.ExecuteNonQuery(); }

    /// <summary>Runs a T-SQL script (schema.sql), failing on the first error.</summary>
    public void RunScript(string sql)
    {
        var w = new TokenWriter();
        if (!RunBatch(sql, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), w, TokenWriter.DoneTok, out var err))
            throw new InvalidOperationException("schema script failed: " + err);
    }

    // ---------------- requests ----------------

    public void Batch(byte[] msg, TokenWriter w)
    {
        var r = new TdsReader(msg); r.SkipAllHeaders();
        string sql = Encoding.Unicode.GetString(msg, r.Pos, msg.Length - r.Pos);
        RunBatch(sql, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), w, TokenWriter.DoneTok, out _);
        w.Finish(TokenWriter.DoneTok);
    }

    public void Rpc(byte[] msg, TokenWriter w)
    {
        var r = new TdsReader(msg); r.SkipAllHeaders();
        while (!r.End)
        {
            string name; ushort nameLen = r.UShort();
            if (nameLen == 0xFFFF) { ushort id = r.UShort(); name = id switch { 10 => "sp_executesql", 11 => "sp_prepare", 12 => "sp_execute", 13 => "sp_prepexec", 15 => "sp_unprepare", _ => "sp_proc" + id }; }
            else name = r.UStr(nameLen);
            r.UShort(); // option flags
            var ps = new List<RpcParam>();
            bool more = false;
            try
            {
                while (!r.End)
                {
                    byte b = r.Buf[r.Pos];
                    if (b == 0x80 || b == 0xFF || b == 0xFE) { r.Pos++; more = true; break; }
                    ps.Add(TdsParams.Read(r));
                }
                CallRpc(name, ps, w);
            }
            catch (Exception ex)
            {
                var e = MapError(ex);
                w.Message(true, e.Number, e.State, e.Class, e.Message, Server.Name, name);
                w.Done(TokenWriter.DoneProcTok, (ushort)(TokenWriter.DoneError | (more ? TokenWriter.DoneMore : 0)), 0, 0);
                if (!more) return;
                continue;
            }
            if (!more) return;
            // mark the DONEPROC just written as not final
            var buf = w.Ms.GetBuffer(); buf[w.Ms.Length - 12] |= (byte)TokenWriter.DoneMore;
        }
    }

    void CallRpc(string name, List<RpcParam> ps, TokenWriter w)
    {
        string proc = ProcName(name);
        if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            string sql = ps.Count > 0 ? ps[0].Value as string : null;
            var vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in ps.Skip(2)) vars[VarName(p.Name)] = SqlValues.ToStorage(p.Value);
            bool ok = RunBatch(sql ?? "", vars, w, TokenWriter.DoneInProcTok, out _);
            w.ReturnStatus(ok ? 0 : -6);
            int ord = 0;
            foreach (var p in ps.Skip(2))
            {
                if (p.Output) w.ReturnValue(ord, p.Name, p.Type, vars.GetValueOrDefault(VarName(p.Name)));
                ord++;
            }
            w.Done(TokenWriter.DoneProcTok, ok ? (ushort)0 : TokenWriter.DoneError, 0, 0);
            return;
        }
        var ctx = NewContext(proc);
        int pos = 0;
        foreach (var p in ps)
        {
            if (string.IsNullOrEmpty(p.Name)) ctx.Args.Add(p.Value);
            else ctx.Parameters[ProcContext.Key(p.Name)] = p.Value;
            if (p.Name?.Length > 0 && ctx.Args.Count == pos) ctx.Args.Add(p.Value);
            pos++;
        }
        RunProcedure(ctx, w);
        w.ReturnStatus(ctx.ReturnValue);
        int o = 0;
        foreach (var p in ps)
        {
            if (p.Output)
            {
                var key = ProcContext.Key(p.Name);
                var v = ctx.Output.TryGetValue(key, out var ov) ? ov : p.Value;
                w.ReturnValue(o, p.Name, p.Type.Kind == SqlKind.NVarChar && p.Type.Length >= 0 ? SqlType.NVarChar(Math.Max(p.Type.Length, 4000)) : p.Type, v);
            }
            o++;
        }
        w.Done(TokenWriter.DoneProcTok, 0, 0, 0);
    }

    ProcContext NewContext(string proc) => new ProcContext(this, proc);

    void RunProcedure(ProcContext ctx, TokenWriter w)
    {
        var handler = Server.Procedures.GetProcedure(ctx.Name)
            ?? throw new SqlError(2812, $"Could not find stored procedure '{ctx.Name}'.");
        handler(ctx);
        foreach (var rs in ctx.Results)
        {
            rs.Finish(); w.ResultSet(rs);
            w.Done(TokenWriter.DoneInProcTok, (ushort)(TokenWriter.DoneMore | TokenWriter.DoneCount), TokenWriter.CmdSelect, rs.Rows.Count);
        }
        if (ctx.RowCount is int n)
            w.Done(TokenWriter.DoneInProcTok, (ushort)(TokenWriter.DoneMore | (NoCount ? 0 : TokenWriter.DoneCount)), TokenWriter.CmdUpdate, n);
    }

    public void TransactionManager(byte[] msg, TokenWriter w)
    {
        var r = new TdsReader(msg); r.SkipAllHeaders();
        ushort type = r.UShort();
        try
        {
            switch (type)
            {
                case 5: r.Byte(); BeginTran(w); break;
                case 7: { string n = r.BVarChar(); byte f = r.Byte(); CommitTran(w); if ((f & 1) != 0) BeginTran(w); break; }
                case 8: { string n = r.BVarChar(); byte f = r.Byte(); RollbackTran(w, n); if ((f & 1) != 0) BeginTran(w); break; }
                case 9: { string n = r.BVarChar(); SaveTran(n); break; }
                default: throw new SqlError(8509, "The stand-in does not support distributed transactions.");
            }
            w.Done(TokenWriter.DoneTok, 0, 0, 0);
        }
        catch (Exception ex)
        {
            var e = MapError(ex);
            w.Message(true, e.Number, e.State, e.Class, e.Message, Server.Name);
            w.Done(TokenWriter.DoneTok, TokenWriter.DoneError, 0, 0);
        }
    }

    void BeginTran(TokenWriter w)
    {
        if (TranCount == 0)
        {
            DropTemps();
            Exec("BEGIN IMMEDIATE");
            tranId = Interlocked.Increment(ref Server.NextTranId);
            w.EnvBeginTran(tranId);
            savepoints.Clear();
        }
        TranCount++;
    }

    void CommitTran(TokenWriter w)
    {
        if (TranCount == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (--TranCount == 0) { Exec("COMMIT"); w.EnvEndTran(9, tranId); }
    }

    void RollbackTran(TokenWriter w, string name)
    {
        if (!string.IsNullOrEmpty(name) && savepoints.Contains(name) && TranCount > 0) { Exec($"ROLLBACK TO \"{name.Replace("\"", "\"\"")}\""); return; }
        if (TranCount == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        Exec("ROLLBACK"); TranCount = 0; w.EnvEndTran(10, tranId);
    }

    void SaveTran(string name)
    {
        if (TranCount == 0) throw new SqlError(628, "Cannot issue SAVE TRANSACTION when there is no active transaction.");
        Exec($"SAVEPOINT \"{name.Replace("\"", "\"\"")}\""); savepoints.Add(name);
    }

    void UseCatalog(string name, TokenWriter w)
    {
        var found = Server.Resolve(name, create: false)
            ?? throw new SqlError(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
        if (string.Equals(found, Catalog, StringComparison.OrdinalIgnoreCase)) return;
        if (TranCount > 0) throw new SqlError(226, "USE statement not allowed within multi-statement transaction.");
        var old = Catalog;
        Db.Dispose(); attached.Clear(); tempTables.Clear();
        Db = Server.Open(found); Catalog = found;
        w.EnvString(1, found, old);
        w.Message(false, 5701, 2, 0, $"Changed database context to '{found}'.", Server.Name);
    }

    // ---------------- batches and statements ----------------

    public static string VarName(string n) => (n.StartsWith('@') ? n : "@" + n).ToLowerInvariant();
    public static string ProcName(string n)
    {
        var parts = TSql.Significant(TSql.Lex(n)).Where(t => t.IsName).ToList();
        return parts.Count == 0 ? n : parts[^1].Name;
    }

    /// <summary>Runs the statements of a batch; on the first error writes an ERROR token and stops. False on error.</summary>
    public bool RunBatch(string sql, Dictionary<string, object> vars, TokenWriter w, byte doneTok, out string error)
    {
        error = null;
        List<List<Tok>> stmts;
        try { stmts = TSql.Split(TSql.Lex(sql)); }
        catch (Exception ex) { stmts = null; error = ex.Message; }
        if (stmts != null)
        {
            foreach (var st in stmts)
            {
                try { Statement(st, vars, w, doneTok); }
                catch (Exception ex)
                {
                    var e = MapError(ex); error = e.Message;
                    w.Message(true, e.Number, e.State, e.Class, e.Message, Server.Name);
                    w.Done(doneTok, (ushort)(TokenWriter.DoneMore | TokenWriter.DoneError), 0, 0);
                    return false;
                }
                finally { DropTemps(); }
            }
            return true;
        }
        w.Message(true, 102, 1, 15, "Incorrect syntax: " + error, Server.Name);
        w.Done(doneTok, (ushort)(TokenWriter.DoneMore | TokenWriter.DoneError), 0, 0);
        return false;
    }

    public static SqlError MapError(Exception ex)
    {
        if (ex is SqlError se) return se;
        if (ex is SqliteException sq)
        {
            string m = sq.Message; int i = m.IndexOf("'", StringComparison.Ordinal);
            string detail = m.StartsWith("SQLite Error") && i >= 0 ? m.Substring(i + 1).TrimEnd('.', '\'') : m;
            if (detail.StartsWith("no such table: ")) return new SqlError(208, $"Invalid object name '{detail[15..]}'.");
            if (detail.StartsWith("no such column: ")) return new SqlError(207, $"Invalid column name '{detail[16..]}'.");
            if (detail.StartsWith("UNIQUE constraint failed")) return new SqlError(2627, "Violation of PRIMARY KEY or UNIQUE constraint. Cannot insert duplicate key. (" + detail + ")", 14);
            if (detail.StartsWith("NOT NULL constraint failed: ")) return new SqlError(515, $"Cannot insert the value NULL into column '{detail[28..]}'; column does not allow nulls. INSERT fails.");
            if (detail.Contains("already exists")) return new SqlError(2714, "There is already an object named in the database. (" + detail + ")");
            if (detail.Contains("syntax error")) return new SqlError(102, "Incorrect syntax (" + detail + ").", 15);
            return new SqlError(50000, detail);
        }
        if (ex is InvalidOperationException io && io.Message.StartsWith("Must add values")) return new SqlError(137, io.Message);
        return new SqlError(50000, ex.Message);
    }

    static readonly HashSet<string> NoOps = new(StringComparer.OrdinalIgnoreCase) { "GRANT", "DENY", "REVOKE", "DISABLE", "ENABLE", "DBCC", "CHECKPOINT", "RECONFIGURE" };

    void Statement(List<Tok> stmt, Dictionary<string, object> vars, TokenWriter w, byte doneTok)
    {
        var s = TSql.Significant(stmt);
        if (s.Count == 0) return;
        string k0 = s[0].Kind == TK.Word ? s[0].Text.ToUpperInvariant() : "";
        string k1 = s.Count > 1 && s[1].Kind == TK.Word ? s[1].Text.ToUpperInvariant() : "";
        ushort more = TokenWriter.DoneMore;
        switch (k0)
        {
            case "BEGIN":
                if (k1 is "TRAN" or "TRANSACTION" or "DISTRIBUTED") { BeginTran(w); w.Done(doneTok, more, 0, 0); return; }
                // BEGIN...END blocks fail with error 156 in this stub, whereas SQL Server runs
                // them.
                throw new SqlError(156, "The stand-in does not run BEGIN...END blocks.", 15);
            case "COMMIT": CommitTran(w); w.Done(doneTok, more, 0, 0); return;
            case "ROLLBACK":
                RollbackTran(w, s.Count > 2 && k1 is "TRAN" or "TRANSACTION" ? s[2].Name : null); w.Done(doneTok, more, 0, 0); return;
            case "SAVE": SaveTran(s.Count > 2 ? s[2].Name : "sp"); return;
            case "USE": UseCatalog(s[1].Name, w); return;
            case "PRINT": w.Message(false, 0, 1, 0, Convert.ToString(Eval(s.Skip(1).ToList(), vars), CultureInfo.InvariantCulture) ?? "", Server.Name); return;
            case "SET":
                if (s.Count > 1 && s[1].Kind == TK.Var)
                {
                    int eq = s.FindIndex(t => t.IsOp("="));
                    vars[VarName(s[1].Text)] = Eval(s.Skip(eq + 1).ToList(), vars);
                    return;
                }
                if (k1 == "NOCOUNT") NoCount = s.Count > 2 && s[2].Is("ON");
                return; // other SET options are accepted
            case "DECLARE":
                foreach (var item in TSql.SplitCommas(s.Skip(1).ToList()))
                {
                    if (item.Count == 0 || item[0].Kind != TK.Var) continue;
                    int eq = item.FindIndex(t => t.IsOp("="));
                    vars[VarName(item[0].Text)] = eq > 0 ? Eval(item.Skip(eq + 1).ToList(), vars) : DBNull.Value;
                }
                return;
            case "EXEC": case "EXECUTE": Exec(s, vars, w, doneTok); return;
            case "TRUNCATE":
                // TRUNCATE becomes a DELETE that reports its row count. Unlike SQL Server's
                // TRUNCATE TABLE, this does not reset the identity seed.
                Run(TSql.Lex("DELETE FROM " + TSql.Join(s.Skip(2))), vars, w, doneTok, true); return;
            case "ALTER":
                if (k1 == "TABLE") { AlterTable(s, vars, w, doneTok); return; }
                return; // ALTER USER ... WITH DEFAULT_SCHEMA, ALTER DATABASE/LOGIN/PROCEDURE/...: accepted
            case "CREATE":
                {
                    int j = 1; if (k1 == "OR") j = 3;
                    string what = s.Count > j ? s[j].Text.ToUpperInvariant() : "";
                    if (what == "TABLE") { RunText(TSql.CreateTable(stmt), vars, w, doneTok); return; }
                    if (what is "INDEX" or "UNIQUE" or "CLUSTERED" or "NONCLUSTERED") { CreateIndex(s, vars, w, doneTok); return; }
                    if (what == "VIEW") { RunText(TSql.Join(stmt), vars, w, doneTok); return; }
                    // CREATE PROCEDURE, FUNCTION, TRIGGER, SCHEMA, USER and TYPE succeed silently
                    // here without defining anything, unlike SQL Server, which creates the object.
                    return; // procedures, functions, triggers, schemas, users, types: the stand-in's procedures are C# (Procedures/)
                }
            case "DROP":
                if (k1 is "TABLE" or "VIEW")
                {
                    Run(stmt, vars, w, doneTok, false); return;
                }
                if (k1 == "INDEX")
                {
                    int on = s.FindIndex(t => t.Is("ON"));
                    RunText(TSql.Join(on > 0 ? s.Take(on) : s), vars, w, doneTok); return;
                }
                return;
        }
        if (NoOps.Contains(k0)) return;
        // IF, WHILE, GOTO, RETURN and MERGE raise error 156 here, although SQL Server executes
        // them.
        if (k0 is "IF" or "WHILE" or "GOTO" or "RETURN" or "MERGE" or "RAISERROR" or "THROW")
        {
            // RAISERROR and THROW always raise error 50000 and stop the batch, ignoring the given
            // number and severity. In SQL Server, a RAISERROR with severity 10 or lower is only an
            // informational message.
            if (k0 == "RAISERROR" || k0 == "THROW")
            {
                var arg = s.Skip(1).SkipWhile(t => t.IsOp("(")).TakeWhile(t => !t.IsOp(",")).ToList();
                throw new SqlError(50000, Convert.ToString(Eval(arg, vars), CultureInfo.InvariantCulture));
            }
            throw new SqlError(156, $"The stand-in does not run {k0} statements.", 15);
        }
        if (k0 == "SELECT" && s.Count > 2 && s[1].Kind == TK.Var && s[2].IsOp("=")) { SelectAssign(s, vars); return; }
        if (k0 == "INSERT" && k1 != "INTO") { var l = stmt.ToList(); l.Insert(l.IndexOf(s[0]) + 1, new Tok(TK.Word, " INTO", null)); stmt = l; }
        if (k0 == "DELETE" && k1 != "FROM") { var l = stmt.ToList(); l.Insert(l.IndexOf(s[0]) + 1, new Tok(TK.Word, " FROM", null)); stmt = l; }
        Run(stmt, vars, w, doneTok, k0 != "SELECT" && k0 != "WITH");
    }

    void AlterTable(List<Tok> s, Dictionary<string, object> vars, TokenWriter w, byte doneTok)
    {
        int add = s.FindIndex(t => t.Is("ADD"));
        if (add > 0 && s.Count > add + 1 && !(s[add + 1].Is("CONSTRAINT") || s[add + 1].Is("PRIMARY") || s[add + 1].Is("UNIQUE") || s[add + 1].Is("FOREIGN") || s[add + 1].Is("CHECK") || s[add + 1].Is("DEFAULT")))
        {
            string head = TSql.Join(s.Take(3).SelectMany(t => new[] { t, new Tok(TK.WS, " ", null) }));
            foreach (var col in TSql.SplitCommas(s.Skip(add + 1).ToList()))
                if (col.Count > 0 && !col[0].Is("COLUMN")) RunText(head + " ADD COLUMN " + TSql.ColumnDef(col, out _), vars, w, doneTok);
                else if (col.Count > 1) RunText(head + " ADD COLUMN " + TSql.ColumnDef(col.Skip(1).ToList(), out _), vars, w, doneTok);
            return;
        }
        int drop = s.FindIndex(t => t.Is("DROP"));
        if (drop > 0 && s.Count > drop + 2 && s[drop + 1].Is("COLUMN"))
        {
            foreach (var col in TSql.SplitCommas(s.Skip(drop + 2).ToList()))
                RunText(TSql.Join(s.Take(3).SelectMany(t => new[] { t, new Tok(TK.WS, " ", null) })) + " DROP COLUMN " + TSql.Join(col), vars, w, doneTok);
        }
        // ALTER COLUMN, constraints, CHECK/NOCHECK, ENABLE/DISABLE TRIGGER: accepted (SQLite columns are loosely typed)
    }

    void CreateIndex(List<Tok> s, Dictionary<string, object> vars, TokenWriter w, byte doneTok)
    {
        var keep = new List<Tok>(); int d = 0; bool afterCols = false;
        foreach (var t in s)
        {
            if (t.Is("CLUSTERED") || t.Is("NONCLUSTERED")) continue;
            if (t.IsOp("(")) d++;
            if (d == 0 && afterCols && (t.Is("INCLUDE") || t.Is("WITH") || t.Is("ON") || t.Is("WHERE"))) break;
            if (t.IsOp(")")) { d--; if (d == 0) afterCols = true; }
            keep.Add(t); keep.Add(new Tok(TK.WS, " ", null));
        }
        RunText(TSql.Join(keep), vars, w, doneTok);
    }

    void SelectAssign(List<Tok> s, Dictionary<string, object> vars)
    {
        int from = -1, d = 0;
        for (int i = 1; i < s.Count; i++) { if (s[i].IsOp("(")) d++; if (s[i].IsOp(")")) d--; if (d == 0 && s[i].Is("FROM")) { from = i; break; } }
        var items = TSql.SplitCommas(s.Skip(1).Take((from < 0 ? s.Count : from) - 1).ToList());
        var names = new List<string>(); var exprs = new List<string>();
        foreach (var it in items) { names.Add(VarName(it[0].Text)); exprs.Add(TSql.Join(it.Skip(2).SelectMany(t => new[] { t, new Tok(TK.WS, " ", null) }))); }
        string sql = "SELECT " + string.Join(", ", exprs) + (from < 0 ? "" : " " + TSql.Join(s.Skip(from).SelectMany(t => new[] { t, new Tok(TK.WS, " ", null) })));
        var rs = Query(TSql.Lex(sql), vars, out _, finish: false);
        if (rs != null && rs.Rows.Count > 0)
            for (int i = 0; i < names.Count; i++) vars[names[i]] = rs.Rows[^1][i] ?? DBNull.Value;
    }

    /// <summary>EXEC proc [@p =] value [OUTPUT], ... | EXEC @ret = proc ... | EXEC ('sql') | EXEC sp_executesql N'sql', N'decl', @a = ...</summary>
    void Exec(List<Tok> s, Dictionary<string, object> vars, TokenWriter w, byte doneTok)
    {
        int i = 1; string retVar = null;
        if (s.Count > 3 && s[1].Kind == TK.Var && s[2].IsOp("=")) { retVar = VarName(s[1].Text); i = 3; }
        if (i < s.Count && s[i].IsOp("("))
        {
            var sql = Convert.ToString(Eval(s.Skip(i).ToList(), vars), CultureInfo.InvariantCulture);
            var inner = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (!RunBatch(sql, inner, w, doneTok, out var err)) throw new SqlError(50000, err) { State = 99 };
            return;
        }
        // the procedure name: dotted parts
        int j = i; var nameToks = new List<Tok>();
        while (j < s.Count && (s[j].IsName || s[j].IsOp(".")) && !(j > i && s[j].IsName && !s[j - 1].IsOp("."))) { nameToks.Add(s[j]); j++; }
        string proc = nameToks.Where(t => t.IsName).Select(t => t.Name).LastOrDefault() ?? throw new SqlError(102, "Incorrect syntax near EXEC.", 15);
        var args = TSql.SplitCommas(s.Skip(j).ToList()).Where(a => a.Count > 0).ToList();
        if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            string sql = Convert.ToString(Eval(args[0], vars), CultureInfo.InvariantCulture);
            var inner = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var a in args.Skip(2))
                if (a.Count > 2 && a[0].Kind == TK.Var && a[1].IsOp("=")) inner[VarName(a[0].Text)] = Eval(a.Skip(2).Where(t => !t.Is("OUTPUT") && !t.Is("OUT")).ToList(), vars);
            if (!RunBatch(sql, inner, w, doneTok, out var err)) throw new SqlError(50000, err) { State = 99 };
            return;
        }
        var ctx = NewContext(proc);
        var outputs = new List<(string key, string target)>();
        foreach (var a in args)
        {
            bool isOut = a.Count > 0 && (a[^1].Is("OUTPUT") || a[^1].Is("OUT"));
            var body = isOut ? a.Take(a.Count - 1).ToList() : a;
            if (body.Count > 2 && body[0].Kind == TK.Var && body[1].IsOp("="))
            {
                var key = ProcContext.Key(body[0].Text); var valToks = body.Skip(2).ToList();
                var v = FromStorage(Eval(valToks, vars));
                ctx.Parameters[key] = v; ctx.Args.Add(v);
                if (isOut && valToks.Count == 1 && valToks[0].Kind == TK.Var) outputs.Add((key, VarName(valToks[0].Text)));
            }
            else ctx.Args.Add(FromStorage(Eval(body, vars)));
        }
        RunProcedure(ctx, w);
        if (retVar != null) vars[retVar] = (long)ctx.ReturnValue;
        foreach (var (key, target) in outputs) if (ctx.Output.TryGetValue(key, out var ov)) vars[target] = SqlValues.ToStorage(ov);
    }

    static object FromStorage(object v) => v is DBNull ? null : v;

    /// <summary>Evaluates a scalar T-SQL expression (SELECT expr) to its storage value.</summary>
    public object Eval(List<Tok> expr, Dictionary<string, object> vars)
    {
        if (expr.Count == 0) return DBNull.Value;
        var toks = new List<Tok> { new(TK.Word, "SELECT", null), new(TK.WS, " ", null) };
        foreach (var t in expr) { toks.Add(t); toks.Add(new Tok(TK.WS, " ", null)); }
        var rs = Query(toks, vars, out _, finish: false);
        return rs != null && rs.Rows.Count > 0 ? rs.Rows[0][0] ?? DBNull.Value : DBNull.Value;
    }

    void RunText(string sql, Dictionary<string, object> vars, TokenWriter w, byte doneTok) => Run(TSql.Lex(sql), vars, w, doneTok, false);

    void Run(List<Tok> stmt, Dictionary<string, object> vars, TokenWriter w, byte doneTok, bool countRows)
    {
        var rs = Query(stmt, vars, out int changes, finish: true);
        if (rs != null)
        {
            w.ResultSet(rs);
            w.Done(doneTok, (ushort)(TokenWriter.DoneMore | TokenWriter.DoneCount), TokenWriter.CmdSelect, rs.Rows.Count);
            return;
        }
        var first = TSql.Significant(stmt).FirstOrDefault().Text?.ToUpperInvariant();
        ushort cmd = first switch { "INSERT" => TokenWriter.CmdInsert, "DELETE" => TokenWriter.CmdDelete, "UPDATE" => TokenWriter.CmdUpdate, _ => (ushort)0 };
        bool count = countRows && cmd != 0 && !NoCount;
        w.Done(doneTok, (ushort)(TokenWriter.DoneMore | (count ? TokenWriter.DoneCount : 0)), cmd, count ? changes : 0);
    }

    /// <summary>Rewrites one statement for SQLite and runs it: a result set (or null with the changed-row count).</summary>
    public ResultSet Query(List<Tok> stmt, Dictionary<string, object> vars, out int changes, bool finish)
    {
        var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        string sql = Rewrite(stmt, vars, used);
        using var cmd = Db.CreateCommand();
        cmd.CommandText = sql;
        foreach (var v in used)
        {
            if (!vars.TryGetValue(v, out var val)) throw new SqlError(137, $"Must declare the scalar variable \"{v}\".", 15);
            cmd.Parameters.AddWithValue(v, val ?? DBNull.Value);
        }
        using var r = cmd.ExecuteReader();
        changes = 0;
        if (r.FieldCount == 0) { while (r.NextResult()) { } changes = r.RecordsAffected; return null; }
        var rs = new ResultSet();
        var hints = SelectHints(stmt);
        for (int i = 0; i < r.FieldCount; i++)
        {
            string dt = null;
            try { dt = r.GetDataTypeName(i); } catch { }
            var t = dt is null or "" or "INTEGER" or "REAL" or "TEXT" or "BLOB" ? null : SqlType.Parse(dt);
            if (t == null && i < hints.Count) t = hints[i];
            rs.Columns.Add(new Column(r.GetName(i), t));
        }
        while (r.Read())
        {
            var row = new object[r.FieldCount];
            for (int i = 0; i < row.Length; i++) { var v = r.GetValue(i); row[i] = v is DBNull ? null : v; }
            rs.Rows.Add(row);
        }
        if (finish) rs.Finish();
        return rs;
    }

    /// <summary>Types of the top-level SELECT items that are CAST/CONVERT expressions (SQLite does not keep them).</summary>
    static List<SqlType> SelectHints(List<Tok> stmt)
    {
        var res = new List<SqlType>();
        var s = TSql.Significant(stmt);
        if (s.Count == 0 || !s[0].Is("SELECT")) return res;
        int d = 0, end = s.Count;
        for (int i = 1; i < s.Count; i++) { if (s[i].IsOp("(")) d++; if (s[i].IsOp(")")) d--; if (d == 0 && (s[i].Is("FROM") || s[i].Is("UNION") || s[i].Is("INTO"))) { end = i; break; } }
        int start = 1;
        while (start < end && (s[start].Is("DISTINCT") || s[start].Is("ALL") || s[start].Is("TOP")))
        { if (s[start].Is("TOP")) { start++; if (s[start].IsOp("(")) { while (start < end && !s[start].IsOp(")")) start++; } } start++; }
        foreach (var item in TSql.SplitCommas(s.GetRange(start, Math.Max(0, end - start))))
        {
            if (item.Count > 0 && item.Any(t => t.IsOp("*")) && item.Count <= 3) return res; // a star: later positions unknown
            SqlType t = null;
            if (item.Count > 3 && (item[0].Is("CAST") || item[0].Is("CONVERT")) && item[1].IsOp("("))
            {
                int dd = 0, close = 1;
                for (int k = 1; k < item.Count; k++) { if (item[k].IsOp("(")) dd++; if (item[k].IsOp(")") && --dd == 0) { close = k; break; } }
                int ti;
                if (item[0].Is("CAST")) { ti = -1; int d2 = 0; for (int k = 2; k < close; k++) { if (item[k].IsOp("(")) d2++; if (item[k].IsOp(")")) d2--; if (d2 == 0 && item[k].Is("AS")) ti = k + 1; } }
                else ti = 2;
                if (ti > 0 && (close == item.Count - 1 || item[close + 1].Is("AS") || item[close + 1].IsName)) t = SqlType.Parse(TSql.ReadTypeName(item, ref ti));
            }
            if (t == null && item.Count >= 3 && item[0].Kind == TK.Word && item[1].IsOp("(") && item[2].IsOp(")"))
                t = item[0].Text.ToUpperInvariant() switch
                {
                    "GETDATE" or "GETUTCDATE" or "SYSDATETIME" => SqlType.DateTime, "NEWID" or "NEWSEQUENTIALID" => SqlType.Guid,
                    "SCOPE_IDENTITY" => SqlType.Decimal(38, 0), _ => null,
                };
            res.Add(t);
        }
        return res;
    }

    // ---------------- temp tables for sys.databases, extended properties and table-valued functions ----------------

    void DropTemps()
    {
        foreach (var t in tempTables) { try { Exec($"DROP TABLE IF EXISTS temp.\"{t}\""); } catch { } }
        tempTables.Clear();
    }

    static string Decl(SqlType t) => t.Kind switch
    {
        SqlKind.Guid => "uniqueidentifier COLLATE NOCASE", SqlKind.TinyInt => "tinyint", SqlKind.SmallInt => "smallint", SqlKind.Int => "int",
        SqlKind.BigInt => "bigint", SqlKind.Bit => "bit", SqlKind.Real => "real", SqlKind.Float => "float",
        SqlKind.Decimal => $"decimal({t.Precision},{t.Scale})", SqlKind.Money => "money", SqlKind.DateTime => "datetime", SqlKind.Date => "date",
        SqlKind.DateTime2 => "datetime2", SqlKind.NVarChar => "nvarchar COLLATE NOCASE", _ => "varbinary",
    };

    /// <summary>Puts a result set into a temporary table (typed with SQL Server type names) and returns its name.</summary>
    public string Materialize(ResultSet rs)
    {
        rs.Finish();
        string name = "_standin_" + (++tempSeq);
        Exec($"CREATE TEMP TABLE \"{name}\" ({string.Join(", ", rs.Columns.Select(c => "\"" + c.Name.Replace("\"", "\"\"") + "\" " + Decl(c.Type)))})");
        tempTables.Add(name);
        using var ins = Db.CreateCommand();
        ins.CommandText = $"INSERT INTO temp.\"{name}\" VALUES ({string.Join(", ", rs.Columns.Select((_, i) => "@p" + i))})";
        foreach (var row in rs.Rows)
        {
            ins.Parameters.Clear();
            for (int i = 0; i < row.Length; i++) ins.Parameters.AddWithValue("@p" + i, SqlValues.ToStorage(row[i]));
            ins.ExecuteNonQuery();
        }
        return $"temp.\"{name}\"";
    }

    ResultSet Databases()
    {
        var rs = new ResultSet(new Column("name", "nvarchar(128)"), new Column("database_id", "int"), new Column("state_desc", "nvarchar(60)"));
        int id = 1;
        foreach (var n in Server.CatalogNames()) rs.AddRow(n, id++, "ONLINE");
        return rs;
    }

    ResultSet PropertiesOf(string catalog)
    {
        var found = Server.Resolve(catalog, create: false) ?? throw new SqlError(911, $"Database '{catalog}' does not exist. Make sure that the name is entered correctly.");
        using var db = Server.Open(found);
        using var c = db.CreateCommand(); c.CommandText = "SELECT class, major_id, minor_id, name, value FROM sys_extended_properties";
        var rs = new ResultSet(new Column("class", "int"), new Column("major_id", "int"), new Column("minor_id", "int"), new Column("name", "nvarchar(128)"), new Column("value", "nvarchar(max)"));
        using var r = c.ExecuteReader();
        while (r.Read()) rs.AddRow(r.GetValue(0), r.GetValue(1), r.GetValue(2), r.GetValue(3), r.IsDBNull(4) ? null : r.GetValue(4));
        return rs;
    }

    string Attach(string catalog)
    {
        var found = Server.Resolve(catalog, create: false) ?? throw new SqlError(911, $"Database '{catalog}' does not exist. Make sure that the name is entered correctly.");
        if (string.Equals(found, Catalog, StringComparison.OrdinalIgnoreCase)) return null;
        if (!attached.Contains(found))
        {
            if (TranCount > 0) throw new SqlError(50000, $"The stand-in cannot open database '{found}' for a cross-database query inside a transaction.");
            using var c = Db.CreateCommand(); c.CommandText = "ATTACH DATABASE @f AS @n"; c.Parameters.AddWithValue("@f", Server.FileOf(found)); c.Parameters.AddWithValue("@n", found);
            c.ExecuteNonQuery(); attached.Add(found);
        }
        return found;
    }
}
