using CommonDll;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Linq;

namespace DTTSIntClassLibrary
{
    /// <summary>
    /// The track-and-trace account and address, read from mnrDTTSSetting. With bBranches, each
    /// store sends under its own account from mnrDTTSStore.
    /// </summary>
    public class DTTSSetting
    {
        public string URL { get; set; } = "";
        public bool bBranches { get; set; }
        public string Account { get; set; } = "";
        public string Password { get; set; } = "";
    }

    /// <summary>
    /// The header values of one bill's notification.
    /// </summary>
    public class DrugHeader
    {
        public DateTime PrescriptionDate { get; set; }
        public string DR { get; set; } = "";
        public string Explanation { get; set; } = "";
        public string GLN { get; set; } = "";
        public string PatientNationalID { get; set; } = "";
        public string PrescriptionID { get; set; } = "";
    }

    /// <summary>
    /// A drug of the track-and-trace drug list, kept in mnrAvailableDrug.
    /// </summary>
    public class AvailableDrug
    {
        public string GTIN { get; set; } = "";
        public string DrugName { get; set; } = "";
    }

    /// <summary>
    /// One pack of a bill (a row of mnrDTTSBillItem), with the account it is sent under.
    /// BillType: 3 sale, 5 sale cancel, 7 deactivation, 8 transfer (bInOut -1) or accept.
    /// </summary>
    public class Drug
    {
        public Guid ID { get; set; }
        public Guid BillID { get; set; }
        public int BillType { get; set; }
        public int bInOut { get; set; }
        public DateTime BillDate { get; set; }
        public Guid StoreID { get; set; }
        public string GTIN { get; set; } = "";
        public string SN { get; set; } = "";
        public string BN { get; set; } = "";
        public DateTime XD { get; set; }
        public string GLN { get; set; } = "";
        public long PatientNationalID { get; set; }
        public string PrescriptionID { get; set; } = "";
        public string DR { get; set; } = "";
        public string Explanation { get; set; } = "";
        public string UserName { get; set; } = "";
        public string Password { get; set; } = "";
    }

    /// <summary>
    /// A branch's own track-and-trace account (mnrDTTSStore).
    /// </summary>
    public class Store
    {
        public Guid StoreID { get; set; }
        public string userName { get; set; } = "";
        public string password { get; set; } = "";
    }

    /// <summary>
    /// Settings and SOAP templates of the track-and-trace service. connection and _logger must be
    /// set before use.
    /// </summary>
    public class DTTSIntServiceSql
    {
        public static SqlConnection connection;
        public static ILogger _logger;

        public class GetSetting
        {
            const string Envelope = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:dtts=\"urn:dtts\">"
                + "<soapenv:Header/><soapenv:Body><dtts:{0}Request>{1}</dtts:{0}Request></soapenv:Body></soapenv:Envelope>";

            /// <summary>
            /// Reads the first row of mnrDTTSSetting; an empty setting when there is none.
            /// </summary>
            public static DTTSSetting GetDTTSSetting()
            {
                var setting = new DTTSSetting();
                try
                {
                    using (var command = new SqlCommand("SELECT TOP 1 URL, bBranches, Account, Password FROM mnrDTTSSetting", connection))
                    using (var reader = new MSQLRecSet(command.ExecuteReader()))
                    {
                        if (reader.Read())
                        {
                            setting.URL = reader.FldAsStr("URL");
                            setting.bBranches = reader.FldAsBool("bBranches");
                            setting.Account = reader.FldAsStr("Account");
                            setting.Password = reader.FldAsStr("Password");
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetDTTSSetting " + ex.Message);
                }
                return setting;
            }

            /// <summary>
            /// Reads the stored service address again, for a setting whose URL was emptied.
            /// </summary>
            public static string GetDTTSSettingurl()
            {
                using (var command = new SqlCommand("SELECT TOP 1 URL FROM mnrDTTSSetting", connection))
                    return command.ExecuteScalar() as string ?? "";
            }

            /// <summary>
            /// One product of a notification; the sync fills the placeholders from the bill line.
            /// </summary>
            public static string ProductTemplate(int billType)
            {
                return "<PRODUCT><GTIN>{{GTIN}}</GTIN><SN>{{SN}}</SN><BN>{{BN}}</BN><XD>{{XD}}</XD></PRODUCT>";
            }

            /// <summary>
            /// The notification envelope for a bill type (see Drug); "" for a type the service has
            /// no notification for.
            /// </summary>
            public string CreateServiceSoap(int billType, int bInOut)
            {
                string products = "<PRODUCTLIST>{{Product}}</PRODUCTLIST>";
                string prescription = "<PATIENTNATIONALID>{{PatientNationalID}}</PATIENTNATIONALID><PRESCRIPTIONID>{{PrescriptionID}}</PRESCRIPTIONID>"
                    + "<PRESCRIPTIONDATE>{{BillDate}}</PRESCRIPTIONDATE>";
                switch (billType)
                {
                    case 3: return string.Format(Envelope, "PharmacySaleService", "<GLN>{{GLN}}</GLN>" + prescription + products);
                    case 5: return string.Format(Envelope, "PharmacySaleCancelService", "<GLN>{{GLN}}</GLN>" + prescription + products);
                    case 7: return string.Format(Envelope, "DeactivationService", "<DR>{{DR}}</DR><EXPLANATION>{{EXPLANATION}}</EXPLANATION><DT>{{BillDate}}</DT>" + products);
                    case 8:
                        if (bInOut == -1)
                            return string.Format(Envelope, "TransferService", "<TOGLN>{{GLN}}</TOGLN><DT>{{BillDate}}</DT>" + products);
                        return string.Format(Envelope, "AcceptService", "<FROMGLN>{{GLN}}</FROMGLN><DT>{{BillDate}}</DT>" + products);
                }
                return "";
            }

            public string AvailableDrugTemplate()
            {
                return string.Format(Envelope, "DrugListService", "");
            }

            /// <summary>
            /// Reads every DRUG element of the drug list reply.
            /// </summary>
            public List<AvailableDrug> ParseXmlDrug(string responseXml)
            {
                return XElement.Parse(responseXml).Descendants().Where(node => node.Name.LocalName == "DRUG")
                    .Select(node => new AvailableDrug { GTIN = (string)node.Element("GTIN") ?? "", DrugName = (string)node.Element("DRUGNAME") ?? "" })
                    .ToList();
            }
        }
    }
}
