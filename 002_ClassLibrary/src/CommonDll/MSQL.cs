using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace CommonDll
{
    /// <summary>
    /// Thin layer over System.Data.SqlClient that the data code of every integration goes through.
    /// SQL errors are thrown as SqlException, as SqlCommand throws them.
    /// </summary>
    public class MSQLConnection : IDisposable
    {
        public SqlConnection Connection { get; private set; }

        public MSQLConnection(string connectionString)
        {
            Connection = new SqlConnection(connectionString);
        }

        /// <summary>
        /// Opens the connection, then moves to the named database when one is given; "" keeps the
        /// connection string's catalog. Returns false when the server refuses.
        /// </summary>
        public bool Open(string database)
        {
            try
            {
                if (Connection.State != ConnectionState.Open)
                    Connection.Open();
                if (!string.IsNullOrEmpty(database))
                    Connection.ChangeDatabase(database);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Close()
        {
            Connection.Close();
        }

        public MSQLTransaction BeginTransaction()
        {
            if (Connection.State != ConnectionState.Open)
                Connection.Open();
            return new MSQLTransaction(Connection.BeginTransaction());
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    /// <summary>
    /// A transaction begun by MSQLConnection.BeginTransaction. The parameterless form holds none, so
    /// Commit and Rollback on it do nothing.
    /// </summary>
    public class MSQLTransaction
    {
        public SqlTransaction Transaction { get; private set; }

        public MSQLTransaction()
        {
        }

        public MSQLTransaction(SqlTransaction transaction)
        {
            Transaction = transaction;
        }

        public void Commit()
        {
            if (Transaction?.Connection != null)
                Transaction.Commit();
        }

        /// <summary>
        /// Rolls back once; a transaction already ended or never begun is left alone.
        /// </summary>
        public void Rollback()
        {
            if (Transaction?.Connection != null)
                Transaction.Rollback();
        }
    }

    /// <summary>
    /// One SQL text or procedure name on a connection, optionally inside a transaction. Execute keeps
    /// its reader for GetResult.
    /// </summary>
    public class MSQLCommand : IDisposable
    {
        private readonly SqlCommand command;
        private SqlDataReader reader;

        public MSQLCommand(MSQLConnection connection, string sql) : this(connection, sql, null)
        {
        }

        public MSQLCommand(MSQLConnection connection, string sql, MSQLTransaction transaction)
        {
            command = new SqlCommand(sql, connection.Connection, transaction?.Transaction);
            command.CommandTimeout = 0;
        }

        public void SetSQL(string sql)
        {
            CloseReader();
            command.CommandText = sql;
            command.CommandType = CommandType.Text;
        }

        /// <summary>
        /// Adds a parameter by its name without "@"; null goes as DBNull.
        /// </summary>
        public void AddParam(string name, object value)
        {
            command.Parameters.AddWithValue("@" + name.TrimStart('@'), value ?? DBNull.Value);
        }

        private void EnsureOpen()
        {
            CloseReader();
            if (command.Connection.State != ConnectionState.Open)
                command.Connection.Open();
        }

        public bool Execute()
        {
            EnsureOpen();
            reader = command.ExecuteReader();
            return true;
        }

        public async Task<bool> ExecuteAsync()
        {
            EnsureOpen();
            reader = await command.ExecuteReaderAsync();
            return true;
        }

        public MSQLRecSet GetResult()
        {
            return new MSQLRecSet(reader);
        }

        /// <summary>
        /// False when the statement changed no row; statements that report no count give true.
        /// </summary>
        public bool ExecuteNonQuery()
        {
            EnsureOpen();
            return command.ExecuteNonQuery() != 0;
        }

        public async Task<bool> ExecuteNonQueryAsync()
        {
            EnsureOpen();
            return await command.ExecuteNonQueryAsync() != 0;
        }

        /// <summary>
        /// Runs the command text as a stored procedure with the parameters added.
        /// </summary>
        public bool ExecuteProc()
        {
            command.CommandType = CommandType.StoredProcedure;
            EnsureOpen();
            command.ExecuteNonQuery();
            return true;
        }

        public async Task<bool> ExecuteProcAsync()
        {
            command.CommandType = CommandType.StoredProcedure;
            EnsureOpen();
            await command.ExecuteNonQueryAsync();
            return true;
        }

        public async Task<Tuple<bool, object>> ExecuteScalarAsync()
        {
            EnsureOpen();
            object value = await command.ExecuteScalarAsync();
            return new Tuple<bool, object>(true, value);
        }

        private void CloseReader()
        {
            if (reader != null && !reader.IsClosed)
                reader.Close();
        }

        public void Dispose()
        {
            CloseReader();
            command.Dispose();
        }
    }

    /// <summary>
    /// The rows of an executed command. Fields that are NULL read as the type's empty value.
    /// </summary>
    public class MSQLRecSet : IDisposable
    {
        private readonly SqlDataReader reader;

        public MSQLRecSet(SqlDataReader reader)
        {
            this.reader = reader;
        }

        public bool HasRows()
        {
            return reader != null && !reader.IsClosed && reader.HasRows;
        }

        public bool Read()
        {
            return reader.Read();
        }

        public Task<bool> ReadAsync()
        {
            return reader.ReadAsync();
        }

        public bool NextRecordset()
        {
            return reader.NextResult();
        }

        private object Value(string column)
        {
            object value = reader[column];
            return value == DBNull.Value ? null : value;
        }

        public string FldAsStr(string column)
        {
            return Convert.ToString(Value(column)) ?? "";
        }

        public Guid FldAsGUID(string column)
        {
            object value = Value(column);
            if (value == null)
                return Guid.Empty;
            return value is Guid guid ? guid : Guid.Parse(value.ToString());
        }

        public int FldAsInt(string column)
        {
            return Convert.ToInt32(Value(column) ?? 0);
        }

        public long FldAsBigint(string column)
        {
            return Convert.ToInt64(Value(column) ?? 0);
        }

        public double FldAsDouble(string column)
        {
            return Convert.ToDouble(Value(column) ?? 0);
        }

        public bool FldAsBool(string column)
        {
            return Convert.ToBoolean(Value(column) ?? false);
        }

        public byte FldAsByte(string column)
        {
            return Convert.ToByte(Value(column) ?? 0);
        }

        public DateTime FldAsDate(string column)
        {
            return Convert.ToDateTime(Value(column) ?? DateTime.MinValue);
        }

        public void Close()
        {
            if (reader != null && !reader.IsClosed)
                reader.Close();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
