/*
 * Runs one scheduled export pass that sends pharmacy bill items to the drug-tracking service.
 * DTTSServiceIntSync holds a one-slot semaphore and decides from a JSON checkpoint file and a time
 * window whether a pass is due. CallPack then opens one SQL connection and hands it, with the
 * logger, to the query, SQL and API helpers through their static fields. It fills the
 * available-drug data when the count is zero, reads pending bill rows, groups consecutive rows by
 * bill, and posts each group through SendRequest. SendRequest picks the endpoint by bill type,
 * fills the SOAP envelope and calls DTTSIntServiceApi.CallWebService.
 */
using ClassLibrary;
using DTTSIntClassLibrary;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ServiceSetting;
using static ServiceSetting.EfaturaEnums;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using System.Diagnostics.Eventing.Reader;

namespace DTTSIntService
{
    public class DTTSIntServiceSync
    {
        /// <summary>
        /// Records a status with the checkpoint path: 0 after a pass has run, and 2 from the
        /// exception handler.
        /// </summary>
        private static RegKey regKeyobj = new RegKey();
        /// <summary>
        /// Reassigned from the checkpoint file at the start of every call, so nothing carries
        /// between passes except through that file.
        /// </summary>
        private static SynchTimeInfo SynchTimeInfoObj = new SynchTimeInfo();
        /// <summary>
        /// EmailTo and userCount are copied into DTTSIntServiceQuery at the start of each CallPack,
        /// so a change takes effect on the next pass.
        /// </summary>
        public static string EmailTo = "";
        public static int userCount = 0;
        /// <summary>
        /// The single slot makes overlapping callers wait their turn. Both the normal path and the
        /// catch release it.
        /// </summary>
        public static SemaphoreSlim _lock = new SemaphoreSlim(1);
        /// <summary>
        /// Replaced by a new connection on each CallPack and shared with the helper classes through
        /// their static connection fields.
        /// </summary>
        public static SqlConnection DTTSinstance_Connection = null;


        /// <summary>
        /// Returns CallPack's result when a pass runs, and false when no pass is due or an
        /// exception is caught here.
        /// </summary>
        public static async Task<bool> DTTSServiceIntSync(string DttsHistoryFilePath, ILogger _logger, ClassLibrary.JsonSettingInfo JsonSettingInfo)
        {
            bool OK = false;
            try
            {
                await _lock.WaitAsync();

                _logger.LogInformation("start DTTSServiceIntSync");

                //1-read checkpoint file

                if (File.Exists(DttsHistoryFilePath))
                {
                    // The checkpoint JSON holds SuccessExportLastRunTime. A missing file or empty
                    // content starts from a fresh SynchTimeInfo with no last run time.
                    string historyContents = RegKey.ReadFile(_logger, DttsHistoryFilePath);
                    if (!string.IsNullOrEmpty(historyContents))
                    {
                        SynchTimeInfoObj = JsonConvert.DeserializeObject<SynchTimeInfo>(historyContents);
                    }
                    else
                    {
                        SynchTimeInfoObj = new SynchTimeInfo();
                    }

                }
                else
                    SynchTimeInfoObj = new SynchTimeInfo();

                // The next due time is the last success time plus the interval in the configured
                // unit. For example, last run 10:00 with unit MINUTE and interval 15 gives 10:15:
                // a call at 10:20 inside the window runs, while a call at 10:10 does not. With no
                // checkpoint, the fixed early default makes the first call inside the window run.
                // An unmatched ExportTime value leaves NewDate at the last run time.
                DateTime NewDate = (SynchTimeInfoObj.SuccessExportLastRunTime) ?? new DateTime(1980, 01, 01);

                switch (JsonSettingInfo.FormInfo.ExportTime)
                {
                    case (int)SettingsSyncTimeEnum.MINUTE: NewDate = NewDate.AddMinutes(JsonSettingInfo.FormInfo.ExportSyncInterval); break;
                    case (int)SettingsSyncTimeEnum.HOUR: NewDate = NewDate.AddHours(JsonSettingInfo.FormInfo.ExportSyncInterval); break;
                    case (int)SettingsSyncTimeEnum.DAY: NewDate = NewDate.AddDays(JsonSettingInfo.FormInfo.ExportSyncInterval); break;
                    case (int)SettingsSyncTimeEnum.MONTH: NewDate = NewDate.AddMonths(JsonSettingInfo.FormInfo.ExportSyncInterval); break;
                }

                DateTime dateToCheck = DateTime.Now;
                bool InTimeWindow = Utility.CompareDateTime(dateToCheck, JsonSettingInfo.FormInfo.ExportStartTime, JsonSettingInfo.FormInfo.ExportEndTime);
                //2- If the remote datetime current time > checkpoint value 
                if (dateToCheck > NewDate && InTimeWindow)
                {
                    _logger.LogInformation("before  CallPack :");
                    // CallPack catches its own exceptions and returns false instead of throwing.
                    // The checkpoint therefore advances whether or not the pass succeeded, and the
                    // next attempt waits a full interval.
                    OK = await CallPack(_logger, JsonSettingInfo);
                    _logger.LogInformation("after CallPack :");
                    SynchTimeInfoObj = new SynchTimeInfo();
                    SynchTimeInfoObj.SuccessExportLastRunTime = DateTime.Now;

                    // The new checkpoint goes both to the file directly and through
                    // regKeyobj.Write.
                    File.WriteAllText(DttsHistoryFilePath, JsonConvert.SerializeObject(SynchTimeInfoObj));

                    regKeyobj.Write(_logger, 0, DttsHistoryFilePath, SynchTimeInfoObj);
                }
                _logger.LogInformation("finish DTTSServiceIntSync");


                _lock.Release();

                return OK;
            }
            catch (Exception ex)
            {
                //#SyncStatus.Failed
                regKeyobj.Write(_logger, 2, DttsHistoryFilePath, SynchTimeInfoObj);
                // If the exception came before the file was written, the checkpoint on disk is
                // unchanged, so the pass is due again on the next call.
                _logger.LogError(ex.Message);
                _lock.Release();
                return OK;
            }
        }

        /// <summary>
        /// Returns true once every bill group has been processed, or false after closing the
        /// connection when any step throws.
        /// </summary>
        public async static Task<bool> CallPack(ILogger _logger, ClassLibrary.JsonSettingInfo JsonSettingInfo)
        {
            bool ok = true;
            string ConnectString = "";
            try
            {
                //// s-1 read conect string from jsonsetting file
                string password = Cryptography.DecryptCipherTextToPlainText(JsonSettingInfo.FormInfo.Password);
                var Integrated_Security = "false";

                // The two branches build the same string except for the Integrated Security value.
                // User ID and the decrypted password are included in both.
                if (JsonSettingInfo.FormInfo.ConnectionType == true)
                {
                    Integrated_Security = "true";
                    ConnectString = "Data Source=" + JsonSettingInfo.FormInfo.Servername +
                                       ";Initial Catalog=" + JsonSettingInfo.FormInfo.DbSql +
                                       ";Integrated Security=" + Integrated_Security +
                                       ";Persist Security Info=false" +
                                       ";User ID=" + JsonSettingInfo.FormInfo.Username +
                                       ";Password= '" + password + "' " +
                                       ";Max Pool Size = 80" +
                                       ";Packet Size=4096; Connect Timeout=30;" +
                                       "  MultipleActiveResultSets=True;";
                }
                else
                {
                    ConnectString = "Data Source=" + JsonSettingInfo.FormInfo.Servername +
                                        ";Initial Catalog=" + JsonSettingInfo.FormInfo.DbSql +
                                        ";Integrated Security=" + Integrated_Security +
                                        ";Persist Security Info=false" +
                                        ";User ID=" + JsonSettingInfo.FormInfo.Username +
                                        ";Password= '" + password + "' " +
                                        ";Max Pool Size = 80" +
                                        ";Packet Size=4096; Connect Timeout=30;" +
                                      "  MultipleActiveResultSets=True;";
                }
                //// e-1

                //// s- 2 open main connection

                DTTSinstance_Connection = new SqlConnection(ConnectString);
                // The connection must be open and assigned to these static fields before
                // GetDTTSSetting and any query below, because those helpers read the fields.
                DTTSinstance_Connection.Open();
                DTTSIntServiceQuery.connection = DTTSinstance_Connection;
                DTTSIntServiceQuery._logger = _logger;

                DTTSIntClassLibrary.DTTSIntServiceSql.connection = DTTSinstance_Connection;
                DTTSIntClassLibrary.DTTSIntServiceSql._logger = _logger;

                DTTSIntServiceApi._logger = _logger;
                //// e-2

                //// s- 3 read setting

                var DTTSSettingObj = DTTSIntClassLibrary.DTTSIntServiceSql.GetSetting.GetDTTSSetting();
                //// e-3

                //// s- 4 integrate bills

                List<Drug> DrugList = new List<Drug>();
                List<Drug> WrongDrugList = new List<Drug>();
                DTTSIntServiceQuery.UserCount = userCount;

                DTTSIntServiceQuery.EmailTo = EmailTo;

                ////// s-20 لو الموديل بتاع الفروع شغال جيب لست بفروع الصيدلية
                var storeList = DTTSIntServiceQuery.GetStoreList();

                // The available drug list is requested only while
                // DTTSIntServiceQuery.mnrAvailableDrugCount is zero. A null or empty result adds
                // nothing.
                if (DTTSIntServiceQuery.mnrAvailableDrugCount == 0)
                {
                    var AvailableDrugList = await DTTSIntServiceApi.GetAvailableDrugList(DTTSSettingObj, storeList);
                    if (AvailableDrugList != null)
                    {
                        if (AvailableDrugList.Count() > 0)
                        {
                            DTTSIntServiceQuery.AddAvailableDrug(AvailableDrugList);
                        }

                    }
                }


                // GetbillsDrug fills both DrugList and WrongDrugList through ref parameters.
                new DTTSIntServiceQuery().GetbillsDrug(JsonSettingInfo, DTTSSettingObj, ref WrongDrugList, ref DrugList);

                //// e-20
                List <Drug> NotCompleteSentBillsList = new List<Drug>();

                // These status-2 rows are passed to every BillIntegration call below.
                NotCompleteSentBillsList = new DTTSIntServiceQuery().GetNotCompleteSentBills(JsonSettingInfo, 2);

                // This state describes the bill currently being accumulated. Starting from
                // Guid.Empty means the first row always opens a new group without sending
                // anything.
                Guid TempBillID = Guid.Empty;
                DrugHeader DrugHeaderobj = new DrugHeader();
                var BillType = 0;
                var bInOut = 0;
                // PrevDTTSSetting is a copy of DTTSSettingObj: it keeps the previous bill's Account
                // and Password while DTTSSettingObj takes the current row's.
                var PrevDTTSSetting = new DTTSIntClassLibrary.DTTSSetting { URL = DTTSSettingObj.URL, bBranches = DTTSSettingObj.bBranches };
                string ProductTemplate = "";
                string TmpProductTemplate = "";
                // Rows of one bill must be adjacent in DrugList, because a group closes whenever
                // BillID differs from the previous row. Trace rows A, A, B: row 0 opens A; row 1
                // appends A's second item; row 2 sends A's two items with A's header and
                // credentials, then opens B; B is sent after the loop.
                for(int i = 0; i< DrugList.Count; i++) 
                    {
                    var rec = DrugList[i];

                    // DTTSSettingObj carries the current row's credentials. Only the final send
                    // after the loop uses it.
                    DTTSSettingObj.Account = rec.UserName;
                    DTTSSettingObj.Password = rec.Password;



                    ProductTemplate = DTTSIntClassLibrary.DTTSIntServiceSql.GetSetting.ProductTemplate(rec.BillType);
                    if (rec.BillID == TempBillID)
                    {
                        // The earlier items' placeholders were already replaced, so the Replace
                        // calls below only fill this newly appended item.
                        TmpProductTemplate = TmpProductTemplate + ProductTemplate;

                        TempBillID = rec.BillID;
                    }
                    else
                    {
                        // The send happens before the header and previous-row values are updated
                        // from the current row, so the request carries the previous bill's header,
                        // type, direction and credentials.
                        if (TmpProductTemplate != "")
                        {

                            _logger.LogInformation( PrevDTTSSetting.Account + " " + rec.GTIN + " "+rec.GLN);


                            //// s-2 send to service api
                            string Response_Content = await SendRequest(TmpProductTemplate, DrugHeaderobj, PrevDTTSSetting, BillType, bInOut);

                            // An empty response means the call failed, so no integration is
                            // recorded for this bill.
                            if (!string.IsNullOrEmpty(Response_Content))
                            {
                                //// s-3 parse results
                                _logger.LogInformation("Response_Content"+ Response_Content);

                            // XElement.Parse throws on a response that is not XML. The outer catch
                            // then closes the connection and ends the whole pass with false,
                            // leaving later groups unsent.
                            var xrootelement = XElement.Parse(Response_Content);

                                // A response without a NOTIFICATIONID element, such as a fault,
                                // leaves the bill pending and the run goes on.
                                var NotificationID = xrootelement.Descendants().FirstOrDefault(node => node.Name == "NOTIFICATIONID")?.Value;

                                if (NotificationID != null)
                                    new DTTSIntServiceQuery().BillIntegration(PrevDTTSSetting, NotificationID, 1, TempBillID, BillType, NotCompleteSentBillsList,
                                        ref  WrongDrugList, JsonSettingInfo);
                            }
                            TmpProductTemplate = "";
                        }
                        //// s-1 concatinate bill items
                        TmpProductTemplate = ProductTemplate;
                        //// e-1
                    }
                    //// s-0 set bills header 
                    DrugHeaderobj.PrescriptionDate = rec.BillDate;

                if(rec.BillType == 7)
                {
                        DrugHeaderobj.DR = rec.DR ;
                        DrugHeaderobj.Explanation = rec.Explanation ;
                }
                else
                {
                    DrugHeaderobj.GLN = rec.GLN;
                    DrugHeaderobj.PatientNationalID = rec.PatientNationalID.ToString();
                    DrugHeaderobj.PrescriptionID = rec.PrescriptionID;
                }

                    TmpProductTemplate = TmpProductTemplate.Replace("{{GTIN}}", rec.GTIN);
                    TmpProductTemplate = TmpProductTemplate.Replace("{{SN}}", rec.SN);
                    TmpProductTemplate = TmpProductTemplate.Replace("{{BN}}", rec.BN);
                    var xD = rec.XD;
                    // The expiry's time of day is dropped, and only year, month and day are sent
                    // in yyyy-MM-dd form.
                    xD = rec.XD.Date;

                    var expiration = xD.ToString("yyyy-MM-dd");
                    TmpProductTemplate = TmpProductTemplate.Replace("{{XD}}", expiration);

                    // Remembered so the next row can detect a bill change and send this bill with
                    // its own type, direction and credentials.
                    TempBillID = rec.BillID;
                    BillType = rec.BillType;
                    bInOut = rec.bInOut;

                    PrevDTTSSetting.Account = rec.UserName;
                    PrevDTTSSetting.Password = rec.Password;


                }
                // The last group is sent after the loop using DTTSSettingObj, which holds the last
                // row's credentials, and the last row's BillType. An empty DrugList leaves the
                // template "", so nothing is sent.
                if (TmpProductTemplate != "")
                {
                    //// s-2 send to service api
                    string Response_Content = await SendRequest(TmpProductTemplate, DrugHeaderobj, DTTSSettingObj, DrugList[DrugList.Count-1].BillType, bInOut);

                    if (!string.IsNullOrEmpty(Response_Content))
                    {
                        var xrootelement = XElement.Parse(Response_Content);

                        var NotificationID = xrootelement.Descendants().FirstOrDefault(node => node.Name == "NOTIFICATIONID")?.Value;

                        if (NotificationID != null)
                            new DTTSIntServiceQuery().BillIntegration(DTTSSettingObj, NotificationID, 1, TempBillID, DrugList[DrugList.Count - 1].BillType, NotCompleteSentBillsList,
                                ref WrongDrugList, JsonSettingInfo);
                    }
                }
                // Rows collected in WrongDrugList are handed to BillItemIntegration only after all
                // bills are sent, then cleared.
                if (WrongDrugList.Count > 0)//needGN اضافة دواء جديد  
                {
                    new DTTSIntServiceQuery().BillItemIntegration(WrongDrugList, JsonSettingInfo);
                    WrongDrugList.Clear();
                }
                //// e-4 
                DTTSinstance_Connection.Close();
            }
            catch (Exception ex)
            {
                DTTSinstance_Connection.Close();
                _logger.LogError(ex.Message);

                return false;
            }
            return ok;
        }

        /// <summary>
        /// Returns the service response text, or "" when the call fails or an exception is caught.
        /// An empty URL is reloaded from settings and written back into the passed object.
        /// </summary>
        public async static Task<string> SendRequest(string TmpProductTemplate, DrugHeader DrugHeaderobj, 
            DTTSIntClassLibrary.DTTSSetting DTTSSettingObj, int BillType, int bInOut)
        {
            string ServiceUrl = "";

            string Response_Content = "";


            if (DTTSSettingObj.URL == "")
            {
                DTTSSettingObj.URL = DTTSIntClassLibrary.DTTSIntServiceSql.GetSetting.GetDTTSSettingurl();
                DTTSIntServiceSql._logger.LogInformation("regenerate url :" + DTTSSettingObj.URL);
            }

            DTTSIntServiceSql._logger.LogInformation(TmpProductTemplate);

            // Any BillType other than 3, 5, 7 or 8 leaves ServiceUrl empty, so the post goes to
            // the base URL alone.
            switch (BillType)
            {
                case 3:
                    {
                        ServiceUrl = "/PharmacySaleService/PharmacySaleService?wsdl";
                    }
                    break;
                case 5:
                    {
                        ServiceUrl = "/PharmacySaleCancelService/PharmacySaleCancelService?wsdl";
                    }
                    break;
                case 7:
                    {
                        ServiceUrl = "/DeactivationService/DeactivationService?wsdl";
                    }
                    break;
                case 8:
                    {
                        // For type 8, bInOut of -1 selects the transfer endpoint and any other
                        // value selects the accept endpoint.
                        if (bInOut == -1)
                        {
                            ServiceUrl = "/TransferService/TransferService?wsdl";
                        }
                        else
                        {
                            ServiceUrl = "/AcceptService/AcceptService?wsdl";
                        }
                    }
                    break;


            }
            try
            {
                var soapEnvelopeXml = new DTTSIntServiceSql.GetSetting().CreateServiceSoap(BillType, bInOut);

                // The type 7 envelope takes DR and explanation. Every other type takes GLN,
                // patient national ID and prescription ID.
                if (BillType == 7)
                {
                    soapEnvelopeXml = soapEnvelopeXml.Replace("{{DR}}", DrugHeaderobj.DR);
                    soapEnvelopeXml = soapEnvelopeXml.Replace("{{EXPLANATION}}", DrugHeaderobj.Explanation);
                }
                else
                {
                    soapEnvelopeXml = soapEnvelopeXml.Replace("{{GLN}}", DrugHeaderobj.GLN);
                    soapEnvelopeXml = soapEnvelopeXml.Replace("{{PatientNationalID}}", DrugHeaderobj.PatientNationalID);
                    soapEnvelopeXml = soapEnvelopeXml.Replace("{{PrescriptionID}}", DrugHeaderobj.PrescriptionID);
                }


                var expirationHead = DateTime.Now;
                expirationHead = expirationHead.Date;

                var BillDate = expirationHead.ToString("yyyy-MM-dd");

                // The bill date comes from the header's PrescriptionDate, date part only.
                soapEnvelopeXml = soapEnvelopeXml.Replace("{{BillDate}}", DrugHeaderobj.PrescriptionDate.ToString("yyyy-MM-dd"));

                // Products are inserted last, so the header Replace calls above never scan the
                // item XML.
                soapEnvelopeXml = soapEnvelopeXml.Replace("{{Product}}", TmpProductTemplate);

                string Resturl = ServiceUrl;
                var action = "POST";


                Response_Content =  await DTTSIntServiceApi.CallWebService(
                    DTTSSettingObj.URL,
                    Resturl,
                    action,
                    DTTSSettingObj.Account,
                    DTTSSettingObj.Password,
                    soapEnvelopeXml);
                if (string.IsNullOrEmpty(Response_Content))
                {
                    // On failure the full envelope and the endpoint are logged together.
                    DTTSIntServiceSql._logger.LogError("error in api  body" + soapEnvelopeXml);
                    DTTSIntServiceSql._logger.LogError("error in api  " + Resturl);
                }
                else
                {
                    DTTSIntServiceSql._logger.LogInformation("success Response_Content" + Response_Content);
                }
            }
            catch (Exception ex)
            {
                DTTSIntServiceSql._logger.LogError(ServiceUrl +ex.Message);
                return "";
            }

            return Response_Content;
        }
    }
}
