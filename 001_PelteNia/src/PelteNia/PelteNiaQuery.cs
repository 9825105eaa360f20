/*
 * Reads and updates replication bookkeeping tables through the static MSQLConnection `connection`:
 * it looks up a named subscriber row, finds the next file-export pointer, checks for new export
 * actions, records imported files and next-import rows, stores a failure point, calls export and
 * data-check stored procedures, and zips files. Every query method follows one pattern: build the
 * SQL text, run it through an MSQLCommand, and on a false result or an exception log it and return
 * a default (Guid.Empty, "", 0 or false). Both statics are shared by all instances, so
 * `connection` must be assigned and a PelteNiaQuery constructed (which sets `_logger`) before any
 * method runs, static ones included, or their logging cannot work. GetDbVersion alone uses a
 * caller-supplied SqlConnection instead of the shared one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Data.SqlClient;
using CommonDll;
using Microsoft.Extensions.Logging;

namespace PelteNia

{
 
    public partial class PelteNiaQuery
    {
        public static DateTime SuccessExportLastRunTime;

        /// <summary>
        /// Stores the logger in the static field, so the most recently constructed instance's
        /// logger serves every instance and every static method.
        /// </summary>
        public PelteNiaQuery(Microsoft.Extensions.Logging.ILogger logger)
        {
            _logger = logger;
        }

        public static  Microsoft.Extensions.Logging.ILogger _logger;
        public static MSQLConnection connection;

       
       
        /// <summary>
        /// Entries are named by the bare file name only, so two inputs with the same name in
        /// different folders become two entries with the same name; an empty list yields an empty
        /// archive.
        /// </summary>
        public static void CreateZip(string zipPath, List<String> filePaths)
        {
            // ZipArchiveMode.Create opens the file as a new file and fails if one already exists,
            // so any old archive is deleted first.
            if (File.Exists(zipPath))
                File.Delete(zipPath);
            using (ZipArchive arch = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach (String file in filePaths)
                    arch.CreateEntryFromFile(file, Path.GetFileName(file));
            }
        }

        /// <summary>
        /// Returns (ID, FilePathOut, FilePathIn, PointExport) of the subscriber row; a failed
        /// command, no row or an exception yields (Guid.Empty, "", "", 0), so Guid.Empty is the
        /// caller's signal that nothing was found.
        /// </summary>
        public async Task<Tuple<Guid, string, string, int>> GetSubscriberData()
        {
            Guid subsecriberID = Guid.Empty;
            string OutPath = "", InPath = "";
            int PointExport = 0;
            try
            {
                string? Qur = "SELECT top 1 * from mnrRepSubscribers where Name='ElbeviaWeb_Subsecriber' ";

                using (MSQLCommand cmd = new MSQLCommand(connection, Qur))
                {
                    if (await cmd.ExecuteAsync() == false)
                        return new Tuple<Guid, string, string, int>(subsecriberID, OutPath, InPath, PointExport);


                    using (MSQLRecSet rs = cmd.GetResult())
                    {
                        if (!rs.HasRows())
                            return new Tuple<Guid, string, string, int>(subsecriberID, OutPath, InPath, PointExport);

                        try
                        {
                            // TOP 1 means the loop runs at most once.
                            while (await rs.ReadAsync())
                            {
                                subsecriberID = rs.FldAsGUID("ID");
                                OutPath = rs.FldAsStr("FilePathOut");
                                InPath = rs.FldAsStr("FilePathIn");
                                PointExport = rs.FldAsInt("PointExport");
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError($@"error in GetsubsecriberID - {ex.Message} - {ex.InnerException?.ToString()}");

                            // If a field read throws midway, the values already read are returned;
                            // for example, ID can be set while both paths are still "".
                            return new Tuple<Guid, string, string, int>(subsecriberID, OutPath, InPath, PointExport);
                        }

                        rs.Close();

                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"select * from mnrRepSubscribers  - {ex.Message} - {ex.InnerException?.ToString()}");

                return new Tuple<Guid, string, string, int>(subsecriberID, OutPath, InPath, PointExport);
            }
            return new Tuple<Guid, string, string, int>(subsecriberID, OutPath, InPath, PointExport);
        }
        /// <summary>
        /// Needs an already open SqlConnection; ExecuteReader on a closed one throws, which is
        /// caught here and leaves the result as "".
        /// </summary>
        public static string GetDbVersion(SqlConnection connectionparam)
        {
            string res = "";
            try
            {


            // All-NULL level arguments read the property at database level; the CAST truncates
            // values longer than 100 characters, and a database without the property gives no row
            // and so "".
            string Qur = @"SELECT  CAST([value] AS [VARCHAR](100)) [version] FROM ::fn_listextendedproperty( 'mnrAccDBVersion', NULL, NULL, NULL, NULL, NULL, NULL)  ";

                using (var cmd = new SqlCommand(Qur, connectionparam))
                {
                  
                    using (SqlDataReader rs = cmd.ExecuteReader())
                    {

                        // If several rows came back, the last one read wins.
                        while (rs.Read())
                        {
                            res = rs["version"].ToString();

                        }
                        rs.Close();
                    }
                    _logger.LogError($@"GetDbVersion version : {res}");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($@"GetDbVersion : {ex.Message}");

            }
           
           
            return res;

        }

   
        /// <summary>
        /// Returns "" on success and on failure alike, and the bool from ExecuteAsync is not
        /// checked, so the outcome shows up only in the log.
        /// </summary>
        public static async Task<string> UpdateDEFAULT_SCHEMA_Msqlconn(string UserNmae )
        {
            try
            {
                // The name is bracket-quoted with each ']' doubled, so "a]b" becomes [a]]b]; a
                // null name becomes the empty name [].
                string qur = "ALTER USER [" + (UserNmae ?? "").Replace("]", "]]") + "] WITH DEFAULT_SCHEMA = dbo;";
                using (var cmd = new MSQLCommand(connection, qur))
                {
                    await cmd.ExecuteAsync();

                }
                return "";

            }
            catch (Exception ex)
            {
                _logger.LogError($"UpdateDEFAULT_SCHEMA_Msqlconn  - {ex.Message} - {ex.InnerException?.ToString()}");
                return "";
            }
            
        }
        /// <summary>
        /// Note the tuple order (ID, ToSubGUID, NextID, RepStartPoint), which differs from the
        /// column order in the SELECT; all Guids are Guid.Empty and the start point 0 when nothing
        /// is found.
        /// </summary>
        public async Task<Tuple<Guid, Guid, Guid, int>> GetNextFileImportData(Guid subsecriberID)
        {
            Guid curGuid = Guid.Empty, ToSubGuid = Guid.Empty, nextGuid = Guid.Empty;
            int startPoint = 0;

           
            try
            {
                string? Qur = "SELECT top 1 ID,NextID,ToSubGUID,RepStartPoint from mnr_tmp_mnrRepNextFileExport where ToSubGUID = '" + subsecriberID.ToString() + "'";
                using (MSQLCommand cmd = new MSQLCommand(connection, Qur))
                {
                    // A failed first command returns at once, without trying the shared table.
                    if (await cmd.ExecuteAsync() == false)
                        return new Tuple<Guid, Guid, Guid, int>(curGuid, ToSubGuid, nextGuid, startPoint);


                    using (MSQLRecSet rs = cmd.GetResult())
                    {
                        // No row leaves the start point at 0, so the shared table below is read.
                        if (rs.HasRows())
                            try
                            {
                                while (await rs.ReadAsync())
                                {
                                    curGuid = rs.FldAsGUID("ID");
                                    nextGuid = rs.FldAsGUID("NextID");
                                    ToSubGuid = rs.FldAsGUID("ToSubGUID");
                                    startPoint = rs.FldAsInt("RepStartPoint");
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError($"error in GetNextFileImportData - {ex.Message} - {ex.InnerException?.ToString()}");

                                return new Tuple<Guid, Guid, Guid, int>(curGuid, ToSubGuid, nextGuid, startPoint);
                            }

                        rs.Close();

                    }
                }

                // Zero from the per-subscriber lookup, whether from no row or a zero start point,
                // falls back to the shared mnrRepNextFileExport table with no
                // subscriber filter. A row there can therefore carry a ToSubGUID other than the
                // one passed in.
                if (startPoint == 0)
                {
                    Qur = "SELECT top 1 ID,NextID,ToSubGUID,RepStartPoint from mnrRepNextFileExport";
                    using (MSQLCommand cmd = new MSQLCommand(connection, Qur))
                    {
                        if (await cmd.ExecuteAsync() == false)
                            return new Tuple<Guid, Guid, Guid, int>(curGuid, ToSubGuid, nextGuid, startPoint);


                        using (MSQLRecSet rs = cmd.GetResult())
                        {
                            // If the per-subscriber row existed but had a zero start point and the
                            // shared table is empty, the IDs from that first row are returned with
                            // start point 0.
                            if (!rs.HasRows())
                                return new Tuple<Guid, Guid, Guid, int>(curGuid, ToSubGuid, nextGuid, startPoint);

                            try
                            {
                                // Any row found here overwrites all four values from the first
                                // lookup.
                                while (await rs.ReadAsync())
                                {
                                    curGuid = rs.FldAsGUID("ID");
                                    nextGuid = rs.FldAsGUID("NextID");
                                    ToSubGuid = rs.FldAsGUID("ToSubGUID");
                                    startPoint = rs.FldAsInt("RepStartPoint");
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError($"error in GetNextFileImportData - {ex.Message} - {ex.InnerException?.ToString()}");

                                return new Tuple<Guid, Guid, Guid, int>(curGuid, ToSubGuid, nextGuid, startPoint);
                            }

                            rs.Close();

                        }
                    }

                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"select * from mnrRepSubscribers  - {ex.Message} - {ex.InnerException?.ToString()}");

                return new Tuple<Guid, Guid, Guid, int>(curGuid, ToSubGuid, nextGuid, startPoint);
            }
            return new Tuple<Guid, Guid, Guid, int>(curGuid, ToSubGuid, nextGuid, startPoint);
        }

        // Stored Procedure Functions


        public static bool CallMnrPrcExeExportStartProc(Guid subsecriberID)
        {



            try
            {
                // Runs the stored procedure synchronously with the subscriber Guid as the
                // "Subscriber" parameter and returns ExecuteProc's result, logging Success or
                // Failed.
                using (MSQLCommand cmd = new MSQLCommand(connection, "mnrPrcExeExportStart"))
                {
                    cmd.AddParam("Subscriber", subsecriberID);
                    bool ok = cmd.ExecuteProc();
                    _logger.LogInformation("Stored Procedure executed - mnrPrcExeExportStart | " +
                                 $"Subscriber: {subsecriberID} | " +
                                 "Status: " + (ok ? "Success" : "Failed"));
                    return ok;
                }
            }
            catch (Exception ex)
            {
                // The {subsecriberID} placeholder is a structured-logging template filled from the
                // argument that follows, not string interpolation.
                _logger.LogError(ex, "Failed to execute stored procedure mnrPrcExeExportStart for Subscriber: {subsecriberID}", subsecriberID);
                return false;
                  
            }



        }
        public static bool CallMnrPrcCheckData_NulValProc( int Type)
        {
            try
            {
                // Passes Type unchanged as the procedure's "Type" parameter; the procedure's bool
                // result is returned, and an exception yields false.
                using (MSQLCommand cmd = new MSQLCommand(connection, "MnrPrcCheckData_NulVal"))
                {
                    cmd.AddParam("Type", Type);
                    bool ok = cmd.ExecuteProc();
                    _logger.LogInformation("Stored Procedure executed - MnrPrcCheckData_NulVal | " +
                                 $"Subscriber: {Type} | " +
                                 "Status: " + (ok ? "Success" : "Failed"));
                    return ok;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to execute stored procedure MnrPrcCheckData_NulVal ");
                return false;

            }
        }

        /// <summary>
        /// Starts the export procedure, the same as
        /// CallMnrPrcExeExportStartProc but asynchronous. It returns false when the procedure
        /// reports failure or throws.
        /// </summary>
        public async Task<bool> CallMnrPrcExeExportStartProcAsync( Guid subsecriberID)
        {


            try
            {

                using (MSQLCommand cmd = new MSQLCommand(connection, "mnrPrcExeExportStart"))
                {
                    cmd.AddParam("Subscriber", subsecriberID);

                    // A false result returns without logging, so only exceptions reach the log,
                    // unlike the synchronous version.
                    if (await cmd.ExecuteProcAsync() == false)
                        return false;
                }
            }
            catch (Exception ex)
            {
                
                    _logger.LogError($"CallMnrPrcExeExportStartProc error  " + ex.Message + " - " + ex.InnerException?.ToString());

                return false;
            }


            return true;
        }
        public async Task<bool> InsertIntoFileImported(Guid subsecriberID, string filePath)
        {
              // Declared outside the try so the catch can append the failing SQL text to the log
              // entry.
              string Qur = "";

            try
            {
                // A fresh ID per call means recording the same path twice adds two rows that
                // differ only in ID and date.
                string nextGuid = Guid.NewGuid().ToString();
                                 // DateTime.Now is inserted as text in the current culture's
                                 // default format, which the server must parse into Date; single
                                 // quotes in the path are doubled so the name is stored as given,
                                 // and null becomes "".
                                 Qur = "insert into mnrrepfileimported ( " +
                                "ID, " +
                                "Date, " +
                                "Name, " +
                                "Flag, " +
                                "subsecriberID" +
                                ") values ('" +
                                nextGuid + "','" +
                                DateTime.Now + "', '" +
                                (filePath ?? "").Replace("'", "''") + "', " +
                                "1" + " ,'" +
                                subsecriberID + "')";

                using (MSQLCommand cmd = new MSQLCommand(connection, Qur))
                {
                    if (await cmd.ExecuteNonQueryAsync() == false)
                        return false;
                }
            }
            catch (Exception ex)
            {

                _logger.LogError($"error in insert into mnrRepFileImported  - {ex.Message} - {ex.InnerException?.ToString()}" + Qur);
                return false;
            }
            return true;

        }
        public static async Task<bool> updateIsRun()
        {
            try
            {

                // Has no WHERE clause, so isrun is cleared on every row of mnrrepcurrentprop.
                string? Qur = "update  mnrrepcurrentprop set isrun = 0";
                using (MSQLCommand cmd = new MSQLCommand(connection, Qur))
                {

                    if (await cmd.ExecuteNonQueryAsync() == false)
                        return false;
                }
            }
            catch (Exception ex)
            {

                _logger.LogError($"error in updateIsRun  - {ex.Message} - {ex.InnerException?.ToString()}");
                return false;
            }
            return true;
        }

        public async Task<bool> DeleteFromNextFileImported(Guid subsecriberID)
        {
            try
            {

                // Removes every row for the subscriber; calling this before
                // InsertIntoNextFileImport with the same SubGuid leaves that subscriber with one
                // row.
                string? Qur = "delete from mnrrepnextfileimport where SubGuid = '" + subsecriberID.ToString() + "'";
                using (MSQLCommand cmd = new MSQLCommand(connection, Qur))
                {

                    if (await cmd.ExecuteNonQueryAsync() == false)
                        return false;
                }
            }
            catch (Exception ex)
            {

                _logger.LogError($"error in insert into DeleteFromNextFileImported  - {ex.Message} - {ex.InnerException?.ToString()}");
                return false;
            }
            return true;

        }
        public async Task<bool> InsertIntoNextFileImport(Guid id, Guid SubGuid, Guid ToSubGuid, Guid NextID)
        {
            try
            {
                // The caller supplies the row ID; Dirty is always written as 1, and the date is
                // culture-formatted text as in InsertIntoFileImported.
                string? Qur = "insert into mnrrepnextfileimport ( " +
                 "ID, " +
                 "Date, " +
                 "SubGuid, " +
                 "ToSubGuid, " +
                 "NextID, " +
                 "Dirty" +
                 ") values ('" +
                 id + "','" +
                 DateTime.Now + "','" +
                 SubGuid.ToString() + "','" +
                 ToSubGuid.ToString() + "','" +
                 NextID.ToString() + "'" + ",1)";

                using (MSQLCommand cmd = new MSQLCommand(connection, Qur))
                {

                    if (await cmd.ExecuteNonQueryAsync() == false)
                        return false;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"error in insert into NextFileImport  - {ex.Message} - {ex.InnerException?.ToString()}");

                return false;
            }
            return true;

        }
        public async Task<bool> updateFailedPoint(Guid subsecriberID, int startPoint)
        {
            try
            {

                // For example, startPoint 1500 gives "update mnrRepSubscribers set failpoint =
                // 1500 where ID = '<guid>'"; an unknown ID matches no row, and the result then
                // depends only on whether the command reports success.
                string? Qur = "update mnrRepSubscribers set failpoint = " + startPoint + " where ID = '" + subsecriberID.ToString() + "'";
                using (MSQLCommand cmd = new MSQLCommand(connection, Qur))
                {

                    if (await cmd.ExecuteNonQueryAsync() == false)
                        return false;
                }
            }
            catch (Exception ex)
            {

                _logger.LogError($"error in insert into updateFailedPoint  - {ex.Message} - {ex.InnerException?.ToString()}");
                return false;
            }
            return true;

        }
        public async Task<bool> CheckReplicaUpdate(int PointExport)
        {
            bool ok = false;
            string Qur = "";
            try
            {
                // Counts export actions numbered above the given point; with PointExport 100 and
                // rows numbered 90 to 105 the count is 5, so the method returns true, while rows
                // up to 100 only give 0 and false.
                Qur = "select COUNT(id)  from mnrRepTblsRecActionExport ea where ea.Number > " + PointExport;
                using (MSQLCommand command = new MSQLCommand(connection, Qur))
                {

                    Tuple<bool, object> countResult = await command.ExecuteScalarAsync();
                    if (countResult.Item1 && Convert.ToInt32(countResult.Item2) > 0)
                        ok = true;
                }

            }
            catch (Exception ex)
            {
                // An error returns false, which the caller cannot tell apart from "no new rows".
                _logger.LogError($"error in CheckReplicaUpdate  - {ex.Message} - {ex.InnerException?.ToString()}");



                return false;
            }
            return ok;

        }
        /// <summary>
        /// Returns the Name of the subscriber's newest exported file by DATE, or "" when the
        /// command fails, there is no row, or an exception occurs; rows with equal dates leave the
        /// choice to the server.
        /// </summary>
        public static string GetRepFileExported(Guid subsecriberID)
        {
            string res = "";
            try
            {


                string Qur = "SELECT TOP 1 Name FROM mnrRepFileExported WHERE SubscriberID = '" + subsecriberID.ToString() + "' ORDER BY DATE DESC";
                using MSQLCommand cmd = new MSQLCommand(connection, Qur);
                // Synchronous; the using declaration above disposes the command when the method
                // returns.
                if (!cmd.Execute())
                    return "";

                using (MSQLRecSet rs = cmd.GetResult())
                {
                    if (!rs.HasRows())
                        return "";

                    while (rs.Read())
                        res = rs.FldAsStr("Name");

                    rs.Close();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("select * from GetRepFileExported " + ex.Message);

            }
            return res;

        }

   }
}
