/*
 * Builds SQL Server connection strings from a JsonSettingInfo, decrypting the stored password
 * first, and hands out connections kept in static fields guarded by one lock. SqlConnection caches
 * one connection per flag, while MSQLConnection replaces its field on every call. DefaultjsonVal
 * produces a default settings object whose secrets are stored encrypted, finds a free loopback
 * port and reads text files, logging errors instead of throwing. ApiResponse<T> is a generic
 * envelope that gathers result items and error messages.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Net;

namespace ClassLibrary
{
    /// <summary>
    /// Holds shared connections as static fields. Each thread builds its connection string in its
    /// own connectionString, so concurrent callers do not race on it outside the lock.
    /// </summary>
    public sealed class DBConnection
    {
        /// <summary>
        /// SqlConnection fills Vertexinstance, Dttsinstance, Saudiinstance and Syrianinstance for
        /// flags 1, 2, 3 and 4, and keeps each one once it is set; nothing in this class resets
        /// them.
        /// </summary>
        public static SqlConnection Vertexinstance = null;
        public static SqlConnection Dttsinstance = null;
        public static CommonDll.MSQLConnection Mdsinstance = null;
        public static CommonDll.MSQLConnection Sallainstance = null;
        public static SqlConnection Saudiinstance = null;
        public static SqlConnection Syrianinstance = null;
        /// <summary>
        /// MSQLConnection overwrites this on every successful call, so it refers to the most recent
        /// connection built.
        /// </summary>
        public static CommonDll.MSQLConnection MSQLinstance = null;
        public static SqlConnection instance = null;
        /// <summary>
        /// Both factory methods share this one lock, so no two threads create or assign the static
        /// connection fields at the same time.
        /// </summary>
        private static readonly object padlock = new object();
        /// <summary>
        /// Set on each call before the lock and read inside it by the same thread.
        /// </summary>
        [ThreadStatic] static string connectionString;

        private DBConnection()
        {
        }
        /// <summary>
        /// Builds and returns a new CommonDll.MSQLConnection on every call rather than a cached
        /// one. Any failure, including password decryption, is logged and becomes a null return, so
        /// callers must check for null.
        /// </summary>
        public static CommonDll.MSQLConnection MSQLConnection(ILogger _logger ,JsonSettingInfo JsonSettingInfo)
        {
            try
            {
                var decPassword = Cryptography.DecryptCipherTextToPlainText(JsonSettingInfo.FormInfo.Password);
                // Both branches build the same string except for Integrated Security, which is
                // "true" when ConnectionType is true and "false" otherwise; User ID and the quoted
                // password appear in both.
                string Integrated_Security = "false";
                if (JsonSettingInfo.FormInfo.ConnectionType == true)
                {
                    Integrated_Security = "true";
                    connectionString = "Data Source=" + JsonSettingInfo.FormInfo.Servername + ";Initial Catalog=" + JsonSettingInfo.FormInfo.DbSql + ";Integrated Security=" + Integrated_Security + ";Persist Security Info=false;User ID=" + JsonSettingInfo.FormInfo.Username + ";Password= '" + decPassword + "' ;"
                    + ";Max Pool Size = 80;Packet Size=4096; Connect Timeout=30;  MultipleActiveResultSets=True;ApplicationIntent=ReadWrite;"; //30 seconds, then the open fails
                }
                else
                {
                    connectionString = "Data Source=" + JsonSettingInfo.FormInfo.Servername + ";Initial Catalog=" + JsonSettingInfo.FormInfo.DbSql + ";Integrated Security=" + Integrated_Security + ";Persist Security Info=false;User ID=" + JsonSettingInfo.FormInfo.Username + ";Password= '" + decPassword + "' ;"
                    + ";Max Pool Size = 80;Packet Size=4096; Connect Timeout=30;  MultipleActiveResultSets=True;ApplicationIntent=ReadWrite;"; //30 seconds, then the open fails
                }
                lock (padlock)
                {
                    MSQLinstance = new CommonDll.MSQLConnection(connectionString);
                    return MSQLinstance;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("connection login faild " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Flag 1 to 4 picks one cached connection, created once and reused afterwards. Any other
        /// flag leaves instance unchanged, so the previous call's connection is returned. An error
        /// is logged and thrown.
        /// </summary>
        public static SqlConnection SqlConnection(ILogger _logger,int Flag, JsonSettingInfo JsonSettingInfo)
        {
            try
            {
                // Unlike MSQLConnection, the string built here has no ApplicationIntent setting.
                var decPassword = Cryptography.DecryptCipherTextToPlainText(JsonSettingInfo.FormInfo.Password);
                string Integrated_Security = "false";
                if (JsonSettingInfo.FormInfo.ConnectionType == true)
                {
                    Integrated_Security = "true";
                    connectionString = "Data Source=" + JsonSettingInfo.FormInfo.Servername + ";Initial Catalog=" + JsonSettingInfo.FormInfo.DbSql + ";Integrated Security=" + Integrated_Security + ";Persist Security Info=false;User ID=" + JsonSettingInfo.FormInfo.Username + ";Password= '" + decPassword + "' ;"
                        + "Max Pool Size = 80;Packet Size=4096; Connect Timeout=30;  MultipleActiveResultSets=True;"; //30 seconds, then the open fails
                }
                else
                {
                    connectionString = "Data Source=" + JsonSettingInfo.FormInfo.Servername + ";Initial Catalog=" + JsonSettingInfo.FormInfo.DbSql + ";Integrated Security=" + Integrated_Security + ";Persist Security Info=false;User ID=" + JsonSettingInfo.FormInfo.Username + ";Password= '" + decPassword + "' ;"
                        + "Max Pool Size = 80;Packet Size=4096; Connect Timeout=30;  MultipleActiveResultSets=True;"; //30 seconds, then the open fails
                }


                // A new SqlConnection is only constructed here, not opened.
                lock (padlock)
                {
                    // Because && binds tighter than ||, the last group reads as (Saudiinstance
                    // null and Flag 3) or (Syrianinstance null and Flag 4). Example: the first
                    // call with Flag 3 creates Saudiinstance; a second call with Flag 3 skips
                    // creation and returns the same object.
                    if ((Vertexinstance == null && Flag == 1) || (Dttsinstance == null && Flag == 2)||(Saudiinstance == null && Flag == 3 || Syrianinstance == null && Flag == 4))
                    {
                        if (Flag == 1)
                            Vertexinstance = new SqlConnection(connectionString);
                        else if (Flag == 2)
                            Dttsinstance = new SqlConnection(connectionString);
                        else if (Flag == 3)
                            Saudiinstance = new SqlConnection(connectionString);
                        else if (Flag == 4)
                            Syrianinstance = new SqlConnection(connectionString);
                    }
                    // instance is shared too, so it is assigned and returned inside the lock.
                    if (Flag == 1)
                        instance = Vertexinstance;
                    else if (Flag == 2)
                        instance = Dttsinstance;
                    else if (Flag == 3)
                        instance = Saudiinstance;
                    else if (Flag == 4)
                        instance = Syrianinstance;
                    return instance;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("connection login faild " + ex.Message);
                // The bare throw rethrows the same exception with its stack trace after logging,
                // whereas MSQLConnection returns null instead.
                throw;
            }
        }
    }
    
    /// <summary>
    /// Holds no instance state, so any instance behaves the same.
    /// </summary>
    public class DefaultjsonVal
    {
        /// <summary>
        /// Binding to port 0 lets the operating system assign a free loopback port; the number is
        /// read from the bound endpoint and the listener is stopped, so the port is not held after
        /// return.
        /// </summary>
        public static int GetRandomUnusedPort()
        {
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
        /// <summary>
        /// Returns a UserInfoDTO whose default credentials and OAuth client values are replaced by
        /// their encrypted forms. The redirect URI stays plain text, and of the added settings
        /// entries only index 0 gets a BaseUrl, which is also encrypted.
        /// </summary>
        public UserInfoDTO DefaultjsonValue()
        {
            UserInfoDTO mainObj = new UserInfoDTO();
            mainObj.Authentication.userName = Cryptography.EncryptPlainTextToCipherText(mainObj.Authentication.userName);
            mainObj.Authentication.password = Cryptography.EncryptPlainTextToCipherText(mainObj.Authentication.password);
            mainObj.SallaOAuth2.client_id = Cryptography.EncryptPlainTextToCipherText(mainObj.SallaOAuth2.client_id);
            mainObj.SallaOAuth2.client_secret = Cryptography.EncryptPlainTextToCipherText(mainObj.SallaOAuth2.client_secret);
            mainObj.SallaOAuth2.redirectUri = "http://localhost:8081/";

            try
            {
                // Twelve new entries are appended to whatever the list already holds.
                for (int i = 0; i < 12; i++)
                {
                    mainObj.SettingInfoList.Add(new JsonSettingInfo());

                }
                var UrlManager = "https://appmanager.example"; 
                
                mainObj.SettingInfoList[0].FormInfo.BaseUrl = Cryptography.EncryptPlainTextToCipherText(UrlManager);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return mainObj;
        }
        /// <summary>
        /// Returns the whole file, or an empty string after logging the path and message when
        /// opening or reading fails, so an empty file and a failed read both give "".
        /// </summary>
        public string ReadFile(ILogger _logger,string FilePath)
        {
            string json = "";
            try 
            {                
                using (StreamReader file = new StreamReader(FilePath))
                {
                    json = file.ReadToEnd();
                    file.Close();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("ReadFile error :" + FilePath + "   " + ex.Message);
            }
            return json;
        }
    }    
    /// <summary>
    /// Data and Errors start as empty lists and Message as an empty string, so a fresh instance has
    /// no null members apart from those a caller sets; Success starts false.
    /// </summary>
    public class ApiResponse<T>
    {
        public bool Success { get; set; }
        public string Message { get; set; } = string.Empty;
        public List<T> Data { get; set; } = new List<T>();
        public List<string> Errors { get; set; } = new List<string>();

        /// <summary>
        /// Appends the items in enumeration order; a null argument throws NullReferenceException
        /// from the foreach.
        /// </summary>
        public void Add(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Data.Add(item);
            }
        }
        public void Add(T item)
        {
            Data.Add(item);
        }        
    }
}
