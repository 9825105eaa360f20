/*
 * Plain data classes for the e-invoicing service: the request and response bodies of onboarding
 * (CSR, CSID and secret) and of invoice submission with its validation results, the stored EGS
 * unit state and API settings, and an invoice model of supplier, type code, totals and lines that
 * SaudiIntServiceQuery fills from the database. Many string properties default to "" and every
 * nested object and list starts non-null, so a freshly built instance can be read or added to
 * without null checks; Certificate, InvoiceLine, the Invoice identifiers and the request and
 * response bodies have no such defaults and start null.
 */
using System;
using System.Collections.Generic;

namespace SaudiIntClassLibrary
{
    /// <summary>Body of POST /compliance: the base64 PEM CSR.</summary>
    public class ComplianceRequest
    {
        public string csr { get; set; }
    }

    /// <summary>Answer of /compliance and /production/csids: the CSID (binarySecurityToken) and its secret.</summary>
    public class ComplianceResponse
    {
        public string requestID { get; set; }
        public string dispositionMessage { get; set; }
        public string binarySecurityToken { get; set; }
        public string secret { get; set; }
    }

    public class csidsRequest
    {
        public string compliance_request_id { get; set; }
    }

    public class InvoiceBody
    {
        public string invoiceHash { get; set; }
        public string uuid { get; set; }
        public string invoice { get; set; }
    }

    public class ValidationMessage
    {
        public string code { get; set; }
        public string message { get; set; }
    }

    public class ValidationResults
    {
        public string status { get; set; }
        /// <summary>
        /// Both message lists start empty rather than null; AddBillIntegration joins errorMessages
        /// then warningMessages into the text it stores.
        /// </summary>
        public List<ValidationMessage> warningMessages { get; set; } = new List<ValidationMessage>();
        public List<ValidationMessage> errorMessages { get; set; } = new List<ValidationMessage>();
    }

    public class InvoiceReportingResponse
    {
        public ValidationResults validationResults { get; set; } = new ValidationResults();
        /// <summary>
        /// AddBillIntegration counts a bill as accepted when reportingStatus is "REPORTED" or
        /// clearanceStatus is "CLEARED"; any other pair of values counts as rejected.
        /// </summary>
        public string reportingStatus { get; set; }
        public string clearanceStatus { get; set; }
        public string clearedInvoice { get; set; }
    }

    /// <summary>The EGS unit's row: onboarding request id, invoice counter, previous invoice hash and credentials.</summary>
    public class ZATCAEGSDETAILSModel
    {
        /// <summary>
        /// The "" defaults are what Get_ZATCA_EGS_DETAILS returns when the table has no row, and
        /// LAST_ICV is then 0.
        /// </summary>
        public string REQUEST_ID { get; set; } = "";
        public string PIH_Content { get; set; } = "";
        public int LAST_ICV { get; set; }
        public string PRIVATE_KEY { get; set; } = "";
        public string BINARY_SECURITY_TOKEN { get; set; } = "";
        public string SECRET { get; set; } = "";
    }

    public class SaudiSetting
    {
        /// <summary>
        /// GetCertificate_Info stores this with its trailing slashes trimmed.
        /// </summary>
        public string BaseUrl { get; set; } = "";
        public string OTP { get; set; } = "";
    }

    /// <summary>The CSR configuration; Environment is 0 non-production, 1 simulation, 2 production.</summary>
    public class Certificate
    {
        public int GenerateCertificate { get; set; }
        public int Environment { get; set; }
        public string CommonName { get; set; }
        public string SerialNumber { get; set; }
        public string OrganizationIdentifier { get; set; }
        public string OrganizationUnitName { get; set; }
        public string OrganizationName { get; set; }
        public string CountryName { get; set; }
        public string InvoiceType { get; set; }
        public string LocationAddress { get; set; }
        public string IndustryBusinessCategory { get; set; }
    }

    public class PartyIdentification
    {
        public string ID { get; set; } = "";
        /// <summary>
        /// GetCertificate_Info sets only ID from the CRN column, so schemeID keeps this default.
        /// </summary>
        public string schemeID { get; set; } = "CRN";
    }

    public class AccountingSupplierParty
    {
        public PartyIdentification partyIdentification { get; set; } = new PartyIdentification();
        public string RegistrationName { get; set; } = "";
        public string CompanyID { get; set; } = "";
        public string StreetName { get; set; } = "";
        public string BuildingNumber { get; set; } = "";
        public string CitySubdivisionName { get; set; } = "";
        public string CityName { get; set; } = "";
        public string PostalZone { get; set; } = "";
        /// <summary>
        /// GetCertificate_Info overwrites this default with the COUNTRY_NAME column, even when that
        /// column is empty.
        /// </summary>
        public string CountryCode { get; set; } = "SA";
    }

    /// <summary>id is 388 invoice, 381 credit note or 383 debit note; Name 0100000 standard or 0200000 simplified.</summary>
    public class InvoiceTypeCode
    {
        public string id { get; set; } = "388";
        /// <summary>
        /// GetBillsInfo sets both id and Name on every bill it reads, so these defaults hold only
        /// for invoices built elsewhere.
        /// </summary>
        public string Name { get; set; } = "0200000";
    }

    public class LegalMonetaryTotal
    {
        /// <summary>
        /// GetBillsInfo sets LineExtensionAmount, AllowanceTotalAmount and ChargeTotalAmount on
        /// every invoice, the two tax totals only for hotel invoices, and never PayableAmount,
        /// which stays 0.
        /// </summary>
        public decimal LineExtensionAmount { get; set; }
        public decimal TaxExclusiveAmount { get; set; }
        public decimal TaxInclusiveAmount { get; set; }
        public decimal AllowanceTotalAmount { get; set; }
        public decimal ChargeTotalAmount { get; set; }
        public decimal PayableAmount { get; set; }
    }

    public class TaxTotal
    {
        public decimal TaxAmount { get; set; }
    }

    public class InvoiceLine
    {
        public string ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// GetBillsInfo stores Quantity, PriceAmount, LineExtensionAmount and TaxAmount as absolute
        /// values, so a return's lines carry positive numbers; TaxPercent is kept as read.
        /// </summary>
        public decimal Quantity { get; set; }
        public decimal PriceAmount { get; set; }
        public decimal LineExtensionAmount { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal TaxPercent { get; set; }
    }

    public class Invoice
    {
        /// <summary>
        /// Holds the bill's database ID as text; GetBillsInfo and AddBillIntegration parse it back
        /// with Guid.Parse.
        /// </summary>
        public string UUID { get; set; }
        public string ID { get; set; }
        public DateTime IssueDate { get; set; }
        /// <summary>
        /// GetBillsInfo copies the IS_HOTEL setting here, and only the value 1 makes it compute the
        /// tax totals.
        /// </summary>
        public int ishotel { get; set; }
        public string Currency { get; set; } = "SAR";
        /// <summary>
        /// The sale's number for a return (credit note), "" for any other bill.
        /// </summary>
        public string BillingReference { get; set; } = "";
        public InvoiceTypeCode invoiceTypeCode { get; set; } = new InvoiceTypeCode();
        /// <summary>
        /// GetBillsInfo gives every invoice the same shared supplier instance, so a change made
        /// through one invoice shows in all of them.
        /// </summary>
        public AccountingSupplierParty SupplierParty { get; set; } = new AccountingSupplierParty();
        public string CustomerName { get; set; } = "";
        public string CustomerVAT { get; set; } = "";
        public LegalMonetaryTotal legalMonetaryTotal { get; set; } = new LegalMonetaryTotal();
        public TaxTotal taxTotal { get; set; } = new TaxTotal();
        public List<InvoiceLine> InvoiceLines { get; set; } = new List<InvoiceLine>();
    }
}
