/*
 * Reads the sync's settings from single-row SQL Server tables into the ClassLibrary setting
 * objects, and answers two lookups, one on materials and one on bills. The setting readers share
 * the static connection and logger, so both must be set and the connection opened before any
 * reader runs. The import read, its store list, the customer-account lookup and the export read
 * all go through that one connection. Those readers catch every exception, log it under the method
 * name and return whatever they filled before the failure. GetMatName and GetNewBillNumber use the
 * connection they are handed and let exceptions reach the caller.
 */
using ClassLibrary;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace VertexIntClassLibrary
{
    /// <summary>
    /// The Vertex sync's reads of its own settings from the ERP: the shop setting (mnrVertexSetting),
    /// the import options (mnrVertexImport, with the shop stores in mnrVertexStore) and the export
    /// options (mnrVertexExport). All use the static connection the sync opens.
    /// </summary>
    public class VertexIntServiceSql
    {
        /// <summary>
        /// Used by every reader here except GetMatName and GetNewBillNumber. ExecuteReader needs it
        /// open; if it is not, the failure is logged rather than thrown.
        /// </summary>
        public static SqlConnection connection;
        /// <summary>
        /// Used only inside the catch blocks, so it must be set before any read can fail.
        /// </summary>
        public static ILogger _logger;

        public static SettingData GetVrtxSetting()
        {
            // Returned unchanged when the table has no row or the query fails, so callers get the
            // SettingData defaults rather than null.
            SettingData setting = new SettingData();
            try
            {
                using (SqlCommand command = new SqlCommand("SELECT TOP 1 * FROM mnrVertexSetting", connection))
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // Every trailing slash is removed, so a stored domain ending in "//" keeps
                        // neither slash.
                        setting.BaseDomain = reader["BaseDomain"].ToString().TrimEnd('/');
                        setting.Token = reader["TokenAPI"].ToString();
                        // A NULL column gives 0 through Int, not an exception.
                        setting.VrtxMatRef = Int(reader["VrtxMatRef"]);
                        setting.MnaraMatRef = Int(reader["MnaraMatRef"]);
                        setting.MatPrice = Int(reader["MatPrice"]);
                        setting.SpecialPrice = Int(reader["SpecialPrice"]);
                        // A NULL date becomes the clock time at the moment of reading, so two
                        // reads can return different values.
                        setting.SpecialPriceDate = reader["SpecialPriceDate"] is DateTime date ? date : DateTime.Now;
                        setting.VatType = reader["VatType"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Fields read before the failing column keep their values; the rest keep their
                // defaults.
                _logger.LogError("GetVrtxSetting  " + ex.Message);
            }
            return setting;
        }

        public static ImportData GetVrtxImport()
        {
            // The store list starts empty, so callers can enumerate it even when both queries
            // fail.
            ImportData import = new ImportData { MnrStore_List = new List<MnrStoreRec>() };
            try
            {
                using (SqlCommand command = new SqlCommand("SELECT TOP 1 * FROM mnrVertexImport", connection))
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    // GuidOf and Bool turn NULL into Guid.Empty and false. A NULL DateStartSync
                    // becomes the fixed early date written below.
                    if (reader.Read())
                    {
                        import.UserID = GuidOf(reader["UserID"]);
                        import.CustAcc = GuidOf(reader["CustAcc"]);
                        import.bCustomers = Bool(reader["bCustomers"]);
                        import.bSellBill = Bool(reader["bSellBill"]);
                        import.bReturnBill = Bool(reader["bReturnBill"]);
                        import.DateStartSync = reader["DateStartSync"] is DateTime date ? date : new DateTime(1980, 1, 1);
                        import.DefaultStore = GuidOf(reader["DefaultStore"]);
                        import.UnKnownMatID = GuidOf(reader["UnKnownMatID"]);
                        import.UnKnownMtName = reader["UnKnownMtName"].ToString();
                        import.CostjobID = GuidOf(reader["CostjobID"]);
                        import.SellmanID = GuidOf(reader["SellmanID"]);
                        import.BSellType = GuidOf(reader["BSellType"]);
                        import.BReSellType = GuidOf(reader["BReSellType"]);
                    }
                }
                // The first reader is disposed before this command runs, so only one reader is
                // open on the shared connection at a time.
                using (SqlCommand command = new SqlCommand("SELECT Name, mnrStorID FROM mnrVertexStore", connection))
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    // Adds one record per store row. With no rows the list stays empty. A failure
                    // partway through keeps the records already added and all the import fields
                    // above.
                    while (reader.Read())
                        import.MnrStore_List.Add(new MnrStoreRec { name = reader["Name"].ToString(), mnrStorID = GuidOf(reader["mnrStorID"]) });
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetVrtxImport  " + ex.Message);
            }
            return import;
        }

        /// <summary>
        /// Fills the final account and the activity that new customer accounts take from the parent
        /// customer account (ImportData.CustAcc).
        /// </summary>
        public static void GetCustAccInfo(ImportData ImportData)
        {
            // Needs ImportData.CustAcc, so GetVrtxImport must run first. When no account matches,
            // FinalAccID and ActivityID are left unchanged.
            try
            {
                using (SqlCommand command = new SqlCommand("SELECT TOP 1 FinalAccID, ActivityID FROM mnrAcc WHERE ID = @ID", connection))
                {
                    command.Parameters.AddWithValue("@ID", ImportData.CustAcc);
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            ImportData.FinalAccID = GuidOf(reader["FinalAccID"]);
                            ImportData.ActivityID = GuidOf(reader["ActivityID"]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetCustAccInfo  " + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other readers this is an instance method, so callers need an object, although
        /// it touches only the static connection and logger.
        /// </summary>
        public ExportData GetVrtxExport()
        {
            ExportData export = new ExportData();
            try
            {
                using (SqlCommand command = new SqlCommand("SELECT TOP 1 * FROM mnrVertexExport", connection))
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        export.ID = GuidOf(reader["ID"]);
                        export.bGrpMat = Bool(reader["bGrpMat"]);
                        export.bExpQty = Bool(reader["bExpQty"]);
                        export.bNewGrp = Bool(reader["bNewGrp"]);
                        export.bNew = Bool(reader["bNew"]);
                        export.bUpdate = Bool(reader["bUpdate"]);
                        export.bExpImage = Bool(reader["bExpImage"]);
                        export.bEmptyMat = Bool(reader["bEmptyMat"]);
                        export.bConsumMat = Bool(reader["bConsumMat"]);
                        export.bNewBranchGrpExp = Bool(reader["bNewBranchGrpExp"]);
                        export.StoreName = reader["StoreName"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetVrtxExport  " + ex.Message);
            }
            return export;
        }

        /// <summary>
        /// Returns "" both when no material has that ID (ExecuteScalar gives null) and when Name is
        /// NULL (DBNull prints as ""). Database errors propagate to the caller.
        /// </summary>
        public static string GetMatName(Guid MatID, SqlConnection connection)
        {
            using (SqlCommand command = new SqlCommand("SELECT Name FROM mnrMaterial WHERE ID = @ID", connection))
            {
                command.Parameters.AddWithValue("@ID", MatID);
                return command.ExecuteScalar()?.ToString() ?? "";
            }
        }

        /// <summary>
        /// The next Number of the bills of this bill type (the highest plus one, 1 for the first).
        /// </summary>
        public static int GetNewBillNumber(Guid BillTypeID, SqlConnection connection)
        {
            // For bills of this type numbered 1, 2 and 7 the result is 8. With no bills, MAX
            // yields NULL, ISNULL makes it 0, and the result is 1.
            using (SqlCommand command = new SqlCommand("SELECT ISNULL(MAX(Number), 0) + 1 FROM mnrBill WHERE BillTypeID = @BillTypeID", connection))
            {
                command.Parameters.AddWithValue("@BillTypeID", BillTypeID);
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Any value that is not a Guid, DBNull included, becomes Guid.Empty.
        /// </summary>
        static Guid GuidOf(object value) => value is Guid id ? id : Guid.Empty;
        /// <summary>
        /// DBNull gives false. Any other value goes through Convert.ToBoolean, so a bit column
        /// gives its own value and a non-zero number gives true.
        /// </summary>
        static bool Bool(object value) => value != DBNull.Value && Convert.ToBoolean(value);
        /// <summary>
        /// DBNull gives 0. Convert.ToInt32 rounds a decimal half to even, so 2.5 gives 2 and 3.5
        /// gives 4.
        /// </summary>
        static int Int(object value) => value == DBNull.Value ? 0 : Convert.ToInt32(value);
    }
}
