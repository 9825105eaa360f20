// Stand-in for the ZATCA e-invoicing (Fatoora) API (not the real service), under {BaseUrl} =
// http://127.0.0.1:PORT/zatca. It issues compliance and production CSIDs from the CSRs it is sent
// (certificates signed by its own CA key), and checks every invoice it is sent: the hash
// recomputed from the invoice, the ECDSA signature against the certificate it issued to the
// caller, the UUID, and for reporting or clearance the kind of invoice. Cleared invoices come back
// with its own QR. State is kept in memory.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.Json;
using System.Xml;

public static class ZatcaApi
{
    class Csid
    {
        public string RequestId, Secret;
        public X509Certificate2 Certificate;
        public bool Production;
        public HashSet<string> Passed = new();
    }

    static readonly ECDsa CaKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    static readonly ConcurrentDictionary<string, Csid> Csids = new();
    const string Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
    const string Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";

    public static void Map(WebApplication app)
    {
        app.MapPost("/zatca/compliance", async (HttpRequest request) =>
        {
            string otp = request.Headers["OTP"].ToString();
            // Any six digits pass here. ZATCA checks the OTP against the one issued for the
            // taxpayer on the Fatoora portal.
            if (otp.Length != 6 || !otp.All(char.IsDigit))
                return Results.Json(new { errorCode = "Invalid-OTP", errorMessage = "The OTP is missing or invalid" }, statusCode: 400);
            try
            {
                using var body = await JsonDocument.ParseAsync(request.Body);
                string pem = Encoding.UTF8.GetString(Convert.FromBase64String(body.RootElement.GetProperty("csr").GetString()));
                var csr = CertificateRequest.LoadSigningRequestPem(pem, HashAlgorithmName.SHA256);
                return Results.Json(Issue(csr.SubjectName, csr.PublicKey, new Csid { RequestId = RandomNumberGenerator.GetInt32(1, int.MaxValue).ToString() }));
            }
            catch (Exception ex)
            {
                return Results.Json(new { errorCode = "Invalid-CSR", errorMessage = ex.Message }, statusCode: 400);
            }
        });

        app.MapPost("/zatca/compliance/invoices", async (HttpRequest request) =>
        {
            if (Caller(request) is not { Production: false } csid)
                return Results.Unauthorized();
            var (invoice, errors) = await Check(request, csid);
            if (errors.Count == 0)
                csid.Passed.Add(Text(invoice, "cbc:InvoiceTypeCode/@name") + Text(invoice, "cbc:InvoiceTypeCode"));
            return Answer(errors, null, null);
        });

        app.MapPost("/zatca/production/csids", async (HttpRequest request) =>
        {
            if (Caller(request) is not { Production: false } csid)
                return Results.Unauthorized();
            using var body = await JsonDocument.ParseAsync(request.Body);
            if (body.RootElement.GetProperty("compliance_request_id").GetString() != csid.RequestId)
                return Results.Json(new { code = "Invalid-Request-ID", message = "No compliance CSID with this request id" }, statusCode: 400);
            // One passed compliance invoice of any type is enough here. ZATCA expects the
            // compliance checks for the invoice types the CSR was onboarded for before it issues a
            // production CSID.
            if (csid.Passed.Count == 0)
                return Results.Json(new { code = "Missing-ComplianceSteps", message = "No compliance invoice has passed" }, statusCode: 400);
            var cert = csid.Certificate;
            return Results.Json(Issue(cert.SubjectName, cert.PublicKey, new Csid { RequestId = csid.RequestId, Production = true }));
        });

        app.MapPost("/zatca/invoices/reporting/single", (HttpRequest request) => Submit(request, false));
        app.MapPost("/zatca/invoices/clearance/single", (HttpRequest request) => Submit(request, true));
    }

    static object Issue(X500DistinguishedName subject, PublicKey key, Csid csid)
    {
        var request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256);
        byte[] serial = RandomNumberGenerator.GetBytes(8);
        csid.Certificate = request.Create(new X500DistinguishedName("CN=ZATCA stand-in CA"), X509SignatureGenerator.CreateForECDsa(CaKey), DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1), serial);
        csid.Secret = Convert.ToBase64String(RandomNumberGenerator.GetBytes(24));
        string token = Convert.ToBase64String(Encoding.ASCII.GetBytes(Convert.ToBase64String(csid.Certificate.RawData)));
        Csids[token] = csid;
        return new { requestID = csid.RequestId, dispositionMessage = "ISSUED", binarySecurityToken = token, secret = csid.Secret };
    }

    static Csid Caller(HttpRequest request)
    {
        string header = request.Headers.Authorization.ToString();
        if (!header.StartsWith("Basic "))
            return null;
        string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(':', 2);
        return pair.Length == 2 && Csids.TryGetValue(pair[0], out var csid) && csid.Secret == pair[1] ? csid : null;
    }

    static string Text(XmlDocument doc, string xpath) => doc.DocumentElement.SelectSingleNode(xpath, Names(doc))?.InnerText ?? "";

    static XmlNamespaceManager Names(XmlDocument doc)
    {
        var ns = new XmlNamespaceManager(doc.NameTable);
        ns.AddNamespace("cac", Cac);
        ns.AddNamespace("cbc", Cbc);
        ns.AddNamespace("ext", "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2");
        ns.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
        return ns;
    }

    /// <summary>SHA-256 of the canonical invoice without UBLExtensions, cac:Signature and the QR reference.</summary>
    static byte[] Hash(XmlDocument invoice)
    {
        var doc = new XmlDocument { PreserveWhitespace = true };
        doc.LoadXml(invoice.OuterXml);
        foreach (XmlNode node in doc.SelectNodes("/*/ext:UBLExtensions | /*/cac:Signature | /*/cac:AdditionalDocumentReference[cbc:ID='QR']", Names(doc)))
            node.ParentNode.RemoveChild(node);
        var c14n = new XmlDsigC14NTransform(false);
        c14n.LoadInput(doc);
        return SHA256.HashData((Stream)c14n.GetOutput(typeof(Stream)));
    }

    static async Task<(XmlDocument, List<(string code, string message)>)> Check(HttpRequest request, Csid csid)
    {
        var errors = new List<(string, string)>();
        var invoice = new XmlDocument { PreserveWhitespace = true };
        using var body = await JsonDocument.ParseAsync(request.Body);
        try
        {
            invoice.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(body.RootElement.GetProperty("invoice").GetString())));
        }
        catch (Exception ex)
        {
            errors.Add(("invalid-invoice", ex.Message));
            return (invoice, errors);
        }
        string hash = Convert.ToBase64String(Hash(invoice));
        if (hash != body.RootElement.GetProperty("invoiceHash").GetString() || hash != Text(invoice, "//ds:DigestValue"))
            errors.Add(("invalidInvoiceHash", "The invoice hash does not match the invoice"));
        if (Text(invoice, "cbc:UUID") != body.RootElement.GetProperty("uuid").GetString())
            errors.Add(("invalid-uuid", "The UUID does not match the invoice"));
        if (Text(invoice, "//ds:X509Certificate") != Convert.ToBase64String(csid.Certificate.RawData))
            errors.Add(("certificate-mismatch", "The invoice is not signed with the caller's certificate"));
        else
        {
            using ECDsa key = csid.Certificate.GetECDsaPublicKey();
            byte[] signature = Convert.FromBase64String(Text(invoice, "//ds:SignatureValue"));
            if (!key.VerifyData(Convert.FromBase64String(hash), signature, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence))
                errors.Add(("invalidSignature", "The signature does not match the invoice hash"));
        }
        return (invoice, errors);
    }

    static IResult Answer(List<(string code, string message)> errors, string status, object extra)
    {
        var result = new Dictionary<string, object>
        {
            ["validationResults"] = new { status = errors.Count == 0 ? "PASS" : "ERROR", warningMessages = Array.Empty<object>(), errorMessages = errors.Select(e => new { type = "ERROR", e.code, e.message }) },
        };
        if (status != null)
            result[status.StartsWith("clearance") ? "clearanceStatus" : "reportingStatus"] = errors.Count == 0 ? (status == "clearance" ? "CLEARED" : "REPORTED") : (status == "clearance" ? "NOT_CLEARED" : "NOT_REPORTED");
        if (extra != null && errors.Count == 0)
            result["clearedInvoice"] = extra;
        return Results.Json(result, statusCode: errors.Count == 0 ? 200 : 400);
    }

    /// <summary>Reporting takes simplified invoices (type name 02...), clearance standard ones (01...).</summary>
    static async Task<IResult> Submit(HttpRequest request, bool clearance)
    {
        if (Caller(request) is not { Production: true } csid)
            return Results.Unauthorized();
        var (invoice, errors) = await Check(request, csid);
        if (errors.Count == 0 && !Text(invoice, "cbc:InvoiceTypeCode/@name").StartsWith(clearance ? "01" : "02"))
            errors.Add(("invalid-invoice-type", clearance ? "Only standard invoices are cleared" : "Only simplified invoices are reported"));
        string cleared = null;
        if (clearance && errors.Count == 0)
        {
            XmlNode qr = invoice.DocumentElement.SelectSingleNode("cac:AdditionalDocumentReference[cbc:ID='QR']/cac:Attachment/cbc:EmbeddedDocumentBinaryObject", Names(invoice));
            byte[] hash = Hash(invoice);
            var tlv = new MemoryStream();
            void Tag(int tag, byte[] value) { tlv.WriteByte((byte)tag); tlv.WriteByte((byte)value.Length); tlv.Write(value); }
            foreach (var (tag, xpath) in new[] { (1, "cac:AccountingSupplierParty//cbc:RegistrationName"), (2, "cac:AccountingSupplierParty//cac:PartyTaxScheme/cbc:CompanyID"), (4, "cac:LegalMonetaryTotal/cbc:TaxInclusiveAmount"), (5, "cac:TaxTotal/cbc:TaxAmount") })
            {
                Tag(tag, Encoding.UTF8.GetBytes(Text(invoice, xpath)));
                if (tag == 2) Tag(3, Encoding.UTF8.GetBytes(Text(invoice, "cbc:IssueDate") + "T" + Text(invoice, "cbc:IssueTime")));
            }
            Tag(6, Encoding.UTF8.GetBytes(Convert.ToBase64String(hash)));
            Tag(7, Encoding.UTF8.GetBytes(Convert.ToBase64String(CaKey.SignData(hash, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence))));
            Tag(8, CaKey.ExportSubjectPublicKeyInfo());
            qr.InnerText = Convert.ToBase64String(tlv.ToArray());
            cleared = Convert.ToBase64String(Encoding.UTF8.GetBytes(invoice.OuterXml));
        }
        return Answer(errors, clearance ? "clearance" : "reporting", cleared);
    }
}
