/*
 * Produces a CMS (PKCS #7) signature over the bytes of InputFile with the inherited Certificate
 * and writes it to OutputFile as raw DER or PEM. Sign reads the whole file and builds a SignedCms.
 * It adds a local signing time before signing when asked. For trusted time it sends the finished
 * signature value to a TSA and attaches the returned token as an unsigned attribute through Bouncy
 * Castle. The TSA properties are read only on that trusted path, and library and network failures
 * are turned into the project's own exception types.
 */
using iTextSharp.text.pdf.security;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace eSign.Core.Signatures
{
    /// <summary>
    /// Message signer class
    /// </summary>
    public class MessageSigner : Signer
    {
        /// <summary>
        /// True makes SignedCms leave the content out of the message, so a verifier must supply the
        /// original file; the parameterless constructor chooses this.
        /// </summary>
        private readonly bool _detached;

        public MessageSigner() : this(true)
        {
        }

        public MessageSigner(bool detached)
        {
            _detached = detached;
        }

        public SigningTimeType SigningTimeType { get; set; }

        public HashAlgorithm TimestampingHashAlgorithm { get; set; }

        public string TSAServer { get; set; }
        public string TSAUserName { get; set; }
        public string TSAPassword { get; set; }

        public CryptoMessageFormat Format { get; set; }


        public override bool Sign()
        {
            // Checked before any file is read, so a missing TSA address fails at once instead of
            // after the signing key has been used.
            if (SigningTimeType == SigningTimeType.Trusted && string.IsNullOrEmpty(TSAServer))
            {
                throw new ArgumentException("Unknown TSA server.");
            }

            try
            {
                var data = GetInputData();

                // The content type is PKCS #7 data, and the detached flag decides whether these
                // bytes are embedded in the encoded output.
                var signedCms = new SignedCms(new System.Security.Cryptography.Pkcs.ContentInfo(Oids.OidPkcs7Data, data), _detached);
                // The digest follows the certificate's own signature algorithm, SHA-256 when it is
                // not a known one.
                Oids.TryGetAlgorithmsFromSignatureOid(Certificate.SignatureAlgorithm.Value, out _, out var digestOid);
                // Only the signer's own certificate is embedded, not its chain.
                var signer = new CmsSigner(Certificate)
                {
                    IncludeOption = X509IncludeOption.EndCertOnly,
                    DigestAlgorithm = new Oid(digestOid)
                };

                // A local signing time goes into the signed attributes, so it must be added before
                // ComputeSignature and is covered by the signature; it is taken from the current
                // UTC clock.
                if (SigningTimeType == SigningTimeType.Local)
                {
                    // Microsoft Cryptography Libraries version of local signing
                    var signingTimePkcs9 = new Pkcs9SigningTime(DateTime.UtcNow);
                    signer.SignedAttributes.Add(new CryptographicAttributeObject(signingTimePkcs9.Oid,
                        new AsnEncodedDataCollection(signingTimePkcs9)));
                }

                signedCms.ComputeSignature(signer);

                var signatureData = signedCms.Encode();

                // The timestamp is taken over the finished signature value, so it can only be
                // added after Encode, and it is stored as an unsigned attribute that leaves that
                // signature valid.
                if (SigningTimeType == SigningTimeType.Trusted)
                {
                    // Use Bouncy Castle library to add trusted signing time to the message
                    var dataWithTimestamp = AddTimestampBc(signatureData);
                    SetOutput(dataWithTimestamp);
                }
                else
                {
                    SetOutput(signatureData);
                }
            }
            catch (CryptographicException ex)
            {
                // Cancellation is detected by matching the exception text, so a cancelled key
                // prompt surfaces as OperationCanceledException while other cryptographic errors
                // are rethrown unchanged.
                if (ex.Message.Contains("The operation was canceled by the user"))
                {
                    throw new OperationCanceledException("The operation was canceled by the user.", ex);
                }

                throw;
            }
            catch (SocketException ex)
            {
                // Network errors are attributed to the TSA by looking for the timestamp call in
                // the stack trace; anything else becomes a generic signing error.
                if (ex.StackTrace.Contains("GetTimeStampToken"))
                {
                    throw new TimeStampRequestException("Error request TSA server", ex);
                }

                throw new UnknownSigningErrorException("Unknown networking error during signing", ex);
            }
            catch (WebException ex)
            {
                if (ex.StackTrace.Contains("TSAClientBouncyCastle.GetTSAResponse"))
                {
                    throw new TimeStampRequestException("Error request TSA server", ex);
                }

                throw new UnknownSigningErrorException("Unknown networking error during signing", ex);
            }
            catch (InvalidCertificateException)
            {
                // Rethrown as is so the catch-all below does not wrap it.
                throw;
            }
            catch (Exception ex)
            {
                // Messages containing Invalid TSA are reported as a configuration problem rather
                // than a signing failure.
                if (ex.Message.Contains("Invalid TSA") || (ex is WebException && ex.StackTrace.Contains("GetTimeStampToken")))
                {
                    throw new TSAConfigException("Invalid TSA configuration", ex);
                }

                throw new UnknownSigningErrorException("Error signing message", ex);
            }

            return true;
        }

        /// <summary>
        /// Parses the encoded message, takes its first signer and timestamps that signer's
        /// signature bytes. The token's ASN.1 sequence becomes the value of a
        /// signature-timestamp-token attribute, which replaces the signer's whole unsigned
        /// attribute set, and the rebuilt signer store is encoded again.
        /// </summary>
        private byte[] AddTimestampBc(byte[] signatureData)
        {
            var signedData = new CmsSignedData(signatureData);
            var signerStore = signedData.GetSignerInfos();
            SignerInformation signer = null;
            foreach (SignerInformation item in signerStore.GetSigners())
            {
                signer = item;
                break;
            }

            var signature = signer.GetSignature();
            var timestamp = RequestTimestamp(signature);

            var input = new Asn1InputStream(new MemoryStream(timestamp));
            var timestampObj = (Asn1Sequence)input.ReadObject();
            var timestampAttr = new Org.BouncyCastle.Asn1.Cms.Attribute(
                Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.IdAASignatureTimeStampToken, new DerSet((Asn1Encodable)timestampObj));
            var v = new Asn1EncodableVector();
            v.Add(timestampAttr);
            var attributeTable = new AttributeTable(v);
            signer = SignerInformation.ReplaceUnsignedAttributes(signer, attributeTable);

            var signerList = new List<SignerInformation> { signer };
            signedData = CmsSignedData.ReplaceSigners(signedData, new SignerInformationStore(signerList));

            return signedData.GetEncoded();
        }

        /// <summary>
        /// Hashes the data locally with TimestampingHashAlgorithm and gives the client the matching
        /// algorithm, so the digest in the request agrees with its declared algorithm; 4096 is the
        /// size estimate passed to the client.
        /// </summary>
        private byte[] RequestTimestamp(byte[] data)
        {
            var tsa = new TSAClientBouncyCastle(TSAServer, TSAUserName, TSAPassword, 4096,
                DigestUtils.GetTSPHashAlgorithm(TimestampingHashAlgorithm));

            var hash = DigestUtils.ComputeDigest(data, TimestampingHashAlgorithm);

            return tsa.GetTimeStampToken(hash);
        }

        /// <summary>
        /// Reads the whole input into one array in chunks of at most 4096 bytes. For a 10000-byte
        /// file the reads are 4096, 4096 and 1808, after which the requested count is 0 and the
        /// loop ends; an empty file yields an empty array.
        /// </summary>
        private byte[] GetInputData()
        {
            using (var file = File.OpenRead(InputFile))
            {
                var buffer = new byte[file.Length];

                var position = 0;
                var read = 0;

                while ((read = file.Read(buffer, position, Math.Min(4096, buffer.Length - position))) > 0)
                {
                    position += read;
                }

                return buffer;
            }
		}

		/// <summary>
		/// Creates the output folder when needed and overwrites the file. PEM output wraps Base64
		/// text, broken into lines of 76 characters, between BEGIN CMS and END CMS lines, with no
		/// newline after the last one; otherwise the raw bytes are written.
		/// </summary>
		private void SetOutput(byte[] data)
        {
            var folderName = Path.GetDirectoryName(OutputFile);
            if (!string.IsNullOrEmpty(folderName) && !Directory.Exists(folderName))
            {
                Directory.CreateDirectory(folderName);
            }

            using (var fs = File.Open(OutputFile, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                if (Format == CryptoMessageFormat.PEM)
                {
                    using (var sw = new StreamWriter(fs))
                    {
                        sw.WriteLine("-----BEGIN CMS-----");
                        var value = Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks);
                        sw.WriteLine(value);
                        sw.Write("-----END CMS-----");
                    }
                }
                else
                {
                    fs.Write(data, 0, data.Length);
                }
            }
        }
    }
}
