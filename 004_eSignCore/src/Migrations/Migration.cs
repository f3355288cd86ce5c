using System;
using System.IO;
using System.Linq;
using eSign.Core.Signatures;

namespace eSign.Core.Migrations
{
    /// <summary>
    /// Carries the older version's settings and signature appearances over to this version,
    /// once: the answer is kept in settings.ini so the user is asked only while it is open.
    /// </summary>
    public static class Migration
    {
        private const string CK_V1_IMPORT_STATE = "v1-import-state";

        public static ImportState GetImportState()
        {
            if (Enum.TryParse(Settings.Config[CK_V1_IMPORT_STATE], out ImportState state)) return state;
            // Nothing to import when the older version left no data behind.
            return File.Exists(MigrationUtils.GetV1SettingsPath()) || Directory.Exists(MigrationUtils.GetV1SignatureDir())
                ? ImportState.AskForImport
                : ImportState.NotNeeded;
        }

        public static void ImportDataFromV1()
        {
            if (File.Exists(MigrationUtils.GetV1SettingsPath()))
            {
                SettingsV1.Reload();
                Settings.SignatureStandard = SettingsV1.SignatureStandard;
                Settings.CheckCertificate = SettingsV1.CheckCertificate;
                Settings.ShowValidCert = SettingsV1.ShowValidCert;
                Settings.ShowLocalCert = SettingsV1.ShowLocalCert;
                Settings.CertIssuer = SettingsV1.CertIssuer;
                Settings.CertificateVerificationType = SettingsV1.CertificateVerificationType;
                Settings.InsertTimestamp = SettingsV1.InsertTimestamp;
                Settings.TimestampingHashAlgorithm = SettingsV1.TimestampingHashAlgorithm;
                Settings.TSAServer = SettingsV1.TSAServer;
                Settings.TSAUser = SettingsV1.TSAUser;
                Settings.TSAPassword = SettingsV1.TSAPassword;
                Settings.ConvertWordToPdf = SettingsV1.ConvertWordToPdf;
                Settings.ConvertExcelToPdf = SettingsV1.ConvertExcelToPdf;
                Settings.ConversionTool = SettingsV1.ConversionTool;
                Settings.LastUsedCert = SettingsV1.LastUsedCert;
            }

            var v1Dir = MigrationUtils.GetV1SignatureDir();
            if (Directory.Exists(v1Dir))
            {
                var store = SignatureAppearanceStore.OpenStore(Helper.GetSignatureDir(), false);
                foreach (var file in Directory.GetFiles(v1Dir, "*.sgn"))
                {
                    var v1 = SignatureV1.FromFile(file);
                    if (v1 != null && store.GetById(v1.Id) == null) store.Items.Add(ToSignature(v1));
                }
                store.SaveItems();
            }

            SetImportState(ImportState.Imported);
        }

        public static void IgnoreImportData()
        {
            SetImportState(ImportState.Ignored);
        }

        /// <summary>
        /// First run: writes settings.ini with its defaults so the other processes share them.
        /// </summary>
        public static void Seed()
        {
            if (!File.Exists(Helper.GetSettingsPath())) Settings.Config.Save(Helper.GetSettingsPath());
        }

        private static void SetImportState(ImportState state)
        {
            Settings.Config.SetValue(CK_V1_IMPORT_STATE, state.ToString());
            Settings.Config.Save(Helper.GetSettingsPath());
        }

        private static Signature ToSignature(SignatureV1 v1)
        {
            var s = new Signature
            {
                Id = v1.Id,
                Label = v1.Label,
                RenderingMode = v1.RenderingMode,
                Image = v1.Image,
                ImageDpi = v1.ImageDpi,
                ImageWidth = v1.ImageWidth,
                ImageHeight = v1.ImageHeight,
                FontFamily = v1.FontFamily,
                FontSize = v1.FontSize,
                TextColor = v1.TextColor,
                FontStyle = v1.FontStyle,
                TextAlign = v1.TextAlign,
                VerticalAlign = v1.VerticalAlign,
                WrapText = v1.WrapText,
            };
            void Add(bool show, SignatureFieldType type, string caption, string value = null, string format = null)
            {
                if (show) s.Fields.Add(new SignatureField { Type = type, Caption = caption, Value = value, Format = format });
            }
            Add(v1.ShowSignedBy, SignatureFieldType.Name, v1.SignedByCaption);
            Add(v1.ShowOrganization, SignatureFieldType.Org, v1.OrganizationCaption, v1.CustomOrganization);
            Add(v1.ShowEmail, SignatureFieldType.Email, v1.EmailCaption, v1.CustomEmail);
            Add(v1.ShowSignedTime, SignatureFieldType.Time, v1.SignedTimeCaption, null, v1.SignedTimeFormat);
            Add(v1.ShowLocation, SignatureFieldType.Location, v1.LocationCaption, v1.Location);
            Add(v1.ShowReason, SignatureFieldType.Reason, v1.ReasonCaption, v1.Reason);
            Add(!string.IsNullOrEmpty(v1.CustomLines), SignatureFieldType.Text, null, v1.CustomLines);
            return s;
        }
    }
}
