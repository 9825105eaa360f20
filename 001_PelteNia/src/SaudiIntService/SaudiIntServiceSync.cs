/*
 * Runs one sync pass that sends pending invoices from each configured SQL Server database to the
 * e-invoicing API. SaudiServiceIntSync holds a one-slot semaphore around CallPack. For each
 * database, CallPack checks the schema version, opens a connection and hands it and the logger to
 * the static SaudiIntServiceQuery, SaudiIntUBL and SaudiIntServiceApi members. It creates the
 * device certificate when needed, then for every loaded invoice rounds the totals, builds and
 * signs the UBL XML and posts it for reporting or clearance. Those statics are shared, so the lock
 * keeps passes from overwriting each other's connection and invoice list.
 */
using RalvaRex_Integration_Service;
using ClassLibrary;
using Microsoft.Extensions.Logging;
using SaudiIntClassLibrary;
using SaudiIntegService;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Zatca.EInvoice.SDK.Contracts.Models;

namespace SaudiIntService
{
    public static class SaudiIntServiceSync
    {
        static int ExportFlag = 0;
        static readonly object Saudipadlock = new object();
        static ServiceSetting.RegKey regKeyobj = new ServiceSetting.RegKey();

        static SynchTimeInfo SynchTimeInfoObj = new SynchTimeInfo();
        public static string CurrentPath = "";
        /// <summary>
        /// One slot, so a second caller waits until the running pass releases it.
        /// </summary>
        public static SemaphoreSlim _lock = new SemaphoreSlim(1);
        public static string connectionString = "";
        public static SqlConnection Saudiinstance_Connection = null;
        public static string Certificatecsiddecode = "";

        /// <summary>
        /// Returns true once CallPack finishes, even when CallPack returned false. Only an
        /// exception that escapes gives false, after regKeyobj.Write records it with 2 to
        /// SaudiHistoryFilePath.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> SaudiServiceIntSync(string SaudiHistoryFilePath, ILogger _logger, JsonSettingInfo JsonSettingInfo)
        {
            try
            {
                await _lock.WaitAsync();
                _logger.LogInformation("before  CallPack :");
                await CallPack(_logger, ExportFlag, JsonSettingInfo);
                _logger.LogInformation("after CallPack :");
                _logger.LogInformation("saudi free lock");
                _lock.Release();
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("Saudi Service Int Sync" + ex.Message);
                regKeyobj.Write(_logger, 2, SaudiHistoryFilePath, SynchTimeInfoObj);
                _lock.Release();
                return false;
            }
        }

        /// <summary>
        /// Returns false when a database fails the version check or when an exception escapes;
        /// either one also skips the remaining databases. Otherwise it returns true even if single
        /// invoices failed, since those failures are only logged. SyncFlag is not read.
        /// </summary>
        public static async Task<bool> CallPack(ILogger _logger, int SyncFlag, JsonSettingInfo JsonSettingInfo)
        {
            try
            {
                // An empty or missing list falls back to the single DbSql database.
                if (JsonSettingInfo.FormInfo.DatabaseList == null || JsonSettingInfo.FormInfo.DatabaseList.Count == 0)
                {
                    // The fallback entry is added to the caller's settings object, so later passes
                    // find a one-item list and skip this branch.
                    JsonSettingInfo.FormInfo.DatabaseList = JsonSettingInfo.FormInfo.DatabaseList ?? new System.Collections.Generic.List<Database>();
                    JsonSettingInfo.FormInfo.DatabaseList.Add(new Database() { DatabaseName = JsonSettingInfo.FormInfo.DbSql });
                }

                foreach (var item in JsonSettingInfo.FormInfo.DatabaseList)
                {
                    // Password holds encrypted text and is decrypted for each database.
                    var plainpass = Cryptography.DecryptCipherTextToPlainText(JsonSettingInfo.FormInfo.Password);
                    string Integratedsecurity = "false";
                    // Both branches build the same string except for the flag. When Integrated
                    // Security is true, SqlClient uses Windows authentication and ignores User ID
                    // and Password.
                    if (JsonSettingInfo.FormInfo.ConnectionType == true)
                    {
                        Integratedsecurity = "true";
                        connectionString = @"Data Source=" + JsonSettingInfo.FormInfo.Servername + ";Initial Catalog=" + item.DatabaseName + ";Integrated Security=" + Integratedsecurity + ";Persist Security Info=false;User ID=" + JsonSettingInfo.FormInfo.Username + ";Password= '" + plainpass + "' ;Max Pool Size = 80;Packet Size=4096; Connect Timeout=30; MultipleActiveResultSets=True;";
                    }
                    else
                    {
                        connectionString = @"Data Source=" + JsonSettingInfo.FormInfo.Servername + ";Initial Catalog=" + item.DatabaseName + ";Integrated Security=" + Integratedsecurity + ";Persist Security Info=false;User ID=" + JsonSettingInfo.FormInfo.Username + ";Password= '" + plainpass + "' ;Max Pool Size = 80;Packet Size=4096; Connect Timeout=30; MultipleActiveResultSets=True;";
                    }

                    // The schema version is checked before any connection is opened; a mismatch
                    // logs an error and stops the pass.
                    if (!new FileInfoInserter(_logger).Check_App_Version(connectionString, Config.AppVersion.ToString()))
                    {
                        _logger.LogError("الرجاء الضغط على زر (Upgrade SQL Files) من واجهة الإعدادات لتحديث ملفات قاعدة البيانات.");
                        return false;
                    }
                    using (var Saudiinstance_Connection = new SqlConnection(connectionString))
                    {
                        Saudiinstance_Connection.Open();                        

                        SaudiIntUBL._logger = _logger;
                        SaudiIntUBL.CurrentPath = CurrentPath;
                        _logger.LogInformation("CurrentPath " + CurrentPath);
                        // Paths are set once per process, on the first pass that finds
                        // Template1_filePath empty.
                        if (string.IsNullOrEmpty(SaudiIntUBL.Template1_filePath))
                        {
                            SaudiIntUBL.SetPaths();
                        }                 

                        SaudiIntServiceApi SaudiIntServiceApi = new SaudiIntServiceApi();
                        SaudiIntServiceQuery._logger = _logger;
                        SaudiIntServiceApi._logger = _logger;
                        // Must be assigned before GetCertificate_Info and every other query call,
                        // since they read this static connection.
                        SaudiIntServiceQuery.connection = Saudiinstance_Connection;
                        Certificate CertificateObj = SaudiIntServiceQuery.GetCertificate_Info();
                        SaudiIntUBL.SaudiSetting = SaudiIntServiceQuery.SaudiSettingobj;
                        ZATCAEGSDETAILSModel ZATCAEGSDETAILS = SaudiIntServiceQuery.Get_ZATCA_EGS_DETAILS();
                        // The device is onboarded only when the stored EGS details have no
                        // REQUEST_ID and the certificate settings ask for generation with 1.
                        if (string.IsNullOrEmpty(ZATCAEGSDETAILS.REQUEST_ID) && CertificateObj.GenerateCertificate == 1)
                        {
                            AccountingSupplierParty AccountingSupplierPartyobj = SaudiIntServiceQuery.GetSupplier_Info();
                            SaudiIntUBL.CreateCertificateConf(CertificateObj);
                            await SaudiIntUBL.SignInvoiceFirst(AccountingSupplierPartyobj, ZATCAEGSDETAILS);
                        }

                        // Get Bills info and add them to the list of invoice

                        _logger.LogInformation("before  GetBillsInfo");
                        // Fills the static InvoiceList that the loop below walks.
                        SaudiIntServiceQuery.GetBillsInfo();
                        _logger.LogInformation("after GetBillsInfo");
                       
                        for (int i = 0; i < SaudiIntServiceQuery.InvoiceList.Count(); i++)
                        {
                            // Totals are recomputed for invoices whose ishotel is not 1. For
                            // example, LineExtension 100.456 becomes 100.46, AllowanceTotal 10
                            // with charges 0 gives TaxExclusive 90.46, and tax 13.504 gives
                            // TaxInclusive 103.96. Math.Abs makes a negative total positive.
                            if (SaudiIntServiceQuery.InvoiceList[i].ishotel != 1)
                            {
                                SaudiIntServiceQuery.InvoiceList[i].legalMonetaryTotal.LineExtensionAmount = Math.Abs(Math.Round(SaudiIntServiceQuery.InvoiceList[i].legalMonetaryTotal.LineExtensionAmount, 2, MidpointRounding.AwayFromZero));
                                SaudiIntServiceQuery.InvoiceList[i].legalMonetaryTotal.TaxExclusiveAmount = Math.Abs(Math.Round(-SaudiIntServiceQuery.InvoiceList[i].legalMonetaryTotal.AllowanceTotalAmount + SaudiIntServiceQuery.InvoiceList[i].legalMonetaryTotal.ChargeTotalAmount + Math.Round(SaudiIntServiceQuery.InvoiceList[i].legalMonetaryTotal.LineExtensionAmount, 2, MidpointRounding.AwayFromZero), 2, MidpointRounding.AwayFromZero));
                                SaudiIntServiceQuery.InvoiceList[i].legalMonetaryTotal.TaxExclusiveAmount = Math.Abs(Math.Round(SaudiIntServiceQuery.InvoiceList[i].legalMonetaryTotal.TaxExclusiveAmount, 2, MidpointRounding.AwayFromZero));
                                SaudiIntServiceQuery.InvoiceList[i].legalMonetaryTotal.TaxInclusiveAmount = Math.Abs(Math.Round(SaudiIntServiceQuery.InvoiceList[i].legalMonetaryTotal.TaxExclusiveAmount, 2, MidpointRounding.AwayFromZero) + Math.Round(SaudiIntServiceQuery.InvoiceList[i].taxTotal.TaxAmount, 2, MidpointRounding.AwayFromZero));
                                SaudiIntServiceQuery.InvoiceList[i].legalMonetaryTotal.TaxInclusiveAmount = Math.Abs(Math.Round(SaudiIntServiceQuery.InvoiceList[i].legalMonetaryTotal.TaxInclusiveAmount, 2, MidpointRounding.AwayFromZero));
                            }
                            // PayableAmount is set for every invoice, hotel ones included, from
                            // TaxInclusiveAmount rounded to two places.
                            SaudiIntServiceQuery.InvoiceList[i].legalMonetaryTotal.PayableAmount = Math.Abs(Math.Round(SaudiIntServiceQuery.InvoiceList[i].legalMonetaryTotal.TaxInclusiveAmount, 2, MidpointRounding.AwayFromZero));
                            // Get Zatca configuration
                            ZATCAEGSDETAILS = SaudiIntServiceQuery.Get_ZATCA_EGS_DETAILS();

                            string res = SaudiIntUBL.GenerateInvoiceXML(ref ZATCAEGSDETAILS, SaudiIntServiceQuery.InvoiceList[i]);
                            if (!string.IsNullOrEmpty(res))
                            {
                                _logger.LogInformation(res);
                                string ClearanceStatus = "0";
                                // Only these two type code names are sent for clearance ("1"); all
                                // others are reported ("0").
                                if (SaudiIntServiceQuery.InvoiceList[i].invoiceTypeCode.Name == "0100000" || SaudiIntServiceQuery.InvoiceList[i].invoiceTypeCode.Name == "0100100")
                                {
                                    ClearanceStatus = "1";
                                }
                                var result1 = SaudiIntUBL.SignInvoice(SaudiIntServiceQuery.InvoiceList[i], ClearanceStatus, ref ZATCAEGSDETAILS);
                                // SaudiIntUBL.QRCode is read right after SignInvoice, which is
                                // where this invoice's code comes from.
                                string qrcode = SaudiIntUBL.QRCode;
                                if (result1.IsValid)
                                {
                                    InvoiceBody param = new InvoiceBody();
                                    // PIH_Content is read after SignInvoice, which received
                                    // ZATCAEGSDETAILS by ref.
                                    param.invoiceHash = ZATCAEGSDETAILS.PIH_Content;
                                    param.uuid = SaudiIntServiceQuery.InvoiceList[i].UUID;
                                    param.invoice = result1.SignedEInvoice.InnerXml;
                                    // The API expects the signed XML as a base64 string.
                                    param.invoice = SaudiIntUBL.Base64Encode(param.invoice);
                                    // The result is not checked, because ReportingorClearance logs
                                    // and records its own failures.
                                    await SaudiIntServiceApi.ReportingorClearance(qrcode, SaudiIntServiceQuery.InvoiceList[i].SupplierParty.partyIdentification.ID, param, ClearanceStatus, JsonSettingInfo, Saudiinstance_Connection, ZATCAEGSDETAILS);
                                }
                                else
                                {
                                    _logger.LogError("saudi  callbac SaudiIntUBL.SignInvoice() result1 is not valid :" + SaudiIntServiceQuery.InvoiceList[i].UUID);
                                }
                            }
                            else
                            {
                                _logger.LogError("saudi GenerateInvoiceXML faild : result is empty");
                            }
                        }
                        Saudiinstance_Connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception here ends the whole pass, including the databases not yet
                // processed.
                _logger.LogError("saudi CallPack :" + ex.Message);
                Saudiinstance_Connection.Close();


                return false;
            }
            return true;

        }
    }
}
