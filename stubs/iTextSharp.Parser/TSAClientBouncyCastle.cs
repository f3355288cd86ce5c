// Stand-in for iTextSharp 5's iTextSharp.text.pdf.security.TSAClientBouncyCastle: a small working replacement of only
// the members eSign uses; not the library's code.
using System;
using System.IO;
using System.Net;
using System.Text;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;

namespace iTextSharp.text.pdf.security
{
    /// <summary>
    /// Asks an RFC 3161 time-stamp authority for a token over a digest made with the digest
    /// algorithm given at construction (a name such as "SHA256").
    /// </summary>
    public class TSAClientBouncyCastle
    {
        private readonly string _url;
        private readonly string _userName;
        private readonly string _password;
        private readonly int _tokenSizeEstimate;
        private readonly string _digestAlgorithm;

        public TSAClientBouncyCastle(string url, string username, string password, int tokSzEstimate, string digestAlgorithm)
        {
            _url = url;
            _userName = username;
            _password = password;
            _tokenSizeEstimate = tokSzEstimate;
            _digestAlgorithm = digestAlgorithm;
        }

        /// <summary>
        /// Returns the encoded time-stamp token for the imprint; throws when the authority refuses
        /// the request or its answer does not match it.
        /// </summary>
        public byte[] GetTimeStampToken(byte[] imprint)
        {
            var generator = new TimeStampRequestGenerator();
            generator.SetCertReq(true);
            var nonce = BigInteger.ValueOf(DateTime.Now.Ticks + Environment.TickCount);
            var request = generator.Generate(DigestUtilities.GetObjectIdentifier(_digestAlgorithm), imprint, nonce);

            var response = new TimeStampResponse(GetTSAResponse(request.GetEncoded()));
            response.Validate(request);
            var token = response.TimeStampToken;
            if (token == null)
            {
                throw new IOException("Invalid TSA '" + _url + "' response, status " + response.Status + ": " + response.GetStatusString());
            }

            return token.GetEncoded();
        }

        /// <summary>
        /// Posts the encoded request and returns the body of the answer; basic authentication is
        /// sent when a user name is set.
        /// </summary>
        private byte[] GetTSAResponse(byte[] requestBytes)
        {
            var request = (HttpWebRequest)WebRequest.Create(_url);
            request.Method = "POST";
            request.ContentType = "application/timestamp-query";
            request.ContentLength = requestBytes.Length;
            if (!string.IsNullOrEmpty(_userName))
            {
                var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(_userName + ":" + _password));
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + credentials;
            }

            using (var body = request.GetRequestStream())
            {
                body.Write(requestBytes, 0, requestBytes.Length);
            }

            using (var response = (HttpWebResponse)request.GetResponse())
            using (var stream = response.GetResponseStream())
            using (var result = new MemoryStream(_tokenSizeEstimate))
            {
                stream.CopyTo(result);
                return result.ToArray();
            }
        }
    }
}
