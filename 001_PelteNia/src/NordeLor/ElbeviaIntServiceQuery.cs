/*
 * Reads the service's email settings by taking the JSON in the Value column of one mnrFileInfo row
 * with SysType 3 and turning it into an MnrEmailSetting.
 */
using ClassLibrary;
using ClassLibrary.GlobalModels;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Linq.Expressions;


namespace NordeLor
{
    public class ElbeviaIntServiceQuery
    {
        public static MnrEmailSetting GetEmailSetting(ILogger _logger, SqlConnection Connection)
        {
            MnrEmailSetting MnrEmailSetting = new MnrEmailSetting();
            try
            {
                // ISNULL turns a null SysType into 0, so such rows never match 3. TOP 1 has no
                // ORDER BY, so if several rows match, the server decides which one is read.
                string EmailSettingSql = "SELECT TOP 1  Value FROM mnrFileInfo WHERE ISNULL(SysType,0) = 3 ";
                using (SqlCommand EmailSettingQuery = new SqlCommand(EmailSettingSql, Connection))
                {
                    using (SqlDataReader dr = EmailSettingQuery.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            MnrEmailSetting = Newtonsoft.Json.JsonConvert.DeserializeObject<MnrEmailSetting>(dr["Value"].ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError("sql mnrFileInfo  get email setting " + e.Message);
                // On a failure the error is logged and the setting built so far is returned. With
                // no matching row, the default setting created above is returned.
                return MnrEmailSetting;
            }

            return MnrEmailSetting;
        }
    }


}
