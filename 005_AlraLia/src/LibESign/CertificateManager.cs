/*
 * Wraps one Windows certificate and checks whether it can be trusted now: first its validity
 * period, then its revocation status through OCSP and, if asked, through a CRL. Validate drives
 * that order, and both revocation paths re-parse the certificate's raw bytes into BouncyCastle
 * objects and take the issuer from GetChain at index 1. The OCSP path fetches a response through
 * iTextSharp and returns true only when the response's signature, certificate ID, freshness and
 * good status all pass. The CRL path tries each distribution-point URL until one CRL loads and
 * verifies. Subject fields are parsed on first access and then cached.
 */
using System;
using Org.BouncyCastle.X509;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Collections;
using Org.BouncyCastle.Ocsp;
using iTextSharp.text.pdf.security;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509.Store;
using System.Net;
using Org.BouncyCastle.Utilities.Date;

namespace LibESign
{
    public class CertificateManager
    {
        private X509Certificate2 _cert;
        /// <summary>
        /// Parsed Subject fields; stays null until SubjectInfo is first read.
        /// </summary>
        private Dictionary<string, string> _subjectInfo;
        public CertificateManager(X509Certificate2 cert)
        {
            _cert = cert;
        }
        /// <summary>
        /// Lấy chứng chỉ
        /// </summary>
        public X509Certificate2 Certificate
        {
            get { return _cert; }
        }

        /// <summary>
        /// Lấy thông tin Subject
        /// </summary>
        public Dictionary<string, string> SubjectInfo
        {
            get
            {
                // Lazy parse, so the Subject string is split at most once per instance.
                if (_subjectInfo == null)
                {
                    _subjectInfo = GetSubjectInfo();
                }
                return _subjectInfo;
            }
        }

        /// <summary>
        /// Lấy các trường trong Subject
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetSubjectInfo()
        {
            Dictionary<string, string> sf = new Dictionary<string, string>();
            string subject = _cert.Subject;

            // Splitting on commas alone also breaks apart any value that has a comma inside it,
            // e.g. "CN=An, O=X, C=VN" gives CN=An, O=X, C=VN, but a quoted "O=A, B" would become
            // two entries.
            string[] splcert = subject.Split(',');
            foreach (string attr in splcert)
            {
                try
                {
                    // Only the text before the second '=' is kept as the value; a part with no '='
                    // is stored with an empty value.
                    string[] spl = attr.Split('=');
                    if (spl.Length > 1)
                    {
                        // A repeated key makes Add throw, and the catch skips it, so the first
                        // occurrence of a field wins.
                        sf.Add(spl[0].Trim(), spl[1].Trim());
                    }
                    else
                    {
                        sf.Add(spl[0].Trim(), string.Empty);
                    }
                }
                catch { }
            }
            return sf;
        }

        /// <summary>
        /// Cho phép người dùng lựa chọn chứng chỉ
        /// </summary>
        public static CertificateManager SelectCertificate()
        {
            // The StoreLocation-only constructor opens the current user's personal store.
            X509Store store = new X509Store(StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509CertificateCollection sel = X509Certificate2UI.SelectFromCollection(store.Certificates, "Chứng chỉ", "Vui lòng chọn chứng chỉ!", X509SelectionFlag.SingleSelection);
            store.Close();
            // Cancelling the dialog gives an empty selection, so callers get null and must check
            // for it.
            if (sel.Count > 0)
            {
                return new CertificateManager((X509Certificate2)sel[0]);
            }
            return null;
        }

        /// <summary>
        /// Kiểm tra tính hợp lệ của chứng chỉ
        /// </summary>
        /// <param name="CLRCheck">Có xử dụng chức năng kiểm tra CRL để kiểm tra nếu OSCP lỗi hoặc không có hay không</param>
        /// <returns></returns>
        public bool Validate(bool CLRCheck)
        {
            // An expired or not-yet-valid certificate fails at once, without any network call.
            if (!CheckValidityCert(_cert)) return false;
            if (CheckCertOCSP(_cert)) return true;
            // With CLRCheck false, an OCSP failure of any kind (no URL, no response, bad
            // signature, revoked) makes the result false.
            if (CLRCheck)
            {
                return CheckCertCRL(_cert);
            }
            return false;
        }

        /// <summary>
        /// Kiểm tra tính hợp lệ của chứng chỉ bằng OCSP, nếu không được thì dùng CRL
        /// </summary>
        /// <returns></returns>
        public bool Validate()
        {
            return Validate(true);
        }

        private bool CheckCertOCSP(X509Certificate2 X509cert2)
        {
            X509CertificateParser cp = new X509CertificateParser();
            Org.BouncyCastle.X509.X509Certificate cert = cp.ReadCertificate(X509cert2.RawData);
            // The OCSP URL comes from the certificate's own extension data; a failure when it is
            // used is caught in GetOCSPStatus.
            string url = CertificateUtil.GetOCSPURL(cert);
            return GetOCSPStatus(url, X509cert2);
        }

        private bool CheckCertCRL(X509Certificate2 cert)
        {
            return GetCrlStatus(cert);
        }

        private bool CheckValidityCert(X509Certificate2 cert)
        {
            X509CertificateParser cp = new X509CertificateParser();
            Org.BouncyCastle.X509.X509Certificate cert2 = cp.ReadCertificate(cert.RawData);
            // Compares the NotBefore/NotAfter range against local time.
            return cert2.IsValid(DateTime.Now);
        }

        private bool CheckCertOCSP()
        {
            X509CertificateParser cp = new X509CertificateParser();
            Org.BouncyCastle.X509.X509Certificate cert = cp.ReadCertificate(_cert.RawData);
            string url = CertificateUtil.GetOCSPURL(cert);
            // Same as the overload above, applied to the wrapped certificate.
            return GetOCSPStatus(url, _cert);
        }

        private static Asn1Object GetExtensionValue(Org.BouncyCastle.X509.X509Certificate cert, string oid)
        {
            // An extension value is DER-encoded as an OCTET STRING that wraps the real structure,
            // so the two reads below first take the octet string and then decode its contents.
            byte[] bytes = cert.GetExtensionValue(new DerObjectIdentifier(oid)).GetDerEncoded();
            if (bytes == null)
            {
                return null;
            }

            Asn1InputStream aIn = new Asn1InputStream(new MemoryStream(bytes));
            Asn1OctetString octs = (Asn1OctetString)aIn.ReadObject();
            aIn = new Asn1InputStream(new MemoryStream(octs.GetOctets()));
            return aIn.ReadObject();
        }

        /// <summary>
        /// Lấy danh sách URL CDP trong chứng chỉ
        /// </summary>
        /// <param name="certificate"></param>
        /// <returns></returns>
        public static List<string> GetCRLURLs(Org.BouncyCastle.X509.X509Certificate certificate)
        {
            List<String> urls = new List<string>();
            try
            {
                // The URL list is returned as far as it was filled when any exception occurs, and
                // null when the extension lookup yields null.
                Asn1Object obj = GetExtensionValue(certificate, X509Extensions.CrlDistributionPoints.Id);
                if (obj == null)
                {
                    return null;
                }

                CrlDistPoint dist = CrlDistPoint.GetInstance(obj);
                DistributionPoint[] dists = dist.GetDistributionPoints();

                foreach (DistributionPoint p in dists)
                {
                    DistributionPointName distributionPointName = p.DistributionPointName;

                    // Only distribution points given as a full name are read; relative names are
                    // skipped.
                    if (DistributionPointName.FullName == distributionPointName.PointType)
                    {
                        GeneralNames generalNames = (GeneralNames)distributionPointName.Name;
                        GeneralName[] names = generalNames.GetNames();

                        foreach (GeneralName name in names)
                        {
                            if (name.TagNo == GeneralName.UniformResourceIdentifier)
                            {
                                // The URI choice is implicitly tagged, hence explicit=false when
                                // reading the IA5String inside the tag.
                                DerIA5String derStr = DerIA5String.GetInstance((Asn1TaggedObject)name.ToAsn1Object(), false);
                                urls.Add(derStr.GetString());
                            }
                        }
                    }
                }
            }
            catch { }
            return urls;
        }

        private bool GetCrlStatus(X509Certificate2 X509cert2)
        {
            byte[] crldata = null;
            bool result = false;
            X509CertificateParser cp = new X509CertificateParser();
            Org.BouncyCastle.X509.X509Certificate cert = cp.ReadCertificate(X509cert2.RawData);
            List<string> urls = LibESign.CertificateManager.GetCRLURLs(cert);
            int i = 0;
            Org.BouncyCastle.X509.X509Crl crl = null;
            // URLs are tried in order and the loop stops after the first one that produced a CRL
            // (or got through its finally block); if none do, result stays false.
            while (i < urls.Count)
            {
                bool done = false;
                string item = urls[i];
                i++;
                try
                {
                    // The finally block runs even when the download throws, so a failed download
                    // still falls through to the local-file path below.
                    try
                    {
                        Uri crlUri = new Uri(item);
                        WebClient wc = new WebClient();
                        crldata = wc.DownloadData(crlUri);
                    }
                    finally
                    {
                        if (crldata != null)
                        {
                            X509CrlParser crlParser = new X509CrlParser();
                            crl = crlParser.ReadCrl(crldata);
                        }
                        else
                        {
                            string[] splu = item.Split('/');
                            item = splu[splu.Length - 1];
                            StreamReader rd = new StreamReader(item);
                            X509CrlParser crlParser = new X509CrlParser();
                            crl = crlParser.ReadCrl(rd.BaseStream);
                        }
                        if (crl != null)
                        {
                            // Danh sách CRL phải được ký bởi chứng chỉ cấp phát, nếu không Verify ném lỗi
                            X509Certificate2 issuerCert = (X509Certificate2)GetChain()[1];
                            // Uses chain element 1 as the issuer; a CRL not signed by that key
                            // makes Verify throw, the outer catch swallows it and the next URL is
                            // tried.
                            crl.Verify(cp.ReadCertificate(issuerCert.RawData).GetPublicKey());
                            // The certificate counts as valid only if this verified CRL does not
                            // list it as revoked.
                            result = !crl.IsRevoked(cert);
                        }
                        // When the download threw, done is still set here before the exception
                        // leaves the finally block, so after the outer catch the check below ends
                        // the loop.
                        done = true;
                    }
                }
                catch { }
                if (done) break;
            }
            return result;
        }
        private bool GetOCSPStatus(string uri, X509Certificate2 cert)
        {
            bool valid = true;
            try
            {
                OcspClientBouncyCastle ocspClient = new OcspClientBouncyCastle();
                var chains = GetChain();
                // Index 1 is the issuer because GetChain lists the end-entity certificate first.
                X509Certificate2 issuerCert = (X509Certificate2)chains[1];
                X509CertificateParser cp = new X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate x509cert = cp.ReadCertificate(cert.RawData);
                Org.BouncyCastle.X509.X509Certificate issuerX509 = cp.ReadCertificate(issuerCert.RawData);
                // The response is fetched for this certificate and issuer pair from the given URL.
                BasicOcspResp basicResp = ocspClient.GetBasicOCSPResp(x509cert, issuerX509, uri);
                List<BasicOcspResp> list = new List<BasicOcspResp>();
                list.Add(basicResp);
                OcspVerifier ocspVerifier = new OcspVerifier(null, list);
                valid = VerifyOCSP(basicResp, x509cert, issuerX509, DateTime.Now);
            }
            catch
            {
                // Any error, including a missing chain element or a network failure, is treated as
                // not valid.
                return false;
            }
            return valid;
        }

        private bool VerifyOCSP(BasicOcspResp ocspResp, Org.BouncyCastle.X509.X509Certificate signCert, Org.BouncyCastle.X509.X509Certificate issuerCert, DateTime signDate)
        {
            if (ocspResp == null)
                return false;

            // With no issuer certificate, the signing certificate's own key is used to check the
            // response signature.
            if (!IsOcspSignatureValid(ocspResp, issuerCert ?? signCert, signDate))
                return false;

            SingleResp[] resp = ocspResp.Responses;

            for (int i = 0; i < resp.Length; i++)
            {
                /* Kiểm tra CerticateID của response có trùng với sign certificate ID */
                if (signCert.SerialNumber.Equals(resp[i].GetCertID().SerialNumber))
                {
                    try
                    {
                        // Same fallback as the signature check, so MatchesIssuer always gets a
                        // certificate.
                        if (issuerCert == null)
                        {
                            issuerCert = signCert;
                        }
                        // The serial number alone is not unique across CAs, so the issuer name and
                        // key hashes in the CertID must match too; a mismatch or error moves on to
                        // the next response.
                        if (!resp[i].GetCertID().MatchesIssuer(issuerCert))
                        {
                            continue;
                        }
                    }
                    catch (OcspException)
                    {
                        continue;
                    }

                    DateTimeObject nextUpdateTime = resp[i].NextUpdate;
                    DateTime nextUpDate = default(DateTime);
                    if (nextUpdateTime == null)
                    {
                        // Without NextUpdate, the response counts as fresh until ThisUpdate plus
                        // 180 seconds plus 7 hours, e.g. ThisUpdate 10:00:00 gives 17:03:00.
                        nextUpDate = resp[i].ThisUpdate.AddSeconds(180).AddHours(7);
                    }
                    else
                    {
                        nextUpDate = nextUpdateTime.Value;
                    }
                    // First check if this status has yet to expire
                    if (signDate <= nextUpDate)
                    {
                        /* Lấy trả về trạng thái chứng chỉ */
                        var status = resp[i].GetCertStatus();
                        // BouncyCastle reports a good status as null; a revoked or unknown status
                        // falls through and can still make the result false.
                        if (status == null) return true;
                    }
                }
            }
            // Reached when no single response matched, was fresh and reported good.
            return false;
        }

        private static bool IsOcspSignatureValid(BasicOcspResp ocspResp, Org.BouncyCastle.X509.X509Certificate issuerCert, DateTime signDate)
        {
            try
            {
                // First case: the CA signed the response directly with its own key.
                if (ocspResp.Verify(issuerCert.GetPublicKey())) return true;
            }
            catch { }
            Org.BouncyCastle.X509.X509Certificate[] certs;
            try
            {
                certs = ocspResp.GetCerts();
            }
            catch
            {
                return false;
            }
            if (certs == null) return false;
            // Second case: a delegated responder certificate carried in the response must be
            // signed by the issuer, have the OCSP-signing extended key usage, be valid at signDate
            // and have signed the response; any failure skips that candidate.
            foreach (Org.BouncyCastle.X509.X509Certificate responder in certs)
            {
                try
                {
                    responder.Verify(issuerCert.GetPublicKey());
                    IList eku = responder.GetExtendedKeyUsage();
                    if (eku == null || !eku.Contains(KeyPurposeID.IdKPOcspSigning.Id)) continue;
                    if (!responder.IsValid(signDate)) continue;
                    if (ocspResp.Verify(responder.GetPublicKey())) return true;
                }
                catch { }
            }
            return false;
        }

        public ArrayList GetChain()
        {
            X509Chain ch = new X509Chain();
            // Chain building uses X509Chain's default policy, so online revocation lookups may
            // happen here.
            ch.Build(this._cert);
            ArrayList ar = new ArrayList();
            var elements = ch.ChainElements.GetEnumerator();
            while (elements.MoveNext())
            {
                X509ChainElement element = elements.Current;
                // Elements are added in ChainElements order, end-entity certificate first, then
                // towards the root.
                ar.Add(element.Certificate);
            }
            return ar;
        }
    }
}
