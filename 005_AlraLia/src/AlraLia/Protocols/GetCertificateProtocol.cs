/*
 * Answers a WebSocket request with the selected certificate as a JSON object {"cert": ...}.
 * Perform reads the query string of the request line through GetParams, asks CertificateManager
 * for a certificate, and formats it as text, base64 or PEM according to the "get" parameter. When
 * no certificate comes back, cert is sent as null.
 */
using LibWS;
using LibESign;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using System.Web;
using System.Collections.Specialized;

namespace AlraLia.Protocols
{
    class GetCertificateProtocol : IProtocol
    {
        /// <summary>
        /// Accepts every request header.
        /// </summary>
        public bool SecurityCheck(WebSocketHeader header)
        {
            return true;
        }

        public void Perform(WSServer server, WebSocketHeader header)
        {
            var prams = GetParams(header);
            var manager = CertificateManager.SelectCertificate();
            string certString = null;
            // If either is null, certString stays null and the reply is {"cert":null}.
            if (manager != null && manager.Certificate != null)
            {
                string get = prams.ContainsKey("get") ? prams["get"] : null;
                // A missing "get" is null and falls to default, so "text" and anything
                // unrecognised produce the certificate's ToString() output; "?get=pem" gives PEM.
                switch (get)
                {
                    case "text":
                    default:
                        certString = manager.Certificate.ToString();
                        break;
                    case "raw":
                        certString = Convert.ToBase64String(manager.Certificate.RawData);
                        break;
                    case "pem":
                        certString = ExportToPEM(manager.Certificate);
                        break;
                }
            }
            var objCert = new { cert = certString };
            string jsonString = JsonConvert.SerializeObject(objCert);
            server.Send(jsonString);
        }

        /// <summary>
        /// Takes the second space-separated token of the header as the request target, e.g. "GET
        /// /cert?get=raw HTTP/1.1" gives "/cert?get=raw", then {"get":"raw"}.
        /// </summary>
        public Dictionary<string, string> GetParams(WebSocketHeader header)
        {
            var result = new Dictionary<string, string>();
            string resource = header.Header.Split(new []{' '})[1];
            int pos = resource.LastIndexOf("?");

            if (pos < 0)
                return result;

            // A trailing "?" yields an empty query and so an empty dictionary.
            string queryString = pos < resource.Length - 1 ? resource.Substring(pos + 1) : string.Empty;
            NameValueCollection nvc = HttpUtility.ParseQueryString(queryString);
            foreach (var key in nvc.AllKeys)
            {
                // A repeated key comes back comma-joined, e.g. "get=raw&get=pem" gives "raw,pem",
                // which Perform treats as text.
                result[key] = nvc[key];
            }
            return result;
        }

        private static string ExportToPEM(X509Certificate cert)
        {
            var builder = new StringBuilder();

            builder.AppendLine("-----BEGIN CERTIFICATE-----");
            // InsertLineBreaks splits the base64 body into 76-character lines.
            builder.AppendLine(Convert.ToBase64String(cert.Export(X509ContentType.Cert), Base64FormattingOptions.InsertLineBreaks));
            builder.AppendLine("-----END CERTIFICATE-----");
            return builder.ToString();
        }

        public void Dispose()
        {

        }
    }
}
