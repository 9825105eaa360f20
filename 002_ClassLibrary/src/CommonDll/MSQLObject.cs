using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace CommonDll
{
    public static class MSQLObject
    {
        /// <summary>
        /// The database version kept in the extended property mnrAccDBVersion, read on an open
        /// MSQLConnection; "" when it is absent or the query fails.
        /// </summary>
        public static async Task<string> GetDbVersionMsqlconn(MSQLConnection connection, ILogger logger)
        {
            string res = "";
            try
            {
                using (MSQLCommand cmd = new MSQLCommand(connection, "SELECT CAST([value] AS [VARCHAR](100)) [version] FROM ::fn_listextendedproperty('mnrAccDBVersion', NULL, NULL, NULL, NULL, NULL, NULL)"))
                {
                    await cmd.ExecuteAsync();
                    using (MSQLRecSet rs = cmd.GetResult())
                    {
                        while (await rs.ReadAsync())
                            res = rs.FldAsStr("version");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError("GetDbVersionMsqlconn : " + ex.Message);
            }
            return res;
        }
    }
}
