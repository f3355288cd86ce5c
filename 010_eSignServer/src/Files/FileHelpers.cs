/*
 * Classifies MIME type strings into legacy Office, OOXML Office and XML families, and classifies
 * file names by first passing them through Mime.Lookup. Every check compares strings exactly and
 * case-sensitively, and a null or empty type is never a match.
 */
namespace eSign.Server.Files
{
    public static class FileHelpers
    {
        public const string MIM_DEFAULT = "application/octet-stream";
        public const string MIM_PDF = "application/pdf";
        public const string MIM_XML = "application/xml";
        public const string MIM_DOC = "application/msword";
        public const string MIM_XLS = "application/vnd.ms-excel";
        public const string MIM_PPT = "application/vnd.ms-powerpoint";
        public const string MIM_DOCX = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
        public const string MIM_XLSX = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        public const string MIM_PPTX = "application/vnd.openxmlformats-officedocument.presentationml.presentation";
        public const string MIM_P7S = "application/pkcs7-signature";

        public static bool IsOfficeType(string type)
        {
            if (string.IsNullOrEmpty(type)) return false;
            // Accepts any of the six Office constants, so it matches exactly when either
            // IsLegacyOfficeType or IsOOXMLOfficeType would.
            if (type == MIM_DOC || type == MIM_XLS || type == MIM_PPT || type == MIM_DOCX || type == MIM_XLSX || type == MIM_PPTX) return true;
            return false;
        }

        public static bool IsOfficeDocument(string fileName)
            => IsOfficeType(Mime.Lookup(fileName));

        public static bool IsLegacyOfficeType(string type)
        {
            if (string.IsNullOrEmpty(type)) return false;
            if (type == MIM_DOC || type == MIM_XLS || type == MIM_PPT) return true;
            return false;
        }

        public static bool IsOOXMLOfficeType(string type)
        {
            if (string.IsNullOrEmpty(type)) return false;
            if (type == MIM_DOCX || type == MIM_XLSX || type == MIM_PPTX) return true;
            return false;
        }

        public static bool IsXmlType(string type)
        {
            if (string.IsNullOrEmpty(type)) return false;
            // Matches application/xml itself or any application subtype ending in +xml, so
            // "application/atom+xml" passes while "text/xml" and "Application/xml" do not.
            return type == MIM_XML || (type.StartsWith("application/") && type.EndsWith("+xml"));
        }

        public static bool IsXmlFile(string fileName)
            => IsXmlType(Mime.Lookup(fileName));
    }
}
