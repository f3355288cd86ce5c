/*
 * Wraps one X509Certificate2 and answers questions about it: its subject fields, its chain,
 * whether today falls in its validity period, and whether it is revoked via OCSP or CRL. Validate
 * checks the dates first, then OCSP, and consults CRL only when crlCheck is set and OCSP did not
 * report good. The OCSP path takes the issuer from the built chain and POSTs a request. It accepts
 * the answer only when it is signed by that issuer or by a delegated OCSP responder. The CRL path
 * reads distribution-point URLs from the certificate and tries them in order; many network and
 * parse errors are caught and become false or null results.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using iTextSharp.text.pdf.security;
using System.Linq;
using System;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace eSign.Core.Signatures
{
    public class CertificateManager
    {
        #region Fields

        private X509Certificate2 _cert;

        /// <summary>
        /// Filled on first read of SubjectInfo and then reused for the life of the object.
        /// </summary>
        private Dictionary<string, string> _subjectInfo;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cert"></param>
        public CertificateManager(X509Certificate2 cert)
        {
            _cert = cert;
        }

        #endregion

        #region Properties

        public X509Certificate2 Certificate { get { return _cert; } }

        /// <summary>
        /// Thông tin chứng chỉ (Subject)
        /// </summary>
        public Dictionary<string, string> SubjectInfo
        {
            get
            {
                // Only the first read parses the subject; later reads return the same dictionary
                // instance.
                if (_subjectInfo == null) _subjectInfo = GetSubjectInfo();
                return _subjectInfo;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Splits the subject on commas, then each part on '='. Example: "CN=A, O=B" gives
        /// {"CN":"A","O":"B"}. A part with no '=' maps to an empty string. Dictionary.Add throws on
        /// a repeated key and the catch drops it, so only the first value of a repeated attribute
        /// is kept.
        /// </summary>
        private Dictionary<string, string> GetSubjectInfo()
        {
            var dict = new Dictionary<string, string>();
            string[] parts = _cert.Subject.Split(',');
            foreach (string st in parts)
            {
                try
                {
                    var kv = st.Split('=');
                    if (kv.Length > 1) dict.Add(kv[0].Trim(), kv[1].Trim());
                    else dict.Add(kv[0].Trim(), string.Empty);
                }
                catch { }
            }
            return dict;
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Chọn chứng thư số có thể ký
        /// </summary>
        /// <returns></returns>
        public static CertificateManager SelectCertificate()
        {
            // The StoreLocation-only constructor opens the current user's personal ("My") store.
            // The Windows selection dialog returns an empty collection when the user cancels,
            // which gives null here.
            X509Store store = new X509Store(StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509CertificateCollection col = X509Certificate2UI.SelectFromCollection(store.Certificates, "Chứng chỉ", "Vui lòng chọn chứng chỉ!", X509SelectionFlag.SingleSelection);
            store.Close();

            return col.Count > 0 ? new CertificateManager((X509Certificate2)col[0]) : null;
        }

        /// <summary>
        /// Xác thực chứng thư số ký
        /// </summary>
        /// <returns></returns>
        public bool Validate(bool crlCheck)
        {
            // A certificate outside its validity dates fails at once. An OCSP good answer succeeds
            // without any CRL download. Otherwise the result is the CRL check when crlCheck is
            // true, and false when it is not.
            if (!CheckValidityCert(_cert)) return false;
            if (CheckCertOCSP(_cert)) return true;
            return crlCheck && CheckCertCRL(_cert);
        }

        /// <summary>
        /// Same as Validate(true), so CRL fallback is enabled.
        /// </summary>
        public bool Validate()
        {
            return Validate(true);
        }

        /// <summary>
        /// Kiểm tra thu hồi bằng OCSP: true nếu bị thu hồi, false nếu còn hiệu lực, null nếu không có trả lời hợp lệ
        /// </summary>
        public bool? IsRevokedByOCSP()
        {
            // GetOCSPStatus returning true means a good answer, which maps to false. A matching
            // revoked entry maps to true. Every other outcome maps to null: a request failure, a
            // bad signature, or a stale or non-matching response.
            string strOcspURL = CertificateUtil.GetOcspUrl(new X509CertificateParser().ReadCertificate(_cert.RawData));
            if (GetOCSPStatus(strOcspURL, _cert, out bool revoked)) return false;
            return revoked ? true : (bool?)null;
        }

        /// <summary>
        /// Kiểm tra thu hồi bằng CRL: true nếu bị thu hồi, false nếu không, null nếu không lấy được CRL
        /// </summary>
        public bool? IsRevokedByCRL()
        {
            // When any CRL was parsed, the result is the inverse of the "good" result; when none
            // could be read, the result is null.
            bool good = GetCrlStatus(_cert, out bool found);
            return found ? !good : (bool?)null;
        }

        private bool CheckCertOCSP(X509Certificate2 X509cert2)
        {
            string strOcspURL = CertificateUtil.GetOcspUrl(new X509CertificateParser().ReadCertificate(X509cert2.RawData));
            return GetOCSPStatus(strOcspURL, X509cert2);
        }

        private bool CheckCertCRL(X509Certificate2 cert)
        {
            return GetCrlStatus(cert);
        }

        /// <summary>
        /// Only the NotBefore/NotAfter range is checked here, against the current local time; chain
        /// and revocation are handled elsewhere.
        /// </summary>
        private bool CheckValidityCert(X509Certificate2 cert)
        {
            var bouncyCert = new X509CertificateParser().ReadCertificate(cert.RawData);
            var now = DateTime.Now;
            return bouncyCert.IsValid(now);
        }

        bool CheckCertOCSP()
        {
            string strOcspURL = CertificateUtil.GetOcspUrl(new X509CertificateParser().ReadCertificate(_cert.RawData));
            return GetOCSPStatus(strOcspURL, _cert);
        }

        /// <summary>
        /// The extension value is an OCTET STRING that wraps the real DER structure, so it is
        /// parsed twice: first to unwrap the octets, then to read their contents.
        /// </summary>
        private static Asn1Object GetExtensionValue(X509Certificate cert, string oid)
        {
            byte[] bytes = cert.GetExtensionValue(new DerObjectIdentifier(oid)).GetDerEncoded();
            if (bytes == null)
                return null;
            return new Asn1InputStream(new MemoryStream(((Asn1OctetString)new Asn1InputStream(new MemoryStream(bytes)).ReadObject()).GetOctets())).ReadObject();
        }

        /// <summary>
        /// Only URI names from full-name distribution points are collected; relative names and
        /// other general-name types are skipped. Any exception during parsing is swallowed, and the
        /// URLs gathered so far are returned.
        /// </summary>
        public static List<string> GetCRLURLs(X509Certificate certificate)
        {
            List<string> list = new List<string>();
            try
            {
                Asn1Object extensionValue = GetExtensionValue(certificate, X509Extensions.CrlDistributionPoints.Id);
                if (extensionValue == null)
                    return null;
                foreach (DistributionPoint distributionPoint in CrlDistPoint.GetInstance(extensionValue).GetDistributionPoints())
                {
                    DistributionPointName distributionPointName = distributionPoint.DistributionPointName;
                    if (distributionPointName.PointType == DistributionPointName.FullName)
                    {
                        foreach (GeneralName generalName in ((GeneralNames)distributionPointName.Name).GetNames())
                        {
                            if (generalName.TagNo == GeneralName.UniformResourceIdentifier)
                            {
                                DerIA5String instance = DerIA5String.GetInstance((Asn1TaggedObject)generalName.ToAsn1Object(), false);
                                list.Add(instance.GetString());
                            }
                        }
                    }
                }
            }
            catch { }
            return list;
        }

        private bool GetCrlStatus(X509Certificate2 X509cert2)
        {
            return GetCrlStatus(X509cert2, out _);
        }

        private bool GetCrlStatus(X509Certificate2 X509cert2, out bool crlFound)
        {
            byte[] crlData = null;
            bool bResult = false;
            X509CertificateParser certParser = new X509CertificateParser();
            X509Certificate cert = certParser.ReadCertificate(X509cert2.RawData);
            List<string> crlUri = GetCRLURLs(cert);
            X509Crl crl = null;
            int i = 0;
            // URLs are tried in order, and the loop stops at the first one whose attempt runs the
            // finally block to its end. bResult stays false when no CRL is read.
            while(i < crlUri.Count)
            {
                bool done = false;
                string uri = crlUri[i];
                i++;
                try
                {
                    // The finally block runs even when the download throws. So after a network
                    // error it falls back to reading a file named after the URL's last path
                    // segment, relative to the current directory; a URL ending in /ca.crl opens
                    // ca.crl.
                    try
                    {
                        using (WebClient wc = new WebClient())
                        {
                            crlData = wc.DownloadData(new Uri(uri));
                        }
                    }
                    finally
                    {
                        // Lấy file CRL tại đường dẫn
                        if (crlData != null)
                            crl = new X509CrlParser().ReadCrl(crlData);
                        else
                        {
                            var arrUri = uri.Split('/');
                            uri = arrUri[arrUri.Length - 1];
                            StreamReader sr = new StreamReader(uri);
                            crl = new X509CrlParser().ReadCrl(sr.BaseStream);
                        }
                        if (crl != null)
                            bResult = !crl.IsRevoked(cert);
                        done = true;
                    }
                }
                catch { }
                // If the finally block threw, for example because the local file is missing or
                // unparsable, done stays false and the next URL is tried.
                if (done) break;
            }       
                  
            crlFound = crl != null;
            return bResult;
        }

        private bool GetOCSPStatus(string uri, X509Certificate2 cert)
        {
            return GetOCSPStatus(uri, cert, out _);
        }

        /// <summary>
        /// Returns true only when a signed, fresh response has a good entry for this serial.
        /// revoked is set separately when a matching revoked entry is seen. Any exception gives
        /// false, with revoked left false.
        /// </summary>
        private bool GetOCSPStatus(string uri, X509Certificate2 cert, out bool revoked)
        {
            var bResult = true;
            revoked = false;

            try
            {
                // Chain element 0 is the certificate itself, so the issuer is taken from position
                // 1; a chain with a single element throws and lands in the catch.
                var issuerCert = GetChain()[1] as X509Certificate2;

                var certParser = new X509CertificateParser();
                var bcCert = certParser.ReadCertificate(cert.RawData);
                var bcIssuerCert = certParser.ReadCertificate(issuerCert.RawData);

                var basicOcspResp = GetBasicOCSPResp(bcCert, bcIssuerCert, uri);

                bResult = VerifyOCSP(basicOcspResp, bcCert, bcIssuerCert, DateTime.Now, out revoked);
            }
            catch
            {
                return false;
            }

            return bResult;
        }

        /// <summary>
        /// Gửi yêu cầu OCSP (POST) cho chứng thư tới địa chỉ uri, trả về null nếu máy chủ không trả lời thành công
        /// </summary>
        private static BasicOcspResp GetBasicOCSPResp(X509Certificate checkCert, X509Certificate issuerCert, string uri)
        {
            var reqGen = new OcspReqGenerator();
            // One request per call, identifying the certificate by SHA-1 hashes of the issuer's
            // name and key plus the serial number.
            reqGen.AddRequest(new CertificateID(CertificateID.DigestSha1, issuerCert, checkCert.SerialNumber));
            byte[] respData;
            using (WebClient wc = new WebClient())
            {
                wc.Headers[HttpRequestHeader.ContentType] = "application/ocsp-request";
                respData = wc.UploadData(new Uri(uri), reqGen.Generate().GetEncoded());
            }
            var ocspResp = new OcspResp(respData);
            // A non-successful response status yields null, which VerifyOCSP treats as a failure.
            if (ocspResp.Status != OcspRespStatus.Successful) return null;
            return ocspResp.GetResponseObject() as BasicOcspResp;
        }

        private bool VerifyOCSP(BasicOcspResp ocspResp, X509Certificate signCert, X509Certificate issuerCert, DateTime signDate, out bool revoked)
        {
            revoked = false;
            if (ocspResp == null)
            {
                return false;
            }
            // Trả lời phải được ký bởi CA cấp chứng thư hoặc bởi máy chủ OCSP được CA ủy quyền
            if (!IsOcspSignatureValid(ocspResp, issuerCert ?? signCert, signDate))
            {
                return false;
            }
            // An entry counts only when its serial matches, its issuer hashes match and it is
            // still fresh at signDate; entries that fail any test are skipped rather than failing
            // the whole response.
            SingleResp[] resp = ocspResp.Responses;
            for (int i = 0; i < resp.Length; i++)
            {
                if (!signCert.SerialNumber.Equals(resp[i].GetCertID().SerialNumber))
                {
                    continue;
                }
                try
                {
                    if (issuerCert == null)
                    {
                        issuerCert = signCert;
                    }
                    if (!resp[i].GetCertID().MatchesIssuer(issuerCert))
                    {
                        continue;
                    }
                }
                catch (OcspException)
                {
                    continue;
                }
                DateTime? nextUpdate = resp[i].NextUpdate;
                DateTime checkDate;
                if (nextUpdate == null)
                {
                    checkDate = resp[i].ThisUpdate.AddSeconds(180).AddHours(7);
                }
                else
                {
                    checkDate = nextUpdate.Value;
                }
                // Entries whose freshness bound lies before signDate are skipped. The bound is
                // nextUpdate, or the value derived from thisUpdate when nextUpdate is absent.
                if (signDate > checkDate)
                {
                    continue;
                }
                // In BouncyCastle a null status means good. Any other status, revoked or unknown,
                // is not accepted, and revoked also sets the out flag before the loop moves on.
                if (resp[i].GetCertStatus() != null)
                {
                    if (resp[i].GetCertStatus() is RevokedStatus) revoked = true;
                    continue;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// First tries the issuer's key directly. Failing that, it accepts an embedded responder
        /// certificate that meets four tests: it is signed by the issuer, it carries the
        /// OCSP-signing extended key usage, it is valid at signDate, and its key verifies the
        /// response. responder.Verify throws on a bad signature, so the catch moves on to the next
        /// certificate.
        /// </summary>
        private static bool IsOcspSignatureValid(BasicOcspResp ocspResp, X509Certificate issuerCert, DateTime signDate)
        {
            try
            {
                if (ocspResp.Verify(issuerCert.GetPublicKey())) return true;
            }
            catch { }
            X509Certificate[] certs;
            try
            {
                certs = ocspResp.GetCerts();
            }
            catch
            {
                return false;
            }
            if (certs == null) return false;
            foreach (X509Certificate responder in certs)
            {
                try
                {
                    responder.Verify(issuerCert.GetPublicKey());
                    var eku = responder.GetExtendedKeyUsage();
                    if (eku == null || !eku.Contains(KeyPurposeID.id_kp_OCSPSigning)) continue;
                    if (!responder.IsValid(signDate)) continue;
                    if (ocspResp.Verify(responder.GetPublicKey())) return true;
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Elements are returned whatever Build reports, ordered from the certificate itself toward
        /// the root.
        /// </summary>
        public System.Collections.ArrayList GetChain()
        {
            X509Chain ch = new X509Chain();
            ch.Build(_cert);
            var lsCert = new System.Collections.ArrayList();

            X509ChainElementEnumerator chainEnum = ch.ChainElements.GetEnumerator();
            while (chainEnum.MoveNext())
            {
                X509ChainElement element = chainEnum.Current;
                lsCert.Add(element.Certificate);
            }
            return lsCert;
        }
        #endregion

    }
}
