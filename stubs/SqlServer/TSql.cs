// Stand-in for Microsoft SQL Server (SQL Server can't be had here; its protocol, TDS, is Microsoft's open
// specification MS-TDS): the T-SQL lexer, the statement splitter, and the CREATE/ALTER TABLE rewrite for SQLite.
using System.Text;

namespace SqlServerStandIn;

public enum TK { Word, Ident, Str, Num, Var, Op, WS }

/// <summary>A T-SQL token. Value: the name of a [bracketed]/"quoted" identifier, or the content of a string.</summary>
public readonly record struct Tok(TK Kind, string Text, string Value)
{
    public bool Is(string word) => (Kind == TK.Word) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
    public bool IsOp(string op) => Kind == TK.Op && Text == op;
    public bool IsName => Kind == TK.Word || Kind == TK.Ident;
    public string Name => Kind == TK.Ident ? Value : Text;
    public override string ToString() => Text;
}

public static class TSql
{
    public static List<Tok> Lex(string s)
    {
        var toks = new List<Tok>(); int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i]; int st = i;
            if (char.IsWhiteSpace(c)) { while (i < n && char.IsWhiteSpace(s[i])) i++; toks.Add(new(TK.WS, s[st..i], null)); }
            else if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; toks.Add(new(TK.WS, " ", null)); }
            else if (c == '/' && i + 1 < n && s[i + 1] == '*')
            {
                int depth = 0;
                while (i < n)
                {
                    if (i + 1 < n && s[i] == '/' && s[i + 1] == '*') { depth++; i += 2; }
                    else if (i + 1 < n && s[i] == '*' && s[i + 1] == '/') { depth--; i += 2; if (depth == 0) break; }
                    else i++;
                }
                toks.Add(new(TK.WS, " ", null));
            }
            else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
            {
                if (c != '\'') i++;
                i++; var sb = new StringBuilder();
                while (i < n) { if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; } sb.Append(s[i++]); }
                toks.Add(new(TK.Str, s[st..i], sb.ToString()));
            }
            else if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"'; i++; var sb = new StringBuilder();
                while (i < n) { if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; } sb.Append(s[i++]); }
                toks.Add(new(TK.Ident, s[st..i], sb.ToString()));
            }
            else if (c == '@')
            {
                i++; while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '@' or '#' or '$')) i++;
                toks.Add(new(TK.Var, s[st..i], s[st..i]));
            }
            else if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
            {
                i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++;
                toks.Add(new(TK.Num, s[st..i], null));
            }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || s[i + 1] is '+' or '-')) { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
                toks.Add(new(TK.Num, s[st..i], null));
            }
            else if (char.IsLetter(c) || c == '_' || c == '#')
            {
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '#' or '$' or '@')) i++;
                toks.Add(new(TK.Word, s[st..i], null));
            }
            else
            {
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                if (two is "::" or "<>" or "!=" or ">=" or "<=" or "||" or "!<" or "!>") { i += 2; toks.Add(new(TK.Op, two, null)); }
                else { i++; toks.Add(new(TK.Op, c.ToString(), null)); }
            }
        }
        return toks;
    }

    static readonly HashSet<string> Starters = new(StringComparer.OrdinalIgnoreCase) {
        "SELECT", "INSERT", "UPDATE", "DELETE", "BEGIN", "COMMIT", "ROLLBACK", "SAVE", "EXEC", "EXECUTE", "DECLARE", "SET",
        "USE", "ALTER", "CREATE", "DROP", "DISABLE", "ENABLE", "PRINT", "TRUNCATE", "GRANT", "DENY", "REVOKE" };

    /// <summary>Splits a batch into statements: at ';', at GO lines, and where a statement keyword begins a new statement.</summary>
    public static List<List<Tok>> Split(List<Tok> toks)
    {
        var result = new List<List<Tok>>(); var cur = new List<Tok>(); int depth = 0;
        string first = null; bool sawValues = false; Tok prev = default; bool noSplit = false;
        void Flush() { if (cur.Any(t => t.Kind != TK.WS)) result.Add(cur); cur = new List<Tok>(); first = null; sawValues = false; prev = default; noSplit = false; }
        for (int i = 0; i < toks.Count; i++)
        {
            var t = toks[i];
            if (t.Kind == TK.WS) { if (first != null) cur.Add(t); continue; }
            if (t.IsOp("(")) depth++;
            if (t.IsOp(")")) depth--;
            if (depth == 0 && t.IsOp(";") && !noSplit) { Flush(); continue; }
            // A GO line ends the statement and resets the paren depth. SQL Server itself does not
            // recognize GO: only client tools such as sqlcmd and SSMS treat it as a batch
            // separator, so a batch sent to SQL Server with GO in it fails with a syntax error.
            if (t.Is("GO") && (i == 0 || toks[i - 1].Kind == TK.WS && toks[i - 1].Text.Contains('\n')) && (i + 1 >= toks.Count || toks[i + 1].Kind == TK.WS && toks[i + 1].Text.Contains('\n') || i + 1 == toks.Count))
            { depth = 0; Flush(); continue; }
            if (depth == 0 && first != null && !noSplit && t.Kind == TK.Word && Starters.Contains(t.Text) && StartsNew(t, first, prev, sawValues))
                Flush();
            if (first == null)
            {
                first = t.Text.ToUpperInvariant();
                if (first is "CREATE" or "ALTER")
                {
                    // a procedure, function, trigger or view body runs to the end of the batch
                    var next = toks.Skip(i + 1).Where(x => x.Kind != TK.WS).Take(3).Select(x => x.Text.ToUpperInvariant()).ToList();
                    if (next.Count > 0 && next[0] == "OR" && next.Count > 2) next = next.Skip(2).ToList();
                    if (next.Count > 0 && next[0] is "PROC" or "PROCEDURE" or "FUNCTION" or "TRIGGER" or "VIEW") noSplit = true;
                }
            }
            if (t.Is("VALUES")) sawValues = true;
            cur.Add(t); prev = t;
        }
        Flush();
        return result;
    }

    static bool StartsNew(Tok t, string first, Tok prev, bool sawValues)
    {
        string k = t.Text.ToUpperInvariant();
        if (prev.Is("ON") || prev.Is("FOR") || prev.Is("INSTEAD") || prev.Is("AFTER")) return false; // ON DELETE CASCADE, FOR INSERT, ...
        if (first == "MERGE" || first == "WITH") return k != "SELECT" && k != "INSERT" && k != "UPDATE" && k != "DELETE" && k != "SET" ? true : false;
        switch (k)
        {
            case "SET": return first != "UPDATE" && first != "ALTER";
            case "SELECT":
                if (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") || prev.IsOp("(") || prev.Is("AS") || prev.Is("FOR")) return false;
                if (first == "INSERT" && !sawValues) return false;
                return true;
            case "DISABLE": case "ENABLE": return first != "ALTER";
            case "EXEC": case "EXECUTE": return !(first == "INSERT" && !sawValues);
            default: return true;
        }
    }

    public static List<Tok> Significant(IEnumerable<Tok> toks) => toks.Where(t => t.Kind != TK.WS).ToList();

    /// <summary>Splits tokens at commas at paren depth 0.</summary>
    public static List<List<Tok>> SplitCommas(List<Tok> toks)
    {
        var res = new List<List<Tok>>(); var cur = new List<Tok>(); int d = 0;
        foreach (var t in toks)
        {
            if (t.IsOp("(")) d++; else if (t.IsOp(")")) d--;
            if (d == 0 && t.IsOp(",")) { res.Add(cur); cur = new List<Tok>(); continue; }
            cur.Add(t);
        }
        if (cur.Count > 0 || res.Count > 0) res.Add(cur);
        return res;
    }

    public static string Join(IEnumerable<Tok> toks) => string.Concat(toks.Select(t => t.Text));

    static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    /// <summary>Reads "type" or "type(n[,m])" at i (names may be bracketed); returns the SQL Server type text.</summary>
    public static string ReadTypeName(List<Tok> s, ref int i)
    {
        if (i >= s.Count || !s[i].IsName) return null;
        var sb = new StringBuilder(s[i].Name.ToLowerInvariant()); i++;
        if (i < s.Count && s[i].IsOp("("))
        {
            sb.Append('('); i++;
            while (i < s.Count && !s[i].IsOp(")")) { sb.Append(s[i].Text.ToLowerInvariant() == "max" ? "-1" : s[i].Text); i++; }
            sb.Append(')'); i++;
        }
        return sb.ToString();
    }

    static readonly HashSet<string> DropWords = new(StringComparer.OrdinalIgnoreCase) { "CLUSTERED", "NONCLUSTERED", "ROWGUIDCOL", "SPARSE" };

    /// <summary>One column definition in SQLite form: type names kept (lower-case, (max) as (-1)) so results carry them,
    /// COLLATE NOCASE on text columns (SQL Server's default collation is case-insensitive), IDENTITY as an autoincrement key.</summary>
    public static string ColumnDef(List<Tok> s, out bool identity)
    {
        identity = false;
        int i = 0; var sb = new StringBuilder();
        sb.Append(Q(s[0].Name)); i = 1;
        string type = ReadTypeName(s, ref i);
        var rest = s.Skip(i).ToList();
        int idIdx = rest.FindIndex(t => t.Is("IDENTITY"));
        if (idIdx >= 0)
        {
            identity = true; int j = idIdx + 1;
            // The IDENTITY seed and increment are removed here, so SQLite AUTOINCREMENT numbers
            // from 1 in steps of 1. SQL Server starts at the seed and adds the increment, so
            // IDENTITY(100,5) gives 100, 105, 110 and so on.
            if (j < rest.Count && rest[j].IsOp("(")) { while (j < rest.Count && !rest[j].IsOp(")")) j++; j++; }
            rest.RemoveRange(idIdx, j - idIdx);
            // Any IDENTITY column becomes the table's primary key here. In SQL Server, IDENTITY
            // implies neither a key nor uniqueness.
            sb.Append(" integer PRIMARY KEY AUTOINCREMENT");
            for (int k = 0; k < rest.Count - 1; k++)
                if (rest[k].Is("PRIMARY") && rest[k + 1].Is("KEY")) { rest.RemoveRange(k, 2); break; }
        }
        else if (type != null)
        {
            sb.Append(' ').Append(type);
            var st = SqlType.Parse(type);
            if (st != null && (st.Kind == SqlKind.NVarChar || st.Kind == SqlKind.Guid) && !rest.Any(t => t.Is("COLLATE"))) sb.Append(" COLLATE NOCASE");
        }
        for (int k = 0; k < rest.Count; k++)
        {
            var t = rest[k];
            if (t.Kind == TK.Word && DropWords.Contains(t.Text)) continue;
            // Every explicit collation becomes NOCASE, a case-sensitive one such as
            // Latin1_General_CS_AS included. Comparisons on that column ignore case here, unlike
            // in SQL Server.
            if (t.Is("COLLATE")) { sb.Append(" COLLATE NOCASE"); k++; continue; }
            if (t.Is("DEFAULT") && k + 2 < rest.Count && rest[k + 1].IsName && rest[k + 2].IsOp("("))
            {   // DEFAULT NEWID() -> DEFAULT (NEWID())
                int d = 0, j = k + 2; var inner = new StringBuilder();
                for (; j < rest.Count; j++) { if (rest[j].IsOp("(")) d++; if (rest[j].IsOp(")")) d--; inner.Append(rest[j].Text); if (d == 0) break; }
                sb.Append(" DEFAULT (").Append(rest[k + 1].Text).Append(inner).Append(')'); k = j; continue;
            }
            sb.Append(' ').Append(t.Kind == TK.Ident ? Q(t.Value) : t.Text);
        }
        return sb.ToString();
    }

    /// <summary>CREATE TABLE name (items) [ON [PRIMARY] ...] in SQLite form.</summary>
    public static string CreateTable(List<Tok> stmt)
    {
        var s = Significant(stmt);
        int open = s.FindIndex(t => t.IsOp("("));
        if (open < 0) throw new SqlError(102, "Incorrect syntax near CREATE TABLE.");
        int d = 0, close = open;
        for (int k = open; k < s.Count; k++) { if (s[k].IsOp("(")) d++; if (s[k].IsOp(")")) { d--; if (d == 0) { close = k; break; } } }
        int rawOpen = stmt.FindIndex(t => t.IsOp("("));
        string head = Join(stmt.Take(rawOpen)).Trim();
        bool temp = s.Take(open).Any(t => t.Name.StartsWith('#'));
        var items = SplitCommas(s.Skip(open + 1).Take(close - open - 1).ToList());
        var defs = new List<string>(); bool anyIdentity = false; var constraints = new List<List<Tok>>();
        foreach (var it in items)
        {
            if (it.Count == 0) continue;
            if (it[0].Kind == TK.Word && it[0].Text.ToUpperInvariant() is "CONSTRAINT" or "PRIMARY" or "UNIQUE" or "FOREIGN" or "CHECK" or "INDEX")
            { constraints.Add(it); continue; }
            defs.Add(ColumnDef(it, out bool idn)); anyIdentity |= idn;
        }
        foreach (var c in constraints)
        {
            // Inline INDEX definitions are dropped, so no index is created, whereas SQL Server
            // creates one.
            if (c.Any(t => t.Is("INDEX"))) continue;
            // When the table has an IDENTITY column, the table-level PRIMARY KEY is dropped even
            // if it lists other columns. A composite key that SQL Server would enforce is
            // therefore lost.
            if (anyIdentity && c.Any(t => t.Is("PRIMARY"))) continue;
            var keep = new List<string>();
            for (int k = 0; k < c.Count; k++)
            {
                var t = c[k];
                if (t.Kind == TK.Word && DropWords.Contains(t.Text)) continue;
                if (t.Is("WITH") || t.Is("ON")) { if (!(t.Is("ON") && k + 1 < c.Count && (c[k + 1].Is("DELETE") || c[k + 1].Is("UPDATE")))) break; }
                keep.Add(t.Kind == TK.Ident ? Q(t.Value) : t.Text);
            }
            defs.Add(string.Join(" ", keep));
        }
        if (temp) head = head.Replace("CREATE TABLE", "CREATE TEMP TABLE", StringComparison.OrdinalIgnoreCase);
        return head + " (\n  " + string.Join(",\n  ", defs) + "\n)";
    }
}
