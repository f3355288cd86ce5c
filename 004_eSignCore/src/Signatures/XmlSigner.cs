using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace eSign.Core.Signatures
{
    /// <summary>
    /// Signs an XML document with an enveloped XML-DSig signature (RSA-SHA256) appended to the
    /// root element.
    /// </summary>
    public class XmlSigner : Signer
    {
        public override bool Sign()
        {
            // Whitespace is kept, since the digest covers the document exactly as stored.
            var document = new XmlDocument { PreserveWhitespace = true };
            document.Load(InputFile);

            var signedXml = new SignedXml(document) { SigningKey = Certificate.GetRSAPrivateKey() };
            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;

            // The empty URI references the whole document; the enveloped transform leaves the
            // signature itself out of the digest.
            var reference = new Reference(string.Empty) { DigestMethod = SignedXml.XmlDsigSHA256Url };
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);

            var keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(Certificate));
            signedXml.KeyInfo = keyInfo;

            signedXml.ComputeSignature();
            document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
            document.Save(OutputFile);

            return true;
        }
    }
}
