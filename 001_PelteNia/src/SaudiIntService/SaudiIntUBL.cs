/*
 * Turns an Invoice object into a UBL XML file, signs it through the ZATCA SDK, and keeps the
 * invoice chain in a ZATCAEGSDETAILSModel passed by reference. For each invoice,
 * GenerateInvoiceXML fills Template1.xml and raises the counter. SignInvoice then signs the saved
 * file in place and stores its hash as the next invoice's previous hash, along with the QR text,
 * so the two must be called in that order. SignInvoiceFirst runs onboarding: it builds a CSR from
 * the settings of CreateCertificateConf, gets compliance credentials, produces and signs sample
 * invoices through the same two methods, then stores production credentials. Paths, logger and
 * certificate settings are static fields shared by every caller, and SetPaths must run after
 * CurrentPath is set.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SaudiIntClassLibrary;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Zatca.EInvoice.SDK;
using Zatca.EInvoice.SDK.Contracts.Models;

namespace SaudiIntService
{
    /// <summary>
    /// Builds each bill's UBL 2.1 invoice from Template1.xml, signs, hashes and QR-codes it through
    /// the ZATCA SDK, and onboards the EGS unit (CSR, compliance CSID, compliance invoices,
    /// production CSID).
    /// </summary>
    public static class SaudiIntUBL
    {
        /// <summary>
        /// _logger must be assigned before any method here runs. Every failure path logs through
        /// it, so a null logger would throw from inside a catch block instead of returning the
        /// failure result.
        /// </summary>
        public static ILogger _logger;
        /// <summary>
        /// Base folder for Template1.xml and the Invoices subfolder. It must be set before
        /// SetPaths, which resolves both locations against it.
        /// </summary>
        public static string CurrentPath = "";
        /// <summary>
        /// Empty until SetPaths runs. GenerateInvoiceXML loads the template from this path, and
        /// loading from an empty path throws, which that method turns into an empty return.
        /// </summary>
        public static string Template1_filePath = "";
        /// <summary>
        /// QR text from the last successful SignInvoice call. It is one static value shared by all
        /// callers and is reset to empty at the start of each signing.
        /// </summary>
        public static string QRCode = "";
        /// <summary>
        /// Subject settings for the CSR. It starts as an empty DTO, so SignInvoiceFirst works with
        /// empty fields unless CreateCertificateConf ran first. Its InvoiceType string also decides
        /// which sample invoices are sent during onboarding.
        /// </summary>
        static CsrGenerationDto CertificateConf = new CsrGenerationDto();
        /// <summary>
        /// NonProduction unless CreateCertificateConf replaces it. GenerateCsr receives it together
        /// with CertificateConf.
        /// </summary>
        static EnvironmentType Environment = EnvironmentType.NonProduction;
        /// <summary>The API client reads the same settings: base URL and OTP.</summary>
        public static SaudiSetting SaudiSetting
        {
            get { return SaudiIntServiceApi.SaudiSetting; }
            set { SaudiIntServiceApi.SaudiSetting = value; }
        }
        /// <summary>Previous-invoice hash of the first invoice: base64 of the hex SHA-256 of "0".</summary>
        const string FirstPIH = "NWZlY2ViNjZmZmM4NmYzOGQ5NTI3ODZjNmQ2OTZjNzljMmRiYzIzOWRkNGU5MWI0NjcyOWQ3M2EyN2ZiNTdlOQ==";
        /// <summary>
        /// Default template text. It carries one cac:InvoiceLine that serves as the pattern for
        /// every line, a BillingReference that 388 invoices drop, and empty currencyID attributes
        /// that are all filled in a single pass.
        /// </summary>
        const string Template = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<Invoice xmlns=""urn:oasis:names:specification:ubl:schema:xsd:Invoice-2"" xmlns:cac=""urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2"" xmlns:cbc=""urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2"" xmlns:ext=""urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2"">
<cbc:ProfileID>reporting:1.0</cbc:ProfileID><cbc:ID/><cbc:UUID/><cbc:IssueDate/><cbc:IssueTime/><cbc:InvoiceTypeCode name=""""/><cbc:DocumentCurrencyCode/><cbc:TaxCurrencyCode/>
<cac:BillingReference><cac:InvoiceDocumentReference><cbc:ID/></cac:InvoiceDocumentReference></cac:BillingReference>
<cac:AdditionalDocumentReference><cbc:ID>ICV</cbc:ID><cbc:UUID/></cac:AdditionalDocumentReference>
<cac:AdditionalDocumentReference><cbc:ID>PIH</cbc:ID><cac:Attachment><cbc:EmbeddedDocumentBinaryObject mimeCode=""text/plain""/></cac:Attachment></cac:AdditionalDocumentReference>
<cac:AdditionalDocumentReference><cbc:ID>QR</cbc:ID><cac:Attachment><cbc:EmbeddedDocumentBinaryObject mimeCode=""text/plain""/></cac:Attachment></cac:AdditionalDocumentReference>
<cac:Signature><cbc:ID>urn:oasis:names:specification:ubl:signature:Invoice</cbc:ID><cbc:SignatureMethod>urn:oasis:names:specification:ubl:dsig:enveloped:xades</cbc:SignatureMethod></cac:Signature>
<cac:AccountingSupplierParty><cac:Party><cac:PartyIdentification><cbc:ID schemeID=""CRN""/></cac:PartyIdentification><cac:PostalAddress><cbc:StreetName/><cbc:BuildingNumber/><cbc:CitySubdivisionName/><cbc:CityName/><cbc:PostalZone/><cac:Country><cbc:IdentificationCode/></cac:Country></cac:PostalAddress><cac:PartyTaxScheme><cbc:CompanyID/><cac:TaxScheme><cbc:ID>VAT</cbc:ID></cac:TaxScheme></cac:PartyTaxScheme><cac:PartyLegalEntity><cbc:RegistrationName/></cac:PartyLegalEntity></cac:Party></cac:AccountingSupplierParty>
<cac:AccountingCustomerParty><cac:Party><cac:PartyTaxScheme><cbc:CompanyID/><cac:TaxScheme><cbc:ID>VAT</cbc:ID></cac:TaxScheme></cac:PartyTaxScheme><cac:PartyLegalEntity><cbc:RegistrationName/></cac:PartyLegalEntity></cac:Party></cac:AccountingCustomerParty>
<cac:TaxTotal><cbc:TaxAmount currencyID=""""/></cac:TaxTotal>
<cac:LegalMonetaryTotal><cbc:LineExtensionAmount currencyID=""""/><cbc:TaxExclusiveAmount currencyID=""""/><cbc:TaxInclusiveAmount currencyID=""""/><cbc:AllowanceTotalAmount currencyID=""""/><cbc:ChargeTotalAmount currencyID=""""/><cbc:PayableAmount currencyID=""""/></cac:LegalMonetaryTotal>
<cac:InvoiceLine><cbc:ID/><cbc:InvoicedQuantity/><cbc:LineExtensionAmount currencyID=""""/><cac:TaxTotal><cbc:TaxAmount currencyID=""""/><cbc:RoundingAmount currencyID=""""/></cac:TaxTotal><cac:Item><cbc:Name/><cac:ClassifiedTaxCategory><cbc:ID>S</cbc:ID><cbc:Percent/><cac:TaxScheme><cbc:ID>VAT</cbc:ID></cac:TaxScheme></cac:ClassifiedTaxCategory></cac:Item><cac:Price><cbc:PriceAmount currencyID=""""/></cac:Price></cac:InvoiceLine>
</Invoice>";

        /// <summary>Data/Template1.xml holds the invoice template (written there when missing); Data/Invoices/ the generated invoices.</summary>
        public static void SetPaths()
        {
            // CreateDirectory does nothing when the folder already exists, and it also creates
            // CurrentPath itself if that is missing.
            Directory.CreateDirectory(Path.Combine(CurrentPath, "Invoices"));
            Template1_filePath = Path.Combine(CurrentPath, "Template1.xml");
            // An existing Template1.xml is never overwritten, so edits made to it survive
            // restarts.
            if (!File.Exists(Template1_filePath))
                File.WriteAllText(Template1_filePath, Template);
        }

        public static void CreateCertificateConf(Certificate certificate)
        {
            // The whole DTO is replaced, so a field that is null on certificate becomes null here
            // rather than keeping an older value.
            CertificateConf = new CsrGenerationDto
            {
                CommonName = certificate.CommonName,
                SerialNumber = certificate.SerialNumber,
                OrganizationIdentifier = certificate.OrganizationIdentifier,
                OrganizationUnitName = certificate.OrganizationUnitName,
                OrganizationName = certificate.OrganizationName,
                CountryName = certificate.CountryName,
                InvoiceType = certificate.InvoiceType,
                LocationAddress = certificate.LocationAddress,
                IndustryBusinessCategory = certificate.IndustryBusinessCategory,
            };
            // The integer is cast to the SDK enum without a range check and reaches GenerateCsr as
            // is.
            Environment = (EnvironmentType)certificate.Environment;
        }

        /// <summary>
        /// Each invoice file is named after its UUID. Generation, signing and the onboarding
        /// clean-up all rebuild the path this way, so they must see the same UUID and CurrentPath.
        /// Reusing a UUID overwrites the earlier file.
        /// </summary>
        static string Path_Of(Invoice invoice) => Path.Combine(CurrentPath, "Invoices", invoice.UUID + ".xml");
        /// <summary>
        /// Formats with two decimals, invariant culture and no group separator: 15m gives "15.00"
        /// and 1234.5m gives "1234.50".
        /// </summary>
        static string Amount(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);

        /// <summary>
        /// Fills the template for the invoice with the next counter (ICV) and the previous invoice's
        /// hash (PIH), and writes it to Data/Invoices/{UUID}.xml. Returns that path, or "" on an error.
        /// </summary>
        public static string GenerateInvoiceXML(ref ZATCAEGSDETAILSModel details, Invoice invoice)
        {
            // Any failure below, including an XPath that finds nothing, is caught, logged with the
            // UUID and returned as an empty string.
            try
            {
                var doc = new XmlDocument();
                // The template is read from disk on every call, so a changed Template1.xml takes
                // effect on the next invoice.
                doc.Load(Template1_filePath);
                var ns = new XmlNamespaceManager(doc.NameTable);
                // Only the cac and cbc prefixes are registered. Every XPath below is relative to
                // the root or to a party node, so the default Invoice namespace needs no prefix.
                ns.AddNamespace("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2");
                ns.AddNamespace("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");
                // Set writes the text of the first node that matches the path. A path that matches
                // nothing yields null, and the InnerText access then throws into the catch. A null
                // value is written as an empty element.
                void Set(XmlNode parent, string xpath, string value) => parent.SelectSingleNode(xpath, ns).InnerText = value ?? "";
                XmlNode root = doc.DocumentElement, supplier = root.SelectSingleNode("cac:AccountingSupplierParty/cac:Party", ns), customer = root.SelectSingleNode("cac:AccountingCustomerParty/cac:Party", ns);

                // The counter rises before the ICV node is written. LAST_ICV 41 produces ICV 42 in
                // this invoice, and the caller sees 42 through the ref parameter.
                details.LAST_ICV = details.LAST_ICV + 1;
                Set(root, "cbc:ID", invoice.ID);
                Set(root, "cbc:UUID", invoice.UUID);
                // Date and time both come from IssueDate. The invariant HH pattern gives a 24-hour
                // time such as 14:05:09.
                Set(root, "cbc:IssueDate", invoice.IssueDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                Set(root, "cbc:IssueTime", invoice.IssueDate.ToString("HH:mm:ss", CultureInfo.InvariantCulture));
                Set(root, "cbc:InvoiceTypeCode", invoice.invoiceTypeCode.id);
                ((XmlElement)root.SelectSingleNode("cbc:InvoiceTypeCode", ns)).SetAttribute("name", invoice.invoiceTypeCode.Name);
                Set(root, "cbc:DocumentCurrencyCode", invoice.Currency);
                Set(root, "cbc:TaxCurrencyCode", invoice.Currency);
                // Code 388 removes the BillingReference element. Any other code keeps it and
                // writes BillingReference into its ID.
                if (invoice.invoiceTypeCode.id == "388")
                    root.RemoveChild(root.SelectSingleNode("cac:BillingReference", ns));
                else
                    Set(root, "cac:BillingReference/cac:InvoiceDocumentReference/cbc:ID", invoice.BillingReference);
                // The counter goes into the cbc:UUID of the reference whose cbc:ID is ICV, which
                // is the slot the template provides.
                Set(root, "cac:AdditionalDocumentReference[cbc:ID='ICV']/cbc:UUID", details.LAST_ICV.ToString());
                // An empty PIH_Content, as on the first invoice of a chain, falls back to
                // FirstPIH. After that, SignInvoice stores each signed invoice's hash here for the
                // next invoice.
                Set(root, "cac:AdditionalDocumentReference[cbc:ID='PIH']/cac:Attachment/cbc:EmbeddedDocumentBinaryObject", string.IsNullOrEmpty(details.PIH_Content) ? FirstPIH : details.PIH_Content);

                Set(supplier, "cac:PartyIdentification/cbc:ID", invoice.SupplierParty.partyIdentification.ID);
                Set(supplier, "cac:PostalAddress/cbc:StreetName", invoice.SupplierParty.StreetName);
                Set(supplier, "cac:PostalAddress/cbc:BuildingNumber", invoice.SupplierParty.BuildingNumber);
                Set(supplier, "cac:PostalAddress/cbc:CitySubdivisionName", invoice.SupplierParty.CitySubdivisionName);
                Set(supplier, "cac:PostalAddress/cbc:CityName", invoice.SupplierParty.CityName);
                Set(supplier, "cac:PostalAddress/cbc:PostalZone", invoice.SupplierParty.PostalZone);
                Set(supplier, "cac:PostalAddress/cac:Country/cbc:IdentificationCode", invoice.SupplierParty.CountryCode);
                Set(supplier, "cac:PartyTaxScheme/cbc:CompanyID", invoice.SupplierParty.CompanyID);
                Set(supplier, "cac:PartyLegalEntity/cbc:RegistrationName", invoice.SupplierParty.RegistrationName);
                // The customer party gets only a VAT number and a name; the template has no
                // customer address.
                Set(customer, "cac:PartyTaxScheme/cbc:CompanyID", invoice.CustomerVAT);
                Set(customer, "cac:PartyLegalEntity/cbc:RegistrationName", invoice.CustomerName);

                Set(root, "cac:TaxTotal/cbc:TaxAmount", Amount(invoice.taxTotal.TaxAmount));
                var total = invoice.legalMonetaryTotal;
                Set(root, "cac:LegalMonetaryTotal/cbc:LineExtensionAmount", Amount(total.LineExtensionAmount));
                Set(root, "cac:LegalMonetaryTotal/cbc:TaxExclusiveAmount", Amount(total.TaxExclusiveAmount));
                Set(root, "cac:LegalMonetaryTotal/cbc:TaxInclusiveAmount", Amount(total.TaxInclusiveAmount));
                Set(root, "cac:LegalMonetaryTotal/cbc:AllowanceTotalAmount", Amount(total.AllowanceTotalAmount));
                Set(root, "cac:LegalMonetaryTotal/cbc:ChargeTotalAmount", Amount(total.ChargeTotalAmount));
                Set(root, "cac:LegalMonetaryTotal/cbc:PayableAmount", Amount(total.PayableAmount));

                XmlNode lineTemplate = root.SelectSingleNode("cac:InvoiceLine", ns);
                foreach (InvoiceLine line in invoice.InvoiceLines)
                {
                    // Each line is a deep copy of the pattern line, so its child elements and
                    // currencyID attributes come along.
                    XmlNode node = lineTemplate.CloneNode(true);
                    Set(node, "cbc:ID", line.ID);
                    Set(node, "cbc:InvoicedQuantity", line.Quantity.ToString(CultureInfo.InvariantCulture));
                    Set(node, "cbc:LineExtensionAmount", Amount(line.LineExtensionAmount));
                    Set(node, "cac:TaxTotal/cbc:TaxAmount", Amount(line.TaxAmount));
                    // RoundingAmount is the line amount plus its tax: 100 and 15 give "115.00".
                    Set(node, "cac:TaxTotal/cbc:RoundingAmount", Amount(line.LineExtensionAmount + line.TaxAmount));
                    Set(node, "cac:Item/cbc:Name", line.Name);
                    // The percent uses the same two-decimal format, so 15 is written as "15.00".
                    Set(node, "cac:Item/cac:ClassifiedTaxCategory/cbc:Percent", Amount(line.TaxPercent));
                    Set(node, "cac:Price/cbc:PriceAmount", Amount(line.PriceAmount));
                    // Inserting each copy before the pattern keeps the lines in list order. The
                    // pattern stays last until it is removed.
                    root.InsertBefore(node, lineTemplate);
                }
                // The pattern is removed after the loop, so an empty InvoiceLines list leaves the
                // invoice with no lines.
                root.RemoveChild(lineTemplate);
                // Every currencyID attribute in the document, including those in the cloned lines,
                // gets the invoice currency. This pass must run after the lines are built.
                foreach (XmlAttribute currency in doc.SelectNodes("//@currencyID"))
                    currency.Value = invoice.Currency;

                // Saving overwrites any earlier file for the same UUID, and the same path is
                // returned to the caller.
                doc.Save(Path_Of(invoice));
                return Path_Of(invoice);
            }
            catch (Exception ex)
            {
                _logger.LogError("saudi GenerateInvoiceXML " + invoice.UUID + " : " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Signs the generated invoice with the EGS unit's key and certificate. On success its hash
        /// becomes the details' PIH_Content (the next invoice's previous hash) and its QR QRCode.
        /// </summary>
        public static SignResult SignInvoice(Invoice invoice, string ClearanceStatus, ref ZATCAEGSDETAILSModel details)
        {
            // QRCode is cleared first, so a failed signing leaves it empty rather than holding the
            // previous invoice's QR.
            QRCode = "";
            var doc = new XmlDocument();
            // Signing reads the unsigned file that GenerateInvoiceXML saved for this UUID. A
            // missing file throws to the caller, because this method has no catch.
            doc.Load(Path_Of(invoice));
            // The stored token is base64 text, and its decoded UTF-8 string is the certificate
            // handed to the signer. The decoded value is also left in the static
            // Certificatecsiddecode.
            SaudiIntServiceSync.Certificatecsiddecode = Base64Decode(details.BINARY_SECURITY_TOKEN);
            // The static temporary response is replaced with this EGS unit's stored credentials.
            SaudiIntServiceApi.csidsResponseTemp = new ComplianceResponse { requestID = details.REQUEST_ID, binarySecurityToken = details.BINARY_SECURITY_TOKEN, secret = details.SECRET };
            SignResult result = new EInvoiceSigner().SignDocument(doc, SaudiIntServiceSync.Certificatecsiddecode, details.PRIVATE_KEY);
            if (!result.IsValid)
            {
                _logger.LogError("saudi SignInvoice " + invoice.UUID + " : " + result.ErrorMessage);
                // On failure the file stays unsigned, PIH_Content keeps the previous hash, and
                // QRCode stays empty.
                return result;
            }
            // The hash is taken from the signed document, so the next invoice's PIH refers to this
            // signed version.
            details.PIH_Content = new EInvoiceHashGenerator().GenerateEInvoiceHashing(result.SignedEInvoice).Hash;
            QRCode = new EInvoiceQRGenerator().GenerateEInvoiceQRCode(result.SignedEInvoice).QR;
            // The signed document replaces the unsigned one under the same file name.
            result.SignedEInvoice.Save(Path_Of(invoice));
            return result;
        }

        /// <summary>
        /// Onboarding: CSR and key, compliance CSID with the OTP, one compliance invoice of each kind
        /// the CSR's invoice type allows (standard 1xxx, simplified x1xx; invoice, credit and debit
        /// note), then the production CSID. The details are saved with the production credentials
        /// and a fresh invoice chain. False when a step fails; nothing is saved then.
        /// </summary>
        public static async Task<bool> SignInvoiceFirst(AccountingSupplierParty supplier, ZATCAEGSDETAILSModel details)
        {
            // The CSR uses the static CertificateConf and Environment set by
            // CreateCertificateConf. The private key comes back with it and is kept for signing.
            CsrResult csr = new CsrGenerator().GenerateCsr(CertificateConf, Environment);
            if (!csr.IsValid)
            {
                _logger.LogError("saudi CSR : " + csr.ErrorMessage);
                return false;
            }
            var api = new SaudiIntServiceApi();
            api.ComplianceRequest.csr = csr.Csr;
            // If the compliance call leaves no binarySecurityToken, there is no compliance CSID,
            // and the method stops before any sample is built.
            await api.compliance();
            if (string.IsNullOrEmpty(api.ComplianceResponse?.binarySecurityToken))
                return false;
            // Samples run on a separate details object that holds the compliance credentials, with
            // LAST_ICV 0 and no PIH. The first sample therefore gets ICV 1 and FirstPIH, and the
            // caller's own chain is untouched.
            var onboarding = new ZATCAEGSDETAILSModel { PRIVATE_KEY = csr.PrivateKey, BINARY_SECURITY_TOKEN = api.ComplianceResponse.binarySecurityToken, SECRET = api.ComplianceResponse.secret };
            string kinds = CertificateConf.InvoiceType ?? "";
            var samples = new List<Invoice>();
            // The first two characters of InvoiceType pick the sample kinds. "1100" gives six
            // samples, "0100" gives three, and a shorter or empty string gives fewer or none.
            for (int kind = 0; kind < 2; kind++)
            {
                if (kinds.Length <= kind || kinds[kind] != '1')
                    continue;
                foreach (string code in new[] { "388", "381", "383" })
                {
                    var sample = new Invoice
                    {
                        UUID = Guid.NewGuid().ToString(),
                        ID = "SME" + (samples.Count + 1).ToString("00000"),
                        IssueDate = DateTime.Now,
                        BillingReference = code == "388" ? "" : "SME00001",
                        invoiceTypeCode = new InvoiceTypeCode { id = code, Name = kind == 0 ? "0100000" : "0200000" },
                        SupplierParty = supplier,
                        CustomerName = "Compliance check",
                        CustomerVAT = kind == 0 ? "399999999900003" : "",
                        legalMonetaryTotal = new LegalMonetaryTotal { LineExtensionAmount = 100, TaxExclusiveAmount = 100, TaxInclusiveAmount = 115, PayableAmount = 115 },
                        taxTotal = new TaxTotal { TaxAmount = 15 },
                    };
                    // The amounts agree with each other: a 100 line at 15 percent gives 15 tax and
                    // 115 payable, matching the totals set above.
                    sample.InvoiceLines.Add(new InvoiceLine { ID = "1", Name = "Compliance check", Quantity = 1, PriceAmount = 100, LineExtensionAmount = 100, TaxAmount = 15, TaxPercent = 15 });
                    samples.Add(sample);
                }
            }
            // Samples are processed in order with onboarding passed by ref, so each sample's ICV
            // and PIH follow from the one before. The second sample gets ICV 2 and the first
            // sample's hash.
            foreach (Invoice sample in samples)
            {
                if (GenerateInvoiceXML(ref onboarding, sample) == "")
                    return false;
                // The second argument is "1" for kind 0 samples and "0" otherwise.
                SignResult signed = SignInvoice(sample, sample.invoiceTypeCode.Name == "0100000" ? "1" : "0", ref onboarding);
                if (!signed.IsValid)
                    return false;
                // invoiceHash is the PIH_Content that SignInvoice has just set, which is this
                // sample's own hash. The signed XML text is sent base64-encoded as UTF-8.
                string body = JsonConvert.SerializeObject(new InvoiceBody { invoiceHash = onboarding.PIH_Content, uuid = sample.UUID, invoice = Base64Encode(signed.SignedEInvoice.InnerXml) });
                await api.CallComplianceInvoiceAPI(body, api.ComplianceResponse.binarySecurityToken, api.ComplianceResponse.secret);
                // The sample file is deleted after sending, so onboarding leaves no sample files
                // in the Invoices folder.
                File.Delete(Path_Of(sample));
            }
            if (!await api.csids())
                return false;
            api.setApicsidsResponse();
            SaudiIntServiceApi.csidsResponseTemp = api.csidsResponse;
            // REQUEST_ID comes from the compliance response, while key, token and secret come from
            // the production response.
            details.REQUEST_ID = api.ComplianceResponse.requestID;
            details.PRIVATE_KEY = csr.PrivateKey;
            details.BINARY_SECURITY_TOKEN = api.csidsResponse.binarySecurityToken;
            details.SECRET = api.csidsResponse.secret;
            // The chain is reset, so the next invoice gets ICV 1 and FirstPIH.
            details.LAST_ICV = 0;
            details.PIH_Content = "";
            // The method's result is whatever the save reports.
            return SaudiIntServiceQuery.UpdateZATCA_EGS_DETAILS(_logger, details);
        }

        /// <summary>
        /// A null text encodes as an empty string.
        /// </summary>
        public static string Base64Encode(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? ""));
        /// <summary>
        /// A null input decodes to an empty string, and text that is not valid base64 throws
        /// FormatException.
        /// </summary>
        public static string Base64Decode(string base64) => Encoding.UTF8.GetString(Convert.FromBase64String(base64 ?? ""));
    }
}
