/*
 * Imports store customers and bills into the accounting database through one shared static
 * SqlConnection, which must be set and open before any call. CompareCust matches customers by
 * first and last name and either creates a customer with an account under the import's parent
 * account or moves the existing account there, logging each change. GenmnrBills picks each new
 * bill's type, currency, store and products; GenmnrBillEntry maps products to materials, converts
 * quantities across units, then writes the header, extra rows, lines and finally the generated
 * entry. Most methods log exceptions and return what they have; GetGrpParents and GenmnrBillEntry
 * rethrow.
 */
using System;
using System.ServiceProcess;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Linq;
using System.Data;
using System.Resources;
using System.Data.SqlClient;
using System.Globalization;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;
using ClassLibrary;
using VertexIntClassLibrary;

namespace VertexIntService
{
    /// <summary>
    /// Every member is static except GetCustomLang and GetGrpParents, which are instance methods
    /// but still use the static connection and logger. Each statement runs on its own with no
    /// transaction, so a multi-step write that fails partway leaves the rows written before the
    /// failure in place.
    /// </summary>
    public class VertexIntServiceQuery
    {


        /// <summary>
        /// Shared by every query in this class and must be assigned and opened before any method
        /// runs: no method here opens, closes or replaces it, and each command is created directly
        /// on it. GetmnrBillType takes its own connection argument instead, which GenmnrBills fills
        /// with this field.
        /// </summary>
        public static SqlConnection connection;
        /// <summary>
        /// Receives the message of every exception that is caught and swallowed here; it must be
        /// set before any failure can happen, or the catch blocks themselves throw.
        /// </summary>
        public static ILogger _logger;

        /// <summary>
        /// Works out the code for the next account under the parent account CustAcc. If the parent
        /// has children, the code of the child with the highest Number is parsed as a big integer
        /// and increased by one, so '120305' becomes '120306'; leading zeros are dropped, so '0105'
        /// becomes '106'. An empty or NULL child code gives '01'. With no children, the parent's
        /// own code gets '01' appended, so '1203' becomes '120301'. If the parent itself is
        /// missing, the result is empty.
        /// </summary>
        static string GetAccCustCode(Guid CustAcc, JsonSettingInfo JsonSettingInfo)
        {
            string AccCode = "";
            try
            {

            
                // ORDER BY Number picks the child with the highest record number, not the largest
                // code, so the next code follows that child even when another child has a higher
                // code.
                string SqlQueryString = "SELECT TOP 1 Code  FROM mnrAcc WHERE ParentID = '" + CustAcc.ToString() + "' ORDER BY Number DESC";

                System.Data.SqlClient.SqlCommand SqlCommandData = new System.Data.SqlClient.SqlCommand(SqlQueryString, connection);

                System.Data.DataTable dtRefreshCustAcc = new System.Data.DataTable();
                // ExecuteScalar returns null only when no row matches; a NULL Code comes back as
                // DBNull, whose ToString is empty, which leads to the '01' case below. The scalar
                // query is executed again for each use of its value, so one lookup costs up to
                // three round trips.
                if (SqlCommandData.ExecuteScalar() != null)
                {

                    AccCode = SqlCommandData.ExecuteScalar().ToString();
                    if (!string.IsNullOrEmpty(AccCode))
                    {
                        // A code that is not a whole number makes Parse throw; the catch then
                        // returns the sibling's code exactly as it was read on the line above.
                        AccCode = (System.Numerics.BigInteger.Parse(SqlCommandData.ExecuteScalar().ToString()) + 1).ToString();
                    }
                    else
                    {
                        AccCode = "01";
                    }
                }
                else
                {
                    // Fallback when no account has CustAcc as ParentID: the parent account's own
                    // code is read by its ID.
                    SqlQueryString = "SELECT TOP 1 Code  FROM mnrAcc WHERE ID = '" + CustAcc.ToString() + "' ORDER BY Number DESC";

                    SqlCommandData = new System.Data.SqlClient.SqlCommand(SqlQueryString, connection);

                    dtRefreshCustAcc = new System.Data.DataTable();
                    if (SqlCommandData.ExecuteScalar() != null)
                    {

                        AccCode = SqlCommandData.ExecuteScalar().ToString();
                        // A first child code is the parent code plus a two-digit suffix, so the
                        // first child of '12' is '1201'; later children come from the increment
                        // branch above.
                        AccCode = AccCode + "01";
                    }
                }
            

            }
            catch (Exception ex)
            {
                // On any error the code built so far is returned, which may be empty, and
                // CreateCustAcc then inserts the account with that code.
                _logger.LogError("GetAccCustCode  " + ex.Message);
            }



            return AccCode;
        }
        /// <summary>
        /// Returns the ID of a currency whose CurrencyVal is 1; with several such rows, TOP 1
        /// without ORDER BY leaves the choice to the server. Guid.Empty comes back when there is
        /// none or the query fails. IsCurrFound uses the result as its fallback currency and
        /// CompareCust as the currency of new accounts.
        /// </summary>
        public static Guid GetDefCurrencyID()
        {
            Guid Id = Guid.Empty;
            try
            {
                string SqlQueryString = "SELECT TOP 1 ID  FROM mnrCurrency WHERE CurrencyVal = 1 ";

                System.Data.SqlClient.SqlCommand SqlCommandData = new System.Data.SqlClient.SqlCommand(SqlQueryString, connection);

                System.Data.DataTable dtRefreshCustAcc = new System.Data.DataTable();

                if (SqlCommandData.ExecuteScalar() != null)
                {
                    Id = Guid.Parse(SqlCommandData.ExecuteScalar().ToString());
                }




            }
            catch (Exception ex)
            {
                _logger.LogError("GetDefCurrencyID  " + ex.Message);
            }



            return Id;
        }

        /// <summary>
        /// Picks one language ID from LangList using a comma-separated option string. Positions 0
        /// to 3 of that string belong to the codes 'ar', 'en', 'fr' and 'tr' in that order, and the
        /// first position whose value is '0' and whose code appears in LangList decides the result.
        /// With the default '0,1,1,1', 'ar' is chosen when LangList has an 'ar' entry; otherwise
        /// the result is empty. Positions marked '0' without a match in LangList are passed over.
        /// </summary>
        public static string GetBasicLang(List <Lang> LangList )
        {
            string LabBasicID = "";
            List<Language> LabChoicesList = new List<Language>();
            try
            {
                string SqlQueryString = "SELECT StrValue1 FROM mnrFileOption WHERE Number = 65648";
                System.Data.SqlClient.SqlCommand SqlCommandData = new System.Data.SqlClient.SqlCommand(SqlQueryString, connection);

                System.Data.DataTable dtDacc = new System.Data.DataTable();

                string LOV = "";
                // A missing row leaves LOV empty and so selects the default; a NULL value makes
                // the string cast throw, which is logged and gives an empty result.
                if (SqlCommandData.ExecuteScalar() != null)
                {
                    LOV = (string)SqlCommandData.ExecuteScalar();
                }
                if (LOV == "")
                {
                    LOV = "0,1,1,1";
                }
                // The split is not checked for length: an option string with fewer than four parts
                // makes words[i] throw IndexOutOfRangeException, which the catch turns into an
                // empty result. Values are compared exactly, so ' 0' with a space does not count
                // as '0'.
                string[] words = LOV.Split(',');

                string[] Codes = { "ar", "en", "fr", "tr" };
                for (int i = 0; i < 4; i++)
                {
                    Language obj = new Language();
                    obj.Type = words[i];
                    obj.Code = Codes[i];

                    LabChoicesList.Add(obj);
                    if (obj.Type == "0")
                    {
                        foreach (Lang Lang in LangList)
                        {
                            // Codes are compared with ==, which is case-sensitive, so an 'AR'
                            // entry in LangList does not match 'ar'.
                            if (Lang.Code == obj.Code)
                            {
                                LabBasicID = Lang.ID.ToString();
                                return LabBasicID;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogError("GetBasicLang  " + ex.Message);
            }
            return LabBasicID; 
        }
        /// <summary>
        /// Brings each imported customer into the database. A customer counts as existing when
        /// Utility.IsCustFound finds one by first and last name. New customers get a customer row
        /// and an account; existing customers without an account get only an account; existing
        /// customers with an account have that account moved under ImportRec.CustAcc.
        /// </summary>
        public static void CompareCust(ImportData ImportRec, List<Customer> CustList , JsonSettingInfo JsonSettingInfo)
        {
          
            try
            {
                // Read once before the loop; if it fails, Guid.Empty is used as the currency of
                // every new account in this call.
                Guid DefCurrencyID = GetDefCurrencyID();

                for (var Ind = 0; Ind < CustList.Count; Ind++)
                {
                    // The next code is read again on every pass so that accounts inserted for
                    // earlier customers in this loop are counted; it is computed even when the
                    // customer ends up on the update path, where it is not needed.
                    string AccCustCode = GetAccCustCode(ImportRec.CustAcc, JsonSettingInfo);
                   
                    
                    Customer CustRec = CustList[Ind];
                    // The found ID, or Guid.Empty, overwrites any ID the record carried; for a new
                    // customer CreatMnrCust replaces it with the new customer's ID, which
                    // CreateCustAcc then stores as the account's CustID.
                    CustRec.ID = Utility.IsCustFound(_logger,CustRec.FirstName, CustRec.LastName, connection);
                    if (CustRec.ID == Guid.Empty)
                    {
                        // Order matters here: CreatMnrCust assigns CustRec.ID and CreateCustAcc
                        // reads it.
                        CreatMnrCust(ImportRec, CustRec);
                        CreateCustAcc(ImportRec, CustRec, AccCustCode, DefCurrencyID);
                    }
                    else
                    {
                        // IsCustAccExists also fills CustRec.AccID, which UpdateCustAcc writes
                        // into its log row, so it has to run before UpdateCustAcc.
                        if (IsCustAccExists(ref CustRec) == false)
                        {
                         
                            CreateCustAcc(ImportRec, CustRec, AccCustCode, DefCurrencyID);
                        }
                        else
                        {
                            UpdateCustAcc(ImportRec, CustRec);
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                // Only an exception thrown directly in the loop reaches here, and it stops the
                // remaining customers; the create and update helpers catch and log their own
                // errors, so the loop moves on after them.
                _logger.LogError("CompareCust  " + ex.Message);
            }


        }
        /// <summary>
        /// Inserts a customer row under a new ID, then a log row, using the same command for both
        /// statements. CustRec.ID is set to the new ID so that callers can link the account to it.
        /// Optional text fields that are null or empty are written as NULL, while FirstName goes
        /// into Name as it is.
        /// </summary>
        public static void CreatMnrCust(ImportData ImportRec, Customer CustRec)
        {
            try
            {
               
                // The timestamp text is year-month-day hour:minute:second from the local clock,
                // with day and time parts padded to two digits and the month unpadded; it is
                // passed as a string and converted by SQL Server.
                string Now_date_time = DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString("D2") + " ";

                Now_date_time += DateTime.Now.Hour.ToString("D2") + ":" + DateTime.Now.Minute.ToString("D2") + ":" + DateTime.Now.Second.ToString("D2");

                const String TableName = "mnrCust";
                // The record number comes from Utility.GetNumber for the mnrCust table and is also
                // written as RecNum in the log row.
                int Number = ClassLibrary.Utility.GetNumber(_logger, TableName, connection);
                
                // Assigned before the insert so that the row and the log row share it and
                // CreateCustAcc can read it afterwards.
                CustRec.ID = Guid.NewGuid();
                using (SqlCommand command = new SqlCommand("INSERT INTO mnrCust" +
                       "(ID,Number, Name, Telex, Suffix, Email, Phone1, Prefix, Street, Nationality, City, Country, Area," +
                       "CreatedAt,UpdatedAt) " +
                       "VALUES(@ID,@Number, @Name, @Telex,@Suffix,@Email,@Phone1,@Prefix,@Street,@Nationality,@City,@Country,@Area" +
                       ",@CreatedAt,@UpdatedAt)", connection))
                {
                    command.Parameters.AddWithValue("@ID", CustRec.ID);
                    command.Parameters.AddWithValue("@Number", Number);
                    // Columns are filled from differently named fields: group name into Telex,
                    // last name into Suffix, company into Prefix, first address line into Street,
                    // second address line into Nationality and region into Area.
                    command.Parameters.AddWithValue("@Name", CustRec.FirstName);
                    if (string.IsNullOrEmpty(CustRec.CustGrpName))
                    {
                        command.Parameters.AddWithValue("@Telex", DBNull.Value);
                    }
                    else
                    {
                        command.Parameters.AddWithValue("@Telex", CustRec.CustGrpName);
                    }

                    
                    if (string.IsNullOrEmpty(CustRec.LastName))
                    {
                        command.Parameters.AddWithValue("@Suffix", DBNull.Value);
                    }
                    else
                    {
                        command.Parameters.AddWithValue("@Suffix", CustRec.LastName);
                    }

                    if (string.IsNullOrEmpty(CustRec.Email))
                    {
                        command.Parameters.AddWithValue("@Email", DBNull.Value);
                    }
                    else
                    {
                        command.Parameters.AddWithValue("@Email", CustRec.Email);
                    }

                    if (string.IsNullOrEmpty(CustRec.Phone))
                    {
                        command.Parameters.AddWithValue("@Phone1", DBNull.Value);
                    }
                    else
                    {
                        command.Parameters.AddWithValue("@Phone1", CustRec.Phone);
                    }

                    if (string.IsNullOrEmpty(CustRec.Company))
                    {
                        command.Parameters.AddWithValue("@Prefix", DBNull.Value);
                    }
                    else
                    {
                        command.Parameters.AddWithValue("@Prefix", CustRec.Company);
                    }


                    if (string.IsNullOrEmpty(CustRec.Address1))
                    {
                        command.Parameters.AddWithValue("@Street", DBNull.Value);
                    }
                    else
                    {
                        command.Parameters.AddWithValue("@Street", CustRec.Address1);
                    }

                    if (string.IsNullOrEmpty(CustRec.Address2))
                    {
                        command.Parameters.AddWithValue("@Nationality", DBNull.Value);
                    }
                    else
                    {
                        command.Parameters.AddWithValue("@Nationality", CustRec.Address2);
                    }


                    if (string.IsNullOrEmpty(CustRec.City))
                    {
                        command.Parameters.AddWithValue("@City", DBNull.Value);
                    }
                    else
                    {
                        command.Parameters.AddWithValue("@City", CustRec.City);
                    }
                 


                    if (string.IsNullOrEmpty(CustRec.CountryName))
                    {
                        command.Parameters.AddWithValue("@Country", DBNull.Value);
                    }
                    else
                    {
                        command.Parameters.AddWithValue("@Country", CustRec.CountryName);
                    }

                    if (string.IsNullOrEmpty(CustRec.RegionName))
                    {
                        command.Parameters.AddWithValue("@Area", DBNull.Value);
                    }
                    else
                    {
                        command.Parameters.AddWithValue("@Area", CustRec.RegionName);
                    }

                    command.Parameters.AddWithValue("@CreatedAt", Now_date_time);
                    command.Parameters.AddWithValue("@UpdatedAt", Now_date_time);
                    command.ExecuteNonQuery();

                    // The command is reused for the log statement: CommandText is replaced, but
                    // the parameters from the customer insert stay attached, and the log text
                    // refers only to @Computer and @SysUser.
                    command.CommandType = System.Data.CommandType.Text;

                    // The log records the machine name and the operating-system user the process
                    // runs as; ImportRec.UserID is written separately into the UserID column.
                    String ComputerName = System.Environment.MachineName.ToString();

                    String UserName = System.Environment.UserName;
                    command.CommandText = "INSERT INTO mnrLogFile";
                    command.CommandText += "(ID,UserID,DID,LogTime,Computer,SysUser,Type,SubType,RecID,RecNum,RecTypeID";
                    command.CommandText += ",FromDate,ToDate,CustID,AccID)";
                    // Apart from @Computer and @SysUser, the values are pasted into the SQL text:
                    // a new log ID, the import's user, a fixed DID, a fixed time for LogTime,
                    // FromDate and ToDate, Type '3', SubType '0', the customer ID as both RecID
                    // and CustID, and Guid.Empty for RecTypeID and AccID.
                    command.CommandText += " VALUES('" + Guid.NewGuid().ToString() + "' , '" + ImportRec.UserID .ToString()+ "' , '16418' , '1980-01-01 00:00:00.000' , "
                                           + "@Computer , @SysUser , '3' , '0' , '" + CustRec.ID.ToString() + "', ";
                    command.CommandText += " '" + Number.ToString() + "','" + Guid.Empty.ToString() + "', '1980-01-01 00:00:00.000', '1980-01-01 00:00:00.000' , ";
                    command.CommandText += " '" + CustRec.ID.ToString() + "' , '" + Guid.Empty.ToString() + "')";
                    command.Parameters.AddWithValue("@Computer", ComputerName);
                    command.Parameters.AddWithValue("@SysUser", UserName);
                    // The two inserts are not in a transaction; if this one fails, the customer
                    // row stays and the failure is only logged.
                    command.ExecuteNonQuery();

                  }

            }
            catch (Exception ex)
            {
                _logger.LogError("CreatMnrCust  " + ex.Message);
            }
            
        }

        /// <summary>
        /// Inserts the account row for a customer and a log row for it. The account is named after
        /// the customer's first name, placed under ImportRec.CustAcc with the code from
        /// GetAccCustCode, linked to CustRec.ID and given the currency passed in. FinalAccID and
        /// ActivityID come from the import settings.
        /// </summary>
        public static void CreateCustAcc(ImportData ImportRec,  Customer CustRec, string AccCode, Guid CurrencyID)
        {
            try
            {
                string Now_date_time = DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString("D2") + " ";

                Now_date_time += DateTime.Now.Hour.ToString("D2") + ":" + DateTime.Now.Minute.ToString("D2") + ":" + DateTime.Now.Second.ToString("D2");

                // A new ID is generated here and used as the account ID and as RecID and AccID in
                // the log row; it is not handed back to CustRec.
                Guid ID = System.Guid.NewGuid();
                const String TableName = "mnrAcc";
                int Number = ClassLibrary.Utility.GetNumber(_logger, TableName, connection);
                using (SqlCommand command = new SqlCommand("INSERT INTO mnrAcc(ID,Number, Name, CurrencyID, CurrencyVal, " +
                       " CustID, Code, ParentID, FinalAccID, ActivityID,CreatedAt,UpdatedAt) " +
                       "VALUES(@ID,@Number, @Name, @CurrencyID,@CurrencyVal,@CustID,@Code,@ParentID,@FinalAccID,@ActivityID,@CreatedAt,@UpdatedAt)", connection))
                {
                    command.Parameters.AddWithValue("@ID", ID);
                    command.Parameters.AddWithValue("@Number", Number);
                    command.Parameters.AddWithValue("@Name", CustRec.FirstName);
                    command.Parameters.AddWithValue("@CurrencyID", CurrencyID);
                    // The rate is fixed at 1 whatever CurrencyID is; CompareCust passes the
                    // currency from GetDefCurrencyID, which is chosen for having CurrencyVal 1.
                    command.Parameters.AddWithValue("@CurrencyVal", 1);
                    command.Parameters.AddWithValue("@CustID", CustRec.ID);
                    command.Parameters.AddWithValue("@Code", AccCode);
                    command.Parameters.AddWithValue("@ParentID", ImportRec.CustAcc);
                    command.Parameters.AddWithValue("@FinalAccID", ImportRec.FinalAccID);
                    command.Parameters.AddWithValue("@ActivityID", ImportRec.ActivityID);
                    
                    command.Parameters.AddWithValue("@CreatedAt", Now_date_time);
                    command.Parameters.AddWithValue("@UpdatedAt", Now_date_time);
                    command.ExecuteNonQuery();

                    // As in CreatMnrCust, the command and its account parameters are reused for
                    // the log insert, which differs by its DID value and by carrying the account
                    // ID in RecID and AccID.
                    command.CommandType = System.Data.CommandType.Text;

                    String ComputerName = System.Environment.MachineName.ToString();

                    String UserName = System.Environment.UserName;
                    command.CommandText = "INSERT INTO mnrLogFile";
                    command.CommandText += "(ID,UserID,DID,LogTime,Computer,SysUser,Type,SubType,RecID,RecNum,RecTypeID";
                    command.CommandText += ",FromDate,ToDate,CustID,AccID)";
                    command.CommandText += " VALUES('" + Guid.NewGuid().ToString() + "' , '" + ImportRec.UserID .ToString()+ "' , '16387' , '1980-01-01 00:00:00.000' , "
                                           + "@Computer , @SysUser , '3' , '0' , '" + ID.ToString() + "', ";
                    command.CommandText += " '" + Number.ToString() + "','" + Guid.Empty.ToString() + "', '1980-01-01 00:00:00.000', '1980-01-01 00:00:00.000' , ";
                    command.CommandText += " '" + CustRec.ID.ToString() + "' , '" + ID.ToString() + "')";
                    command.Parameters.AddWithValue("@Computer", ComputerName);
                    command.Parameters.AddWithValue("@SysUser", UserName);
                    command.ExecuteNonQuery();
                }

            }
            catch (Exception ex)
            {
                _logger.LogError("CreateCustAcc  " + ex.Message);
            }
           
        }

        /// <summary>
        /// Reports whether any account has CustID equal to the customer's ID and, if so, stores
        /// that account's ID in Custrec.AccID. When none matches, AccID is left as it was. A query
        /// error is logged and reported as false, which makes CompareCust create another account
        /// for the customer.
        /// </summary>
        public static bool IsCustAccExists(ref Customer Custrec)
        {
            bool result = false;

            try
            {
                

                string SqlQueryString = "SELECT TOP 1 Name,ID FROM mnrAcc WHERE CustID = '" + Custrec.ID.ToString() + "'";
                System.Data.SqlClient.SqlCommand SqlCommandData = new System.Data.SqlClient.SqlCommand(SqlQueryString, connection);

              
                // TOP 1 limits the reader to one row, so the loop runs at most once; with several
                // accounts the server decides which one comes back.
                using (SqlDataReader SqlDataReaderData = SqlCommandData.ExecuteReader())
                {

                    while (SqlDataReaderData.Read())
                    {
                        Custrec.AccID = Guid.Parse(SqlDataReaderData["ID"].ToString());
                        result = true;
                    }


                }
              
            }
            catch (Exception ex)
            {
                _logger.LogError("IsCustAccExists  " + ex.Message);
            }


            return result;

        }
        /// <summary>
        /// Moves the customer's accounts under ImportRec.CustAcc, stamps UpdatedAt, then writes a
        /// log row. The UPDATE filters only by CustID, so every account of the customer is moved,
        /// while the log names just Custrec.AccID, which IsCustAccExists must have filled
        /// beforehand.
        /// </summary>
        public static void UpdateCustAcc(ImportData ImportRec,  Customer Custrec)
        {
            try
            {
                string Now_date_time = DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString("D2") + " ";

                Now_date_time += DateTime.Now.Hour.ToString("D2") + ":" + DateTime.Now.Minute.ToString("D2") + ":" + DateTime.Now.Second.ToString("D2");

                        string ChangeCustQuery = "UPDATE mnrAcc SET ParentID = @ParentID,UpdatedAt=@UpdatedAt  WHERE CustID='" + Custrec.ID + "'";
                        using (System.Data.SqlClient.SqlCommand ChangeCustCommand2 = new System.Data.SqlClient.SqlCommand(ChangeCustQuery, connection))
                        {
                            ChangeCustCommand2.Parameters.AddWithValue("@ParentID", ImportRec.CustAcc);
                            ChangeCustCommand2.Parameters.AddWithValue("@UpdatedAt", Now_date_time);

                            // The log statement below reuses this command; @ParentID and
                            // @UpdatedAt stay attached, but the new text does not refer to them.
                            ChangeCustCommand2.ExecuteNonQuery();

                            String ComputerName = System.Environment.MachineName.ToString();

                            String UserName = System.Environment.UserName;
                            ChangeCustCommand2.CommandText = "INSERT INTO mnrLogFile";
                            ChangeCustCommand2.CommandText += "(ID,UserID,DID,LogTime,Computer,SysUser,Type,SubType,RecID,RecNum,RecTypeID";
                            ChangeCustCommand2.CommandText += ",FromDate,ToDate,CustID,AccID)";
                            // This log row uses Type '4' and RecNum '0' instead of the Type '3'
                            // and record number written when an account is created, and puts the
                            // account ID in both RecID and AccID.
                            ChangeCustCommand2.CommandText += " VALUES('" + Guid.NewGuid().ToString() + "' , '" + ImportRec.UserID.ToString() + "' , '16387' , '1980-01-01 00:00:00.000' , "
                                                   + "@Computer , @SysUser , '4' , '0' , '" + Custrec.AccID + "','0','" + Guid.Empty.ToString() + "', '1980-01-01 00:00:00.000', '1980-01-01 00:00:00.000' , ";
                            ChangeCustCommand2.CommandText += " '" + Custrec.ID.ToString() + "' , '" + Custrec.AccID + "')";
                            ChangeCustCommand2.Parameters.AddWithValue("@Computer", ComputerName);
                            ChangeCustCommand2.Parameters.AddWithValue("@SysUser", UserName);
                            ChangeCustCommand2.ExecuteNonQuery();
                        }



            }
            catch (Exception ex)
            {
                _logger.LogError("UpdateCustAcc  " + ex.Message);
            }
            
        }

        /// <summary>
        /// Loads every row of mnrVertexCustmLang ordered by LangNumber. A value that fails to parse
        /// ends the read: the error is logged and the rows read before it are returned, so the list
        /// can be partial but is never null.
        /// </summary>
        public List<CustomLang> GetCustomLang()
        {
            List<CustomLang> CustomLangList = new List<CustomLang>();
            CustomLangList.Clear();

            try
            {
                string SqlQueryString = "SELECT *  FROM mnrVertexCustmLang   ORDER BY LangNumber";

                System.Data.DataTable dt = new System.Data.DataTable();



                using (System.Data.SqlClient.SqlCommand SqlCommandData = new System.Data.SqlClient.SqlCommand(SqlQueryString, connection))
                {
                    using (SqlDataReader SqlDataReaderData = SqlCommandData.ExecuteReader())
                    {

                        while (SqlDataReaderData.Read())
                        {
                            CustomLang CustomLangRec = new CustomLang();
                            CustomLangRec.ID = Guid.Parse(SqlDataReaderData["ID"].ToString());
                            CustomLangRec.Lang = SqlDataReaderData["Lang"].ToString();
                            CustomLangRec.VertexLang = SqlDataReaderData["VertexLang"].ToString();
                            // int.Parse and Guid.Parse work on each column's ToString, so a NULL
                            // column gives an empty string, throws and ends the read.
                            CustomLangRec.LangNumber = int.Parse(SqlDataReaderData["LangNumber"].ToString());
                            CustomLangRec.Type = int.Parse(SqlDataReaderData["Type"].ToString());

                            CustomLangList.Add(CustomLangRec);
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CustomLangList  " + ex.Message);
            }


            return CustomLangList;
        }
        /// <summary>
        /// Returns the IDs produced by the table-valued function mnrSysFnGetGrpParents for GrpID,
        /// in the order the function yields them, skipping Guid.Empty. Unlike most methods here,
        /// errors are not logged but thrown on to the caller.
        /// </summary>
        public List<Guid> GetGrpParents(Guid GrpID)
        {
            List<Guid> Grpids = new List<Guid>();
            Grpids.Clear();
            try
            {

                string SqlQueryString = "SELECT * FROM mnrSysFnGetGrpParents('" + GrpID.ToString() + "')  ";
                                      
                System.Data.DataTable dt = new System.Data.DataTable();



                using (System.Data.SqlClient.SqlCommand SqlCommandData = new System.Data.SqlClient.SqlCommand(SqlQueryString, connection))
                {
                    using (SqlDataReader SqlDataReaderData = SqlCommandData.ExecuteReader())
                    {

                        while (SqlDataReaderData.Read())
                        {
                            Guid id = Guid.Parse(SqlDataReaderData["ID"].ToString());
                            if (id != Guid.Empty)
                            {
                                Grpids.Add(id);

                            }

                        }
                    }


                }


            }
            catch (Exception ex)
            {
                throw ex;
            }


            return Grpids;
        }
        /// <summary>
        /// Imports a list of store bills. It first turns two settings into names: MnaraMatRef picks
        /// the mnrMaterial column to search and VrtxMatRef the product field to search with. It
        /// then loads the bill type once and, for each bill not yet in mnrBill, sets its currency,
        /// product list and store before GenmnrBillEntry writes it. Nothing is caught here, so an
        /// exception from one bill stops the rest of the list.
        /// </summary>
        public static void GenmnrBills(List<VertexIntClassLibrary.VertexBill> BillList,  ImportData Importrec,  SettingData Settrec, int BillFlag ,  JsonSettingInfo JsonSettingInfo)
        {

   
            string MnrMatRef = "";
            // Values 0 to 3 map to Code, Name, Model and Barcode; any other value leaves the name
            // empty, and IsMatFound then builds a query with no column, which fails and is logged
            // for each product without a variant.
            switch (Settrec.MnaraMatRef)
            {
                case 0:
                    MnrMatRef = "Code";
                    break;
                case 1:
                    MnrMatRef = "Name";
                    break;
                case 2:
                    MnrMatRef = "Model";
                    break;
                case 3:
                    MnrMatRef = "Barcode";
                    break;
                default:
                    break;
            }
            string VrtxRef = "";
            // Values 0 to 3 map to upc, Name, Model and sku, the product fields compared in
            // IsMatFound; any other value makes the search value empty, so lookups run with an
            // empty string.
            switch (Settrec.VrtxMatRef)
            {
                case 0:
                    VrtxRef = "upc";
                    break;
                case 1:
                    VrtxRef = "Name";
                    break;
                case 2:
                    VrtxRef = "Model";
                    break;
                case 3:
                    VrtxRef = "sku";
                    break;
                default:
                    break;
            }

            BillType BillTyperec = new BillType();
            // Fetched once and shared by every bill in the list; BillFlag 0 selects the import's
            // BSellType, any other value BReSellType.
            BillTyperec = GetmnrBillType(Importrec, BillFlag, connection);

           for (var Bil = 0; Bil < BillList.Count; Bil++)
            {
                VertexIntClassLibrary.VertexBill Billrec = BillList[Bil];
                // A bill whose ID Utility.IsRowFound reports as already present in mnrBill is
                // skipped, so running the same list again does not insert it twice.
                if(ClassLibrary.Utility.IsRowFound(_logger, Billrec.ID, "mnrBill", connection)==false)
                {

                        // Sets CurrencyID and CurrencyVal on the bill; an unknown ISO code falls
                        // back to the default currency with rate 1.
                        IsCurrFound(ref Billrec, JsonSettingInfo);

    

                        // With BillFlag 1 the product list is taken from ProductList; with any
                        // other flag ListProduct is used as it already is, and GenmnrBillEntry
                        // merges its variant lines when the flag is 0.
                        if (BillFlag== 1)
                        {
                            Billrec.ListProduct = Billrec.ProductList;
                        }
  

                        int StoreIndx = -1;
                        // The store is matched by exact name in the import's store list, and
                        // without a match the import's default store is used. A matched entry
                        // whose mnrStorID has no value makes .Value throw, which this method does
                        // not catch.
                        StoreIndx = Importrec.MnrStore_List.FindIndex(a => a.name == Billrec.StoreName);
                        if (StoreIndx != -1)
                        {
                            Billrec.StoreId = Importrec.MnrStore_List[StoreIndx].mnrStorID.Value;
                        }
                        else
                        {
                            Billrec.StoreId = Importrec.DefaultStore;
                        }
                       
                        // GenmnrBillEntry rethrows its errors, so a failing bill ends this loop
                        // and the later bills in the list are not written in this call.
                        GenmnrBillEntry(Billrec, BillTyperec, Importrec, BillFlag, MnrMatRef, VrtxRef);

           }
            
            }

        }

        /// <summary>
        /// Looks up the bill's currency by ISO code, searching a null symbol as an empty string. A
        /// match sets CurrencyID and CurrencyVal from that row; no match sets the default currency
        /// from GetDefCurrencyID with rate 1. On a query or parse error the fallback is not applied
        /// and the error is only logged.
        /// </summary>
        public static void IsCurrFound(ref  VertexIntClassLibrary.VertexBill Billrec, JsonSettingInfo JsonSettingInfo)
        {
            bool Result = false;
            try
            {

  
                string SqlQueryString = "SELECT TOP 1 * FROM mnrCurrency WHERE ISOCode = @ISOCode";

                System.Data.SqlClient.SqlCommand SqlCommandData = new System.Data.SqlClient.SqlCommand(SqlQueryString, connection);
                SqlCommandData.Parameters.AddWithValue("@ISOCode", Billrec.CurrencySymbole ?? "");
                System.Data.DataTable dt = new System.Data.DataTable();





                using (SqlDataReader SqlDataReaderData = SqlCommandData.ExecuteReader())
                {

                    while (SqlDataReaderData.Read())
                    {
                        Billrec.CurrencyID = Guid.Parse(SqlDataReaderData["ID"].ToString());
                        Billrec.CurrencyVal = double.Parse(SqlDataReaderData["CurrencyVal"].ToString());
                        Result = true;
                    }
                }

                if(!Result)
                {
                    Billrec.CurrencyID = GetDefCurrencyID();
                    Billrec.CurrencyVal = 1;
                }

            }
            catch (Exception ex)
            {
                _logger.LogError("IsCurrFound  " + ex.Message);
            }

        }

        /// <summary>
        /// Finds the material for one bill product and writes the result into it. A product without
        /// a variant is searched by the field named in VrtxRef against the mnrMaterial column named
        /// in MnrMatRef. A product with a variant is searched by its variant SKU against Code,
        /// whatever the settings say. A match sets ID, sets IsMatFound to true and replaces Name
        /// with the material's name; no match uses the import's UnKnownMatID and UnKnownMtName.
        /// </summary>
        public static void IsMatFound(ref VertexIntClassLibrary.Product Prodrec , string MnrMatRef, string VrtxRef, ImportData Importrec)
        {
            string Value = "";
            if (Prodrec.ProductVarId == Guid.Empty)
            {
                switch (VrtxRef)
                {
                    case "upc":
                        Value = Prodrec.Upc;
                        break;
                    case "Name":
                        Value = Prodrec.Name;
                        break;
                    case "Model":
                        Value = Prodrec.Model;
                        break;
                    case "sku":
                        Value = Prodrec.Sku;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                MnrMatRef = "Code";
                // A variant ID with no variant object leaves the search value empty, and the
                // lookup runs with an empty string.
                if(Prodrec.ProductVar != null)
                {
                    Value = Prodrec.ProductVar.Sku;
                }
                
            }

            try
            {
                bool Result = false;
                   string SqlQueryString = "";
                   string SpaceStr = " ";
                // The barcode search matches the value in any of the five barcode columns. Each
                // test also requires the column to differ from a two-space string; since SQL
                // Server ignores trailing spaces when comparing strings, this also rules out blank
                // barcodes, so an empty search value cannot match a material with a blank barcode.
                if(MnrMatRef== "Barcode")
                {
                    SqlQueryString = "SELECT top 1 * FROM mnrMaterial WHERE (";
                    SqlQueryString += "  Barcode1 = @Value";
                    SqlQueryString += " AND  Barcode1  != '" + SpaceStr + " ')";
                    SqlQueryString += " OR  (";
                    SqlQueryString += " Barcode2 = @Value";
                    SqlQueryString += " AND  Barcode2  != '" + SpaceStr + " ' )";

                    SqlQueryString += " OR (";
                    SqlQueryString += " Barcode3  = @Value";
                    SqlQueryString += " AND  Barcode3  != '" + SpaceStr + " ' )";

                    SqlQueryString += " OR (";
                    SqlQueryString += " Barcode4  = @Value";
                    SqlQueryString += " AND  Barcode4  != '" + SpaceStr + " ' )";

                    SqlQueryString += " OR (";
                    SqlQueryString += " Barcode5  = @Value";
                    SqlQueryString += " AND  Barcode5  != '" + SpaceStr + " ' )";

                }
                else
                {
                     // The column name is inserted into the SQL text and only the value is a
                     // parameter, so MnrMatRef must be one of the names set in GenmnrBills or
                     // 'Code'.
                     SqlQueryString = "SELECT TOP 1 * FROM mnrMaterial WHERE " + MnrMatRef + " = @Value";
                }

                System.Data.DataTable dt = new System.Data.DataTable();

                using (System.Data.SqlClient.SqlCommand SqlCommandData = new System.Data.SqlClient.SqlCommand(SqlQueryString, connection))
                {
                    SqlCommandData.Parameters.AddWithValue("@Value", Value ?? "");

                    using (SqlDataReader SqlDataReaderData = SqlCommandData.ExecuteReader())
                    {

                        // TOP 1 allows at most one row; if none is read, Result stays false and
                        // the fallback below applies.
                        while (SqlDataReaderData.Read())
                        {
                            Result = true;
                            Prodrec.ID = Guid.Parse(SqlDataReaderData["ID"].ToString());
                            Prodrec.IsMatFound = true;
                        }
                    }
                }

                if (!Result)
                {
                    Prodrec.ID = Importrec.UnKnownMatID;
                    Prodrec.Name =Importrec.UnKnownMtName;
                    Prodrec.IsMatFound = false;
                }

                if (Prodrec.IsMatFound == true)
                {
                    // The material's name comes from VertexIntServiceSql.GetMatName;
                    // GenmnrBillEntry saved the store's own product name in VrtMatName before this
                    // call.
                    Prodrec.Name = VertexIntClassLibrary.VertexIntServiceSql.GetMatName(Prodrec.ID, connection);
                }
            }
            catch (Exception ex)
            {
                // On an error the product keeps whatever ID, Name and IsMatFound it had before
                // this call.
                _logger.LogError("IsMatFound  " + ex.Message);
            }

        }

        /// <summary>
        /// Builds one bill from an imported store bill and writes it. The header takes its type and
        /// default account from BillTyperec, its customer from a name lookup, a new number for the
        /// bill type, and the import's cost job, user and salesman. Each product becomes a line
        /// after material matching and unit conversion. The rows are then written in order: header,
        /// extra rows, item lines and finally the generated entry. Errors are rethrown to
        /// GenmnrBills.
        /// </summary>
        public static void GenmnrBillEntry(VertexIntClassLibrary.VertexBill Billrec,   BillType BillTyperec, ImportData Importrec, int BillFlag,string MnrMatRef ,string VrtxRef)
        {
            try
            {
               
                VertexIntClassLibrary.ElbeviaBill Bill = new VertexIntClassLibrary.ElbeviaBill();
                Bill.ID = Billrec.ID;
                // Date keeps only the day of the order time; TimeIn keeps the full time here, but
                // AddTotalBill overwrites it with today's date before saving.
                Bill.Date = Billrec.cDate.Date;
                Bill.TimeIn = Billrec.cDate;
                Bill.BillTypeID = BillTyperec.ID;
                Bill.ParentType = BillTyperec.Number;
                Bill.EBillType = 0;
                // The customer is matched by first and last name, and the result is stored on both
                // the bill and the source record.
                Bill.CustID = Billrec.CustID = Utility.IsCustFound(_logger,Billrec.FirstName, Billrec.LastName, connection);
                if(Billrec.CustID == Guid.Empty)
                {
                    Bill.AccCustID = Guid.Empty;
                    // With no matching customer there is no account, and the contact details are
                    // kept in AccCustName as 'first # last # phone # email'.
                    Bill.AccCustName =  Billrec.FirstName + " # " + Billrec.LastName+ " # " + Billrec.Telephone + " # " +Billrec.Email ;
                }
                else
                {
                    // With a match, the account comes from GetCustAcc, which gives Guid.Empty if
                    // the customer has none.
                    Bill.AccCustID = GetCustAcc(Billrec.CustID);
                }
                
                Bill.AccID = BillTyperec.DefAccID;
                Bill.StoreID = Billrec.StoreId;
                // The number comes from VertexIntServiceSql.GetNewBillNumber for this bill type
                // and is read before anything for the bill is inserted.
                Bill.Number = VertexIntClassLibrary.VertexIntServiceSql.GetNewBillNumber(Bill.BillTypeID, connection);
                Bill.CurrencyID = Billrec.CurrencyID;
                Bill.CurrencyVal = Billrec.CurrencyVal;
                Bill.CostJobID = Importrec.CostjobID;
                Bill.UserID = Importrec.UserID;
                Bill.PayType = 0;
                Bill.SalesmanID = Importrec.SellmanID;
                Bill.IsPosted = 0;
                
                // The notes are a fixed text followed by the store's order number and the
                // customer's first and last name.
                Bill.Notes = "فاتورة مستوردة من المتجر " + " , " + "رقم الطلب" + " : " + Billrec.Number + "," + " : الزبون" + ":" + Billrec.FirstName + " " + Billrec.LastName;
                List<Product> ListProdTmp = new List<Product>();
                ListProdTmp.Clear();
                // This does not copy the list: ListProdTmp and Billrec.ListProduct are the same
                // List object. ReGenerateProductList removes merged lines from it in place, which
                // is why the loop below can read Billrec.ListProduct with the same index as
                // ListProdTmp.
                ListProdTmp = Billrec.ListProduct;
                if (BillFlag == 0)
                {
                  
                    ReGenerateProductList(ref ListProdTmp);
                }
                Bill.BillItemList = new List<BillItemRec>();


                Bill.TotalExtra = Billrec.TotalShp;
                // Each product is matched to a material, turned into a line and added to the
                // running TotalItem; the line Number is its zero-based position in the merged
                // list.
                for (int ProdRow = 0; ProdRow < ListProdTmp.Count(); ProdRow++)
                {
                    VertexIntClassLibrary.Product RetProdRec = null;
                    // The store's product name is saved before IsMatFound replaces Name with the
                    // material's name or the unknown-material name.
                    Billrec.ListProduct[ProdRow].VrtMatName = Billrec.ListProduct[ProdRow].Name;
                    RetProdRec = null;
                    RetProdRec = Billrec.ListProduct[ProdRow];
                    IsMatFound(ref RetProdRec, MnrMatRef, VrtxRef, Importrec);
                    ListProdTmp[ProdRow] = RetProdRec;
                    VertexIntClassLibrary.Product Prodrec = ListProdTmp[ProdRow]; 

                    BillItemRec BillItem = new BillItemRec();
                    BillItem.ID = Guid.NewGuid();
                    BillItem.mnrBillID = Bill.ID;
                    BillItem.Number = ProdRow;
                    // For a line without a matching material, the notes hold the store's product
                    // name, then the variant name and each non-empty option name followed by ' ,
                    // '. For example, product 'Tee', variant 'Tee Blue' and options 'Blue' and 'M'
                    // give the fixed label followed by 'Tee Tee Blue Blue , M , '.
                    if(Prodrec.IsMatFound == false)
                    {

                        BillItem.Notes =  string.Empty;
                        BillItem.Notes = "اسم مادة المتجر : " + Prodrec.VrtMatName + " ";
                        if(Prodrec.ProductVar != null)
                        {
                            BillItem.Notes = BillItem.Notes + Prodrec.ProductVar.Name + " ";
                            for (int i = 0; i < 4; i++)
                            {
                                switch (i)
                                {
                                    case 0:
                                        if ((Prodrec.ProductVar.Var1 != null) && (Prodrec.ProductVar.Var1.ItemName != ""))
                                        {
                                            BillItem.Notes = BillItem.Notes + Prodrec.ProductVar.Var1.ItemName + " , ";
                                        }
                                        break;
                                    case 1:
                                        if ((Prodrec.ProductVar.Var2 != null) && (Prodrec.ProductVar.Var2.ItemName != ""))
                                        {
                                            BillItem.Notes = BillItem.Notes + Prodrec.ProductVar.Var2.ItemName + " , ";
                                        }
                                        break;
                                    case 2:
                                        if ((Prodrec.ProductVar.Var3 != null) && (Prodrec.ProductVar.Var3.ItemName != ""))
                                        {
                                            BillItem.Notes = BillItem.Notes + Prodrec.ProductVar.Var3.ItemName + " , ";
                                        }
                                        break;
                                    case 3:
                                        if ((Prodrec.ProductVar.Var4 != null) && (Prodrec.ProductVar.Var4.ItemName != ""))
                                        {
                                            BillItem.Notes = BillItem.Notes + Prodrec.ProductVar.Var4.ItemName + " , ";
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }

                       
                    }
                 

                    BillItem.MatID = Prodrec.ID;
                    // GetMatDetail loads DefUnit and the unit rates of the chosen material,
                    // including the unknown material when nothing matched, and the conversion
                    // below depends on them. If the procedure returns no row, the product's own
                    // values stay.
                    GetMatDetail(ref Prodrec);
                    // BillQty is fixed at 1; the quantity itself goes into Qty1 to Qty5 below.
                    BillItem.BillQty = 1;
                    BillItem.CurrencyID = Billrec.CurrencyID;
                    BillItem.CurrencyVal = Billrec.CurrencyVal;

                    // Null dimensions become 0, because AddBillItem writes these values straight
                    // into its SQL text and needs them present.
                    if (Prodrec.Height == null)
                    {
                        BillItem.Height = 0;
                    }
                    else
                    {
                        BillItem.Height = Prodrec.Height;
                    }
                    if (Prodrec.Width == null)
                    {
                        BillItem.Width = 0;
                    }
                    else
                    {
                        BillItem.Width = Prodrec.Width;
                    }
                    if (Prodrec.Length == null)
                    {
                        BillItem.Length = 0;
                    }
                    else
                    {
                        BillItem.Length = Prodrec.Length;
                    }

                    // The quantity is given in the item's default unit. Qty1 is the base unit, and
                    // unit n equals UnitNRate base units. Example: with DefUnit 1, Qty 24 and
                    // Unit2Rate 12, Qty2 is 2. With DefUnit 2, Qty 2 and Unit2Rate 12, Qty1 is 24,
                    // and the other units are worked out from that Qty1.
                    // A zero rate gives 0 instead of dividing by zero. A DefUnit outside 1–5
                    // leaves all five quantities unset.
                    BillItem.Unit = Prodrec.DefUnit;
                    switch (BillItem.Unit)
                    {

                        case 1:
                            BillItem.Qty1 = Prodrec.Qty;
                            BillItem.Qty2 = Prodrec.Unit2Rate == 0 ? 0 : Prodrec.Qty / Prodrec.Unit2Rate;
                            BillItem.Qty3 = Prodrec.Unit3Rate == 0 ? 0 : Prodrec.Qty / Prodrec.Unit3Rate;
                            BillItem.Qty4 = Prodrec.Unit4Rate == 0 ? 0 : Prodrec.Qty / Prodrec.Unit4Rate;
                            BillItem.Qty5 = Prodrec.Unit5Rate == 0 ? 0 : Prodrec.Qty / Prodrec.Unit5Rate;
                            break;
                        case 2:
                            BillItem.Qty2 = Prodrec.Qty;
                            BillItem.Qty1 = Prodrec.Qty * Prodrec.Unit2Rate;
                            BillItem.Qty3 = Prodrec.Unit3Rate == 0 ? 0 : BillItem.Qty1 / Prodrec.Unit3Rate;
                            BillItem.Qty4 = Prodrec.Unit4Rate == 0 ? 0 : BillItem.Qty1 / Prodrec.Unit4Rate;
                            BillItem.Qty5 = Prodrec.Unit5Rate == 0 ? 0 : BillItem.Qty1 / Prodrec.Unit5Rate;
                            break;
                        case 3:
                            BillItem.Qty3 = Prodrec.Qty;
                            BillItem.Qty1 = Prodrec.Qty * Prodrec.Unit3Rate;
                            BillItem.Qty2 = Prodrec.Unit2Rate == 0 ? 0 : BillItem.Qty1 / Prodrec.Unit2Rate;
                            BillItem.Qty4 = Prodrec.Unit4Rate == 0 ? 0 : BillItem.Qty1 / Prodrec.Unit4Rate;
                            BillItem.Qty5 = Prodrec.Unit5Rate == 0 ? 0 : BillItem.Qty1 / Prodrec.Unit5Rate;
                            break;
                        case 4:
                            BillItem.Qty4 = Prodrec.Qty;
                            BillItem.Qty1 = Prodrec.Qty * Prodrec.Unit4Rate;

                            BillItem.Qty3 = Prodrec.Unit3Rate == 0 ? 0 : BillItem.Qty1 / Prodrec.Unit3Rate;
                            BillItem.Qty2 = Prodrec.Unit2Rate == 0 ? 0 : BillItem.Qty1 / Prodrec.Unit2Rate;
                            BillItem.Qty5 = Prodrec.Unit5Rate == 0 ? 0 : BillItem.Qty1 / Prodrec.Unit5Rate;
                            break;
                        case 5:
                            BillItem.Qty5 = Prodrec.Qty;
                            BillItem.Qty1 = Prodrec.Qty * Prodrec.Unit5Rate;
                            BillItem.Qty3 = Prodrec.Unit3Rate == 0 ? 0 : BillItem.Qty1 / Prodrec.Unit3Rate;
                            BillItem.Qty2 = Prodrec.Unit2Rate == 0 ? 0 : BillItem.Qty1 / Prodrec.Unit2Rate;
                            BillItem.Qty4 = Prodrec.Unit4Rate == 0 ? 0 : BillItem.Qty1 / Prodrec.Unit4Rate;
                            break;
                        default:
                            break;
                    }

                    BillItem.Price = Prodrec.Price;
                    BillItem.CostJobID = Bill.CostJobID;
                    BillItem.StoreID = Bill.StoreID;
                    BillItem.SalesmanID = Bill.SalesmanID;
                    
                    // The product's VAT is multiplied by the quantity: VAT 1.5 with Qty 3 gives
                    // 4.5 on the line.
                    BillItem.VAT = Prodrec.Qty * Prodrec.VAT;
                    // TotalItem sums price times quantity in the product's default unit; for Price
                    // 10 and Qty 3 it grows by 30. Line discounts and extras are not included.
                    Bill.TotalItem += (BillItem.Price * Prodrec.Qty);
                    
                    Bill.BillItemList.Add(BillItem);
                }

                // Shipping (as TotalExtra), VAT and Total are copied from the store bill and not
                // recomputed from the lines; only TotalItem is summed here.
                Bill.TotalExtra = Billrec.TotalShp;
                Bill.VAT = Billrec.TotalVat; 
                Bill.Total= Billrec.Total;

                Bill.DefExtraAccID = BillTyperec.DefExtraAccID;
                Bill.DefDiscAccID = BillTyperec.DefDiscAccID;

                // The header row is written before any line. An error in this insert is only
                // logged, and the extra rows, lines and entry are still attempted.
                AddTotalBill(Bill);



                // A positive shipping amount becomes two rows: row 0 on the discount account with
                // Debit 1e-15 and Credit 0, and row 1 on the extra account with Credit equal to
                // the shipping amount. AddBillDisc stores Debit as Disc and Credit as Extra. With
                // no shipping, no rows are added.
                if (Bill.TotalExtra > 0)
                {
                    Bill.ExtraDiscList.Clear();

                    VertexIntClassLibrary.EntryItem ExtraDisc = new VertexIntClassLibrary.EntryItem();
                    ExtraDisc.Number = 0;
                    ExtraDisc.AccID = Bill.DefDiscAccID;
                    ExtraDisc.Debit = 0.000000000000001;
                    ExtraDisc.Credit = 0;
                    ExtraDisc.Notes = "";
                    ExtraDisc.CurrencyID = Bill.CurrencyID;
                    ExtraDisc.CurrencyVal = Bill.CurrencyVal;
                    Bill.ExtraDiscList.Add(ExtraDisc);


                    VertexIntClassLibrary.EntryItem ExtraDisc2 = new VertexIntClassLibrary.EntryItem();
                    ExtraDisc2.Number = 1;
                    ExtraDisc2.AccID = Bill.DefExtraAccID;
                    ExtraDisc2.Debit = 0;
                    ExtraDisc2.Notes = "";
                    ExtraDisc2.Credit = Bill.TotalExtra;
                    ExtraDisc2.CurrencyID = Bill.CurrencyID;
                    ExtraDisc2.CurrencyVal = Bill.CurrencyVal;
                    Bill.ExtraDiscList.Add(ExtraDisc2);


                    for (int row = 0; row < Bill.ExtraDiscList.Count(); row++)
                    {
                        AddBillDisc(Bill.ID, Bill.ExtraDiscList[row]);
                    }

                }

                // Lines are written in list order; AddBillItem gives each row a new ID and logs
                // its own errors.
                for (int BillItemInd = 0; BillItemInd < Bill.BillItemList.Count(); BillItemInd++)
                {
                    AddBillItem(Bill.BillItemList[BillItemInd]);
                }

                // The entry is generated last, from the bill ID alone, after the header, extra
                // rows and lines have been written.
                SaveTotalEntry(Bill);


            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads the bill type used for imported bills. BillFlag 0 selects Importrec.BSellType and
        /// any other value BReSellType. The ID is set even if no row is found, in which case the
        /// other fields keep their defaults; a parse error is logged and leaves the fields read so
        /// far. Inside, the connection argument hides the static field.
        /// </summary>
        public static BillType GetmnrBillType( ImportData Importrec, int BillFlag, System.Data.SqlClient.SqlConnection connection)
        {
            BillType BillTyperec = new BillType();
            try
            {
                {
                   
                    Guid ID = Guid.Empty;
                    if (BillFlag ==0)
                    {
                        ID = Importrec.BSellType;
                    }
                    else
                    {
                        ID = Importrec.BReSellType;
                    }
                    BillTyperec.ID = ID; 

                    string SqlQueryString = "SELECT TOP 1 * FROM mnrBillType WHERE ID = '" + ID.ToString() + "'";

                        System.Data.SqlClient.SqlCommand SqlCommandData = new System.Data.SqlClient.SqlCommand(SqlQueryString, connection);

                        System.Data.DataTable dtbilltype = new System.Data.DataTable();

                        using (SqlDataReader SqlDataReaderData = SqlCommandData.ExecuteReader())
                        {

                            while (SqlDataReaderData.Read())
                            {
                                BillTyperec.Number = int.Parse(SqlDataReaderData["Number"].ToString());
                                BillTyperec.DefAccID = Guid.Parse(SqlDataReaderData["DefAccID"].ToString());
                                BillTyperec.DefExtraAccID = Guid.Parse(SqlDataReaderData["DefExtraAccID"].ToString());
                                BillTyperec.DefDiscAccID = Guid.Parse(SqlDataReaderData["DefDiscAccID"].ToString());
                                // bAutoPost is parsed from its text form, so a bit column reads as
                                // 'True' or 'False'; a NULL gives an empty string and makes Parse
                                // throw.
                                BillTyperec.IsPosted = bool.Parse(SqlDataReaderData["bAutoPost"].ToString());
                            }
                        }

             
                }
               
            }
            catch (Exception ex)
            {
                _logger.LogError("GetmnrBillType  " + ex.Message);
            }

            return BillTyperec;
        }

        /// <summary>
        /// Returns one account ID whose CustID matches, or Guid.Empty when there is none or the
        /// query fails; with several accounts the server chooses which one TOP 1 returns.
        /// </summary>
        public static Guid GetCustAcc(Guid CustID)
        {
            Guid ID = Guid.Empty;
            try
            {
                Guid ParentID = System.Guid.Empty;
               



                string SqlQueryString = "SELECT TOP 1 ID FROM mnrAcc WHERE CustID = '" + CustID.ToString() + "'";

                System.Data.SqlClient.SqlCommand SqlCommandData = new System.Data.SqlClient.SqlCommand(SqlQueryString, connection);

                System.Data.DataTable dtbillen = new System.Data.DataTable();

                using (SqlDataReader SqlDataReaderData = SqlCommandData.ExecuteReader())
                {

                    while (SqlDataReaderData.Read())
                    {
                        ID = Guid.Parse(SqlDataReaderData["ID"].ToString());
                    }
                }





            }
            catch (Exception ex)
            {
                _logger.LogError("GetCustAcc  " + ex.Message);
            }
           
            return ID;
        }


        /// <summary>
        /// Runs the procedure mnrPrcMatSearch for the product's ID and copies DefUnit and the rates
        /// of units 2 to 5 into the product; no rate is read for unit 1, which is the base. If
        /// several rows come back the last one wins; if none do, the product keeps its values. A
        /// parse error is logged and leaves the fields read so far.
        /// </summary>
        public static void GetMatDetail(ref VertexIntClassLibrary.Product Matrec )
        {

            try
            {
                SqlCommand sqlComm = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "mnrPrcMatSearch"
                };

                sqlComm.Parameters.Add(new SqlParameter("@MatID", SqlDbType.UniqueIdentifier)).Value = Matrec.ID;


                using (SqlDataReader SqlDataReaderData = sqlComm.ExecuteReader())
                {

                    while (SqlDataReaderData.Read())
                    {
                        Matrec.DefUnit = int.Parse(SqlDataReaderData["DefUnit"].ToString());
                        Matrec.Unit2Rate = double.Parse(SqlDataReaderData["Unit2Rate"].ToString());
                        Matrec.Unit3Rate = double.Parse(SqlDataReaderData["Unit3Rate"].ToString());
                        Matrec.Unit4Rate = double.Parse(SqlDataReaderData["Unit4Rate"].ToString());
                        Matrec.Unit5Rate = double.Parse(SqlDataReaderData["Unit5Rate"].ToString());

                    }
                }


            }
            catch (Exception ex)
            {
                _logger.LogError("GetMatDetail  " + ex.Message);
            }

        }
        /// <summary>
        /// Inserts the bill header row with every column passed as a parameter. Empty notes become
        /// NULL, and missing Total, TotalItem and ItemsExtra become 0; the other values are written
        /// as they stand on the bill. An error is logged, not thrown, so GenmnrBillEntry carries on
        /// with the lines.
        /// </summary>
        public static void AddTotalBill(VertexIntClassLibrary.ElbeviaBill Bill)
        {
            try
            {
                using (System.Data.SqlClient.SqlCommand InsertTotalBill = new System.Data.SqlClient.SqlCommand("INSERT INTO mnrBill(ID,Number,Date,AccCustID,CustID,AccCustName,PayType,AccAccountID,CurrencyID"
                 + " ,CurrencyVal,Notes,Total,TotalItem,TotalExtra,TotalDisc,ItemsExtra,ItemsDisc,Profits,Status"
                 + " ,StoreID,CostJobID,BillTypeID,BranchID,SalesmanID,Vendor,VAT,TimeIn,UserID,IsPosted"
                 + " ,TotalPaid, Class,str1,str2,str3,str4,str5,str6,Date1,Date2,Date3,InsuranceID,InsurCardNum"
                 + " ,InsurExpDate,InsurRate,InsurMaxVal,InsurClass,InsurNetwork,InsurNotes,EBillType )"+ "VALUES(@ID,@Number,@Date,@AccCustID,@CustID,@AccCustName,@PayType,@AccAccountID,@CurrencyID"
                 + " ,@CurrencyVal,@Notes,@Total,@TotalItem,@TotalExtra,@TotalDisc,@ItemsExtra,@ItemsDisc,@Profits,@Status"
                 + " ,@StoreID,@CostJobID,@BillTypeID,@BranchID,@SalesmanID,@Vendor,@VAT,@TimeIn,@UserID,@IsPosted"
                 + " ,@TotalPaid,@Class,@str1,@str2,@str3,@str4,@str5,@str6,@Date1,@Date2,@Date3,@InsuranceID,@InsurCardNum"
                 + " ,@InsurExpDate,@InsurRate,@InsurMaxVal,@InsurClass,@InsurNetwork,@InsurNotes,@EBillType )", connection))
                {

                InsertTotalBill.Parameters.AddWithValue("@ID", Bill.ID);
                InsertTotalBill.Parameters.AddWithValue("@Number", Bill.Number);
                InsertTotalBill.Parameters.AddWithValue("@Date", Bill.Date);
                InsertTotalBill.Parameters.AddWithValue("@AccCustID", Bill.AccCustID);
                InsertTotalBill.Parameters.AddWithValue("@CustID", Bill.CustID);
                InsertTotalBill.Parameters.AddWithValue("@AccCustName", Bill.AccCustName);
                InsertTotalBill.Parameters.AddWithValue("@PayType", Bill.PayType);
                InsertTotalBill.Parameters.AddWithValue("@AccAccountID", Bill.AccID);
                InsertTotalBill.Parameters.AddWithValue("@CurrencyID", Bill.CurrencyID);
                InsertTotalBill.Parameters.AddWithValue("@CurrencyVal", Bill.CurrencyVal);
                if (string.IsNullOrEmpty(Bill.Notes))
                {
                    InsertTotalBill.Parameters.AddWithValue("@Notes", DBNull.Value);
                }
                else
                {
                    InsertTotalBill.Parameters.AddWithValue("@Notes", Bill.Notes);
                }
                if (!Bill.Total.HasValue)
                {
                    InsertTotalBill.Parameters.AddWithValue("@Total", 0);
                }
                else
                {
                    InsertTotalBill.Parameters.AddWithValue("@Total", Bill.Total);
                }
                if (!Bill.TotalItem.HasValue)
                {
                    InsertTotalBill.Parameters.AddWithValue("@TotalItem", 0);
                }
                else
                {
                    InsertTotalBill.Parameters.AddWithValue("@TotalItem", Bill.TotalItem);
                }
                InsertTotalBill.Parameters.AddWithValue("@TotalExtra", Bill.TotalExtra);
                InsertTotalBill.Parameters.AddWithValue("@TotalDisc", Bill.TotalDisc);
                if (!Bill.ItemsExtra.HasValue)
                {
                    InsertTotalBill.Parameters.AddWithValue("@ItemsExtra", 0);
                }
                else
                {
                    InsertTotalBill.Parameters.AddWithValue("@ItemsExtra", Bill.ItemsExtra);
                }

                InsertTotalBill.Parameters.AddWithValue("@ItemsDisc", Bill.ItemsDisc);
                InsertTotalBill.Parameters.AddWithValue("@Profits", Bill.Profits);
                InsertTotalBill.Parameters.AddWithValue("@Status", Bill.Status);
                InsertTotalBill.Parameters.AddWithValue("@StoreID", Bill.StoreID);
                InsertTotalBill.Parameters.AddWithValue("@CostJobID", Bill.CostJobID);
                InsertTotalBill.Parameters.AddWithValue("@BillTypeID", Bill.BillTypeID);
                InsertTotalBill.Parameters.AddWithValue("@BranchID", Bill.BranchID);
                InsertTotalBill.Parameters.AddWithValue("@SalesmanID", Bill.SalesmanID);
                InsertTotalBill.Parameters.AddWithValue("@Vendor", Bill.Vendor);
                InsertTotalBill.Parameters.AddWithValue("@VAT", Bill.VAT);
                // TimeIn is replaced with today's date at midnight, on the bill object too, so the
                // order time set in GenmnrBillEntry is not stored.
                Bill.TimeIn = DateTime.Now.Date;
                InsertTotalBill.Parameters.AddWithValue("@TimeIn", Bill.TimeIn);
                InsertTotalBill.Parameters.AddWithValue("@UserID", Bill.UserID);
                InsertTotalBill.Parameters.AddWithValue("@IsPosted", Bill.IsPosted);
                InsertTotalBill.Parameters.AddWithValue("@TotalPaid", Bill.TotalPaid);
                InsertTotalBill.Parameters.AddWithValue("@Class", Bill.Class);
                InsertTotalBill.Parameters.AddWithValue("@str1", Bill.str1);
                InsertTotalBill.Parameters.AddWithValue("@str2", Bill.str2);
                InsertTotalBill.Parameters.AddWithValue("@str3", Bill.str3);
                InsertTotalBill.Parameters.AddWithValue("@str4", Bill.str4);
                InsertTotalBill.Parameters.AddWithValue("@str5", Bill.str5);
                InsertTotalBill.Parameters.AddWithValue("@str6", Bill.str6);
                // Date1 to Date3 and InsurExpDate always get the same fixed time text, not values
                // from the bill.
                InsertTotalBill.Parameters.AddWithValue("@Date1", "1980-01-01 00:00:00.000");
                InsertTotalBill.Parameters.AddWithValue("@Date2", "1980-01-01 00:00:00.000");
                InsertTotalBill.Parameters.AddWithValue("@Date3", "1980-01-01 00:00:00.000");
                InsertTotalBill.Parameters.AddWithValue("@InsuranceID", Bill.InsuranceID);
                InsertTotalBill.Parameters.AddWithValue("@InsurCardNum", Bill.InsurCardNum);
                InsertTotalBill.Parameters.AddWithValue("@InsurExpDate", "1980-01-01 00:00:00.000");
                InsertTotalBill.Parameters.AddWithValue("@InsurRate", Bill.InsurRate);
                InsertTotalBill.Parameters.AddWithValue("@InsurMaxVal", Bill.InsurMaxVal);
                InsertTotalBill.Parameters.AddWithValue("@InsurClass", Bill.InsurClass);
                InsertTotalBill.Parameters.AddWithValue("@InsurNetwork", Bill.InsurNetwork);
                InsertTotalBill.Parameters.AddWithValue("@InsurNotes", Bill.InsurNotes);
                InsertTotalBill.Parameters.AddWithValue("@EBillType", Bill.EBillType);

                InsertTotalBill.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {

                _logger.LogError("AddTotalBill  " + ex.Message);
            }
            


        }

        /// <summary>
        /// Inserts one bill line. Numbers (in the invariant culture) and IDs are written into the
        /// SQL text, and only vendor, notes and class are sent as parameters, with null turned into "".
        /// </summary>
        public static bool AddBillItem(VertexIntClassLibrary.BillItemRec BillItem)
        {
            // The row gets this new ID; BillItem.ID is not written.
            System.Guid ID = System.Guid.NewGuid();
            try
            {
               

                string MatQueryString = "INSERT INTO mnrBillItem";
                MatQueryString += " (ID,mnrBillID,Number,MatID,StoreID,CostJobID,";
                MatQueryString += " Qty1,Qty2,Qty3,Qty4,Qty5,";
                MatQueryString += " Unit,Price,Disc,Extra,Bonus1,Bonus2,Bonus3,Bonus4,Bonus5,";
                MatQueryString += " CostItem,Vendor, VAT,VATRatio,Notes,Length,Width,Height,";
                MatQueryString += " Class,Cnt,RelNum,Status,ExpireDate,ProductDate,ProvideDate,SalesmanID ) ";


                // IDs are single-quoted and numbers are not; invariant formatting keeps a decimal
                // point, so 2.5 is written as 2.5 and not as 2,5, which would be read as two
                // values.
                MatQueryString += " VALUES('" + ID.ToString() + "','" + BillItem.mnrBillID.ToString() + "'," + BillItem.Number.ToString() + ",'";
                MatQueryString += BillItem.MatID.ToString() + "','" + BillItem.StoreID.ToString() + "','" + BillItem.CostJobID.ToString() + "',";
                MatQueryString += " " + BillItem.Qty1.ToString(CultureInfo.InvariantCulture) + "," + BillItem.Qty2.ToString(CultureInfo.InvariantCulture) + "," + BillItem.Qty3.ToString(CultureInfo.InvariantCulture) + "," + BillItem.Qty4.ToString(CultureInfo.InvariantCulture) + "," + BillItem.Qty5.ToString(CultureInfo.InvariantCulture) + ",";
                MatQueryString += " " + BillItem.Unit.ToString() + ", " + BillItem.Price.ToString(CultureInfo.InvariantCulture) + " , " + BillItem.Disc.ToString(CultureInfo.InvariantCulture) + "," + BillItem.Extra.ToString(CultureInfo.InvariantCulture) + ",";
                MatQueryString += " " + BillItem.Bonus1.ToString(CultureInfo.InvariantCulture) + ", " + BillItem.Bonus2.ToString(CultureInfo.InvariantCulture) + " , " + BillItem.Bonus3.ToString(CultureInfo.InvariantCulture) + "," + BillItem.Bonus4.ToString(CultureInfo.InvariantCulture) + "," + BillItem.Bonus5.ToString(CultureInfo.InvariantCulture) + ",";
                MatQueryString += " " + BillItem.CostItem.ToString(CultureInfo.InvariantCulture) + ", @Vendor , " + BillItem.VAT.ToString(CultureInfo.InvariantCulture) + "," + BillItem.VATRatio.ToString(CultureInfo.InvariantCulture) + ",";
                // These three must not be null here: a null adds nothing to the text and leaves an
                // empty slot in the VALUES list. GenmnrBillEntry replaces null with 0 before
                // calling.
                MatQueryString += " @Notes , " + BillItem.Length?.ToString(CultureInfo.InvariantCulture) + " , " + BillItem.Width?.ToString(CultureInfo.InvariantCulture) + " ," + BillItem.Height?.ToString(CultureInfo.InvariantCulture) + ",";
                MatQueryString += " @Class, " + BillItem.Cnt.ToString() + ", " + BillItem.RelNum.ToString() + ", " + BillItem.Status.ToString() + ",";
                MatQueryString += " '1980-01-01 00:00:00.000', '1980-01-01 00:00:00.000', '1980-01-01 00:00:00.000";
                MatQueryString += "','" + BillItem.SalesmanID.ToString() + "' )";
               
                using (System.Data.SqlClient.SqlCommand ItemMatCommand = new System.Data.SqlClient.SqlCommand(MatQueryString, connection))
                {
                    ItemMatCommand.Parameters.AddWithValue("@Vendor", BillItem.Vendor ?? "");
                    ItemMatCommand.Parameters.AddWithValue("@Notes", BillItem.Notes ?? "");
                    ItemMatCommand.Parameters.AddWithValue("@Class", BillItem.Class ?? "");
                    ItemMatCommand.ExecuteNonQuery();
                 
                }
                // True is returned on both paths, so the result does not show whether the insert
                // succeeded.
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("AddBillItem  " + ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Inserts one discount or extra row for a bill under a new ID. The entry's Debit is stored
        /// as Disc and its Credit as Extra, in the entry's currency and rate, with empty strings
        /// for notes and vendor. Errors are logged and not returned.
        /// </summary>
        public static void AddBillDisc(System.Guid BillID, VertexIntClassLibrary.EntryItem Item)
        {

            System.Guid ID = System.Guid.NewGuid();
            try
            {


                using (System.Data.SqlClient.SqlCommand InsertBillDisc = new System.Data.SqlClient.SqlCommand("INSERT INTO mnrBillDisc(ID,mnrBillID,Number,AccID,Disc,Extra,CurrencyID"
                    + ",CurrencyVal,Notes,Vendor)"
                    + "VALUES(@ID,@mnrBillID,@Number,@AccID,@Disc,@Extra,@CurrencyID" + " ,@CurrencyVal,@Notes,@Vendor)", connection))
                {
                    InsertBillDisc.Parameters.AddWithValue("@ID", ID);
                    InsertBillDisc.Parameters.AddWithValue("@mnrBillID", BillID);
                    InsertBillDisc.Parameters.AddWithValue("@Number", Item.Number);
                    InsertBillDisc.Parameters.AddWithValue("@AccID", Item.AccID);
                    InsertBillDisc.Parameters.AddWithValue("@Disc", Item.Debit);
                    InsertBillDisc.Parameters.AddWithValue("@Extra", Item.Credit);
                    InsertBillDisc.Parameters.AddWithValue("@CurrencyID", Item.CurrencyID);
                    InsertBillDisc.Parameters.AddWithValue("@CurrencyVal", Item.CurrencyVal);
                    InsertBillDisc.Parameters.AddWithValue("@Notes", "");
                    InsertBillDisc.Parameters.AddWithValue("@Vendor", "");
                    InsertBillDisc.ExecuteNonQuery();
                }


            }
            catch (Exception ex)
            {
                _logger.LogError("AddBillDisc  " + ex.Message);
            }

        }


        /// <summary>
        /// Generates the accounting entry of a saved bill with the procedure mnrPrcBill_GenEntry,
        /// passing the bill ID, a new entry ID and PostEntry 0, while the trigger
        /// mnr_trg_mnrEntry_post on mnrEntry is disabled; the trigger is enabled again right after
        /// the call. A log row for the bill follows. All steps use one command and are not in a
        /// transaction.
        /// </summary>
        public static void SaveTotalEntry(VertexIntClassLibrary.ElbeviaBill Bill)
        {
            try
            {

          


            using (System.Data.SqlClient.SqlCommand UpdateSql = new System.Data.SqlClient.SqlCommand("", connection))
            {
                UpdateSql.CommandText = " DISABLE TRIGGER mnr_trg_mnrEntry_post on mnrEntry";

                UpdateSql.ExecuteNonQuery();

                Guid EntryGuid = System.Guid.NewGuid();

                // Switching to the procedure reuses the command; the three parameters added here
                // stay attached after it goes back to text, and the later statements do not refer
                // to them.
                UpdateSql.CommandType = System.Data.CommandType.StoredProcedure;
                UpdateSql.CommandText = "mnrPrcBill_GenEntry";

                UpdateSql.Parameters.Add(new SqlParameter("@BillID", SqlDbType.UniqueIdentifier)).Value = Bill.ID;
                UpdateSql.Parameters.Add(new SqlParameter("@EntryGuid", SqlDbType.UniqueIdentifier)).Value = EntryGuid;
                UpdateSql.Parameters.Add(new SqlParameter("@PostEntry", SqlDbType.Int)).Value = 0;

                UpdateSql.ExecuteNonQuery();
                UpdateSql.CommandText = " ENABLE TRIGGER mnr_trg_mnrEntry_post on mnrEntry";
                UpdateSql.CommandType = System.Data.CommandType.Text;
                UpdateSql.ExecuteNonQuery();


                    String ComputerName = System.Environment.MachineName.ToString();

                    String UserName = System.Environment.UserName;
                    // Unlike the other log inserts, this one leaves out the ID column and also
                    // records cost job, salesman and store; RecTypeID holds the bill type ID and
                    // AccID the bill type's default account.
                    UpdateSql.CommandText = "INSERT INTO mnrLogFile";
                    UpdateSql.CommandText += "(UserID,DID,LogTime,Computer,SysUser,Type,SubType,RecID,RecNum,RecTypeID";
                    UpdateSql.CommandText += ",FromDate,ToDate,CustID,AccID,CostID,SellManID,StoreID)";
                    UpdateSql.CommandText += " VALUES('" + Bill.UserID .ToString() + "' , '462849' , '1980-01-01 00:00:00.000' , "
                                           + "@Computer , @SysUser , '3' , '0' , '" + Bill.ID.ToString() + "', ";
                    UpdateSql.CommandText += " '" + Bill.Number.ToString() + "','" + Bill.BillTypeID.ToString() + "', '1980-01-01 00:00:00.000', '1980-01-01 00:00:00.000' , ";
                    UpdateSql.CommandText += " '" + Bill.CustID.ToString() + "' , '" + Bill.AccID.ToString()
                        + "', '" + Bill.CostJobID.ToString() + "', '" + Bill.SalesmanID.ToString() + "', '" + Bill.StoreID.ToString() + "')";
                    UpdateSql.Parameters.AddWithValue("@Computer", ComputerName);
                    UpdateSql.Parameters.AddWithValue("@SysUser", UserName);
                    UpdateSql.ExecuteNonQuery();
                }

            }
            catch (Exception ex)
            {

                _logger.LogError("SaveTotalEntry  " + ex.Message);
            }
        }

        /// <summary>
        /// Merges variant lines whose effective SKU matches: the variant SKU, or the product SKU
        /// when the variant SKU is empty. Lines are merged only when they have different variant
        /// IDs. Quantities are added, the unit price and VAT stay, and the absorbed
        /// line is removed from the list.
        /// </summary>
        public static void ReGenerateProductList(ref List<Product> ProdList)
        {
            string Sku = "";
            for (int ProdInd = 0; ProdInd < ProdList.Count(); ProdInd++)
            {
                // Only lines with a variant ID take part; plain product lines are left as they
                // are.
                if (ProdList[ProdInd].ProductVarId != Guid.Empty)
                {

                    if(ProdList[ProdInd].ProductVar == null)
                    {
                        // A variant line without its variant object ends the whole pass, so lines
                        // after it are not merged.
                        break;
                    }

                     Sku = ProdList[ProdInd].ProductVar.Sku;
                    if (Sku == "")
                    {
                        Sku = ProdList[ProdInd].Sku;
                    }

                    // A line whose effective SKU equals its own product SKU is not used as a merge
                    // target, so merging happens only around lines whose variant SKU is set and
                    // differs from the product SKU.
                    if (Sku != ProdList[ProdInd].Sku)
                    {
                        // The inner scan starts at the first line, so matches before the current
                        // one are absorbed too; the current line never merges with itself because
                        // its variant ID is equal.
                        for (int ProdIndInner = 0; ProdIndInner < ProdList.Count(); ProdIndInner++)
                        {
                            if (ProdList[ProdIndInner].ProductVarId != Guid.Empty && ProdList[ProdIndInner].ProductVar != null)
                            {
                                string SkuInner = ProdList[ProdIndInner].ProductVar.Sku;
                                if (SkuInner == "")
                                {
                                    SkuInner = ProdList[ProdIndInner].Sku;
                                }

                         

                                if (SkuInner == Sku)
                                {
                                    if (ProdList[ProdIndInner].ProductVarId != ProdList[ProdInd].ProductVarId)
                                    {
                                        // Quantities add up: 2 on the kept line and 3 on the
                                        // absorbed one give 5.
                                        ProdList[ProdInd].Qty += ProdList[ProdIndInner].Qty;
                                        for (int VarCount = 0; VarCount < 4; VarCount++)
                                        {
                                            switch (VarCount)
                                            {
                                                case 0:
                                                    // Each non-empty option text on the kept line gets
                                                    // the absorbed line's option text and ' , '
                                                    // appended; empty or missing options on the kept
                                                    // line are left alone.
                                                    if ((ProdList[ProdInd].ProductVar.Var1 != null) && (ProdList[ProdInd].ProductVar.Var1.ItemName != "" ))
                                                    {
                                                        ProdList[ProdInd].ProductVar.Var1.ItemName += ProdList[ProdIndInner].ProductVar.Var1?.ItemName + " , ";
                                                    }
                                                    break;
                                                case 1:

                                                    if ((ProdList[ProdInd].ProductVar.Var2 != null) && (ProdList[ProdInd].ProductVar.Var2.ItemName != ""))
                                                    {
                                                        ProdList[ProdInd].ProductVar.Var2.ItemName += ProdList[ProdIndInner].ProductVar.Var2?.ItemName + " , ";
                                                    }
                                                    break;
                                                case 2:

                                                    if ((ProdList[ProdInd].ProductVar.Var3 != null) && (ProdList[ProdInd].ProductVar.Var3.ItemName != "") )
                                                    {
                                                        ProdList[ProdInd].ProductVar.Var3.ItemName += ProdList[ProdIndInner].ProductVar.Var3?.ItemName + " , ";
                                                    }
                                                    break;
                                                case 3:

                                                    if ((ProdList[ProdInd].ProductVar.Var4 != null) && (ProdList[ProdInd].ProductVar.Var4.ItemName != ""))
                                                    {
                                                        ProdList[ProdInd].ProductVar.Var4.ItemName += ProdList[ProdIndInner].ProductVar.Var4?.ItemName + " , ";
                                                    }
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                        // Variant names are joined with ' , ', so 'Small' and
                                        // 'Large' become 'Small , Large'.
                                        ProdList[ProdInd].ProductVar.Name += " , " + ProdList[ProdIndInner].ProductVar.Name;
                                        ProdList.Remove(ProdList[ProdIndInner]);
                                        // Stepping the index back after Remove makes the next pass
                                        // look at the item that moved into this position.
                                        ProdIndInner--;
                                    }

                                }

                            }
                        }
                    }




                }
            }


        }

        /// <summary>
        /// Flag 0 sets the group sync date, 1 the material sync date and 2 the image sync date. The
        /// statement has no WHERE clause, so every settings row is updated. The date is sent as a
        /// date parameter, whatever the current culture.
        /// </summary>
        public static void Update_Setting_SyncDate(int Flag ,DateTime  SuncDate)
        {
            try
            {
                string LabVar = "";
                // A Flag other than 0, 1 or 2 leaves the column name empty, so the statement
                // cannot run and the error is only logged.
                switch (Flag)
                {
                    case 0:
                        LabVar = "GrpSyncDate";
                        break;
                    case 1:
                        LabVar = "MatSyncDate";
                        break;
                    case 2:
                        LabVar = "ImgSyncDate";
                        break;
                    default:
                        break;
                }


                // The column name goes into the text because SQL parameters cannot name columns;
                // only the three names above can reach it.
                using (System.Data.SqlClient.SqlCommand UpdateSql = new System.Data.SqlClient.SqlCommand(
                    "UPDATE mnrVertexSetting SET "+ LabVar + " = @SyncDate", connection))
                {
                    UpdateSql.Parameters.AddWithValue("@SyncDate", SuncDate);
                    UpdateSql.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("UPDATE mnrVertexSetting Update_Setting_SyncDate error :" + ex.Message);
            }


        }

        /// <summary>
        /// Sets the group sync date on every row of the group table, sending the date as a date
        /// parameter.
        /// </summary>
        public static void Update_VertexGroup_SyncDate(  DateTime SuncDate)
        {
            try
            {
                

                // Errors are only logged, so the caller cannot tell whether the rows were updated.
                using (System.Data.SqlClient.SqlCommand UpdateSql = new System.Data.SqlClient.SqlCommand(
                    "UPDATE mnrVertexGroup SET GrpSyncDate = @SyncDate", connection))
                {
                    UpdateSql.Parameters.AddWithValue("@SyncDate", SuncDate);
                    UpdateSql.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("UPDATE mnrVertexGroup GrpSyncDate error :" + ex.Message);
            }


        }


    }
}
