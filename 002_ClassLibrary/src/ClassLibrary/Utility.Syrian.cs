using Microsoft.Extensions.Logging;
using System;
using System.Data.SqlClient;

namespace ClassLibrary
{
    public static partial class Utility
    {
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
    }
}
