using Microsoft.Extensions.Logging;
using System;
using System.Data.SqlClient;

namespace ClassLibrary
{
    public static partial class Utility
    {
        /// <summary>
        /// The ID of the customer (mnrCust) with this first name (Name) and last name (Suffix, NULL
        /// when empty); Guid.Empty when there is none.
        /// </summary>
        public static Guid IsCustFound(ILogger _logger, string FirstName, string LastName, SqlConnection connection)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("SELECT TOP 1 ID FROM mnrCust WHERE Name = @Name AND ISNULL(Suffix, '') = @Suffix", connection))
                {
                    command.Parameters.AddWithValue("@Name", FirstName ?? "");
                    command.Parameters.AddWithValue("@Suffix", LastName ?? "");
                    object id = command.ExecuteScalar();
                    if (id is Guid)
                        return (Guid)id;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("IsCustFound " + ex.Message);
            }
            return Guid.Empty;
        }

        /// <summary>
        /// The next free Number of the table (its highest Number plus one, 1 when empty); 0 on an
        /// error, which is logged.
        /// </summary>
        public static int GetNumber(ILogger _logger, string TableName, SqlConnection connection)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("SELECT ISNULL(MAX(Number), 0) + 1 FROM [" + TableName.Replace("]", "]]") + "]", connection))
                {
                    return Convert.ToInt32(command.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetNumber " + TableName + " " + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// True when the table holds a row with this ID; an error is logged and counts as found, so
        /// that nothing is written twice.
        /// </summary>
        public static bool IsRowFound(ILogger _logger, Guid ID, string TableName, SqlConnection connection)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("SELECT COUNT(*) FROM [" + TableName.Replace("]", "]]") + "] WHERE ID = @ID", connection))
                {
                    command.Parameters.AddWithValue("@ID", ID);
                    return Convert.ToInt32(command.ExecuteScalar()) > 0;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("IsRowFound " + TableName + " " + ex.Message);
                return true;
            }
        }

        /// <summary>
        /// Records the user the integration writes as in the database's extended property
        /// mnrIntUserID, which the ERP reads to tell who made the rows.
        /// </summary>
        public static void Extended_Option(ILogger _logger, Guid UserID, SqlConnection connection)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("SELECT COUNT(*) FROM sys.extended_properties WHERE class = 0 AND name = 'mnrIntUserID'", connection))
                {
                    bool found = Convert.ToInt32(command.ExecuteScalar()) > 0;
                    command.CommandText = found ? "sp_updateextendedproperty" : "sp_addextendedproperty";
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@name", "mnrIntUserID");
                    command.Parameters.AddWithValue("@value", UserID.ToString());
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Extended_Option " + ex.Message);
            }
        }
    }
}
