/*
 * Reads and writes the SQL Server tables of the e-invoicing sync through one static connection,
 * which must be assigned and open before any method runs. GetCertificate_Info must come before
 * GetBillsInfo, because it sets the Supplier and IsHotel values that every built invoice copies;
 * those values and SaudiSettingobj then persist across databases until another settings row
 * replaces them. Get_ZATCA_EGS_DETAILS and UpdateZATCA_EGS_DETAILS read and upsert the single EGS
 * unit row. GetBillsInfo fills InvoiceList, which AddBillIntegration searches by UUID for the bill
 * type, so results must be recorded before GetBillsInfo runs again. The row AddBillIntegration
 * writes is what makes GetBillsInfo skip that bill afterwards, whatever its status.
 */
using Microsoft.Extensions.Logging;
using SaudiIntClassLibrary;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace SaudiIntService
{
    /// <summary>
    /// Database access for the Saudi sync, on the static connection the sync class opens for each
    /// database: the ZATCA settings row, the EGS unit row, the bills not yet sent, and the results.
    /// </summary>
    public class SaudiIntServiceQuery
    {
        /// <summary>
        /// Used by GetBillsInfo's callers and AddBillIntegration; UpdateZATCA_EGS_DETAILS and
        /// UpdateEFaturaNumber take their own logger parameter, which hides this field.
        /// </summary>
        public static ILogger _logger;
        public static SqlConnection connection;
        /// <summary>
        /// Replaced only when GetCertificate_Info finds a settings row; otherwise the previous
        /// value, or the "" defaults, stay.
        /// </summary>
        public static SaudiSetting SaudiSettingobj = new SaudiSetting();
        public static List<Invoice> InvoiceList = new List<Invoice>();
        static AccountingSupplierParty Supplier = new AccountingSupplierParty();
        static int IsHotel;
        /// <summary>SystemFlag of this service's rows in mnrBillIntegration.</summary>
        const int SystemFlag = 5;

        /// <summary>
        /// DBNull reads as ""; any other value goes through ToString, so a number or date comes
        /// back in the current culture's format.
        /// </summary>
        static string Str(SqlDataReader reader, string name) => reader[name] == DBNull.Value ? "" : reader[name].ToString();
        /// <summary>
        /// DBNull reads as 0; a value Convert.ToDecimal can't convert, such as non-numeric text,
        /// throws.
        /// </summary>
        static decimal Dec(SqlDataReader reader, string name) => reader[name] == DBNull.Value ? 0 : Convert.ToDecimal(reader[name]);

        /// <summary>
        /// Reads the ZATCA_SETTING row: the CSR configuration, and as side effects the API base URL
        /// and OTP (SaudiSettingobj) and the supplier that GetSupplier_Info gives.
        /// </summary>
        public static Certificate GetCertificate_Info()
        {
            // With no settings row every string field stays null and both ints stay 0.
            var certificate = new Certificate();
            using (var command = new SqlCommand("SELECT TOP 1 * FROM ZATCA_SETTING", connection))
            using (var reader = command.ExecuteReader())
            {
                // Only the first row is used; TOP 1 without ORDER BY leaves which row unspecified
                // when the table has several.
                if (reader.Read())
                {
                    // The int cast drops any fraction toward zero, so 2.7 would give 2.
                    certificate.GenerateCertificate = (int)Dec(reader, "GENERATE_CERTIFICATE");
                    certificate.Environment = (int)Dec(reader, "ENVIRONMENT");
                    certificate.CommonName = Str(reader, "COMMON_NAME");
                    certificate.SerialNumber = Str(reader, "SERIAL_NUMBER");
                    certificate.OrganizationIdentifier = Str(reader, "ORGANIZATION_IDENTIFIER");
                    certificate.OrganizationUnitName = Str(reader, "ORGANIZATION_UNIT_NAME");
                    certificate.OrganizationName = Str(reader, "ORGANIZATION_NAME");
                    certificate.CountryName = Str(reader, "COUNTRY_NAME");
                    certificate.InvoiceType = Str(reader, "INVOICE_TYPE");
                    certificate.LocationAddress = Str(reader, "LOCATION_ADDRESS");
                    certificate.IndustryBusinessCategory = Str(reader, "INDUSTRY_BUSINESS_CATEGORY");
                    // TrimEnd removes every trailing slash, so "base//" becomes "base", letting
                    // callers append paths that begin with "/".
                    SaudiSettingobj = new SaudiSetting { BaseUrl = Str(reader, "BASE_URL").TrimEnd('/'), OTP = Str(reader, "OTP") };
                    // RegistrationName and CompanyID reuse the organization name and identifier
                    // read just above, so the CSR and the invoices show the same supplier.
                    Supplier = new AccountingSupplierParty
                    {
                        partyIdentification = new PartyIdentification { ID = Str(reader, "CRN") },
                        RegistrationName = certificate.OrganizationName,
                        CompanyID = certificate.OrganizationIdentifier,
                        StreetName = Str(reader, "STREET_NAME"),
                        BuildingNumber = Str(reader, "BUILDING_NUMBER"),
                        CitySubdivisionName = Str(reader, "CITY_SUBDIVISION_NAME"),
                        CityName = Str(reader, "CITY_NAME"),
                        PostalZone = Str(reader, "POSTAL_ZONE"),
                        CountryCode = certificate.CountryName,
                    };
                    // GetBillsInfo copies this into each invoice's ishotel; 1 turns on the
                    // tax-total computation.
                    IsHotel = (int)Dec(reader, "IS_HOTEL");
                }
            }
            return certificate;
        }

        public static AccountingSupplierParty GetSupplier_Info()
        {
            return Supplier;
        }

        /// <summary>The EGS unit row; an empty model when the database has none yet.</summary>
        public static ZATCAEGSDETAILSModel Get_ZATCA_EGS_DETAILS()
        {
            var details = new ZATCAEGSDETAILSModel();
            using (var command = new SqlCommand("SELECT TOP 1 * FROM ZATCA_EGS_DETAILS", connection))
            using (var reader = command.ExecuteReader())
            {
                if (reader.Read())
                {
                    details.REQUEST_ID = Str(reader, "REQUEST_ID");
                    details.PIH_Content = Str(reader, "PIH_Content");
                    details.LAST_ICV = (int)Dec(reader, "LAST_ICV");
                    details.PRIVATE_KEY = Str(reader, "PRIVATE_KEY");
                    details.BINARY_SECURITY_TOKEN = Str(reader, "BINARY_SECURITY_TOKEN");
                    details.SECRET = Str(reader, "SECRET");
                }
            }
            return details;
        }

        public static bool UpdateZATCA_EGS_DETAILS(ILogger _logger, ZATCAEGSDETAILSModel details)
        {
            try
            {
                // The UPDATE has no WHERE clause, so it rewrites every row; the table is kept as
                // one row.
                using (var command = new SqlCommand("UPDATE ZATCA_EGS_DETAILS SET REQUEST_ID = @REQUEST_ID, PIH_Content = @PIH_Content, LAST_ICV = @LAST_ICV, PRIVATE_KEY = @PRIVATE_KEY, BINARY_SECURITY_TOKEN = @BINARY_SECURITY_TOKEN, SECRET = @SECRET", connection))
                {
                    // Null strings are stored as "", matching what Str reads back.
                    command.Parameters.AddWithValue("@REQUEST_ID", details.REQUEST_ID ?? "");
                    command.Parameters.AddWithValue("@PIH_Content", details.PIH_Content ?? "");
                    command.Parameters.AddWithValue("@LAST_ICV", details.LAST_ICV);
                    command.Parameters.AddWithValue("@PRIVATE_KEY", details.PRIVATE_KEY ?? "");
                    command.Parameters.AddWithValue("@BINARY_SECURITY_TOKEN", details.BINARY_SECURITY_TOKEN ?? "");
                    command.Parameters.AddWithValue("@SECRET", details.SECRET ?? "");
                    // Zero rows updated means the table is empty; the same command and parameters
                    // are then reused for an INSERT of the first row.
                    if (command.ExecuteNonQuery() == 0)
                    {
                        command.CommandText = "INSERT INTO ZATCA_EGS_DETAILS (REQUEST_ID, PIH_Content, LAST_ICV, PRIVATE_KEY, BINARY_SECURITY_TOKEN, SECRET) VALUES (@REQUEST_ID, @PIH_Content, @LAST_ICV, @PRIVATE_KEY, @BINARY_SECURITY_TOKEN, @SECRET)";
                        command.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("saudi UpdateZATCA_EGS_DETAILS : " + ex.Message);
                // Any database error returns false after logging, leaving the caller to decide
                // whether to go on.
                return false;
            }
        }

        /// <summary>
        /// Fills InvoiceList with the bills that have no Saudi integration row yet, oldest first: the
        /// sales (bills of an output type) and the returns of those sales (input bills whose LinkID
        /// is a sale), which are credit notes referring to the sale's number; purchases and other
        /// input bills are left out. A customer with a VAT number makes a bill a standard
        /// (clearance) invoice, otherwise it is simplified (reporting).
        /// </summary>
        public static void GetBillsInfo()
        {
            // A new list instead of Clear, so a list a caller took from an earlier call is not
            // changed.
            InvoiceList = new List<Invoice>();
            // ISNULL(t.bIsInput, 0) = 0 keeps bills whose type is not input, a null flag counting
            // as output; ISNULL(st.bIsInput, 1) = 0 holds only when LinkID points to a bill of an
            // explicitly output type, so an input bill with no link is dropped. NOT EXISTS skips
            // any bill that already has a row for SystemFlag, accepted or not.
            string query = "SELECT b.ID, b.Number, b.Date, b.TimeIn, b.TotalDisc, b.TotalExtra, b.VAT, t.bIsInput, c.Name AS CustName, c.RegistrationNum, cur.ISOCode, s.Number AS SaleNumber " +
                "FROM mnrBill b JOIN mnrBillType t ON t.ID = b.BillTypeID LEFT JOIN mnrCust c ON c.ID = b.CustID LEFT JOIN mnrCurrency cur ON cur.ID = b.CurrencyID " +
                "LEFT JOIN mnrBill s ON s.ID = b.LinkID LEFT JOIN mnrBillType st ON st.ID = s.BillTypeID " +
                "WHERE (ISNULL(t.bIsInput, 0) = 0 OR ISNULL(st.bIsInput, 1) = 0) AND NOT EXISTS (SELECT 1 FROM mnrBillIntegration i WHERE i.BillID = b.ID AND i.SystemFlag = @SystemFlag) ORDER BY b.Date, b.Number";
            using (var command = new SqlCommand(query, connection))
            {
                command.Parameters.AddWithValue("@SystemFlag", SystemFlag);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // TimeIn is preferred over Date; if both are null the cast throws, and
                        // with no catch here the exception reaches the caller.
                        DateTime date = reader["TimeIn"] != DBNull.Value ? (DateTime)reader["TimeIn"] : (DateTime)reader["Date"];
                        // A true bIsInput can pass the WHERE clause only through the linked-sale
                        // branch, so it marks a return of a sale.
                        bool isReturn = reader["bIsInput"] != DBNull.Value && Convert.ToBoolean(reader["bIsInput"]);
                        string vat = Str(reader, "RegistrationNum");
                        var invoice = new Invoice
                        {
                            UUID = reader["ID"].ToString(),
                            ID = Dec(reader, "Number").ToString("0"),
                            IssueDate = date,
                            ishotel = IsHotel,
                            Currency = Str(reader, "ISOCode") == "" ? "SAR" : Str(reader, "ISOCode"),
                            BillingReference = isReturn ? Dec(reader, "SaleNumber").ToString("0") : "",
                            invoiceTypeCode = new InvoiceTypeCode { id = isReturn ? "381" : "388", Name = vat == "" ? "0200000" : "0100000" },
                            SupplierParty = Supplier,
                            CustomerName = Str(reader, "CustName"),
                            CustomerVAT = vat,
                        };
                        // Header discount, extra charge and VAT are copied with their signs,
                        // unlike the line amounts below.
                        invoice.legalMonetaryTotal.AllowanceTotalAmount = Dec(reader, "TotalDisc");
                        invoice.legalMonetaryTotal.ChargeTotalAmount = Dec(reader, "TotalExtra");
                        invoice.taxTotal.TaxAmount = Dec(reader, "VAT");
                        InvoiceList.Add(invoice);
                    }
                }
            }
            // Lines are read in a second pass, after the bill reader is disposed, because without
            // multiple active result sets a SqlConnection allows only one open reader at a time.
            foreach (var invoice in InvoiceList)
            {
                using (var command = new SqlCommand("SELECT i.Number, m.Name, i.Qty1, i.Price, i.Disc, i.VAT, i.VATRatio FROM mnrBillItem i LEFT JOIN mnrMaterial m ON m.ID = i.MatID WHERE i.mnrBillID = @BillID ORDER BY i.Number", connection))
                {
                    command.Parameters.AddWithValue("@BillID", Guid.Parse(invoice.UUID));
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            decimal quantity = Dec(reader, "Qty1"), price = Dec(reader, "Price");
                            invoice.InvoiceLines.Add(new InvoiceLine
                            {
                                ID = Dec(reader, "Number").ToString("0"),
                                Name = Str(reader, "Name"),
                                Quantity = Math.Abs(quantity),
                                PriceAmount = Math.Abs(price),
                                LineExtensionAmount = Math.Abs(Math.Round(quantity * price - Dec(reader, "Disc"), 2, MidpointRounding.AwayFromZero)),
                                TaxAmount = Math.Abs(Math.Round(Dec(reader, "VAT"), 2, MidpointRounding.AwayFromZero)),
                                TaxPercent = Dec(reader, "VATRatio"),
                            });
                        }
                    }
                }
                // A bill with no lines gets 0.
                invoice.legalMonetaryTotal.LineExtensionAmount = invoice.InvoiceLines.Sum(l => l.LineExtensionAmount);
                if (invoice.ishotel == 1)
                {
                    invoice.legalMonetaryTotal.TaxExclusiveAmount = invoice.legalMonetaryTotal.LineExtensionAmount - invoice.legalMonetaryTotal.AllowanceTotalAmount + invoice.legalMonetaryTotal.ChargeTotalAmount;
                    invoice.legalMonetaryTotal.TaxInclusiveAmount = invoice.legalMonetaryTotal.TaxExclusiveAmount + invoice.taxTotal.TaxAmount;
                }
            }
        }

        public static void UpdateEFaturaNumber(ILogger _logger, Guid BillID, string Qrcode)
        {
            try
            {
                using (var command = new SqlCommand("UPDATE mnrBill SET EFaturaNumber = @Qrcode WHERE ID = @BillID", connection))
                {
                    // A null Qrcode writes a database NULL; an ID that matches no bill changes
                    // nothing and raises no error.
                    command.Parameters.AddWithValue("@Qrcode", (object)Qrcode ?? DBNull.Value);
                    command.Parameters.AddWithValue("@BillID", BillID);
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("saudi UpdateEFaturaNumber : " + ex.Message);
            }
        }

        /// <summary>
        /// Replaces the bill's Saudi integration row: status 1 when reported or cleared, else 0 with
        /// the authority's messages; the QR goes in BillApiResponse.
        /// </summary>
        public static bool AddBillIntegration(string Supplyer_RegisterNum, string qrCode, string uuid, InvoiceReportingResponse response, string httpResponseContent)
        {
            try
            {
                // An ID that is not a GUID throws here and ends in the catch, returning false.
                Guid billId = Guid.Parse(uuid);
                // A null response counts as rejected.
                bool accepted = response != null && (response.reportingStatus == "REPORTED" || response.clearanceStatus == "CLEARED");
                // Errors come before warnings; a null validationResults gives no messages, while a
                // null list inside it makes Concat throw into the catch.
                var messages = response?.validationResults == null ? new List<ValidationMessage>() : response.validationResults.errorMessages.Concat(response.validationResults.warningMessages);
                // Two messages give text such as "E1: bad; W2: note".
                string text = string.Join("; ", messages.Select(m => m.code + ": " + m.message));
                // Deleting first leaves at most one row per bill for SystemFlag when a bill is
                // recorded again.
                using (var command = new SqlCommand("DELETE FROM mnrBillIntegration WHERE BillID = @BillID AND SystemFlag = @SystemFlag", connection))
                {
                    command.Parameters.AddWithValue("@BillID", billId);
                    command.Parameters.AddWithValue("@SystemFlag", SystemFlag);
                    command.ExecuteNonQuery();
                    // Number is the highest Number in the whole table, across all SystemFlag
                    // values, plus 1, computed inside the INSERT; an empty table gives 1.
                    command.CommandText = "INSERT INTO mnrBillIntegration (ID, Number, BillID, Date, SystemFlag, BillApiResponse, Status, Response, BillType, StatusResponse) " +
                        "SELECT @ID, ISNULL(MAX(Number), 0) + 1, @BillID, @Date, @SystemFlag, @BillApiResponse, @Status, @Response, @BillType, @StatusResponse FROM mnrBillIntegration";
                    // These parameters join @BillID and @SystemFlag, which the DELETE already
                    // added and the INSERT reuses.
                    command.Parameters.AddWithValue("@ID", Guid.NewGuid());
                    command.Parameters.AddWithValue("@Date", DateTime.Now);
                    command.Parameters.AddWithValue("@BillApiResponse", qrCode ?? "");
                    command.Parameters.AddWithValue("@Status", accepted ? 1 : 0);
                    // The authority's messages are preferred; the raw HTTP content is stored only
                    // when there are none.
                    command.Parameters.AddWithValue("@Response", text == "" ? (httpResponseContent ?? "") : text);
                    // The bill type comes from InvoiceList, so this needs the list from the
                    // GetBillsInfo call that produced this bill; an unknown uuid stores 0.
                    command.Parameters.AddWithValue("@BillType", int.Parse(InvoiceList.FirstOrDefault(i => i.UUID == uuid)?.invoiceTypeCode.id ?? "0"));
                    // One of two fixed status texts is stored, chosen by accepted.
                    command.Parameters.AddWithValue("@StatusResponse", accepted ? "مرسلة معتمدة" : "غير معتمدة");
                    command.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("saudi mnrBillIntegration : " + uuid + " " + ex.Message);
                return false;
            }
        }
    }
}
