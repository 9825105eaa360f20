// Stand-in for Microsoft SQL Server (SQL Server can't be had here): SQL Server data types, result sets,
// and their encoding on the wire as the TDS protocol (Microsoft's open specification MS-TDS) gives it.
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

public enum SqlKind { Guid, TinyInt, SmallInt, Int, BigInt, Bit, Real, Float, Decimal, Money, DateTime, Date, DateTime2, NVarChar, VarBinary }

/// <summary>A SQL Server column or parameter type. Length: characters/bytes, -1 = (max).</summary>
public sealed class SqlType
{
    public SqlKind Kind;
    public int Length = -2; // -2: not yet decided (chosen from the values)
    public byte Precision = 38, Scale = 255; // Scale 255: not yet decided

    public SqlType(SqlKind kind, int length = -2) { Kind = kind; Length = length; }

    public static readonly SqlType Guid = new(SqlKind.Guid), Int = new(SqlKind.Int), BigInt = new(SqlKind.BigInt),
        Bit = new(SqlKind.Bit), Float = new(SqlKind.Float), DateTime = new(SqlKind.DateTime);
    public static SqlType NVarChar(int len = -2) => new(SqlKind.NVarChar, len);
    public static SqlType VarBinary(int len = -2) => new(SqlKind.VarBinary, len);
    public static SqlType Decimal(byte precision, byte scale) => new(SqlKind.Decimal) { Precision = precision, Scale = scale };

    /// <summary>Parses a SQL Server type name as schema.sql declares it ("nvarchar(50)", "decimal(18,4)"); null if unknown.</summary>
    public static SqlType Parse(string decl)
    {
        if (string.IsNullOrWhiteSpace(decl)) return null;
        string s = decl.Trim().Trim('[', ']', '"').ToLowerInvariant();
        string args = "";
        int p = s.IndexOf('(');
        if (p >= 0) { args = s.Substring(p + 1).TrimEnd(')', ' '); s = s.Substring(0, p).Trim().Trim('[', ']', '"'); }
        var parts = args.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        int Arg(int i, int def) => parts.Length > i ? (parts[i] == "max" || parts[i] == "-1" ? -1 : int.TryParse(parts[i], out var v) ? v : def) : def;
        switch (s)
        {
            case "uniqueidentifier": return new SqlType(SqlKind.Guid);
            case "tinyint": return new SqlType(SqlKind.TinyInt);
            case "smallint": return new SqlType(SqlKind.SmallInt);
            case "int": case "integer": return new SqlType(SqlKind.Int);
            case "bigint": return new SqlType(SqlKind.BigInt);
            case "bit": return new SqlType(SqlKind.Bit);
            case "real": return new SqlType(SqlKind.Real);
            case "float": case "double": return new SqlType(SqlKind.Float);
            case "decimal": case "numeric":
                return Decimal((byte)Math.Clamp(Arg(0, 18), 1, 38), (byte)Math.Clamp(Arg(1, 0), 0, 38));
            case "money": case "smallmoney": return new SqlType(SqlKind.Money);
            case "datetime": case "smalldatetime": return new SqlType(SqlKind.DateTime);
            case "date": return new SqlType(SqlKind.Date);
            // datetimeoffset is handled as datetime2 here, so its offset is lost; ToStorage
            // likewise keeps only the DateTime part.
            case "datetime2": case "datetimeoffset": return new SqlType(SqlKind.DateTime2);
            // time, xml and sql_variant are treated as nvarchar here, and sysname gets 4000
            // characters, whereas SQL Server's sysname is nvarchar(128).
            case "nvarchar": case "varchar": case "nchar": case "char": case "sysname": case "time":
            case "xml": case "sql_variant":
                { int n = Arg(0, 4000); return NVarChar(n > 4000 ? -1 : n); }
            case "text": case "ntext": return NVarChar(-1);
            case "varbinary": case "binary": { int n = Arg(0, 8000); return VarBinary(n > 8000 ? -1 : n); }
            case "image": case "timestamp": case "rowversion": return VarBinary(-1);
            default: return null;
        }
    }

    /// <summary>The SQLite type a T-SQL CAST/CONVERT target maps to.</summary>
    public static string SqliteAffinity(string tsqlType)
    {
        var t = Parse(tsqlType);
        if (t == null) return tsqlType;
        return t.Kind switch
        {
            SqlKind.TinyInt or SqlKind.SmallInt or SqlKind.Int or SqlKind.BigInt or SqlKind.Bit => "INTEGER",
            SqlKind.Real or SqlKind.Float or SqlKind.Decimal or SqlKind.Money => "REAL",
            SqlKind.VarBinary => "BLOB",
            _ => "TEXT",
        };
    }

    public bool IsString => Kind == SqlKind.NVarChar;
    public override string ToString() => Kind + (Length != -2 ? "(" + Length + ")" : "");
}

public sealed class Column
{
    public string Name;
    public SqlType Type; // null: inferred from the values
    public Column(string name, SqlType type = null) { Name = name; Type = type; }
    public Column(string name, string sqlServerType) { Name = name; Type = SqlType.Parse(sqlServerType); }
}

/// <summary>A result set: columns with SQL Server types, and rows of CLR values (null for NULL).</summary>
public sealed class ResultSet
{
    public List<Column> Columns = new();
    public List<object[]> Rows = new();

    public ResultSet() { }
    public ResultSet(params Column[] columns) { Columns.AddRange(columns); }
    public ResultSet AddRow(params object[] values) { Rows.Add(values); return this; }

    /// <summary>Converts each value to its column's type and settles undecided types (inferred, string length, decimal scale).</summary>
    public void Finish()
    {
        for (int c = 0; c < Columns.Count; c++)
        {
            var col = Columns[c];
            if (col.Type == null) col.Type = Infer(c);
            else col.Type = new SqlType(col.Type.Kind, col.Type.Length) { Precision = col.Type.Precision, Scale = col.Type.Scale };
            var t = col.Type;
            int maxScale = 0; long maxLen = 0;
            foreach (var row in Rows)
            {
                row[c] = SqlValues.Convert(row[c], t);
                if (row[c] is decimal d) maxScale = Math.Max(maxScale, SqlValues.ScaleOf(d));
                if (row[c] is string s) maxLen = Math.Max(maxLen, s.Length);
                if (row[c] is byte[] b) maxLen = Math.Max(maxLen, b.Length);
            }
            // A value longer than the declared length widens the column to 4000 or (max); SQL
            // Server would truncate the value or raise an error instead.
            if (t.Kind == SqlKind.NVarChar && (t.Length == -2 || (t.Length >= 0 && maxLen > t.Length)))
                t.Length = maxLen > 4000 ? -1 : 4000;
            if (t.Kind == SqlKind.VarBinary && (t.Length == -2 || (t.Length >= 0 && maxLen > t.Length)))
                t.Length = maxLen > 8000 ? -1 : 8000;
            if (t.Kind == SqlKind.Decimal)
            {
                // A value with more decimal places than the declared scale raises the scale to at
                // most 10, where SQL Server rounds to the declared scale. For decimal(18,2)
                // holding 1.2345, the column becomes decimal(38,4) here.
                if (t.Scale == 255) { t.Scale = (byte)Math.Min(maxScale, 10); t.Precision = 38; }
                else if (maxScale > t.Scale) { t.Scale = (byte)Math.Min(maxScale, 10); t.Precision = 38; }
                for (int r = 0; r < Rows.Count; r++) if (Rows[r][c] is decimal d2) Rows[r][c] = Math.Round(d2, t.Scale);
            }
        }
    }

    SqlType Infer(int c)
    {
        bool anyText = false, anyReal = false, anyBlob = false, anyBig = false, anyInt = false, anyGuid = false, anyDate = false, anyDec = false, anyBool = false;
        foreach (var row in Rows)
        {
            switch (row[c])
            {
                case null: case DBNull: break;
                case string: anyText = true; break;
                case double or float: anyReal = true; break;
                case decimal: anyDec = true; break;
                case byte[]: anyBlob = true; break;
                case bool: anyBool = true; break;
                case Guid: anyGuid = true; break;
                case DateTime: anyDate = true; break;
                case long l: anyInt = true; if (l < int.MinValue || l > int.MaxValue) anyBig = true; break;
                case int or short or byte: anyInt = true; break;
                default: anyText = true; break;
            }
        }
        if (anyText) return SqlType.NVarChar();
        if (anyBlob) return SqlType.VarBinary();
        if (anyReal) return new SqlType(SqlKind.Float);
        if (anyDec) return new SqlType(SqlKind.Decimal);
        if (anyGuid) return new SqlType(SqlKind.Guid);
        if (anyDate) return new SqlType(SqlKind.DateTime);
        if (anyBool && !anyInt) return new SqlType(SqlKind.Bit);
        if (anyBig) return new SqlType(SqlKind.BigInt);
        return new SqlType(SqlKind.Int);
    }
}

/// <summary>Conversions between SQLite storage values, CLR values and SQL Server types.</summary>
public static class SqlValues
{
    public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
    static readonly string[] DateFormats = {
        "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyyMMdd",
        "yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", "M/d/yyyy h:mm:ss tt", "M/d/yyyy H:mm:ss", "M/d/yyyy", "yyyy/MM/dd HH:mm:ss", "yyyy/MM/dd" };

    /// <summary>A CLR value as SQLite stores it: GUIDs upper-case text, dates ISO text, bools 0/1, decimals as REAL.</summary>
    public static object ToStorage(object v) => v switch
    {
        null or DBNull => DBNull.Value,
        Guid g => g.ToString().ToUpperInvariant(),
        DateTime d => d.ToString(DateFormat, CultureInfo.InvariantCulture),
        DateTimeOffset o => o.DateTime.ToString(DateFormat, CultureInfo.InvariantCulture),
        TimeSpan t => t.ToString(),
        bool b => b ? 1L : 0L,
        decimal m => (double)m,
        float f => (double)f,
        int or short or byte or sbyte or ushort or uint => System.Convert.ToInt64(v),
        ulong u => (long)u,
        char ch => ch.ToString(),
        _ => v,
    };

    public static DateTime ParseDate(string s)
    {
        s = s.Trim();
        if (DateTime.TryParseExact(s, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var d)) return d;
        if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
        throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
    }

    /// <summary>Converts a stored value to the CLR value of a SQL Server type (null for NULL).</summary>
    public static object Convert(object v, SqlType t)
    {
        if (v == null || v is DBNull) return null;
        try
        {
            switch (t.Kind)
            {
                case SqlKind.Guid:
                    if (v is Guid) return v;
                    if (v is byte[] gb && gb.Length == 16) return new Guid(gb);
                    if (System.Guid.TryParse(v.ToString(), out var g)) return g;
                    throw new SqlError(8169, "Conversion failed when converting from a character string to uniqueidentifier.");
                // The tinyint and smallint casts are unchecked and wrap, so 300 becomes 44 as a
                // tinyint; SQL Server raises an arithmetic overflow error instead. An int overflow
                // is checked and ends in error 245.
                case SqlKind.TinyInt: return (byte)ToLong(v);
                case SqlKind.SmallInt: return (short)ToLong(v);
                case SqlKind.Int: return checked((int)ToLong(v));
                case SqlKind.BigInt: return ToLong(v);
                case SqlKind.Bit:
                    // Any non-empty string other than "0" or "false" converts to 1, so 'abc' gives
                    // true here, whereas SQL Server fails the conversion.
                    if (v is string bs) return bs.Equals("true", StringComparison.OrdinalIgnoreCase) || (bs != "0" && !bs.Equals("false", StringComparison.OrdinalIgnoreCase) && bs != "");
                    return ToDouble(v) != 0;
                case SqlKind.Real: return (float)ToDouble(v);
                case SqlKind.Float: return ToDouble(v);
                case SqlKind.Decimal: case SqlKind.Money:
                    if (v is decimal) return v;
                    if (v is string ds) return decimal.Parse(ds, NumberStyles.Float, CultureInfo.InvariantCulture);
                    if (v is double dd) return (decimal)dd;
                    return System.Convert.ToDecimal(v, CultureInfo.InvariantCulture);
                case SqlKind.DateTime: case SqlKind.Date: case SqlKind.DateTime2:
                    if (v is DateTime) return v;
                    if (v is string s) return ParseDate(s);
                    if (v is double jd) return DateTime.FromOADate(jd - 2);
                    if (v is long ld) return new DateTime(1900, 1, 1).AddDays(ld);
                    throw new SqlError(241, "Conversion failed when converting date and/or time.");
                case SqlKind.NVarChar:
                    // A double is written with round-trip ("R") precision, unlike SQL Server's
                    // default float-to-string conversion, which keeps at most six significant
                    // digits.
                    return v switch
                    {
                        string s2 => s2,
                        double d => d.ToString("R", CultureInfo.InvariantCulture),
                        DateTime dt => dt.ToString(DateFormat, CultureInfo.InvariantCulture),
                        Guid g2 => g2.ToString().ToUpperInvariant(),
                        bool b => b ? "1" : "0",
                        byte[] bytes => Encoding.UTF8.GetString(bytes),
                        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
                        _ => v.ToString(),
                    };
                case SqlKind.VarBinary:
                    return v switch { byte[] b => b, string s3 => Encoding.UTF8.GetBytes(s3), Guid g3 => g3.ToByteArray(), _ => Encoding.UTF8.GetBytes(v.ToString()) };
            }
        }
        catch (SqlError) { throw; }
        catch (Exception)
        {
            throw new SqlError(245, $"Conversion failed when converting the value '{v}' to data type {t.Kind.ToString().ToLowerInvariant()}.");
        }
        return v;
    }

    static long ToLong(object v) => v switch
    {
        long l => l, int i => i, short s => s, byte b => b, bool bo => bo ? 1 : 0,
        double d => (long)d, decimal m => (long)m, float f => (long)f,
        string s2 => s2.Contains('.') ? (long)double.Parse(s2, CultureInfo.InvariantCulture) : long.Parse(s2.Trim(), CultureInfo.InvariantCulture),
        _ => System.Convert.ToInt64(v, CultureInfo.InvariantCulture),
    };

    static double ToDouble(object v) => v switch
    {
        double d => d, long l => l, int i => i, float f => f, decimal m => (double)m, bool b => b ? 1 : 0,
        string s => double.Parse(s.Trim(), CultureInfo.InvariantCulture),
        _ => System.Convert.ToDouble(v, CultureInfo.InvariantCulture),
    };

    public static int ScaleOf(decimal d) => (decimal.GetBits(d)[3] >> 16) & 0xFF;

    /// <summary>The unscaled integer of d at the given scale.</summary>
    public static BigInteger Unscaled(decimal d, int scale)
    {
        d = Math.Round(d, Math.Min(scale, 28));
        int[] bits = decimal.GetBits(d);
        var mant = new BigInteger((uint)bits[0]) | (new BigInteger((uint)bits[1]) << 32) | (new BigInteger((uint)bits[2]) << 64);
        int s = ScaleOf(d);
        if (s < scale) mant *= BigInteger.Pow(10, scale - s);
        else if (s > scale) mant /= BigInteger.Pow(10, s - scale);
        return BigInteger.Abs(mant);
    }
}

/// <summary>An error reported to the client as an ERROR token (SqlException on the client side).</summary>
public sealed class SqlError : Exception
{
    public int Number; public byte Class; public byte State = 1;
    public SqlError(int number, string message, byte cls = 16) : base(message) { Number = number; Class = cls; }
}
