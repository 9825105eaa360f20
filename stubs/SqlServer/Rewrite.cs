// Stand-in for Microsoft SQL Server (SQL Server can't be had here; the TDS protocol is Microsoft's open
// specification MS-TDS): the rewrite of one T-SQL statement into SQLite's dialect.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

public sealed partial class Session
{
    static readonly HashSet<string> Hints = new(StringComparer.OrdinalIgnoreCase) {
        "NOLOCK", "READUNCOMMITTED", "READCOMMITTED", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "XLOCK", "TABLOCK", "TABLOCKX",
        "PAGLOCK", "NOWAIT", "SERIALIZABLE", "REPEATABLEREAD", "INDEX", "FORCESEEK", "NOEXPAND" };
    static readonly Regex UsDate = new(@"^\d{1,2}/\d{1,2}/\d{4}( \d{1,2}:\d{2}(:\d{2}(\.\d+)?)?( ?[AaPp][Mm])?)?$", RegexOptions.Compiled);

    sealed class Frame { public string Limit; }

    static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
    static string Lit(string s) => "'" + s.Replace("'", "''") + "'";
    static string Part(Tok t) => t.Kind == TK.Ident ? Q(t.Value) : t.Text.StartsWith('#') ? Q(t.Text) : t.Text;

    static int Next(List<Tok> t, int i) { i++; while (i < t.Count && t[i].Kind == TK.WS) i++; return i; }
    static int Prev(List<Tok> t, int i) { i--; while (i >= 0 && t[i].Kind == TK.WS) i--; return i; }
    static int Close(List<Tok> t, int open)
    {
        int d = 0;
        for (int i = open; i < t.Count; i++) { if (t[i].IsOp("(")) d++; else if (t[i].IsOp(")") && --d == 0) return i; }
        throw new SqlError(102, "Incorrect syntax: missing ')'.", 15);
    }

    /// <summary>T-SQL to SQLite: names, TOP, functions, CAST/CONVERT, system views, table-valued functions, variables.</summary>
    public string Rewrite(List<Tok> t, Dictionary<string, object> vars, HashSet<string> used)
    {
        var sb = new StringBuilder();
        var frames = new Stack<Frame>(); frames.Push(new Frame());
        bool quoteNextWord = false;
        for (int i = 0; i < t.Count; i++)
        {
            var k = t[i];
            int n = Next(t, i), p = Prev(t, i);
            Tok next = n < t.Count ? t[n] : default, prev = p >= 0 ? t[p] : default;
            switch (k.Kind)
            {
                case TK.WS: sb.Append(k.Text.Replace('\u00A0', ' ')); continue; // SQL Server takes a no-break space as a space; SQLite would not
                case TK.Str:
                    {
                        string v = k.Value;
                        // Any string literal shaped like M/d/yyyy is turned into ISO date text,
                        // even where it is not used as a date; SQL Server keeps the string as it
                        // is and reads such dates by the session's DATEFORMAT.
                        if (UsDate.IsMatch(v)) try { v = SqlValues.ParseDate(v).ToString(SqlValues.DateFormat, CultureInfo.InvariantCulture); } catch (SqlError) { }
                        sb.Append(Lit(v)); continue;
                    }
                case TK.Num:
                    if (k.Text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) { var h = k.Text[2..]; sb.Append("X'").Append(h.Length % 2 == 1 ? "0" + h : h).Append('\''); }
                    else sb.Append(k.Text);
                    continue;
                case TK.Var:
                    {
                        string up = k.Text.ToUpperInvariant();
                        // Unlike SQL Server, @@ERROR is always 0 and @@FETCH_STATUS always -1,
                        // @@TRANCOUNT is fixed when the statement is rewritten, and an unknown @@
                        // name gives NULL instead of an error; @@ROWCOUNT becomes SQLite's
                        // changes(), which does not count the rows a SELECT returns.
                        if (up.StartsWith("@@"))
                            sb.Append(up switch
                            {
                                "@@IDENTITY" => "last_insert_rowid()", "@@ROWCOUNT" => "changes()", "@@TRANCOUNT" => TranCount.ToString(),
                                "@@SPID" => Spid.ToString(), "@@VERSION" => "'Microsoft SQL Server 2019 (stand-in on SQLite)'",
                                "@@SERVERNAME" => Lit(Server.Name), "@@ERROR" => "0", "@@FETCH_STATUS" => "-1", _ => "NULL",
                            });
                        else { var name = VarName(k.Text); used.Add(name); sb.Append(name); }
                        continue;
                    }
                case TK.Op:
                    if (k.Text == "(")
                    {
                        // old-style table hint: t (NOLOCK)
                        if (next.Kind == TK.Word && Hints.Contains(next.Text) && prev.IsName && !prev.Is("WITH") && IsHintList(t, i)) { i = Close(t, i); continue; }
                        frames.Push(new Frame()); sb.Append('('); continue;
                    }
                    if (k.Text == ")")
                    {
                        var f = frames.Count > 1 ? frames.Pop() : new Frame();
                        if (f.Limit != null) sb.Append(" LIMIT ").Append(f.Limit);
                        sb.Append(')'); continue;
                    }
                    if (k.Text == "::") continue;
                    // Only a string literal next to + makes it concatenation, so '1' + 2 gives
                    // '12' here where SQL Server gives 3, and + between two string columns stays
                    // numeric addition in SQLite.
                    if (k.Text == "+" && (prev.Kind == TK.Str || next.Kind == TK.Str)) { sb.Append("||"); continue; }
                    sb.Append(k.Text); continue;
            }

            // names and keywords
            if (quoteNextWord && k.Kind == TK.Word) { quoteNextWord = false; sb.Append(Lit(k.Text)); continue; }
            quoteNextWord = false;

            // dotted names: a.b, db.schema.name, db..name
            var parts = new List<Tok> { k }; int j = i;
            while (j + 2 < t.Count && t[j + 1].IsOp(".") && (t[j + 2].IsName || t[j + 2].IsOp(".") || t[j + 2].IsOp("*")))
            {
                if (t[j + 2].IsOp(".")) { parts.Add(new Tok(TK.Word, "", null)); j += 1; continue; }
                parts.Add(t[j + 2]); j += 2;
            }
            if (parts.Count > 1)
            {
                i = j;
                int nn = Next(t, i);
                string last = parts[^1].Name;
                if (nn < t.Count && t[nn].IsOp("(") && Server.Procedures.GetFunction(last) != null) { i = TableFunction(last, t, nn, vars, sb); continue; }
                if (parts.Count >= 2 && parts[^2].Name.Equals("sys", StringComparison.OrdinalIgnoreCase))
                {
                    string db = parts.Count >= 3 ? parts[^3].Name : null;
                    if (last.Equals("databases", StringComparison.OrdinalIgnoreCase)) sb.Append(Materialize(Databases()));
                    else if (last.Equals("extended_properties", StringComparison.OrdinalIgnoreCase))
                        sb.Append(db != null && !db.Equals(Catalog, StringComparison.OrdinalIgnoreCase) ? Materialize(PropertiesOf(db)) : "sys_extended_properties");
                    else sb.Append(Q("sys_" + last));
                    continue;
                }
                if (parts.Count >= 3)
                {
                    string db = parts[^3].Name; string att = db == "" ? null : Attach(db);
                    sb.Append(att == null ? Part(parts[^1]) : Q(att) + "." + Part(parts[^1]));
                    continue;
                }
                if (parts[0].Name.Equals("dbo", StringComparison.OrdinalIgnoreCase)) { sb.Append(Part(parts[1])); continue; }
                sb.Append(Part(parts[0])).Append('.').Append(parts[1].IsOp("*") ? "*" : Part(parts[1]));
                continue;
            }

            if (k.Kind == TK.Ident) { sb.Append(Q(k.Value)); continue; }
            string w = k.Text.ToUpperInvariant();
            if (next.IsOp("("))
            {
                if (Server.Procedures.GetFunction(k.Text) != null) { i = TableFunction(k.Text, t, n, vars, sb); continue; }
                switch (w)
                {
                    case "ISNULL": sb.Append("ifnull"); continue;
                    case "SCOPE_IDENTITY": sb.Append("last_insert_rowid"); continue;
                    // DATENAME is sent to the same datepart function as DATEPART, unlike SQL
                    // Server, where DATENAME returns the part as a character string.
                    case "DATEADD": case "DATEDIFF": case "DATEPART": case "DATENAME": sb.Append(w == "DATENAME" ? "datepart" : k.Text); quoteNextWord = true; continue;
                    case "CAST": case "CONVERT":
                        {
                            int c = Close(t, n);
                            var inner = t.GetRange(n + 1, c - n - 1);
                            List<Tok> expr, type;
                            if (w == "CAST")
                            {
                                int d = 0, asAt = -1;
                                for (int q = 0; q < inner.Count; q++) { if (inner[q].IsOp("(")) d++; if (inner[q].IsOp(")")) d--; if (d == 0 && inner[q].Is("AS")) asAt = q; }
                                if (asAt < 0) throw new SqlError(102, "Incorrect syntax near CAST.", 15);
                                expr = inner.Take(asAt).ToList(); type = inner.Skip(asAt + 1).ToList();
                            }
                            else
                            {
                                var args = TSql.SplitCommas(inner);
                                type = args[0]; expr = args.Count > 1 ? args[1] : new List<Tok>();
                            }
                            var sig = TSql.Significant(type); int ti = 0;
                            string tname = TSql.ReadTypeName(sig, ref ti) ?? "nvarchar";
                            var st = SqlType.Parse(tname);
                            string e = Rewrite(expr, vars, used);
                            if (st?.Kind == SqlKind.Date) sb.Append("date(").Append(e).Append(')');
                            else if (st?.Kind == SqlKind.DateTime || st?.Kind == SqlKind.DateTime2) sb.Append("sql_cast_datetime(").Append(e).Append(')');
                            else if (st?.Kind == SqlKind.Guid) sb.Append("upper(CAST(").Append(e).Append(" AS TEXT))");
                            else if (st?.Kind == SqlKind.Decimal) sb.Append("round(CAST(").Append(e).Append(" AS REAL), ").Append(st.Scale).Append(')');
                            else if (st?.Kind == SqlKind.Bit) sb.Append("(CAST(").Append(e).Append(" AS INTEGER) <> 0)");
                            else if (st?.Kind == SqlKind.NVarChar && st.Length > 0 && Regex.IsMatch(tname, @"^n?(var)?char\(")) sb.Append("substr(CAST(").Append(e).Append(" AS TEXT), 1, ").Append(st.Length).Append(')');
                            else sb.Append("CAST(").Append(e).Append(" AS ").Append(SqlType.SqliteAffinity(tname)).Append(')');
                            i = c; continue;
                        }
                }
            }
            switch (w)
            {
                case "CURRENT_TIMESTAMP": sb.Append("getdate()"); continue;
                case "TOP" when prev.Is("SELECT") || prev.Is("DISTINCT") || prev.Is("ALL"):
                    {
                        string limit; int end = n;
                        if (next.IsOp("(")) { end = Close(t, n); limit = "(" + Rewrite(t.GetRange(n + 1, end - n - 1), vars, used) + ")"; }
                        else if (next.Kind == TK.Var) { limit = VarName(next.Text); used.Add(limit); }
                        else limit = next.Text;
                        frames.Peek().Limit = limit; i = end;
                        int after = Next(t, i);
                        // PERCENT is skipped, so TOP 10 PERCENT returns 10 rows rather than SQL
                        // Server's 10 percent of the rows.
                        if (after < t.Count && t[after].Is("PERCENT")) i = after;
                        continue;
                    }
                // Every collation becomes NOCASE, so a case-sensitive collation named in the query
                // still compares without regard to case.
                case "COLLATE": sb.Append("COLLATE NOCASE"); i = n; continue;
                case "WITH" when next.IsOp("(") && n + 1 < t.Count && IsHintList(t, n):
                    i = Close(t, n); continue;
            }
            sb.Append(k.Text.StartsWith('#') ? Q(k.Text) : k.Text);
        }
        while (frames.Count > 0) { var f = frames.Pop(); if (f.Limit != null) sb.Append(" LIMIT ").Append(f.Limit); }
        return sb.ToString();
    }

    static bool IsHintList(List<Tok> t, int open)
    {
        int c; try { c = Close(t, open); } catch (SqlError) { return false; }
        var inner = TSql.Significant(t.GetRange(open + 1, c - open - 1));
        return inner.Count > 0 && inner[0].Kind == TK.Word && Hints.Contains(inner[0].Text);
    }

    /// <summary>Replaces name(args) in a FROM clause by a temporary table holding the function's rows.</summary>
    int TableFunction(string name, List<Tok> t, int open, Dictionary<string, object> vars, StringBuilder sb)
    {
        int c = Close(t, open);
        var ctx = new ProcContext(this, name);
        foreach (var a in TSql.SplitCommas(t.GetRange(open + 1, c - open - 1)))
        {
            var v = TSql.Significant(a).Count == 0 ? DBNull.Value : Eval(a, vars);
            ctx.Args.Add(v is DBNull ? null : v);
        }
        var rs = Server.Procedures.GetFunction(name)(ctx);
        sb.Append(Materialize(rs));
        return c;
    }
}
