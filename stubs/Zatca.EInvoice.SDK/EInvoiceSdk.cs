// Stand-in for the ZATCA e-invoicing SDK (not the real one, which no registry serves): only the
// members SaudiIntUBL calls. It does the real work with BouncyCastle: an ECDSA secp256k1 key and
// PKCS#10 CSR, the invoice hash (C14N of the invoice without UBLExtensions, cac:Signature and the
// QR reference, SHA-256), the ECDSA signature over that hash, and the TLV QR code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Zatca.EInvoice.SDK.Contracts;
using Zatca.EInvoice.SDK.Contracts.Models;

namespace Zatca.EInvoice.SDK.Contracts.Models
{
    /// <summary>
    /// Builds a secp256k1 key pair and PKCS#10 request, and hashes, signs and makes QR codes for
    /// UBL invoices, using BouncyCastle and the .NET XML classes. SignDocument works on a copy. It
    /// drops any old UBLExtensions and returns IsValid false when the QR reference is missing. It
    /// hashes the copy through EInvoiceHashGenerator: C14N without comments, after removing
    /// UBLExtensions, cac:Signature and the QR reference, then SHA-256. It signs those hash bytes
    /// with ECDSA and writes the hash, signature and certificate into new UBLExtensions. Last, it
    /// fills the QR reference from EInvoiceQRGenerator, which reads those nodes back, so the QR
    /// step needs a document that already holds ds:X509Certificate. Each TLV length is written as
    /// one byte. CsrGenerator and SignDocument turn exceptions into ErrorMessage, while the hash
    /// and QR generators let them propagate.
    /// </summary>
    public enum EnvironmentType { NonProduction, Simulation, Production }

    public class CsrGenerationDto
    {
        public string CommonName, SerialNumber, OrganizationIdentifier, OrganizationUnitName, OrganizationName, CountryName, InvoiceType, LocationAddress, IndustryBusinessCategory;
    }

    public class CsrResult { public bool IsValid; public string Csr; public string PrivateKey; public string ErrorMessage; }
    public class SignResult { public bool IsValid; public XmlDocument SignedEInvoice; public string ErrorMessage; }
    public class HashResult { public bool IsValid; public string Hash; }
    public class QRResult { public bool IsValid; public string QR; }
}

namespace Zatca.EInvoice.SDK.Contracts
{
    public interface ICsrGenerator { CsrResult GenerateCsr(CsrGenerationDto dto, EnvironmentType environment); }
    public interface IEInvoiceSigner { SignResult SignDocument(XmlDocument eInvoice, string certificateContent, string privateKey); }
    public interface IEInvoiceHashGenerator { HashResult GenerateEInvoiceHashing(XmlDocument eInvoice); }
    public interface IEInvoiceQRGenerator { QRResult GenerateEInvoiceQRCode(XmlDocument signedEInvoice); }
}

namespace Zatca.EInvoice.SDK
{
    static class Ubl
    {
        public const string Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        public const string Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        public const string Ext = "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2";
        public const string Ds = "http://www.w3.org/2000/09/xmldsig#";

        public static XmlNamespaceManager Names(XmlDocument doc)
        {
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("cac", Cac);
            ns.AddNamespace("cbc", Cbc);
            ns.AddNamespace("ext", Ext);
            ns.AddNamespace("ds", Ds);
            return ns;
        }

        public static string Text(XmlDocument doc, string xpath) => doc.SelectSingleNode(xpath, Names(doc))?.InnerText ?? "";
    }

    public class CsrGenerator : ICsrGenerator
    {
        public CsrResult GenerateCsr(CsrGenerationDto dto, EnvironmentType environment)
        {
            try
            {
                var generator = new ECKeyPairGenerator();
                generator.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256k1, new SecureRandom()));
                AsymmetricCipherKeyPair keys = generator.GenerateKeyPair();

                var subject = new X509Name(new List<DerObjectIdentifier> { X509Name.C, X509Name.OU, X509Name.O, X509Name.CN },
                    new List<string> { dto.CountryName, dto.OrganizationUnitName, dto.OrganizationName, dto.CommonName });
                var details = new X509Name(new List<DerObjectIdentifier> { X509Name.Surname, X509Name.UID, X509Name.T, new DerObjectIdentifier("2.5.4.26"), X509Name.BusinessCategory },
                    new List<string> { dto.SerialNumber, dto.OrganizationIdentifier, dto.InvoiceType, dto.LocationAddress, dto.IndustryBusinessCategory });
                string template = environment == EnvironmentType.Production ? "ZATCA-Code-Signing" : environment == EnvironmentType.Simulation ? "PREZATCA-Code-Signing" : "TSTZATCA-Code-Signing";
                var extensions = new X509ExtensionsGenerator();
                extensions.AddExtension(new DerObjectIdentifier("1.3.6.1.4.1.311.20.2"), false, new DerPrintableString(template));
                extensions.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new GeneralName(GeneralName.DirectoryName, details)));
                var request = new Pkcs10CertificationRequest(new Asn1SignatureFactory("SHA256WITHECDSA", keys.Private), subject, keys.Public,
                    new DerSet(new AttributePkcs(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest, new DerSet(extensions.Generate()))));

                string pem = "-----BEGIN CERTIFICATE REQUEST-----\n" + Convert.ToBase64String(request.GetEncoded(), Base64FormattingOptions.InsertLineBreaks).Replace("\r", "") + "\n-----END CERTIFICATE REQUEST-----\n";
                return new CsrResult
                {
                    IsValid = true,
                    Csr = Convert.ToBase64String(Encoding.UTF8.GetBytes(pem)),
                    PrivateKey = Convert.ToBase64String(PrivateKeyInfoFactory.CreatePrivateKeyInfo(keys.Private).GetDerEncoded()),
                };
            }
            catch (Exception ex)
            {
                return new CsrResult { IsValid = false, ErrorMessage = ex.Message };
            }
        }
    }

    public class EInvoiceHashGenerator : IEInvoiceHashGenerator
    {
        /// <summary>
        /// SHA-256 of the canonical invoice without its signature parts and QR, in base64.
        /// </summary>
        public HashResult GenerateEInvoiceHashing(XmlDocument eInvoice)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(eInvoice.OuterXml);
            var ns = Ubl.Names(doc);
            foreach (XmlNode node in doc.SelectNodes("/*/ext:UBLExtensions | /*/cac:Signature | /*/cac:AdditionalDocumentReference[cbc:ID='QR']", ns))
                node.ParentNode.RemoveChild(node);
            var c14n = new XmlDsigC14NTransform(false);
            c14n.LoadInput(doc);
            using (var sha = SHA256.Create())
                return new HashResult { IsValid = true, Hash = Convert.ToBase64String(sha.ComputeHash((Stream)c14n.GetOutput(typeof(Stream)))) };
        }
    }

    public class EInvoiceSigner : IEInvoiceSigner
    {
        /// <summary>
        /// Signs a copy of the invoice: its hash, the ECDSA signature over that hash and the
        /// certificate go into UBLExtensions, and the QR into the template's QR reference.
        /// </summary>
        public SignResult SignDocument(XmlDocument eInvoice, string certificateContent, string privateKey)
        {
            try
            {
                var doc = new XmlDocument { PreserveWhitespace = eInvoice.PreserveWhitespace };
                doc.LoadXml(eInvoice.OuterXml);
                var ns = Ubl.Names(doc);
                foreach (XmlNode old in doc.SelectNodes("/*/ext:UBLExtensions", ns))
                    old.ParentNode.RemoveChild(old);
                XmlNode qr = doc.SelectSingleNode("/*/cac:AdditionalDocumentReference[cbc:ID='QR']/cac:Attachment/cbc:EmbeddedDocumentBinaryObject", ns);
                if (qr == null)
                    return new SignResult { IsValid = false, ErrorMessage = "the invoice has no QR reference" };
                new X509CertificateParser().ReadCertificate(Convert.FromBase64String(certificateContent));

                string hash = new EInvoiceHashGenerator().GenerateEInvoiceHashing(doc).Hash;
                ISigner signer = SignerUtilities.GetSigner("SHA-256withECDSA");
                signer.Init(true, PrivateKeyFactory.CreateKey(Convert.FromBase64String(privateKey)));
                byte[] digest = Convert.FromBase64String(hash);
                signer.BlockUpdate(digest, 0, digest.Length);
                string signature = Convert.ToBase64String(signer.GenerateSignature());

                XmlElement Add(XmlNode parent, string prefix, string uri, string name, string text = null)
                {
                    XmlElement element = doc.CreateElement(prefix, name, uri);
                    if (text != null) element.InnerText = text;
                    parent.AppendChild(element);
                    return element;
                }
                XmlElement extensions = doc.CreateElement("ext", "UBLExtensions", Ubl.Ext);
                doc.DocumentElement.PrependChild(extensions);
                XmlElement content = Add(Add(extensions, "ext", Ubl.Ext, "UBLExtension"), "ext", Ubl.Ext, "ExtensionContent");
                XmlElement ds = Add(content, "ds", Ubl.Ds, "Signature");
                XmlElement reference = Add(Add(ds, "ds", Ubl.Ds, "SignedInfo"), "ds", Ubl.Ds, "Reference");
                reference.SetAttribute("Id", "invoiceSignedData");
                Add(reference, "ds", Ubl.Ds, "DigestValue", hash);
                Add(ds, "ds", Ubl.Ds, "SignatureValue", signature);
                Add(Add(Add(ds, "ds", Ubl.Ds, "KeyInfo"), "ds", Ubl.Ds, "X509Data"), "ds", Ubl.Ds, "X509Certificate", certificateContent);

                qr.InnerText = new EInvoiceQRGenerator().GenerateEInvoiceQRCode(doc).QR;
                return new SignResult { IsValid = true, SignedEInvoice = doc };
            }
            catch (Exception ex)
            {
                return new SignResult { IsValid = false, ErrorMessage = ex.Message };
            }
        }
    }

    public class EInvoiceQRGenerator : IEInvoiceQRGenerator
    {
        /// <summary>
        /// Base64 TLV: seller, VAT number, time, total with VAT, VAT, hash, signature, public key,
        /// and for simplified invoices (type name 02...) the certificate's signature.
        /// </summary>
        public QRResult GenerateEInvoiceQRCode(XmlDocument signedEInvoice)
        {
            var doc = signedEInvoice;
            X509Certificate certificate = new X509CertificateParser().ReadCertificate(Convert.FromBase64String(Ubl.Text(doc, "//ds:X509Certificate")));
            var tlv = new MemoryStream();
            void Tag(int tag, byte[] value)
            {
                tlv.WriteByte((byte)tag);
                tlv.WriteByte((byte)value.Length);
                tlv.Write(value, 0, value.Length);
            }
            Tag(1, Encoding.UTF8.GetBytes(Ubl.Text(doc, "/*/cac:AccountingSupplierParty//cac:PartyLegalEntity/cbc:RegistrationName")));
            Tag(2, Encoding.UTF8.GetBytes(Ubl.Text(doc, "/*/cac:AccountingSupplierParty//cac:PartyTaxScheme/cbc:CompanyID")));
            Tag(3, Encoding.UTF8.GetBytes(Ubl.Text(doc, "/*/cbc:IssueDate") + "T" + Ubl.Text(doc, "/*/cbc:IssueTime")));
            Tag(4, Encoding.UTF8.GetBytes(Ubl.Text(doc, "/*/cac:LegalMonetaryTotal/cbc:TaxInclusiveAmount")));
            Tag(5, Encoding.UTF8.GetBytes(Ubl.Text(doc, "/*/cac:TaxTotal/cbc:TaxAmount")));
            Tag(6, Encoding.UTF8.GetBytes(Ubl.Text(doc, "//ds:SignedInfo/ds:Reference/ds:DigestValue")));
            Tag(7, Encoding.UTF8.GetBytes(Ubl.Text(doc, "//ds:SignatureValue")));
            Tag(8, SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(certificate.GetPublicKey()).GetDerEncoded());
            XmlNode type = doc.SelectSingleNode("/*/cbc:InvoiceTypeCode/@name", Ubl.Names(doc));
            if (type != null && type.Value.StartsWith("02"))
                Tag(9, certificate.GetSignature());
            return new QRResult { IsValid = true, QR = Convert.ToBase64String(tlv.ToArray()) };
        }
    }
}
