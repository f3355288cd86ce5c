/*
 * Holds the application settings in an INI file found through Helper.GetSettingsPath. The static
 * constructor runs Reload, so the config exists before any property is read. Each getter reads its
 * key and falls back to a default when the key is missing or cannot be parsed. Setters change only
 * the in-memory config; Save writes it to disk and then applies the startup registry entries and
 * launches the helper processes. WsStartupEnabled is not kept in the file; it comes from the
 * registry.
 */
using eSign.Core.Certificates;
using eSign.Core.Helpers;
using eSign.Core.INI;
using System;
using eSign.Conversion;
using eSign.Core.Signatures;
using System.IO;
using Serilog;

namespace eSign.Core
{
    public static class Settings
    {
        private const bool DEF_VALID_CERT_ONLY = false;
        private const bool DEF_LOCAL_CERT_ONLY = false;
        private const VerificationType DEF_VERIFYTYPE = VerificationType.OCSP;
        private const bool DEF_USETIMESTAMP = true;
        private const HashAlgorithm DEF_TSHA = HashAlgorithm.SHA1;
        /// <summary>
        /// TSAServer returns this when the stored value is null or empty.
        /// </summary>
        private const string DEF_STASERVER = "http://ca.gov.vn/tsa";
        /// <summary>
        /// UpdateUrl returns this when the stored value is null or empty.
        /// </summary>
        private const string DEF_UPDATE_URL = "https://update.example/updates/esign/v2/update/";
        private const bool DEF_CONVDOCX = true;

        /// <summary>
        /// These strings are the key names in the INI file. Renaming one makes values already saved
        /// under the old name unreadable.
        /// </summary>
        public const string CK_AUTO_UPDATE_ENABLED = "auto-update-enabled";


        public const string CK_WS_INTEGRATION_ENABLED = "ws-integration-enabled";

        public const string CK_SIGNATURE_STANDARD = "signature-standard";
        public const string CK_SIGNATURE_HASH_ALGORITHM = "signature-hash-algorithm";
        
        public const string CK_CHECK_CERTIFICATE = "check-certificate";
        public const string CK_SHOW_VALID_CERT = "show-valid-cert";
        public const string CK_SHOW_LOCAL_CERT = "show-local-cert";
        public const string CK_FILTER_BY_CERT_ISSUER = "filter-by-cert-issuer";
        public const string CK_CERT_ISSUER = "cert-issuer";
        public const string CK_CERTIFICATE_VERIFICATION_TYPE = "certificate-verification-type";

        public const string CK_INSERT_TIMESTAMP = "insert-timestamp";
        public const string CK_TIMESTAMPING_HASH_ALGORITHM = "timestamping-hash-algorithm";
        public const string CK_TSA_SERVER = "tsa-server";
        public const string CK_TSA_USER = "tsa-user";
        public const string CK_TSA_PASSWORD = "tsa-password";

        public const string CK_REDUCE_PDF_RENDERING_QUALITY = "reduce-pdf-rq";
        public const string CK_REDUCE_PDF_RQ_THRESHOLD = "reduce-pdf-rq-threshold";

        public const string CK_WORD_TO_PDF = "word-to-pdf";
        public const string CK_EXCEL_TO_PDF = "excel-to-pdf";

        public const string CK_CONVERSION_TOOL = "conversion-tool";
        public const string CK_MSO_TOOL = "conversion-mso-tool";

        public const string CK_LAST_USED_CERT = "last-used-cert";

        public const string CK_UPDATE_URL = "update-url";

        private static INIConfig s_conf;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first Reload loads any existing file. After that it
        /// holds the local time of the last load, which is compared with the file's write time.
        /// </summary>
        private static DateTime s_lastReload;

        static Settings()
        {
            Reload();
        }
        /// <summary>
        /// Loads the file when no config is held yet and falls back to an empty config if loading
        /// fails or yields nothing, so it does not return null.
        /// </summary>
        public static INIConfig Config
        {
            get
            {
                if (s_conf == null)
                {
                    try
                    {
                        s_conf = INIConfig.Load(Helper.GetSettingsPath());
                    }
                    catch { }
                    if (s_conf == null)
                    {
                        s_conf = new INIConfig();
                    }
                }
                return s_conf;
            }
        }

        public static bool AutoUpdateEnabled
        {
            get
            {
                var v = Config.GetValue(CK_AUTO_UPDATE_ENABLED);
                // A missing key counts as enabled, as it does for WsIntegrationEnabled,
                // CheckCertificate, InsertTimestamp, ConvertWordToPdf and ConvertExcelToPdf.
                return v == null || v.BoolValue;
            }
            set
            {
                if (Config != null) Config.SetValue(CK_AUTO_UPDATE_ENABLED, value.ToString());
            }
        }

        public static bool WsIntegrationEnabled
        {
            get
            {
                var v = Config.GetValue(CK_WS_INTEGRATION_ENABLED);
                return v == null || v.BoolValue;
            }
            set
            {
                if (Config != null) Config.SetValue(CK_WS_INTEGRATION_ENABLED, value.ToString());
            }
        }

        /// <summary>
        /// Not stored in the INI file: Reload reads it from the registry, and Save applies it
        /// together with WsIntegrationEnabled.
        /// </summary>
        public static bool WsStartupEnabled { get; set; }


        public static SignatureStandard SignatureStandard
        {
            get
            {
                var v = Config.GetValue(CK_SIGNATURE_STANDARD);
                if (v == null) return SignatureStandard.Pkcs7;
                // Stored as the enum's integer value. A missing key or non-numeric text gives
                // Pkcs7.
                try { return (SignatureStandard)int.Parse(v.Value); } catch { }
                return SignatureStandard.Pkcs7;
            }
            set
            {
                if (Config != null) Config.SetValue(CK_SIGNATURE_STANDARD, ((int)value).ToString());
            }
        }
        public static bool CheckCertificate
        {
            get
            {
                var v = Config.GetValue(CK_CHECK_CERTIFICATE);
                return v == null || v.BoolValue;
            }
            set
            {
                if (Config != null) Config.SetValue(CK_CHECK_CERTIFICATE, value.ToString());
            }
        }
        public static bool ShowValidCert
        {
            get
            {
                var v = Config.GetValue(CK_SHOW_VALID_CERT);
                // A missing key counts as disabled, as it does for ShowLocalCert,
                // FilterByCertIssuer and ReducePdfRenderingQuality.
                return v != null && v.BoolValue;
            }
            set
            {
                if (Config != null) Config.SetValue(CK_SHOW_VALID_CERT, value.ToString());
            }
        }
        public static bool ShowLocalCert
        {
            get
            {
                var v = Config.GetValue(CK_SHOW_LOCAL_CERT);
                return v != null && v.BoolValue;
            }
            set
            {
                if (Config != null) Config.SetValue(CK_SHOW_LOCAL_CERT, value.ToString());
            }
        }
        public static bool FilterByCertIssuer
        {
            get
            {
                var v = Config.GetValue(CK_FILTER_BY_CERT_ISSUER);
                return v != null && v.BoolValue;
            }
            set
            {
                if (Config != null) Config.SetValue(CK_FILTER_BY_CERT_ISSUER, value.ToString());
            }
        }
        public static string CertIssuer
        {
            // Reads s_conf through its indexer rather than Config, and returns an empty string
            // when the indexer returns null.
            get { return s_conf[CK_CERT_ISSUER] ?? string.Empty; }
            set { s_conf[CK_CERT_ISSUER] = value; }
        }

        public static VerificationType CertificateVerificationType
        {
            get
            {
                // Starts from the default, so a missing key or non-numeric text leaves it as OCSP.
                var type = DEF_VERIFYTYPE;
                var v = Config.GetValue(CK_CERTIFICATE_VERIFICATION_TYPE);
                if (v != null)
                {
                    try
                    {
                        type = (VerificationType)int.Parse(v.Value);
                    }
                    catch { }
                }
                return type;
            }
            set
            {
                if (Config != null) Config.SetValue(CK_CERTIFICATE_VERIFICATION_TYPE, ((int)value).ToString());
            }
        }

        public static bool InsertTimestamp
        {
            get
            {
                var v = Config.GetValue(CK_INSERT_TIMESTAMP);
                return v == null || v.BoolValue;
            }
            set
            {
                if (Config != null) Config.SetValue(CK_INSERT_TIMESTAMP, value.ToString());
            }
        }

        public static HashAlgorithm TimestampingHashAlgorithm
        {
            get
            {
                {
                    var v = Config.GetValue(CK_TIMESTAMPING_HASH_ALGORITHM);
                    if (v != null)
                    {
                        try
                        {
                            // Stored as the enum's integer value, as the setter writes it.
                            return (HashAlgorithm)int.Parse(v.Value);
                        }
                        catch { }
                    }
                    // Fallback for a missing key or a non-integer value.
                    return DEF_TSHA;
                }
            }
            set
            {
                if (Config != null) Config.SetValue(CK_TIMESTAMPING_HASH_ALGORITHM, ((int)value).ToString());
            }
        }

        public static string TSAServer
        {
            get
            {
                var v = s_conf[CK_TSA_SERVER];
                if (string.IsNullOrEmpty(v))
                {
                    v = DEF_STASERVER;
                }
                return v;
            }
            set
            {
                s_conf[CK_TSA_SERVER] = value;
            }
        }
        public static string TSAUser
        {
            // Unlike TSAServer, this has no default and may be null.
            get { return s_conf[CK_TSA_USER]; }
            set { s_conf[CK_TSA_USER] = value; }
        }
        public static string TSAPassword
        {
            get { return s_conf[CK_TSA_PASSWORD]; }
            set { s_conf[CK_TSA_PASSWORD] = value; }
        }


        public static bool ReducePdfRenderingQuality
        {
            get
            {
                var v = Config.GetValue(CK_REDUCE_PDF_RENDERING_QUALITY);
                return v != null && v.BoolValue;
            }
            set
            {
                if (Config != null) Config.SetValue(CK_REDUCE_PDF_RENDERING_QUALITY, value.ToString());
            }
        }

        public static int ReducePdfQualityThreshold
        {
            get
            {
                var v = Config.GetValue(CK_REDUCE_PDF_RQ_THRESHOLD);
                // A missing key reads as 0.
                return v == null ? 0 : v.IntegerValue;
            }
            set
            {
                if (Config != null) Config.SetValue(CK_REDUCE_PDF_RQ_THRESHOLD, value.ToString());
            }
        }

        public static bool ConvertWordToPdf
        {
            get
            {
                var v = Config.GetValue(CK_WORD_TO_PDF);
                return v == null || v.BoolValue;
            }
            set
            {
                if (Config != null) Config.SetValue(CK_WORD_TO_PDF, value.ToString());
            }
        }
        public static bool ConvertExcelToPdf
        {
            get
            {
                var v = Config.GetValue(CK_EXCEL_TO_PDF);
                return v == null || v.BoolValue;
            }
            set
            {
                if (Config != null) Config.SetValue(CK_EXCEL_TO_PDF, value.ToString());
            }
        }

        public static ConversionTooling ConversionTool
        {
            get
            {
                var v = Config.GetValue(CK_CONVERSION_TOOL);
                // Stored by enum name, since the setter uses ToString. Enum.TryParse also accepts
                // a numeric string; unknown text gives MsOfficeThenOpenOffice.
                if (v != null && Enum.TryParse(v.Value, out ConversionTooling tool))
                {
                    return tool;
                }

                return ConversionTooling.MsOfficeThenOpenOffice;
            }
            set
            {
                if (Config != null) Config.SetValue(CK_CONVERSION_TOOL, value.ToString());
            }
        }

        public static MsoConverterTool MsoConverterTool
        {
            get
            {
                var v = Config.GetValue(CK_MSO_TOOL);
                // Same name-based storage as ConversionTool; unknown text or a missing key gives
                // OfficeToPDF.
                if (v != null && Enum.TryParse(v.Value, out MsoConverterTool tool))
                {
                    return tool;
                }

                return MsoConverterTool.OfficeToPDF;
            }
            set
            {
                if (Config != null) Config.SetValue(CK_MSO_TOOL, value.ToString());
            }
        }

        public static string LastUsedCert
        {
            get
            {
                // May be null when no certificate has been recorded.
                return s_conf[CK_LAST_USED_CERT];
            }
            set
            {
                s_conf[CK_LAST_USED_CERT] = value;
            }
        }

        /// <summary>
        /// The update feed: a URL or a local folder holding RELEASES and the packages. An empty
        /// stored value reads as the default feed, as TSAServer does.
        /// </summary>
        public static string UpdateUrl
        {
            get
            {
                var v = s_conf[CK_UPDATE_URL];
                if (string.IsNullOrEmpty(v))
                {
                    v = DEF_UPDATE_URL;
                }
                return v;
            }
            set
            {
                s_conf[CK_UPDATE_URL] = value;
            }
        }

        /// <summary>
        /// Writes the file first, so the properties read next reflect what was saved. The registry
        /// startup entries follow: the service entry is on only when both WsIntegrationEnabled and
        /// WsStartupEnabled are true. Every call while a feature is enabled starts its helper
        /// process again, with "update" or "ws --no-alert".
        /// </summary>
        public static void Save()
        {
            if (s_conf != null)
            {
                var path = Helper.GetSettingsPath();
                s_conf.Save(path);
            }

            RegHelper.EnableUpdaterStartup(AutoUpdateEnabled);
            RegHelper.EnableWsServerStartup(WsIntegrationEnabled && WsStartupEnabled);

            if (AutoUpdateEnabled)
            {
                Helper.StartAppProcess("update");
            }
            if (WsIntegrationEnabled)
            {
                Helper.StartAppProcess("ws --no-alert");
            }
        }
        public static void Reload()
        {
            var p = Helper.GetSettingsPath();
            try
            {
                // Reloads only when the file exists and was written after the last load. If the
                // file is missing, the config already held in memory stays in use.
                if (File.Exists(p) && File.GetLastWriteTime(p) > s_lastReload)
                {
                    s_lastReload = DateTime.Now;
                    s_conf = INIConfig.Load(p);
                }
            }
            catch (Exception e)
            {
                // A load failure is logged and the previous config stays in place; the null check
                // below supplies an empty one if none exists yet.
                Log.Logger.Error("Error loading settings");
            }
            if (s_conf == null)
            {
                s_conf = new INIConfig();
            }

            // Always refreshed from the registry, even when the file was not reloaded.
            WsStartupEnabled = RegHelper.IsWsServerStartupEnabled();
        }
    }
}
