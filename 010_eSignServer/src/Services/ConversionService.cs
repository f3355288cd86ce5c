/*
 * Answers file-type questions about files in the working storage and converts Office documents
 * into new PDF files there. Each check looks up the file's stored type through the storage
 * service, so an unknown id throws FileNotFoundException instead of returning false. ConvertToPdf
 * validates the source, creates an empty PDF entry, lets Converter write into its resolved path
 * and returns the new id; on failure that entry is deleted before a FileConversionException is
 * thrown.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using eSign.Core;
using eSign.Core.Conversion;
using eSign.Server.Abstraction;
using eSign.Server.Files;

namespace eSign.Server.Services
{
    public class ConversionService
    {
        private readonly ILogger _logger;
        private readonly IStorageService _storage;

        public ConversionService(ILogger logger, IStorageService storage)
        {
            _logger = logger;
            _storage = storage;
        }

        public bool IsPDF(string fileId)
        {
            return GetFileType(fileId) == System.Net.Mime.MediaTypeNames.Application.Pdf;
        }

        public bool IsXml(string fileId)
        {
            return FileHelpers.IsXmlType(GetFileType(fileId));
        }

        public bool IsOfficeDocument(string fileId)
        {
            return FileHelpers.IsOfficeType(GetFileType(fileId));
        }

        public bool IsLegacyOfficeDocument(string fileId)
        {
            return FileHelpers.IsLegacyOfficeType(GetFileType(fileId));
        }

        public bool IsOOXMLOfficeDocument(string fileId)
        {
            return FileHelpers.IsOOXMLOfficeType(GetFileType(fileId));
        }

        /// <summary>
        /// Same test as IsOfficeDocument, matching the type check that ConvertToPdf applies.
        /// </summary>
        public bool CanConvertToPdf(string fileId)
        {
            return FileHelpers.IsOfficeType(GetFileType(fileId));
        }

        public async Task<string> ConvertToPdf(string fileId)
        {
            if (string.IsNullOrEmpty(fileId))
            {
                throw new ArgumentNullException(nameof(fileId), "fileId must be specified.");
            }
            // Validation order: empty id, then unknown id, then non-Office type, then a known id
            // with no file on disk.
            var info = _storage.GetInfo(fileId);
            if (info == null)
            {
                throw new FileNotFoundException($"File with id \"{fileId}\" does not exist in current working store");
            }
            if (!FileHelpers.IsOfficeType(info.Type))
            {
                throw new NotSupportedConvertDirectionException($"Cannot convert a file of type \"{info.Type}\" to PDF");
            }

            var filePath = _storage.ResolveFileLocation(fileId);
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException($"Cannot file a file with id '{fileId}'");
            }

            // The output name comes from the source's base name, e.g. "report.docx" gives
            // "report.pdf"; a blank base name passes null so the storage service chooses the name.
            var sourceName = Path.GetFileNameWithoutExtension(info.Name);
            WorkingFileInfo? pdf;
            if (string.IsNullOrWhiteSpace(sourceName))
            {
                pdf = await _storage.CreateFile(null, System.Net.Mime.MediaTypeNames.Application.Pdf, null);
            }
            else
            {
                pdf = await _storage.CreateFile(sourceName + ".pdf", System.Net.Mime.MediaTypeNames.Application.Pdf, null);
            }
            var destPath = _storage.ResolveFileLocation(pdf.Id);
            try
            {
                Converter.Convert(filePath, destPath);
            }
            catch (Exception ex)
            {
                _storage.Delete(pdf.Id);
                _logger.Debug(ex, "Error convert file");
                throw new FileConversionException($"Error convert file", ex);
            }
            return pdf.Id;
        }

        private string GetFileType(string fileId)
        {
            var inf = _storage.GetInfo(fileId);
            if (inf == null)
            {
                throw new FileNotFoundException($"File with id \"{fileId}\" does not exist in current working store");
            }
            return inf.Type;
        }
    }
}
