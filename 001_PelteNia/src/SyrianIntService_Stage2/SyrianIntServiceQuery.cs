/*
 * Reads unsent bills from the company database, records the tax service's answer for each sent
 * bill and loads the company's e-invoice settings. All methods share the static connection, logger
 * and companyInformation, which the sync code sets before it creates an instance. GetCompanyInfo
 * runs first because it also sets DateStartSync, the cutoff passed to the bill procedure, and
 * supplies the tax number and name that CreateTaxVerificationCode embeds. GetAllmnrBillNotSync
 * builds the requests. After each successful post, AddBillIntegration replaces the bill's
 * integration row and, on acceptance, writes a verification code back onto the bill.
 */
using ClassLibrary;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace SyrianIntService_Stage2
{
    public class SyrianIntServiceQuery
    {
        /// <summary>
        /// Open connection supplied by the sync code; every query here uses it, and none of them
        /// opens or closes it.
        /// </summary>
        public static SqlConnection connection;
        public static ILogger _logger;
        public static SyrianIntClassLibrary_Stage2.CompanyInformation companyInformation;
        /// <summary>
        /// Cutoff passed to the bill procedure. It starts as the time the class is first used and
        /// is replaced when the settings hold an EINVOICE_DATESTARTSYNC row.
        /// </summary>
        public static DateTime DateStartSync = DateTime.Now;

        /// <summary>
        /// Runs the bill procedure and folds its two result sets into one request per bill. The
        /// first set gives bill headers with up to three taxes per row, and the second gives the
        /// items. On an exception it logs and returns whatever was gathered up to that point.
        /// </summary>
        public async Task<List<SyrianIntClassLibrary_Stage2.BillRequest>> GetAllmnrBillNotSync()
        {
            List<SyrianIntClassLibrary_Stage2.BillRequest> BillList = new List<SyrianIntClassLibrary_Stage2.BillRequest>();
            BillList.Clear();
            // Out targets for the two Guid checks below; their values only matter inside each
            // check.
            var resultInvalidGuid = Guid.Empty;
            var resultEmptyGuid = Guid.Empty;
            try
            {
                SqlCommand command = new SqlCommand
                {
                    Connection = SyrianIntServiceQuery.connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "mnrPrcSyrianGetBills_Stage2",
                };
                command.Parameters.Add("@DateStartSync", System.Data.SqlDbType.DateTime).Value = DateStartSync;
                using (System.Data.SqlClient.SqlDataReader reader = await command.ExecuteReaderAsync())
                {
                    // One bill can span several rows here. Only the first row fills the header,
                    // and later rows only add their taxes to the bill already in the list.
                    while (reader.Read())
                    {
                        SyrianIntClassLibrary_Stage2.BillRequest rec = new SyrianIntClassLibrary_Stage2.BillRequest();
                        // Guid.Parse throws on a malformed BillID, which ends the whole read in
                        // the catch below.
                        rec.ID = Guid.Parse(reader["BillID"].ToString());
                        int FindIndexBill = BillList.FindIndex(a => a.ID == rec.ID);
                        if (FindIndexBill == -1)
                        {
                            rec.BBillType = (int)reader["BillType"];
                            // One total fills all three value fields, so the same request shape
                            // serves bills, returns and expenses. Rounding is to 10 places away
                            // from zero, so 1.00000000005 becomes 1.0000000001.
                            rec.BillValue = rec.ReturnedBillValue = rec.ExpenseValue = Math.Round(decimal.Parse(reader["TotalItem"].ToString()), 10, MidpointRounding.AwayFromZero);
                            rec.Number = rec.BillNumber = reader["BNumber"].ToString();
                            // Code starts as the bill's own ID and may be replaced below. The
                            // QrCode check runs second, so a parsable QrCode overrides a usable
                            // LinkID.
                            rec.Code = reader["BillID"].ToString();
                            rec.LinkID = reader["LinkID"].ToString();
                            rec.QrCode = reader["QrCode"].ToString();
                            rec.Currency = reader["ISOCode"].ToString();
                            rec.Date = DateTime.Parse(reader["BTimeIn"].ToString());
                            rec.BillType = reader["PayType"].ToString();
                            rec.ExpenseType = reader["ExpenseType"].ToString();

                            SyrianIntClassLibrary_Stage2.CustomerVM customer = new SyrianIntClassLibrary_Stage2.CustomerVM();
                            customer.CustomerName = reader["CustName"].ToString();
                            customer.CustomerTaxNumber = reader["RegistrationNum"].ToString();
                            customer.CustomerType = (int)reader["CustType"];
                            rec.Customer = customer;

                            if (!string.IsNullOrEmpty(rec.LinkID))
                            {
                                // LinkID replaces Code only when it parses as a Guid other than
                                // Guid.Empty.
                                if (Guid.TryParse(rec.LinkID, out resultEmptyGuid) && resultEmptyGuid != Guid.Empty)
                                {
                                    rec.Code = rec.LinkID;
                                }
                            }
                            if (!string.IsNullOrEmpty(rec.QrCode))
                            {

                                // Unlike the LinkID check, any parsable Guid here replaces Code,
                                // Guid.Empty included.
                                if (Guid.TryParse(rec.QrCode, out resultInvalidGuid))
                                {
                                    rec.Code = rec.QrCode;
                                }
                            }
                        }
                        // Expenses carry no taxes; a repeated row is checked against the bill already
                        // gathered.
                        if ((FindIndexBill == -1 ? rec : BillList[FindIndexBill]).BBillType != 2)
                        {
                            // Reads Tax1 to Tax3 on every row. A blank code skips that slot, and a
                            // value that does not parse as a double throws into the catch.
                            for (int i = 1; i <= 3; i++)
                            {
                                string TaxCode = reader["Tax" + i.ToString() + "Code"].ToString();
                                if (TaxCode != "")
                                {
                                    SyrianIntClassLibrary_Stage2.BillTax Tax = new SyrianIntClassLibrary_Stage2.BillTax();
                                    Tax.Tax = TaxCode;
                                    Tax.Value = double.Parse(reader["Tax" + i.ToString() + "Value"].ToString());
                                    if (FindIndexBill == -1)
                                    {
                                        rec.BillTaxes.Add(Tax);
                                    }
                                    else
                                    {
                                        BillList[FindIndexBill].BillTaxes.Add(Tax);
                                    }
                                }
                            }
                        }
                        if (FindIndexBill == -1)
                        {
                            BillList.Add(rec);
                        }

                    }
                    // The second result set holds items matched to bills by BillID; an item whose
                    // bill is not in the first set is dropped.
                    reader.NextResult();
                    while (reader.Read())
                    {
                        SyrianIntClassLibrary_Stage2.BillItem BillItem = new SyrianIntClassLibrary_Stage2.BillItem();
                        BillItem.BillID = (Guid)reader["BillID"];
                        BillItem.Item = reader["mtNewCode"].ToString();
                        // This is an unboxing cast, so the column must come back as a SQL float;
                        // any other type throws.
                        BillItem.Amount = (double)reader["BNumber"];
                        BillItem.SourceName = reader["SourceName"].ToString();
                        BillItem.SourceCode = reader["SourceCode"].ToString();

                        int FindIndexBillItem = BillList.FindIndex(a => a.ID == BillItem.BillID);
                        if (FindIndexBillItem != -1)
                        {
                            BillList[FindIndexBillItem].BillItems.Add(BillItem);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BillList;
            }
            return BillList;
        }


        /// <summary>
        /// Replaces the bill's SystemFlag 4 integration row with one that describes this response.
        /// It returns true, or false after logging when a database step throws. On acceptance it
        /// stores the random number and status 1 and writes a verification code onto the bill;
        /// otherwise it stores status 0 and the message with the rejected item and tax codes
        /// appended.
        /// </summary>
        public bool AddBillIntegration(SyrianIntClassLibrary_Stage2.BillRequest Bill, SyrianIntClassLibrary_Stage2.BillResponse BillResponse)
        {
            string data = "";
            try
            {
                string Query_string = "DELETE FROM mnrBillIntegration where billID = @DeleteBillID  and SystemFlag = 4";
                int Number = Utility.GetNumber(_logger, "mnrBillIntegration", SyrianIntServiceQuery.connection);
                using (SqlCommand command = new SqlCommand(Query_string, SyrianIntServiceQuery.connection))
                {
                    command.Parameters.AddWithValue("@DeleteBillID", Bill.ID);
                    command.ExecuteNonQuery();
                    Guid ID = Guid.NewGuid();
                    // The delete and the insert share one command, so @DeleteBillID stays attached
                    // during the insert, where the text simply does not reference it.
                    command.CommandText = "INSERT INTO mnrBillIntegration(ID,Number,BillID,Date,SystemFlag,BillApiResponse,Status,Response,BillType,StatusResponse) VALUES(@ID, @Number, @BillID, @Date,@SystemFlag,@BillApiResponse,@Status,@Response,@BillType,@StatusResponse)";
                    command.Parameters.AddWithValue("@ID", ID);
                    command.Parameters.AddWithValue("@Number", Number);
                    command.Parameters.AddWithValue("@BillID", Bill.ID);
                    command.Parameters.AddWithValue("@Date", BillResponse.SendDate);
                    command.Parameters.AddWithValue("@SystemFlag", 4);
                    string randomNumber = "";
                    int stattusFlag = 0;
                    string stattusResponse = "غير معتمدة";
                    data = BillResponse.message;

                    // Acceptance needs both a data payload and the succeed flag. A successful HTTP
                    // call whose succeed is false still takes the else branch and gets status 0.
                    if ((BillResponse.data != null) && (BillResponse.succeed))
                    {
                        if (BillResponse.data.randomNumber != null)
                        {
                            randomNumber = BillResponse.data.randomNumber;
                        }
                        stattusFlag = 1;
                        stattusResponse = "مرسلة معتمدة";

                        //Update QrCode in Bill
                        string EFaturaNumber = CreateTaxVerificationCode(Bill, BillResponse);
                        if (!string.IsNullOrEmpty(EFaturaNumber))
                        {
                            UpdateEFaturaNumber(Bill.ID, EFaturaNumber);
                        }
                    }
                    else
                    {
                        // Rejected codes are appended with no separator: message "bad" with items
                        // A1 and B2 is stored as "badA1B2".
                        if (BillResponse.WrongItems != null && BillResponse.WrongItems.Count > 0)
                        {
                            foreach (SyrianIntClassLibrary_Stage2.BillItem billItem in BillResponse.WrongItems)
                            {
                                data += billItem.Item;
                            }
                        }
                        if (BillResponse.WrongTaxes != null && BillResponse.WrongTaxes.Count > 0)
                        {
                            foreach (SyrianIntClassLibrary_Stage2.BillTax Tax in BillResponse.WrongTaxes)
                            {
                                data += Tax.Tax;
                            }
                        }
                    }
                    command.Parameters.AddWithValue("@BillApiResponse", randomNumber);
                    command.Parameters.AddWithValue("@Status", stattusFlag);
                    command.Parameters.AddWithValue("@Response", data);
                    command.Parameters.AddWithValue("@BillType", Bill.BBillType);
                    command.Parameters.AddWithValue("@StatusResponse", stattusResponse);
                    command.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("syrian mnrBillIntegration : " + Bill.ID.ToString() + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes the code into the bill's EFaturaNumber column. A failure is only logged, so
        /// AddBillIntegration still returns true.
        /// </summary>
        public void UpdateEFaturaNumber(Guid BillID, string Qrcode)
        {
            string query_str = "";
            try
            {
                query_str = "UPDATE mnrBill SET EFaturaNumber = @Qrcode  WHERE ID = @BillID";
                using (SqlCommand command = new SqlCommand(query_str, SyrianIntServiceQuery.connection))
                {
                    // A null code is stored as database NULL.
                    command.Parameters.AddWithValue("@Qrcode", (object)Qrcode ?? DBNull.Value);
                    command.Parameters.AddWithValue("@BillID", BillID);
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("syrian UpdateEFaturaNumber : " + query_str + ex.Message);
            }
        }
        /// <summary>
        /// Joins three hash-delimited groups: tax number, company name and a fixed 001; then bill
        /// number, send date, total, currency and program; then the bill's Code. SendDate and
        /// BillValue use the current culture's ToString, so a total of 1500 appears as 1500 and the
        /// date appears in that culture's short date and long time.
        /// </summary>
        public string CreateTaxVerificationCode(SyrianIntClassLibrary_Stage2.BillRequest Bill, SyrianIntClassLibrary_Stage2.BillResponse BillResponse)
        {
            // https://tax.gov.sy/QrCode?#<الرقم الضريبي>_<اسم المنشأة>_001#<رقم الفاتورة>_<تاريخها وصيغتها الزمنية>_<المبلغ الإجمالي>_<العملة>_<البرنامج المحاسبي أو الإلكتروني>#<كود الرمز الخاص بالفاتورة>#
            return "#" + companyInformation.TaxNum + "_" + companyInformation.CompanyName + "_001#" + Bill.BillNumber + "_" + BillResponse.SendDate.ToString() + "_" + Bill.BillValue.ToString() + "_" +
                Bill.Currency + "_" + Bill.ExProgram + "#" + Bill.Code + "#";
        }
        /// <summary>
        /// Maps known keys from mnrFileinfo rows onto a new CompanyInformation and ignores unknown
        /// keys; for a repeated key, the last row read wins. On an exception it returns the partly
        /// filled object.
        /// </summary>
        public SyrianIntClassLibrary_Stage2.CompanyInformation GetCompanyInfo()
        {
            SyrianIntClassLibrary_Stage2.CompanyInformation companyInformation = new SyrianIntClassLibrary_Stage2.CompanyInformation();
            try
            {
                string Query_str = "SELECT * FROM mnrFileinfo WHERE (SysType=1)OR(Type='COMPANY_NAME')"; ;
                DataTable dt = new DataTable();
                using (SqlCommand command = new SqlCommand(Query_str, SyrianIntServiceQuery.connection))
                {
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        string key;
                        string value;
                        while (reader.Read())
                        {
                            key = reader["Type"].ToString();
                            value = reader["Value"].ToString();
                            switch (key)
                            {
                                case "COMPANY_NAME":
                                    companyInformation.CompanyName = value;
                                    break;
                                case "EINVOICE_ACCOUNT":
                                    companyInformation.Account = value;
                                    break;
                                case "EINVOICE_PASSWORD":
                                    companyInformation.Password = value;
                                    break;
                                case "EINVOICE_URL":
                                    companyInformation.Url = value;
                                    break;
                                case "EINVOICE_SENDERVKN":
                                    companyInformation.TaxNum = value;
                                    break;
                                case "EINVOICE_DATESTARTSYNC":
                                    // Side effect: this moves the shared DateStartSync. An
                                    // unparsable date throws and stops reading the remaining rows.
                                    DateStartSync = DateTime.Parse(value);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return companyInformation;
            }
            return companyInformation;
        }
    }
}
