/*
 * Exposes a settings file as typed static properties over one shared INIConfig held in s_conf. The
 * static constructor calls Reload, which loads the file at MigrationUtils.GetV1SettingsPath() when
 * it exists and otherwise leaves an empty config, so s_conf is set before any property runs. Each
 * property reads and writes one key. Most enums are stored as integer text, ConversionTool is
 * stored by member name, booleans as bool.ToString text, and strings as raw values. A missing or
 * unparsable value yields a per-property default. Setters change only the in-memory config;
 * nothing in this class writes it back to disk.
 */
using System;
using System.IO;
using eSign.Core.Certificates;
using eSign.Core.INI;
using eSign.Core.Signatures;
using Newtonsoft.Json;
using Serilog;

namespace eSign.Core.Migrations
{
    internal static class SettingsV1
    {
        private const bool DEF_VALID_CERT_ONLY = false;
        private const bool DEF_LOCAL_CERT_ONLY = false;
        private const VerificationType DEF_VERIFYTYPE = VerificationType.OCSP;
        private const bool DEF_USETIMESTAMP = true;
        private const HashAlgorithm DEF_TSHA = HashAlgorithm.SHA1;
        private const string DEF_STASERVER = "http://ca.gov.vn/tsa";
        private const bool DEF_CONVDOCX = true;

        /// <summary>
        /// Each property reads and writes under exactly one of these key strings, so a changed
        /// string no longer addresses values stored under the old one.
        /// </summary>
        public const string CK_SIGNATURE_STANDARD = "SignatureStandard";
        public const string CK_SIGNATURE_HASH_ALGORITHM = "SignatureHashAlgorithm";
        public const string CK_CHECK_CERTIFICATE = "check-certificate";
        public const string CK_SHOW_VALID_CERT = "ShowValidCert";
        public const string CK_SHOW_LOCAL_CERT = "ShowLocalCert";
        public const string CK_CERT_ISSUER = "CertIssuer";
        public const string CK_CERTIFICATE_VERIFICATION_TYPE = "CertificateVerificationType";
        public const string CK_INSERT_TIMESTAMP = "InsertTimestamp";
        public const string CK_TIMESTAMPING_HASH_ALGORITHM = "TimestampingHashAlgorithm";
        public const string CK_TSA_SERVER = "TSAServer";
        public const string CK_TSA_USER = "TSAUser";
        public const string CK_TSA_PASSWORD = "TSAPassword";
        public const string CK_WORD_TO_PDF = "word-to-pdf";
        public const string CK_EXCEL_TO_PDF = "excel-to-pdf";
        public const string CK_CONVERSION_TOOL = "ConversionTool";
        public const string CK_LAST_USED_CERT = "LastUsedCert";

        /// <summary>
        /// Shared config behind every property; the static constructor fills it and Reload may
        /// replace it.
        /// </summary>
        private static INIConfig s_conf;

        /// <summary>
        /// Runs Reload before first use so s_conf is non-null by the time any property is touched,
        /// including those that index s_conf directly instead of going through Config.
        /// </summary>
        static SettingsV1()
        {
            Reload();
        }

        public static INIConfig Config
        {
            get
            {
                // Loads from Helper.GetSettingsPath(), a different path from the one Reload uses,
                // only while s_conf is null; a load failure is swallowed and an empty INIConfig is
                // used, so this getter never returns null.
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

        public static SignatureStandard SignatureStandard
        {
            get
            {
                // A missing key gives Pkcs7, and the stored text must be the enum's integer, e.g.
                // "1" casts to the member with value 1. Non-numeric text makes int.Parse throw and
                // also yields Pkcs7, while any integer is cast as-is even if no member has that
                // value.
                INIConfigValue v = Config.GetValue(CK_SIGNATURE_STANDARD);
                if (v == null)
                {
                    return SignatureStandard.Pkcs7;
                }

                try
                {
                    return (SignatureStandard)int.Parse(v.Value);
                }
                catch
                {
                    return SignatureStandard.Pkcs7;
                }
            }
            set
            {
                if (Config != null)
                {
                    // Stores the integer form, matching what the getter parses.
                    Config.SetValue(CK_SIGNATURE_STANDARD, ((int)value).ToString());
                }
            }
        }

        public static HashAlgorithm SignatureHashAlgorithm
        {
            get
            {
                // Same integer encoding as SignatureStandard, falling back to SHA256 when the key
                // is missing or non-numeric.
                INIConfigValue v = Config.GetValue(CK_SIGNATURE_HASH_ALGORITHM);
                if (v == null)
                {
                    return HashAlgorithm.SHA256;
                }

                try
                {
                    return (HashAlgorithm)int.Parse(v.Value);
                }
                catch
                {
                    return HashAlgorithm.SHA256;
                }
            }
            set
            {
                if (Config != null)
                {
                    Config.SetValue(CK_SIGNATURE_HASH_ALGORITHM, ((int)value).ToString());
                }
            }
        }

        public static bool CheckCertificate
        {
            get
            {
                INIConfigValue v = Config.GetValue(CK_CHECK_CERTIFICATE);
                // An absent key means true, so checking stays on until a value is stored; once
                // present, BoolValue decides.
                return v == null || v.BoolValue;
            }
            set
            {
                if (Config != null)
                {
                    Config.SetValue(CK_CHECK_CERTIFICATE, value.ToString());
                }
            }
        }

        public static bool ShowValidCert
        {
            get
            {
                INIConfigValue v = Config.GetValue(CK_SHOW_VALID_CERT);
                // Unlike CheckCertificate, an absent key here means false; ShowLocalCert follows
                // the same rule.
                return v != null && v.BoolValue;
            }
            set
            {
                if (Config != null)
                {
                    Config.SetValue(CK_SHOW_VALID_CERT, value.ToString());
                }
            }
        }

        public static bool ShowLocalCert
        {
            get
            {
                INIConfigValue v = Config.GetValue(CK_SHOW_LOCAL_CERT);
                return v != null && v.BoolValue;
            }
            set
            {
                if (Config != null)
                {
                    Config.SetValue(CK_SHOW_LOCAL_CERT, value.ToString());
                }
            }
        }

        public static string CertIssuer
        {
            get
            {
                // A missing value becomes an empty string rather than null.
                return s_conf[CK_CERT_ISSUER] ?? string.Empty;
            }
            set
            {
                s_conf[CK_CERT_ISSUER] = value;
            }
        }

        public static VerificationType CertificateVerificationType
        {
            get
            {
                // Starts from DEF_VERIFYTYPE and replaces it only when the text parses as an
                // integer; parse failures are swallowed, leaving OCSP.
                VerificationType type = DEF_VERIFYTYPE;
                INIConfigValue v = Config.GetValue(CK_CERTIFICATE_VERIFICATION_TYPE);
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
                if (Config != null)
                {
                    Config.SetValue(CK_CERTIFICATE_VERIFICATION_TYPE, ((int)value).ToString());
                }
            }
        }

        public static bool InsertTimestamp
        {
            get
            {
                INIConfigValue v = Config.GetValue(CK_INSERT_TIMESTAMP);
                // Timestamp insertion defaults to on when the key is absent.
                return v == null || v.BoolValue;
            }
            set
            {
                if (Config != null)
                {
                    Config.SetValue(CK_INSERT_TIMESTAMP, value.ToString());
                }
            }
        }

        public static HashAlgorithm TimestampingHashAlgorithm
        {
            get
            {
                INIConfigValue v = Config.GetValue(CK_TIMESTAMPING_HASH_ALGORITHM);
                if (v != null)
                {
                    try
                    {
                        return (HashAlgorithm)int.Parse(v.Value);
                    }
                    catch { }
                }
                // Reached when the key is missing or int.Parse throws.
                return DEF_TSHA;
            }
            set
            {
                if (Config != null)
                {
                    Config.SetValue(CK_TIMESTAMPING_HASH_ALGORITHM, ((int)value).ToString());
                }
            }
        }

        public static string TSAServer
        {
            get
            {
                string s = s_conf[CK_TSA_SERVER];
                // Both null and empty stored values fall back to DEF_STASERVER, so storing an
                // empty string cannot clear the server.
                if (string.IsNullOrEmpty(s))
                {
                    s = DEF_STASERVER;
                }
                return s;
            }
            set
            {
                s_conf[CK_TSA_SERVER] = value;
            }
        }

        public static string TSAUser
        {
            get
            {
                // Returns whatever the indexer gives, with no default substituted; TSAPassword and
                // LastUsedCert behave the same way.
                return s_conf[CK_TSA_USER];
            }
            set
            {
                s_conf[CK_TSA_USER] = value;
            }
        }

        public static string TSAPassword
        {
            get
            {
                return s_conf[CK_TSA_PASSWORD];
            }
            set
            {
                s_conf[CK_TSA_PASSWORD] = value;
            }
        }

        public static bool ConvertWordToPdf
        {
            get
            {
                INIConfigValue v = Config.GetValue(CK_WORD_TO_PDF);
                // Word and Excel conversion both default to enabled when their key is absent.
                return v == null || v.BoolValue;
            }
            set
            {
                if (Config != null)
                {
                    Config.SetValue(CK_WORD_TO_PDF, value.ToString());
                }
            }
        }

        public static bool ConvertExcelToPdf
        {
            get
            {
                INIConfigValue v = Config.GetValue(CK_EXCEL_TO_PDF);
                return v == null || v.BoolValue;
            }
            set
            {
                if (Config != null)
                {
                    Config.SetValue(CK_EXCEL_TO_PDF, value.ToString());
                }
            }
        }

        public static eSign.Conversion.ConversionTooling ConversionTool
        {
            get
            {
                INIConfigValue v = Config.GetValue(CK_CONVERSION_TOOL);
                // This enum is stored by member name via value.ToString(). Enum.TryParse here is
                // case-sensitive and also accepts a numeric string; anything else falls back to
                // OpenOfficeThenMsOffice.
                if (v != null && Enum.TryParse(v.Value, out eSign.Conversion.ConversionTooling t))
                {
                    return t;
                }
                return eSign.Conversion.ConversionTooling.OpenOfficeThenMsOffice;
            }
            set
            {
                if (Config != null)
                {
                    Config.SetValue(CK_CONVERSION_TOOL, value.ToString());
                }
            }
        }

        public static string LastUsedCert
        {
            get
            {
                return s_conf[CK_LAST_USED_CERT];
            }
            set
            {
                s_conf[CK_LAST_USED_CERT] = value;
            }
        }

        public static void Reload()
        {
            // Loads only when the file exists, and a load failure is logged and swallowed. In both
            // the missing and the failing case s_conf keeps its previous instance, so a later
            // Reload does not discard settings already loaded. Only when nothing has been loaded
            // yet does it fall back to an empty INIConfig.
            string f = MigrationUtils.GetV1SettingsPath();
            try
            {
                if (File.Exists(f))
                {
                    s_conf = INIConfig.Load(f);
                }
            }
            catch
            {
                Serilog.Log.Logger.Error("Error loading settings");
            }
            if (s_conf == null)
            {
                s_conf = new INIConfig();
            }
        }
    }
}
