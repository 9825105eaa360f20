/*
 * Keeps one version string in mnrFileInfo under the ELBEVIA_SYNCH type and compares it with a
 * version the caller supplies. Each method opens its own connection from the given string.
 * Failures are logged rather than thrown, so callers only ever see a null or false result.
 */
using System;
using System.Data.SqlClient;
using Microsoft.Extensions.Logging;

/// <summary>
/// Reads and writes the single ELBEVIA_SYNCH version row in mnrFileInfo.
/// </summary>
public class FileInfoInserter
{
    private readonly ILogger _logger;

    public FileInfoInserter(ILogger logger)
    {
        _logger = logger;
    }

    public void InsertFileInfo(string connectionString, string versionValue)
    {
        // Delete then insert in one batch, so the table holds at most one ELBEVIA_SYNCH row once
        // this commits.
        const string sql = @"
        DELETE FROM [dbo].[mnrFileInfo]
        WHERE  [Type] = 'ELBEVIA_SYNCH';

        INSERT INTO [dbo].[mnrFileInfo] (
            [ID],
            [Value],
            [Type],
            [SysType]
        )
        VALUES (
            NEWID(),
            @Value,
            'ELBEVIA_SYNCH',
            8
        );";

        try
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@Value", versionValue);

                connection.Open();
                // If ExecuteNonQuery throws, the transaction is disposed without Commit and rolls
                // back, so the DELETE never takes effect without the INSERT.
                using (var transaction = connection.BeginTransaction())
                {
                    // SqlClient refuses to run a command on a connection with a pending local
                    // transaction unless the command is enlisted in it first.
                    command.Transaction = transaction;
                    command.ExecuteNonQuery();
                    transaction.Commit();
                }
            }

            _logger.LogInformation(
                "Inserted ELBEVIA_SYNCH record with version {VersionValue}",
                versionValue);
        }
        catch (Exception ex)
        {
            // The method returns void and swallows the exception, so the caller cannot tell
            // whether the row was written.
            _logger.LogError(ex,
                "Error inserting mnrFileInfo with version {VersionValue}",
                versionValue);
        }
    }

    public string GetFileInfoVersion(string connectionString)
    {
        // ID holds a NEWID() value, so if several rows exist, TOP 1 picks by GUID order rather
        // than by insertion order.
        const string sql = @"
            SELECT TOP 1 [Value]
            FROM [dbo].[mnrFileInfo]
            WHERE [Type] = 'ELBEVIA_SYNCH'
            ORDER BY [ID] DESC";

        try
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();

                object result = command.ExecuteScalar();
                // No matching row gives null and a NULL Value gives DBNull; both end as a null
                // return.
                if (result != null && result != DBNull.Value)
                {
                    string version = result.ToString();
                    _logger.LogInformation("Retrieved ELBEVIA_SYNCH version: {Version}", version);
                    return version;
                }
                else
                {
                    _logger.LogWarning("No ELBEVIA_SYNCH record found in mnrFileInfo.");
                    return null;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving ELBEVIA_SYNCH version from mnrFileInfo.");
            return null;
        }
    }

    public bool Check_App_Version(string connectionString, string appversion)
    {
        bool isMatch = false;
        try
        {
            // Database errors are already logged and turned into null there, so they arrive here
            // as a mismatch.
            string dbVersion = GetFileInfoVersion(connectionString);

            // The comparison is exact and ordinal: "1.2" does not match "1.2.0", and a null
            // appversion never matches.
            if (dbVersion != null && dbVersion == appversion)
            {
                isMatch = true;
            }

            return isMatch;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error Check_App_Version");
            return false;
        }
    }
}
