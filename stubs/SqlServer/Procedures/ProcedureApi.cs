// Stand-in for Microsoft SQL Server (SQL Server can't be had here; the TDS protocol is Microsoft's open
// specification MS-TDS): the mechanism for the ERP database's stored procedures and table-valued functions.
// Each integration adds one file in this folder with a class implementing IProcedureModule; it is found by
// reflection at start-up, so adding procedures never means editing a central list.
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>Implement in one file per integration (Procedures/&lt;Integration&gt;.cs) to register its procedures and functions.</summary>
public interface IProcedureModule
{
    void Register(ProcedureRegistry registry);
}

public sealed class ProcedureRegistry
{
    readonly Dictionary<string, Action<ProcContext>> procedures = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, Func<ProcContext, ResultSet>> functions = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>A stored procedure, called by RPC (CommandType.StoredProcedure) or by EXEC in T-SQL.</summary>
    public void Procedure(string name, Action<ProcContext> handler) => procedures[name] = handler;
    /// <summary>A table-valued function, used as SELECT ... FROM name(args).</summary>
    public void Function(string name, Func<ProcContext, ResultSet> handler) => functions[name] = handler;

    public Action<ProcContext> GetProcedure(string name) => procedures.GetValueOrDefault(name);
    public Func<ProcContext, ResultSet> GetFunction(string name) => functions.GetValueOrDefault(name);
    public IEnumerable<string> Names => procedures.Keys.Concat(functions.Keys);

    public static ProcedureRegistry Discover()
    {
        var r = new ProcedureRegistry();
        foreach (var type in typeof(ProcedureRegistry).Assembly.GetTypes()
                     .Where(t => typeof(IProcedureModule).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface).OrderBy(t => t.FullName))
            ((IProcedureModule)Activator.CreateInstance(type)).Register(r);
        return r;
    }
}

/// <summary>What a procedure or function gets (the open catalog, its parameters) and gives back
/// (result sets, a row count, a return value, output parameters).</summary>
public sealed class ProcContext
{
    public readonly Session Session;
    public readonly string Name;
    /// <summary>Named parameters, key without '@' (case-insensitive); values as the client sent them (Guid, DateTime, string, int, decimal, byte[], ... or null).</summary>
    public readonly Dictionary<string, object> Parameters = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>Parameters by position (EXEC proc 1, 'x' and function arguments).</summary>
    public readonly List<object> Args = new();
    public readonly List<ResultSet> Results = new();
    public readonly Dictionary<string, object> Output = new(StringComparer.OrdinalIgnoreCase);
    public int ReturnValue;
    /// <summary>Rows affected, reported to ExecuteNonQuery.</summary>
    public int? RowCount;

    public ProcContext(Session session, string name) { Session = session; Name = name; }
    public SqliteConnection Connection => Session.Db;
    public string Catalog => Session.Catalog;

    public static string Key(string name) => (name ?? "").TrimStart('@');

    /// <summary>Parameter by name (or by position when not passed by name), converted to T; default when absent or NULL.</summary>
    public T Param<T>(string name, int position = -1, T dflt = default)
    {
        object v = null;
        if (Parameters.TryGetValue(Key(name), out var pv)) v = pv;
        else if (position >= 0 && position < Args.Count) v = Args[position];
        return ConvertTo(v, dflt);
    }

    public T Arg<T>(int position, T dflt = default) => position < Args.Count ? ConvertTo(Args[position], dflt) : dflt;

    public static T ConvertTo<T>(object v, T dflt = default)
    {
        if (v == null || v is DBNull) return dflt;
        if (v is T t) return t;
        var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        SqlType st = target == typeof(Guid) ? SqlType.Guid : target == typeof(DateTime) ? SqlType.DateTime : target == typeof(bool) ? SqlType.Bit
            : target == typeof(int) ? SqlType.Int : target == typeof(long) ? SqlType.BigInt : target == typeof(double) ? SqlType.Float
            : target == typeof(decimal) ? SqlType.Decimal(38, 10) : target == typeof(string) ? SqlType.NVarChar() : target == typeof(byte[]) ? SqlType.VarBinary() : null;
        return st == null ? (T)System.Convert.ChangeType(v, target) : (T)SqlValues.Convert(SqlValues.ToStorage(v), st);
    }

    static Dictionary<string, object> Vars((string name, object value)[] args)
    {
        var d = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (var (n, v) in args) d[Session.VarName(n)] = SqlValues.ToStorage(v);
        return d;
    }

    /// <summary>Runs one T-SQL statement (rewritten like the client's) and returns its rows, typed from the tables.</summary>
    public ResultSet Query(string tsql, params (string name, object value)[] args)
        => Session.Query(TSql.Lex(tsql), Vars(args), out _, finish: true) ?? new ResultSet();

    /// <summary>Runs one T-SQL statement; returns the rows changed.</summary>
    public int Execute(string tsql, params (string name, object value)[] args)
    {
        Session.Query(TSql.Lex(tsql), Vars(args), out int changes, finish: true);
        return changes;
    }

    public object Scalar(string tsql, params (string name, object value)[] args)
    {
        var rs = Query(tsql, args);
        return rs.Rows.Count > 0 && rs.Columns.Count > 0 ? rs.Rows[0][0] : null;
    }

    /// <summary>Adds a result set for the caller to read.</summary>
    public void Return(ResultSet rs) => Results.Add(rs);
}
