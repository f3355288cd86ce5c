using System.Collections.Generic;
using HeyRed.Mime;

namespace eSign.Server
{
    /// <summary>
    /// MIME types by file name and file extensions by MIME type, from the MimeTypesMap table.
    /// </summary>
    public static class Mime
    {
        public const string Unspecified = "application/octet-stream";

        /// <summary>
        /// Looks at the name's extension only; a null name or an unknown extension gives
        /// application/octet-stream.
        /// </summary>
        public static string Lookup(string fileName)
            => string.IsNullOrEmpty(fileName) ? Unspecified : MimeTypesMap.GetMimeType(fileName);

        public static bool IsUnspecifiedType(string type)
            => string.IsNullOrEmpty(type) || string.Compare(type, Unspecified, true) == 0;

        /// <summary>
        /// The type's usual extension without the dot, or nothing when the table does not know
        /// the type.
        /// </summary>
        public static IEnumerable<string> Extension(string type)
        {
            var ext = string.IsNullOrEmpty(type) ? null : MimeTypesMap.GetExtension(type);
            // The table answers "bin" for a type it does not know, so only an extension that maps
            // back to the type counts.
            if (string.IsNullOrEmpty(ext) || string.Compare(MimeTypesMap.GetMimeType("file." + ext), type, true) != 0)
                return new string[0];
            return new[] { ext };
        }
    }
}
