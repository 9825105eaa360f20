/*
 * Moves sales data between the local accounting database and the Salla store API, all through one
 * shared static connection. GenmnrBills takes Salla orders or invoices and skips those already in
 * mnrBill. It classifies each remaining one as a sale or a return, resolves its currency, payment
 * account, customer account and material-matching modes into static fields, then calls
 * AddTotalBill. AddTotalBill writes the header, extras row, items, optional accounting entry and
 * log row in one transaction. SendProductsQty_Price runs mnrPrcIntSalla and pushes quantities in
 * batches of 50 and prices one product at a time. The connection, _logger, ImportRec and
 * SettingData must be assigned first.
 */
using CommonDll;
using SallaIntegration;
using ClassLibrary.GlobalModels;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using SallaIntegration.Models;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace SallaIntService
{
    public class SallaIntServiceQuery
    {
        /// <summary>
        /// Static methods log through this field in their catch blocks, so it must be set before
        /// they run. CreatMnrCust, UpdateCustAcc and CompareCust take their own _logger parameter,
        /// which hides this field inside those methods.
        /// </summary>
        public static ILogger? _logger;
        /// <summary>
        /// Every query and transaction in this class runs on this one connection, so it must be
        /// opened and assigned before any method is called.
        /// </summary>
        public static MSQLConnection? connection;
        /// <summary>
        /// Written into the Computer column of each mnrLogFile row; userName below fills SysUser
        /// after SqlText doubles its quotes.
        /// </summary>
        public static string ComputerName = Environment.MachineName.ToString();
        public static string userName = Environment.UserName;
        /// <summary>
        /// GenmnrBills sets this from SettingData.MnaraMatRef to Code, Name, Model or Barcode.
        /// AddTotalBill passes it to GetmnrMaterial together with the Salla-side value. A setting
        /// outside 0 to 3 leaves whatever value an earlier order or call left here.
        /// </summary>
        public static string mnrMatRefrence = "";
        /// <summary>
        /// GenmnrBills sets this from SettingData.VrtxMatRef to Name, sku, mpn or gtin, and
        /// AddTotalBill switches on it to choose which item field to read. While it is still empty,
        /// no case matches and every item is looked up with an empty reference.
        /// </summary>
        public static string SallaMatRefrence = "";

        public static DateTime SuccessExportLastRunTime;

        /// <summary>
        /// Supplies the user, customer parent account, default store, cost job and salesman IDs
        /// that the insert methods write into bill, item, extras and log rows.
        /// </summary>
        public static ClassLibrary.ImportData ImportRec = new ClassLibrary.ImportData();

        public static ClassLibrary.JsonSettingInfo JsonSettingInfoobj;

        public static SallaOAuth2? SallaOAuth2Obj = null;
        public static int userCount = 0;
        /// <summary>
        /// GenmnrBills reads MnaraMatRef and VrtxMatRef from it, and SendProductsQty_Price reads
        /// MatPrice, so it must be loaded before either method runs.
        /// </summary>
        public static ClassLibrary.SettingData SettingData = null;
        /// <summary>
        /// GenmnrBills overwrites this for each order before calling AddTotalBill. AddBill,
        /// AddBillExtraMSQL, AddBillDiscMSQL and AddLogFile all read it, so they use the currency
        /// of the order prepared most recently.
        /// </summary>
        public static ClassLibrary.GlobalModels.MnrCurrency MnrCurrency = null;

        /// <summary>
        /// Reads the stored access and refresh tokens. A failed command returns null. No row, or an
        /// exception, returns a new object whose tokens are still null, so callers see three
        /// distinct outcomes.
        /// </summary>
        public static OAuth2TokenData GetOAuth2Response()
        {
            OAuth2TokenData OAuth2TokenObj = new OAuth2TokenData();
            try
            {
                // TOP 1 limits the read to a single row, so the loop below copies the tokens of at
                // most one row.
                string query = "SELECT TOP 1 * FROM mnrVertexSetting ";
                using (MSQLCommand cmd = new MSQLCommand(connection, query))
                {
                    if (!cmd.Execute()) 
                        return null;

                    using (MSQLRecSet rs = cmd.GetResult())
                    {
                        if (!rs.HasRows()) 
                            return OAuth2TokenObj;

                        while (rs.Read())
                        {
                            OAuth2TokenObj.OAuth2Responseobj.access_token = rs.FldAsStr("TokenAPI");
                            OAuth2TokenObj.OAuth2Responseobj.refresh_token = rs.FldAsStr("RefreshToken");
                        }
                        rs.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("SELECT TOP 1 * FROM mnrVertexSetting error : " + ex.Message);
            }
            return OAuth2TokenObj;
        }    

        /// <summary>
        /// The UPDATE has no WHERE clause, so the tokens are written to every row of
        /// mnrVertexSetting, the table GetOAuth2Response reads one row from. The result is false
        /// only when an exception is thrown; a statement that changes no rows still returns true.
        /// </summary>
        public static bool UpdateSallaOAuth2Response(OAuth2TokenData OAuth2TokenDataObj)
        {
            string query = "";
            try
            {
                // The command is created with empty SQL text and receives its statement through
                // SetSQL; every writer in this class follows the same pattern.
                using (MSQLCommand cmd = new MSQLCommand(connection, query))
                {
                    query = "UPDATE  mnrVertexSetting";
                    // SqlText doubles any single quote inside a token so the value stays within
                    // its string literal.
                    query += " SET TokenAPI = '" + SqlText(OAuth2TokenDataObj.OAuth2Responseobj.access_token) + "',RefreshToken= '" + SqlText(OAuth2TokenDataObj.OAuth2Responseobj.refresh_token) + "'";
                    cmd.SetSQL(query);
                    cmd.ExecuteNonQuery();
                    _logger.LogInformation("UPDATE  mnrVertexSetting SET TokenAPI, RefreshToken");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("update mnrVertexSetting error: " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Inserts the customer and a matching log row in one transaction, so either both rows
        /// exist or neither does. A failure is logged and rolled back but not reported back. The
        /// caller has already set Custrec.CustID and cannot tell whether the insert took place.
        /// </summary>
        public void CreatMnrCust(ILogger _logger, ClassLibrary.ImportData ImportRec, CustomersData Custrec)
        {
            // Assigned a placeholder so the catch block has an object to call Rollback on when
            // GetNumberMSQL or BeginTransaction throws before a real transaction exists.
            MSQLTransaction transaction = new MSQLTransaction();
            try
            {
                // Builds a timestamp text with day, hour, minute and second padded to two digits
                // but the month left unpadded. Month 3, day 5 at 9:07:03 gives the year followed
                // by -3-05 09:07:03. The same text fills CreatedAt, UpdatedAt and the log row's
                // LogTime.
                string sqlstatis = DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString("D2") + " ";
                sqlstatis = sqlstatis + DateTime.Now.Hour.ToString("D2") + ":" + DateTime.Now.Minute.ToString("D2") + ":" + DateTime.Now.Second.ToString("D2");

                string tablename = "mnrCust";
                // The next customer number is read before the transaction begins, so it is not
                // part of the rollback.
                int number = ClassLibrary.Utility.GetNumberMSQL(_logger, tablename, connection);
                transaction = connection.BeginTransaction();
                string sql = "";
                using (MSQLCommand cmd = new(connection, sql, transaction))
                {
                    sql = "INSERT INTO [dbo].[mnrCust]";
                    sql += " ([ID],[Number],[Name],[LatinName],[Suffix],[Mobile],[Email]";
                    sql += "  ,[City],[Street], [Country],Barcode,CreatedAt,UpdatedAt) ";
                    // Name and LatinName both take first_name and Suffix takes last_name. Mobile
                    // joins mobile_code and mobile with no separator, and Country joins code and
                    // name with a hyphen. Barcode holds the Salla customer id.
                    sql = sql + " VALUES('" + Custrec.CustID.ToString() + "' , " + number.ToString() + ",'" + SqlText(Custrec.first_name) + "','" + SqlText(Custrec.first_name) + "','" + SqlText(Custrec.last_name) + "'";
                    sql = sql + " ,'" + SqlText(Custrec.mobile_code + Custrec.mobile) + "', '" + SqlText(Custrec.email) + "','" + SqlText(Custrec.city) + "','" + SqlText(Custrec.location) + "'";
                    sql = sql + " ,'" + SqlText(Custrec.country_code + "-" + Custrec.country) + "', '" + Custrec.id +"' ,'" + sqlstatis + "', '" + sqlstatis + "')";
                    cmd.SetSQL(sql);
                    cmd.ExecuteNonQuery();
                }
                // The note is a header between hash marks followed by label:value pairs separated
                // by a bar, carrying the first and last name.
                string newNote = string.Format("#{0}#{1}:{2}|{3}:{4}",
                            "(زبون مستورد من منصة سلة)",
                            "الاسم  :",
                            Custrec.first_name,
                            "اللاحقة :",
                            Custrec.last_name);
                 using (MSQLCommand cmd = new(connection, sql, transaction))
                {
                    sql = "INSERT INTO mnrLogFile";
                    sql += "(ID,UserID,DID,LogTime,Computer,SysUser,Type,SubType,RecID,RecNum,RecTypeID";
                    sql += ",FromDate,ToDate,CustID,AccID,Notes)";
                    // RecID and CustID both hold the new customer ID and RecNum holds the Salla
                    // customer id; FromDate and ToDate get a fixed 1980-01-01 value.
                    sql = sql + " VALUES('" + Guid.NewGuid().ToString() + "' , '" + ImportRec.UserID.ToString() + "' , '16418' , '" + sqlstatis + "' , '" + ComputerName + "' , '" + SqlText(userName) + "' , '3' , '0' , '" + Custrec.CustID.ToString() + "', ";
                    sql = sql + " '" + Custrec.id.ToString() + "','" + Guid.Empty.ToString() + "', '1980-01-01 00:00:00.000', '1980-01-01 00:00:00.000' , ";
                    sql = sql + " '" + Custrec.CustID.ToString() + "' , '" + Guid.Empty.ToString() + "' , '" + SqlText(newNote) + "')"; 
                    cmd.SetSQL(sql);
                    cmd.ExecuteNonQuery();
                }
                transaction.Commit();
            }
            catch (Exception ex)
            {
                _logger.LogError("CreatMnrCust  error: " + ex.Message);
                transaction.Rollback();
            }
        }

        /// <summary>
        /// Looks up the first account whose CustID equals the customer's and copies its ID and Name
        /// into customer.AccID and customer.AccName. Returns true only when a row is read. With no
        /// row, a failed command or an exception it returns false and leaves both fields as they
        /// were.
        /// </summary>
        public static bool IsCustAccExistsMSQL(ILogger _logger, ref CustomersData customer) //check if cust account found in mnrAcc
        {
            bool success = false;
            try
            {
                string query = "SELECT TOP 1 Name,ID FROM mnrAcc WHERE CustID = '" + customer.CustID + "'";
                using (MSQLCommand cmd = new(connection, query))
                {
                    if (!cmd.Execute())
                    {
                        return success;
                    }
                    using (MSQLRecSet rsAccounts = cmd.GetResult())
                    {
                        if (!rsAccounts.HasRows())
                        {
                            return success;
                        }
                        while (rsAccounts.Read())
                        {
                            success = true;
                            customer.AccID = rsAccounts.FldAsGUID("ID");
                            customer.AccName = rsAccounts.FldAsStr("Name");
                        }
                        rsAccounts.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("IsCustAccExistsMSQL error:  " + ex.Message);
            }
            return success;
        }

        /// <summary>
        /// Moves every account row that belongs to the customer under ImportRec.CustAcc and writes
        /// a log row describing the change, both in one transaction. The log row uses
        /// Custrec.AccID, so the caller must fill it first, for example through
        /// IsCustAccExistsMSQL. Failures are logged and rolled back without telling the caller.
        /// </summary>
        public void UpdateCustAcc(ILogger _logger, ClassLibrary.ImportData ImportRec, string AccCode, CustomersData Custrec)
        {

            // Same unpadded-month timestamp format as in CreatMnrCust; it stamps UpdatedAt and the
            // log row's LogTime.
            string sqlstatis = DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString("D2") + " ";
            sqlstatis = sqlstatis + DateTime.Now.Hour.ToString("D2") + ":" + DateTime.Now.Minute.ToString("D2") + ":" + DateTime.Now.Second.ToString("D2");

            MSQLTransaction transaction = new MSQLTransaction();
            string sql = "";
            try
            {
                transaction = connection.BeginTransaction();
                using (MSQLCommand cmd = new(connection, sql, transaction))
                {
                    sql = "UPDATE mnrAcc ";
                    sql = sql + " SET ParentID = '" + ImportRec.CustAcc.ToString() + "', UpdatedAt ='" + sqlstatis + "' WHERE CustID= '" + Custrec.CustID.ToString() + "'";
                    cmd.SetSQL(sql);
                    cmd.ExecuteNonQuery();
                }

               // The parent code is read on the same transaction, after the update, and only feeds
               // the note text.
               string ParentCode = ClassLibrary.Utility.GetCodeName(_logger, "mnrAcc", ImportRec.CustAcc, transaction, connection);

                // The note gives AccCode as the account code, first_name as both the account name
                // and the Latin name, and the parent account's code.
                string newNote = string.Format("#{0}#{1}:{2}|{3}:{4}|{5}:{6}|{7}:{8}",
                            "(حساب تم انشاؤه لزبون مستورد من منصة سلة)",
                            " رمز الحساب  :", AccCode,
                            " اسم الحساب :", Custrec.first_name,
                            "الاسم اللاتيني   :", Custrec.first_name,
                            " الحساب الرئيسي :", ParentCode

                            );
                 using (MSQLCommand cmd = new(connection, sql, transaction))
                {
                    sql = "INSERT INTO mnrLogFile";
                    sql += "(ID,UserID,DID,LogTime,Computer,SysUser,Type,SubType,RecID,RecNum,RecTypeID";
                    sql += ",FromDate,ToDate,CustID,AccID,Notes)";
                    // RecID and AccID both hold the customer's account ID, RecNum is fixed at 0
                    // and CustID holds the customer ID.
                    sql = sql + " VALUES('" + Guid.NewGuid().ToString() + "' , '" + ImportRec.UserID.ToString() + "' , '16387' , '" + sqlstatis + "' , '" + ComputerName + "' , '" + SqlText(userName) + "' , '4' , '0' , '" + Custrec.AccID.ToString() + "', ";
                    sql = sql + " '0','"+ Guid.Empty.ToString() + "', '1980-01-01 00:00:00.000', '1980-01-01 00:00:00.000' , ";
                    sql = sql + " '" + Custrec.CustID.ToString() + "' , '" + Custrec.AccID.ToString() + "' , '" + SqlText(newNote) + "')"; 
                    cmd.SetSQL(sql);
                    cmd.ExecuteNonQuery();
                }
                transaction.Commit();
            }
            catch (Exception ex)
            {
                _logger.LogError("salla UpdateCustAcc error: " + ex.Message);
                transaction.Rollback();
            }
        }

        /// <summary>
        /// Makes sure every customer in the list exists locally, matching by first and last name
        /// and creating the missing ones under a new ID. CustID is written back onto each list
        /// item, so the caller sees the matched or new IDs. The result is always true; a failed
        /// creation is only logged by CreatMnrCust.
        /// </summary>
        public bool CompareCust(ILogger _logger, ClassLibrary.ImportData ImportRec, List<CustomersData> dataList)
        {
            for (int i = 0; i < dataList.Count; i++)
            {
                CustomersData cust = dataList[i];

                // An empty Guid from the lookup means no match; any other value is kept as the
                // customer's ID and no insert happens.
                cust.CustID = ClassLibrary.Utility.IsCustFoundMSQL(_logger, cust.first_name, cust.last_name, connection);
                if (cust.CustID == Guid.Empty)
                {
                    cust.CustID = Guid.NewGuid();
                    CreatMnrCust(_logger, ImportRec, cust);
                }
            }
            return true;
        }

        /// <summary>
        /// Reports whether an order was already imported. With FlagInvoice 1 it matches mnrBill.ID
        /// against the Salla uuid, which GenmnrBills reuses as the bill ID. Otherwise it matches
        /// Str6 against reference_id, which AddBill stores in Str6. A failed command or an
        /// exception returns false, so the order is then treated as new.
        /// </summary>
        public static bool IsBillFoundMSQL(ILogger _logger, int FlagInvoice, string UUID, string reference_id) //check if Bill alredy imported
        {
            bool isFound = false;
            try
            {
                string query = "";
                if (FlagInvoice == 1)
                {
                    query = "SELECT TOP 1 ID FROM mnrBill WHERE ID = '" + SqlText(UUID) + "'";
                }
                else
                {
                    query = "SELECT TOP 1 ID FROM mnrBill WHERE   str6 = '" + SqlText(reference_id) + "'";
                }
                using (MSQLCommand cmd = new(connection, query))
                {
                    if (!cmd.Execute())
                    {
                        return isFound;
                    }
                    using (MSQLRecSet rs = cmd.GetResult())
                    {
                        if (!rs.HasRows())
                        {
                            return isFound;
                        }
                        while (rs.Read())
                        {
                            isFound = true;
                        }
                        rs.Close();
                    }
                }
                return isFound;
            }
            catch (Exception ex)
            {
                _logger.LogError("IsBillFoundMSQL error:  " + ex.Message);
                return isFound;
            }
        }

        /// <summary>
        /// Loads the mapping from payment-method slugs to account IDs, ordered by Number. A failure
        /// or an empty table gives an empty list, which makes every bill fall back to its bill
        /// type's default account.
        /// </summary>
        public static List<MnrApiPayMethod> GetApiPayMethod()
        {

            List<MnrApiPayMethod> PayMethodList = new List<MnrApiPayMethod>();
            try
            {
                string query = "SELECT * FROM MnrApiPayMethod  ORDER BY Number";
                using (MSQLCommand cmd = new(connection, query))
                {
                    if (!cmd.Execute())
                    {
                        return PayMethodList;
                    }
                    using (MSQLRecSet rs = cmd.GetResult())
                    {
                        if (!rs.HasRows())
                        {
                            return PayMethodList;
                        }
                        while (rs.Read())
                        {
                            MnrApiPayMethod PayMethodrec = new MnrApiPayMethod();
                            PayMethodrec.ID = rs.FldAsGUID("ID");
                            PayMethodrec.Number = rs.FldAsInt("Number");
                            PayMethodrec.AccID = rs.FldAsGUID("AccID");
                            PayMethodrec.Slug = rs.FldAsStr("Slug");
                            PayMethodList.Add(PayMethodrec);
                        }
                        rs.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("select * from MnrApiPayMethod " + ex.Message);
            }
            return PayMethodList;
        }

        /// <summary>
        /// Imports Salla orders (FlagInvoice 0) or invoices (FlagInvoice 1) as bills, one
        /// transaction per bill through AddTotalBill. isImport turns true once an order is missing
        /// from mnrBill, even if the order is then skipped or AddTotalBill returns false. An
        /// exception in an order resets it to false and a later new order sets it again. The result
        /// therefore reflects the last order that changed it, and a null list returns false.
        /// </summary>
        public static bool GenmnrBills(int FlagInvoice,List<OrdersData> OrdersDataList, ClassLibrary.BillType BillTypeobj, ClassLibrary.BillType BillReturnTypeObj) //generate bills From portal salla
        {
            bool isImport = false;

            try
            {
                if (OrdersDataList != null)
                {

                    // Loaded once per call and reused for every order in the list.
                    List<MnrApiPayMethod> PayMethodApi = GetApiPayMethod();

                    for (int j = 0; j < OrdersDataList.Count; j++)  //Bills section
                    {
                        OrdersData Billrec = null;
                        try
                        {
                            Billrec = OrdersDataList[j];
                            // reference_id is an int?, whose ToString gives an empty string when
                            // it has no value, so the lookup still runs for orders without one.
                            bool isfound = SallaIntServiceQuery.IsBillFoundMSQL(_logger, FlagInvoice, Billrec.uuid.ToString(), Billrec.reference_id.ToString()); 

                            ClassLibrary.BillType BillTyperec = null; 
                            if (!isfound)
                            {

                                isImport = true;

                                // && binds tighter than ||, so this reads as an invoice whose Type
                                // is the English or Arabic tax-invoice text, or an order whose
                                // status slug contains neither cancel nor restor. For orders,
                                // slugs such as canceled or restored select the return branch, and
                                // any other slug, such as completed, is a sale.
                                if ((FlagInvoice == 1 && (Billrec.Type == "Tax Invoice" || Billrec.Type == "فاتورة ضريبية")) || FlagInvoice == 0 && !Billrec.Status.slug.Contains("cancel") && !Billrec.Status.slug.Contains("restor"))
                                {
                                    if (BillTypeobj != null)
                                    {
                                        BillTyperec = BillTypeobj;
                                    }
                                    else
                                    {
                                        _logger.LogError("فاتورة مبيع مستوردة ولكن تشيك استيراد المبيعات غير مشيك");
                                        // With no sales bill type passed in, the order is logged
                                        // and skipped while isImport stays true.
                                        continue;
                                    }

                                }
                                else if ((FlagInvoice == 1 && (Billrec.Type == "Credit Note" || Billrec.Type == "فاتورة مرتجع مبيعات")) || (FlagInvoice == 0 && ( Billrec.Status.slug.Contains("cancel") || Billrec.Status.slug.Contains("restor"))))
                                {
                                    if (BillReturnTypeObj != null)
                                    {
                                        BillTyperec = BillReturnTypeObj;
                                    }
                                    else
                                    {
                                        _logger.LogError("فاتورة مرتجع مبيع مستوردة ولكن تشيك استيراد مرتجع المبيعات غير مشيك");
                                        continue;
                                    }
                                }
                                else
                                {
                                    // Anything else, such as an invoice with another Type, is
                                    // logged and skipped.
                                    _logger.LogError("ليست فاتورةمبيعات و مرتجع");
                                    continue;
                                }

                                // The currency is resolved per order into the static MnrCurrency,
                                // which the writers called by AddTotalBill read.
                                MnrCurrency = ClassLibrary.Utility.GetCurrency(_logger, Billrec.currency, connection);

                                // The slug comparison is an exact, case-sensitive string match.
                                // Because the list is ordered by Number, the lowest-numbered
                                // matching method wins. With no match, the bill type's DefAccID is
                                // used.
                                MnrApiPayMethod mnrpaymethod = PayMethodApi.FirstOrDefault(a => a.Slug == Billrec.payment_method);

                                if (mnrpaymethod != null)
                                    Billrec.AccAccountID = mnrpaymethod.AccID;
                                else
                                    Billrec.AccAccountID = BillTyperec.DefAccID;

                                Billrec.StoreID = ImportRec.DefaultStore;
                                // A Salla uuid becomes the bill ID, which IsBillFoundMSQL checks
                                // when FlagInvoice is 1. An order without a uuid gets a fresh ID
                                // on every run.
                                if (Billrec.uuid == Guid.Empty)
                                    Billrec.BillID = Guid.NewGuid();
                                else
                                    Billrec.BillID = Billrec.uuid;

                                // The bill number is fetched per bill type, filtered on BillTypeID
                                // in mnrBill, before the bill's transaction starts.
                                Billrec.Number =  ClassLibrary.Utility.GetDoubleNumberFilter(_logger,"mnrBill", "BillTypeID", BillTyperec.ID.ToString(), connection);

                                //Notes                                  
                                if (Billrec.shipping != null)
                                    Billrec.Notes = string.Format("{0} {1}-{2}-{3} {4}-{5} {6}-{7} {8}  {9} {10}", "منصة سلة", "رقم الطلب :", Billrec.reference_id, "الرقم المرجعي :", Billrec.id, "شركة الشحن :", Billrec.shipping.company, "رقم البوليصة :", Billrec.shipping.shipment_reference, "رقم الفاتورة  :", Billrec.invoice_number);
                                else
                                    Billrec.Notes = string.Format("{0} {1}-{2}-{3} {4} {5} {6}", "منصة سلة", "رقم الطلب :", Billrec.reference_id, "الرقم المرجعي :", Billrec.id, "رقم الفاتورة  :", Billrec.invoice_number);

                                // Customers are only looked up here, never created. An order whose
                                // names match no customer is billed with an empty account ID and a
                                // descriptive account name.
                                Billrec.customer.CustID = ClassLibrary.Utility.IsCustFoundMSQL(_logger, Billrec.customer.first_name, Billrec.customer.last_name, connection);

                                Billrec.IsPosted = 0;
                                Billrec.PayType = 0;

                                CustomersData Custrec = Billrec.customer;
                                if (Billrec.customer.CustID != Guid.Empty)
                                {
                                    IsCustAccExistsMSQL(_logger, ref Custrec); 
                                }
                                else
                                {
                                    Custrec.AccID = System.Guid.Empty;
                                    // Example: Salla id 7, names F and L, code +966, mobile 500
                                    // and email E give "7 # F # L # +966 # 500 # E" as the account
                                    // name stored on the bill.
                                    Custrec.AccName = string.Format("{0} # {1} # {2} # {3} # {4} # {5}", Billrec.customer.id, Billrec.customer.first_name, Billrec.customer.last_name, Billrec.customer.mobile_code, Billrec.customer.mobile, Billrec.customer.email);
                                }
                                // Custrec and Billrec.customer are the same object, so the account
                                // fields set above are already visible on the order.
                                Billrec.customer = Custrec;

                                // Both switches run for every order and store their results in
                                // static fields. A setting outside 0 to 3 leaves the previous
                                // value in place, including one set during an earlier call.
                                switch (SettingData.MnaraMatRef)
                                {
                                    case 0:
                                        {
                                            mnrMatRefrence = "Code";
                                            break;
                                        }
                                    case 1:
                                        {
                                            mnrMatRefrence = "Name";
                                            break;
                                        }
                                    case 2:
                                        {
                                            mnrMatRefrence = "Model";
                                            break;
                                        }
                                    case 3:
                                        {
                                            mnrMatRefrence = "Barcode";
                                            break;
                                        }
                                }


                                switch (SettingData.VrtxMatRef)
                                {

                                    case 0:
                                        {
                                            SallaMatRefrence = "Name";
                                            break;
                                        }
                                    case 1:
                                        {
                                            SallaMatRefrence = "sku";
                                            break;
                                        }
                                    case 2:
                                        {
                                            SallaMatRefrence = "mpn";
                                            break;
                                        }
                                    case 3:
                                        {
                                            SallaMatRefrence = "gtin";
                                            break;
                                        }
                                }
                                //proceed Bills Total
                                AddTotalBill(Billrec, BillTyperec);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure in one order marks the run false and the loop moves on to
                            // the next order.
                            isImport = false;

                            _logger.LogError("orederlist  Billrec.uuid, Billrec.reference_id " + Billrec.uuid.ToString(), Billrec.reference_id.ToString() + ex.Message);
                            continue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception outside the per-order handler ends the import and returns false.
                isImport = false;

                _logger.LogError("orederlist  GenmnrBills FlagInvoice " + FlagInvoice.ToString() + ex.Message);
            }
            return isImport;
        }

        //insert mnrbill
        public static bool AddTotalBill(OrdersData Billrec, ClassLibrary.BillType BillTyperec)
        {
            // Writes one bill as a unit: header, shipping extras, items, optional accounting entry
            // and log row all share this transaction. Any step that returns false or throws rolls
            // the whole bill back and returns false. The commit happens only after the log row is
            // written.
            MSQLTransaction transaction = new MSQLTransaction();
            try
            {
                transaction = connection.BeginTransaction();

                //Extra section
                Billrec.TotalExtra = Billrec.amounts.shipping_cost.amount + Billrec.amounts.cash_on_delivery.amount;
                // TotalExtra is set just before this call because AddBill writes it into the
                // header; shipping 25 and cash on delivery 10 give 35. A null shipping_cost or
                // cash_on_delivery throws, and the bill is rolled back.
                if (!AddBill(Billrec, BillTyperec, transaction))
                {
                    transaction.Rollback();
                    return false;
                }

                // Notes is replaced only after AddBill has stored the order notes, so the header
                // keeps them and the extras row gets the shipping text.
                if (Billrec.TotalExtra > 0)
                {
                    Billrec.Notes = "كلفة الشحن والتوصيل";

                    if (!AddBillExtraMSQL(Billrec, BillTyperec, transaction))
                    {
                        transaction.Rollback();
                        return false;
                    }
                }

                // BillItems
                string getMatRefrence = "";
                // When SallaMatRefrence matches no case, getMatRefrence stays empty for every
                // item.
                for (var i = 0; i < Billrec.items.Count; i++)
                {
                    switch (SallaMatRefrence)
                    {
                        case "Name":
                            {
                                getMatRefrence = Billrec.items[i].name;
                                break;
                            }
                        case "sku":
                            {
                                getMatRefrence = Billrec.items[i].SKU;
                                break;
                            }
                        case "mpn":
                            {
                                getMatRefrence = Billrec.items[i].product.mpn;
                                break;
                            }
                        case "gtin":
                            {
                                getMatRefrence = Billrec.items[i].product.gtin;
                                break;
                            }
                    }
                    // The material is matched inside the transaction. An item that matches none,
                    // shown by an empty ID, rolls back the whole bill instead of importing it
                    // without that line.
                    ClassLibrary.GlobalModels.MnrMaterial? mnrMat = ClassLibrary.Utility.GetmnrMaterial(_logger, getMatRefrence, mnrMatRefrence, ImportRec, transaction, connection);
                    if (mnrMat.ID == Guid.Empty)
                    {
                        transaction.Rollback();
                        return false;
                    }

                    // Each item gets the header's bill ID and store and a new row ID.
                    Billrec.items[i].MnrBillID = Billrec.BillID;
                    Billrec.items[i].StoreID = Billrec.StoreID;
                    Billrec.items[i].BillItemID = Guid.NewGuid();

                    // DefUnit selects the unit the store quantity is counted in. Unit 1 is the
                    // base unit. Other units are converted to unit 1 by multiplying by their rate
                    // and from unit 1 to the remaining units by dividing. Example: DefUnit 2 with
                    // Unit2Rate 12, Unit3Rate 6 and quantity 3 gives Qty1 = 36 and Qty3 = 6. A rate
                    // of 0 gives 0 instead of a division by zero.
                    switch (mnrMat.DefUnit)
                    {
                        case 1:
                            {
                                mnrMat.Qty1 = Billrec.items[i].quantity;
                                mnrMat.Qty2 = mnrMat.Unit2Rate == 0 ? 0 : Billrec.items[i].quantity / mnrMat.Unit2Rate;
                                mnrMat.Qty3 = mnrMat.Unit3Rate == 0 ? 0 : Billrec.items[i].quantity / mnrMat.Unit3Rate;
                                mnrMat.Qty4 = mnrMat.Unit4Rate == 0 ? 0 : Billrec.items[i].quantity / mnrMat.Unit4Rate;
                                mnrMat.Qty5 = mnrMat.Unit5Rate == 0 ? 0 : Billrec.items[i].quantity / mnrMat.Unit5Rate;
                                break;
                            }
                        case 2:
                            {
                                mnrMat.Qty2 = Billrec.items[i].quantity;
                                mnrMat.Qty1 = Billrec.items[i].quantity * mnrMat.Unit2Rate;
                                mnrMat.Qty3 = mnrMat.Unit3Rate == 0 ? 0 : mnrMat.Qty1 / mnrMat.Unit3Rate;
                                mnrMat.Qty4 = mnrMat.Unit4Rate == 0 ? 0 : mnrMat.Qty1 / mnrMat.Unit4Rate;
                                mnrMat.Qty5 = mnrMat.Unit5Rate == 0 ? 0 : mnrMat.Qty1 / mnrMat.Unit5Rate;
                                break;
                            }
                        case 3:
                            {
                                mnrMat.Qty3 = Billrec.items[i].quantity;
                                mnrMat.Qty1 = Billrec.items[i].quantity * mnrMat.Unit3Rate;
                                mnrMat.Qty2 = mnrMat.Unit2Rate == 0 ? 0 : mnrMat.Qty1 / mnrMat.Unit2Rate;
                                mnrMat.Qty4 = mnrMat.Unit4Rate == 0 ? 0 : mnrMat.Qty1 / mnrMat.Unit4Rate;
                                mnrMat.Qty5 = mnrMat.Unit5Rate == 0 ? 0 : mnrMat.Qty1 / mnrMat.Unit5Rate;
                                break;
                            }
                        case 4:
                            {
                                mnrMat.Qty4 = Billrec.items[i].quantity;
                                mnrMat.Qty1 = Billrec.items[i].quantity * mnrMat.Unit4Rate;
                                mnrMat.Qty3 = mnrMat.Unit3Rate == 0 ? 0 : mnrMat.Qty1 / mnrMat.Unit3Rate;
                                mnrMat.Qty2 = mnrMat.Unit2Rate == 0 ? 0 : mnrMat.Qty1 / mnrMat.Unit2Rate;
                                mnrMat.Qty5 = mnrMat.Unit5Rate == 0 ? 0 : mnrMat.Qty1 / mnrMat.Unit5Rate;
                                break;
                            }
                        case 5:
                            {
                                mnrMat.Qty5 = Billrec.items[i].quantity;
                                mnrMat.Qty1 = Billrec.items[i].quantity * mnrMat.Unit5Rate;
                                mnrMat.Qty3 = mnrMat.Unit3Rate == 0 ? 0 : mnrMat.Qty1 / mnrMat.Unit3Rate;
                                mnrMat.Qty4 = mnrMat.Unit4Rate == 0 ? 0 : mnrMat.Qty1 / mnrMat.Unit4Rate;
                                mnrMat.Qty2 = mnrMat.Unit2Rate == 0 ? 0 : mnrMat.Qty1 / mnrMat.Unit2Rate;
                                break;
                            }

                        // Any other DefUnit ignores the ordered quantity and records one base unit
                        // with every other quantity at zero.
                        default:
                            {
                                mnrMat.Qty5 =0; mnrMat.Qty1 = 1; mnrMat.Qty3 = 0; mnrMat.Qty4 = 0; mnrMat.Qty2 = 0;
                                break;
                            }
                    }
                    //TaxPortion
                    double taxportion = 0; 

                    // Items with a positive tax percent get their tax recomputed to include a
                    // share of the extras: unit price over bill subtotal, times TotalExtra. The ??
                    // applies after the multiplication, so a null TotalExtra makes the share 0.
                    // Example: unit price 50, subtotal 200 and TotalExtra 40 give a share of 10;
                    // quantity 2 at 15 percent gives (100 + 10) × 0.15 = 16.5. Items without tax
                    // keep the amount sent by Salla.
                    if (Billrec.items[i].amounts.tax != null && Billrec.items[i].amounts.tax.percent >0 )
                    {
                       taxportion += (Billrec.items[i].amounts.price_without_tax.amount / Billrec.amounts.sub_total.amount) * Billrec?.TotalExtra??0;
                       Billrec.items[i].amounts.tax.amount.amount = (( Billrec.items[i].quantity.Value * Billrec.items[i].amounts.price_without_tax.amount )+taxportion) * ((Billrec.items[i].amounts.tax.percent/100) );
                    }
     
                    // The material now carries the converted quantities that AddBillItem writes.
                    Billrec.items[i].MnrMaterial = mnrMat;

                    // The loop index is passed as the line number, so the first item is numbered
                    // 0.
                    if (!AddBillItem(Billrec.items[i], i, transaction))
                    {
                        transaction.Rollback();
                        return false;
                    }

                }

                // Entry
                if (BillTyperec.IsAutoEntry.Value)
                {
                    // An entry is generated only for bill types with IsAutoEntry set; a null
                    // IsAutoEntry throws, and the bill is rolled back.
                    if (!SaveTotalEntry(Billrec, BillTyperec, transaction))
                    {
                        transaction.Rollback();
                        return false;
                    }
                }

                // The log row is the last write, so it only exists for bills whose other rows were
                // all written.
                if (!AddLogFile(Billrec, BillTyperec, transaction))
                {      
                    transaction.Rollback();
                    return false;
                }

                transaction.Commit();
                return true;

            }
            catch (Exception ex)
            {
                _logger.LogError("insert into  Bills " + ex.Message);
                transaction.Rollback();
                return false;
            }
        }

        /// <summary>
        /// Writes the bill header. TotalDisc and ItemsExtra are written as 0 and ItemsDisc takes
        /// the first Salla discount. TotalPaid repeats the order total, ParentType takes the bill
        /// type's number, and Str6 keeps reference_id for the duplicate check. Any exception
        /// returns false so AddTotalBill can roll back.
        /// </summary>
        public static bool AddBill(OrdersData Bill, ClassLibrary.BillType BillTyperec, MSQLTransaction transaction)
        {
            string sql= "";
            try
            {                
                decimal mntDisc;
                mntDisc = 0;
                // Only the first discount entry is used. A missing or empty list gives 0, and a
                // null discount value throws on the cast, making the method return false.
                if (Bill.amounts.discounts != null  && Bill.amounts.discounts.Count>0)
                {
                    mntDisc = (decimal)Bill.amounts.discounts[0].discount;
                }
                using (MSQLCommand cmd = new(connection, sql, transaction))
                {
                    //sqlstatis
                    string sqlstatis = DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString("D2") + " ";
                    sqlstatis = sqlstatis + DateTime.Now.Hour.ToString("D2") + ":" + DateTime.Now.Minute.ToString("D2") + ":" + DateTime.Now.Second.ToString("D2");

                    sql = "INSERT INTO [dbo].[mnrBill]";
                    sql +=" ([ID],[Number],[Date],[AccCustID],[AccCustName],[PayType],[AccAccountID] ,[CurrencyID]";
                    sql +="  ,[CurrencyVal],[Notes],[Total] ,[TotalItem],[TotalExtra],[TotalDisc],[ItemsExtra],[ItemsDisc]";
                    sql +=" ,[StoreID],[CostJobID],[BillTypeID],[ParentType]";
                    sql +=" ,[SalesmanID],[UserID],[VAT],[TimeIn],[IsPosted],[TotalPaid],EBillType,Str6,CustID)";
                    // The bill date is converted from Salla's date text by DateToStr; the customer
                    // account ID and name were filled by GenmnrBills.
                    sql = sql + " VALUES('" + Bill.BillID.ToString() +"'," + Bill.Number.ToString() + ",'" + ClassLibrary.Utility.DateToStr( Bill.date.date,true) + "','" + Bill.customer.AccID.ToString() + "','" + SqlText(Bill.customer.AccName) + "'";
                    sql = sql + " ," + Bill.PayType.ToString() + ", '" + Bill.AccAccountID.ToString() + "','" + MnrCurrency.ID.ToString() + "'," + MnrCurrency.CurrencyVal.ToString() + ",'" + SqlText(Bill.Notes) + "'," + Bill.amounts.total.amount.ToString() + ",";
                    sql = sql + " " + Bill.amounts.sub_total.amount.ToString() + "," + Bill.TotalExtra + " , "+ 0 + " , "+ 0+ " , ";
                    sql = sql + " "+ mntDisc +",'" + Bill.StoreID.ToString() + "','" + ImportRec.CostjobID.ToString() + "', ";
                    sql = sql + " '" + BillTyperec.ID.ToString() + "' , '" + BillTyperec.Number.ToString() + "' , '" + ImportRec.SellmanID.ToString() + "', '" + ImportRec.UserID.ToString() + "' , ";
                    // VAT takes the order-level tax amount from Salla, not a sum of the item taxes
                    // recomputed in AddTotalBill.
                    sql = sql + " " + Bill.amounts.tax.amount.amount + ", '" + sqlstatis + "'," + Bill.IsPosted + "," + Bill.amounts.total.amount + ",0, '"+ Bill.reference_id + "' , '"+ Bill.customer.CustID + "')";
                    cmd.SetSQL(sql);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("insert into  mnrBill " + ex.Message + "where id  " + Bill.BillID.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the log row for an imported bill. Its note summarises the date, customer account
        /// name, store name, a fixed payment-method text, currency, item count, extras, subtotal
        /// and total, with the discount field always the text 0. RecID holds the bill ID, RecNum
        /// its number, RecTypeID the bill type and AccID the payment account.
        /// </summary>
        public static bool AddLogFile(OrdersData Billrec, ClassLibrary.BillType BillTyperec, MSQLTransaction transaction)
        {
            try
            {
                string sql = "";
                string PayMethod= "نقدي";

                //sqlstatis
                string sqlstatis = DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString("D2") + " ";
                sqlstatis = sqlstatis + DateTime.Now.Hour.ToString("D2") + ":" + DateTime.Now.Minute.ToString("D2") + ":" + DateTime.Now.Second.ToString("D2");

                //Notes
                string NameStore = ClassLibrary.Utility.GetCodeName(_logger, "mnrStore", (Guid)Billrec.StoreID, transaction, connection);
                
                string Newnote = string.Format("#{0}#{1}{2}-{3}:{4}-{5}:{6}-{7}:{8}-{9}:{10}-{11}{12}-{13}:{14}-{15}:{16}-{17}:{18}-{19}:{20}",
                                        "(فاتورة مستوردة من منصة سلة)",
                                        "التاريخ :", sqlstatis,
                                        "اسم حساب العميل :", Billrec.customer.AccName,
                                        "اسم المستودع :", NameStore,
                                        "طريقة الدفع :", PayMethod,
                                        "العملة :", MnrCurrency.Name,
                                        "عدد الأقلام  :", Billrec.items.Count,
                                        "الحسميات  :","0" ,
                                        "الإضافات  :", Billrec.TotalExtra,
                                        "المجموع الجزئي للفاتورة  :", Billrec.amounts.sub_total.amount,
                                        "إجمالي الفاتورة   :", Billrec.amounts.total.amount
                                        );


                using (MSQLCommand cmd = new(connection, sql, transaction))
                {
                    sql = "INSERT INTO mnrLogFile";
                    sql += "(UserID,DID,LogTime,Computer,SysUser,Type,SubType,RecID,RecNum,RecTypeID";
                    sql += ",FromDate,ToDate,CustID,AccID,CostID,SellManID,StoreID,Notes)";
                    sql = sql + " VALUES('" + ImportRec.UserID.ToString() + "' , '462849' , '" + sqlstatis + "' , '" + ComputerName + "' , '" + SqlText(userName) + "' , '3' , '0' , '"+ Billrec.BillID + "', ";
                    sql = sql + " '" + Billrec.Number.ToString() + "','" + BillTyperec.ID.ToString() + "', '1980-01-01 00:00:00.000', '1980-01-01 00:00:00.000' , ";
                    sql = sql + " '" + Billrec.customer.CustID.ToString() + "' , '" + Billrec.AccAccountID.ToString()+ "', '" + ImportRec.CostjobID.ToString() + "', '" + ImportRec.SellmanID.ToString() + "', '" + Billrec.StoreID.ToString() + "', '" + SqlText(Newnote) + "')";
                    cmd.SetSQL(sql);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("insert into  mnrlogfile " + ex.Message + "where recid  " + Billrec.BillID.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Number is the item's position in the order list. VATRatio is stored as a fraction, so 15
        /// percent becomes 0.15. An item without a tax object stores 0 for both.
        /// </summary>
        public static bool AddBillItem(OrdersItems BillItem, int Number, MSQLTransaction transaction)
        {
            string sql = "";

            try
            {
                using (MSQLCommand cmd = new(connection, sql, transaction))
                {
                    sql = "INSERT INTO [mnrBillItem]";
                    sql += " ([ID],[mnrBillID],[Number],[MatID],[StoreID],[CostJobID],";
                    sql += " [Qty1],[Qty2],[Qty3],[Qty4],[Qty5],";
                    sql += " [Unit],[Price],[Disc],";
                    sql += " [Notes],[SalesmanID],[VAT],[VATRatio])";
                    sql += " VALUES('" + BillItem.BillItemID + "','" + BillItem.MnrBillID + "'," + Number.ToString() + ",'" + BillItem.MnrMaterial.ID.ToString() + "','" + BillItem.StoreID + "','" + ImportRec.CostjobID.ToString() + "',";
                    sql = sql + " " + BillItem.MnrMaterial.Qty1.ToString() + "," + BillItem.MnrMaterial.Qty2.ToString() + "," + BillItem.MnrMaterial.Qty3.ToString() + "," + BillItem.MnrMaterial.Qty4.ToString() + "," + BillItem.MnrMaterial.Qty5.ToString() + ",";
                    // Unit holds the material's DefUnit, Price the unit price without tax, Disc
                    // the item's total discount, and VAT the tax amount that AddTotalBill may have
                    // recomputed.
                    sql = sql + " " + BillItem.MnrMaterial.DefUnit.ToString() + ", " + BillItem.amounts.price_without_tax.amount + " , " + BillItem.amounts.total_discount.amount + " , ";
                    sql = sql + " '" + SqlText(BillItem.notes) + "' , '" + ImportRec.SellmanID.ToString() + "' , " + (BillItem.amounts.tax?.amount.amount ?? 0) + " , " + (BillItem.amounts.tax?.percent ?? 0) / 100 + ")";
                    cmd.SetSQL(sql);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("insert into  mnrBillitem " + ex.Message + "where id  " + BillItem.BillItemID.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes a discount row for the bill against the bill type's discount account, taking the
        /// first Salla discount, with Extra 0 and line number 1. An empty or null discounts list
        /// throws, which is logged and returns false.
        /// </summary>
        public static bool AddBillDiscMSQL(OrdersData Bill, ClassLibrary.BillType BillTyperec, MSQLTransaction transaction)
        {
            string sql = "";
            Guid DiscID = Guid.NewGuid();
            try
            {
                using (MSQLCommand cmd = new(connection, sql, transaction))
                {
                    sql = "INSERT INTO [mnrBillDisc]";
                    sql += " ([ID],[mnrBillID],[Number],[AccID],[Disc],[Extra]";
                    sql += "  ,[CurrencyID],[CurrencyVal],[Notes],[Vendor]";
                    sql += "  ,[CostJobID],[SalesmanID])";
                    sql = sql + " VALUES('" + DiscID + "','" + Bill.BillID + "'," + 1 + ",'" + BillTyperec.DefDiscAccID + "'," + Bill.amounts.discounts[0].discount + ",";
                    sql = sql + " " + 0 + ",'" + MnrCurrency.ID.ToString() + "'," + MnrCurrency.CurrencyVal.ToString() + ",'','',";
                    sql = sql + " '" + ImportRec.CostjobID.ToString() + "', '" + ImportRec.SellmanID.ToString() + "') ";
                    cmd.SetSQL(sql);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("AddBillDiscMSQL SQL ERROR " + ex.Message + "where mnrBillDisc id  " + DiscID.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the shipping and delivery extras as an mnrBillDisc row with Disc 0 and Extra set
        /// to TotalExtra, posted to the bill type's extras account. Its note is the Notes text
        /// AddTotalBill sets just before the call, and its currency comes from MnrCurrency.
        /// </summary>
        public static bool AddBillExtraMSQL(OrdersData Bill, ClassLibrary.BillType BillTyperec, MSQLTransaction transaction)
        {
            string sql = "";
            Guid DiscID = Guid.NewGuid();
            try
            {
                using (MSQLCommand cmd = new(connection, sql, transaction))
                {
                    sql = "INSERT INTO [mnrBillDisc]";
                    sql += " ([ID],[mnrBillID],[Number],[AccID],[Disc],[Extra]";
                    sql += "  ,[CurrencyID],[CurrencyVal],[Notes],[Vendor]";
                    sql += "  ,[CostJobID],[SalesmanID])";
                    sql = sql + " VALUES('" + DiscID.ToString() + "','" + Bill.BillID.ToString() + "'," + 1 + ",'" + BillTyperec.DefExtraAccID.ToString() + "'," + 0 + ",";
                    sql = sql + " " + Bill.TotalExtra + ",'" + MnrCurrency.ID.ToString() + "'," + MnrCurrency.CurrencyVal.ToString() + ",'"+ SqlText(Bill.Notes) + "','',";
                    sql = sql + " '" + ImportRec.CostjobID.ToString() + "', '" + ImportRec.SellmanID.ToString() + "') ";
                    cmd.SetSQL(sql);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("AddBillDiscMSQL SQL ERROR " + ex.Message + "where mnrBillDisc id  " + DiscID.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Generates the bill's accounting entry through mnrPrcBill_GenEntry with a new entry ID
        /// and PostEntry 0. The mnr_trg_mnrEntry_post trigger is disabled while the procedure runs,
        /// so it does not fire for the rows written then. All three statements run on the caller's
        /// transaction. If the procedure throws, the re-enable step is skipped and false is
        /// returned, and AddTotalBill then rolls back that transaction.
        /// </summary>
        public static bool SaveTotalEntry(OrdersData Bill, ClassLibrary.BillType BillTyperec, MSQLTransaction transaction)
        {
            try
            {
                Guid _EntryGuid = Guid.NewGuid();
                string sql = " DISABLE TRIGGER mnr_trg_mnrEntry_post on mnrEntry";
                using (MSQLCommand cmd = new(connection, sql, transaction))
                {
                    cmd.ExecuteNonQuery();
                }

                    using (MSQLCommand cmd = new(connection, sql, transaction))
                    {
                        sql = "EXEC [mnrPrcBill_GenEntry]  @BillID    = '" + Bill.BillID.ToString() + "',";
                        sql += "@EntryGuid = '" + _EntryGuid.ToString() + "',";
                        sql += "@PostEntry = " + 0.ToString();
                        cmd.SetSQL(sql);
                        cmd.ExecuteNonQuery();
                    }

                    sql = " ENABLE TRIGGER mnr_trg_mnrEntry_post on mnrEntry";
                    using (MSQLCommand cmd = new(connection, sql, transaction))
                    {
                        cmd.ExecuteNonQuery();
                    }
                
            }
            catch (Exception ex)
            {
                _logger.LogError("mnrPrcBill_GenEntry " + ex.Message + "where id  " + Bill.BillID.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads bill statuses with their slugs, ordered by Number. On any failure it returns what
        /// was read so far, which is empty unless reading stopped partway.
        /// </summary>
        public static List<MnrBillStatus> GetBillStatusList()
        {

            List<MnrBillStatus> List = new List<MnrBillStatus>();
            try
            {
                string query = "SELECT * FROM mnrBillStatus  ORDER BY Number";
                using (MSQLCommand cmd = new(connection, query))
                {
                    if (!cmd.Execute())
                    {
                        return List;
                    }
                    using (MSQLRecSet rs = cmd.GetResult())
                    {
                        if (!rs.HasRows())
                        {
                            return List;
                        }
                        while (rs.Read())
                        {
                            MnrBillStatus Obj = new MnrBillStatus();
                            Obj.ID = rs.FldAsGUID("ID");
                            Obj.Number = rs.FldAsInt("Number");
                            Obj.Slug = rs.FldAsStr("Slug");
                            List.Add(Obj);
                        }
                        rs.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("select * from mnrBillStatus " + ex.Message);
                return List;
            }
            return List;
        }

        // push to portal
        public static async Task<bool> SendProductsQty_Price() //push mnrmat qty to salla API 
        {

            // Sends stock and prices changed since the last successful export. mnrPrcIntSalla
            // returns two result sets: MatCode and MatQty for the quantity batches, then material
            // codes with price columns. The result is false when the procedure fails or returns no
            // quantity rows, in which case no prices are sent. Otherwise it follows the last
            // quantity row or a failure in the price pass.
            bool ok = false;
            SKUS SKUSobj = new SKUS();
            try
            {

                string query = "";
                using (MSQLCommand cmd = new(connection, query))
                {

                    // Example: a last run on day 5 of month 3 gives the year followed by -03-05;
                    // both month and day are padded here, unlike the timestamps elsewhere in this
                    // class.
                    string day = SuccessExportLastRunTime.Day.ToString("D2");
                    string month = SuccessExportLastRunTime.Month.ToString("D2");
                    string year = SuccessExportLastRunTime.Year.ToString();
                    string str_SuccessExportLastRunTime = year + "-" + month + "-" + day;
                    _logger.LogInformation("SendProductsQty_Price : str_SuccessExportLastRunTime "+ str_SuccessExportLastRunTime);
                    query = "EXEC [mnrPrcIntSalla]  @UpdateDate    = '" + str_SuccessExportLastRunTime + "'";
                    
                    cmd.SetSQL(query);
                    if (!cmd.Execute())
                    {
                        return false;
                    }
                    using (MSQLRecSet rs = cmd.GetResult())
                    {
                        if (!rs.HasRows())
                        {
                            return false;
                        }
                        while (rs.Read())
                        {
                            try
                            {
                                ok = true;
                                SKU obj = new SKU();

                                obj.sku = rs.FldAsStr("MatCode");
                                obj.quantity = rs.FldAsDouble("MatQty");

                                SKUSobj.skus.Add(obj); 

                                // Quantities go out in batches of 50. For 120 rows, batches are
                                // sent after the 50th and 100th rows and the last 20 after the
                                // loop. The list is cleared and reused after each send.
                                if (SKUSobj.skus.Count == 50)
                                {
                                    await SallaIntServiceApi.SallaServiceApi.UpdateProductsQty(SKUSobj);
                                    SKUSobj.skus.Clear();
                                }  

                            }
                            catch (Exception ex)
                            {
                                // A bad row is logged and sets ok to false until a later row sets
                                // it back, and the loop continues.
                                _logger.LogError("salla export error " + query + ex.Message);

                                ok = false;
                            }
                        }
                        if (SKUSobj.skus.Count >0 )
                        {
                            await SallaIntServiceApi.SallaServiceApi.UpdateProductsQty(SKUSobj);
                            SKUSobj.skus.Clear();
                        }

                        // Moves to the second result set, which holds the price rows.
                        rs.NextRecordset();
                        try
                        {
                            if (rs.HasRows())
                            {
                                while (rs.Read())
                                {
                                    try
                                    { 
                                    string mtid = rs.FldAsStr("mtCode"); 
                                    int mtDefUnit = rs.FldAsInt("mtDefUnit");
                                    double pricemt=0;
                                    string fieldName = "";


                                     // MatPrice 1-8 read a column named by price type plus the
                                     // default unit. For example, setting 2 with unit 3 reads
                                     // "mtWhole3". Setting 0, and any value without a case such as
                                     // 13, names no column and sends no price.
                                     switch (SettingData.MatPrice)
                                     {

                                         case 0:
                                             {

                                                 pricemt = 0;
                                                 break;
                                             }
                                         case 1:
                                             {
                                                 fieldName = string.Format("{0}", "mtEndUser" + mtDefUnit);
                                                 pricemt = rs.FldAsDouble(fieldName);
                                                 break;
                                             }
                                         case 2:
                                             {
                                                 fieldName = string.Format("{0}", "mtWhole" + mtDefUnit);
                                                 pricemt = rs.FldAsDouble(fieldName);
                                                 break;
                                             }
                                         case 3:
                                             {
                                                 fieldName = string.Format("{0}", "mtRetail" + mtDefUnit);
                                                 pricemt = rs.FldAsDouble(fieldName);
                                                 break;
                                             }
                                         case 4:
                                             {
                                                 fieldName = string.Format("{0}", "mtExport" + mtDefUnit);
                                                 pricemt = rs.FldAsDouble(fieldName);
                                                 break;
                                             }
                                         case 5:
                                             {
                                                 fieldName = string.Format("{0}", "mtImport" + mtDefUnit);
                                                 pricemt = rs.FldAsDouble(fieldName);
                                                 break;
                                             }
                                         case 6:
                                             {
                                                 fieldName = string.Format("{0}", "mtDealer" + mtDefUnit);
                                                 pricemt = rs.FldAsDouble(fieldName);
                                                 break;
                                             }
                                         case 7:
                                             {
                                                 fieldName = string.Format("{0}", "mtGeneral" + mtDefUnit);
                                                 pricemt = rs.FldAsDouble(fieldName);
                                                 break;
                                             }
                                         case 8:
                                             {
                                                 fieldName = string.Format("{0}", "mtVendor" + mtDefUnit);
                                                 pricemt = rs.FldAsDouble(fieldName);
                                                 break;
                                             }
                                         // Settings 9 to 12 and 14 read a fixed column whatever
                                         // the unit, and 12 and 14 read the same column.
                                         case 9:
                                             {
                                                 fieldName = string.Format("{0}", "mtSellPrice");
                                                 pricemt = rs.FldAsDouble(fieldName);
                                                 break;
                                             }
                                         case 10:
                                             {
                                                 fieldName = string.Format("{0}", "mtLastSellPrice");
                                                 pricemt = rs.FldAsDouble(fieldName);
                                                 break;
                                             }
                                         case 11:
                                             {
                                                 fieldName = string.Format("{0}", "mtLastPurchasePrice");
                                                 pricemt = rs.FldAsDouble(fieldName);
                                                 break;
                                             }
                                         case 12:
                                             {
                                                 fieldName = string.Format("{0}", "mtAvgCostPrice");
                                                 pricemt = rs.FldAsDouble(fieldName);
                                                 break;
                                             }
                                         case 14:
                                             {
                                                 fieldName = string.Format("{0}", "mtAvgCostPrice");
                                                 pricemt = rs.FldAsDouble(fieldName);
                                                 break;
                                             }

                                     }

                                    // The body is built by hand, so a price of 12.5 gives {
                                    // "price": 12.5 }.
                                    var jsonObj= string.Format("{{ \"price\": {0} }}", pricemt);
                                    if (fieldName != "")
                                        await SallaIntServiceApi.SallaServiceApi.UpdateProductsPrice( mtid, jsonObj);
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure for one product is logged and the next row is
                                        // still processed; ok is left unchanged.
                                        _logger.LogError("salla UpdateProductsPrice sql error price SKU:" + ex.Message);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                            // Errors outside the per-row handler in the price pass mark the run
                            // false.
                            ok = false;
                            _logger.LogError("SendProductsQty_Price error" + ex.Message);
                            rs.Close();
                        }
                        rs.Close();
                    }
                }  
            }
            catch (Exception ex)
            {
                _logger.LogError("mnrPrcIntSalla proc export " + ex.Message);
                return false;
            }
            return ok;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit between quotes in SQL text: a'b becomes a''b.
        /// Null stays null and concatenates as an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return value?.Replace("'", "''");
        }
    }


}
