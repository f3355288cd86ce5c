/*
 * Forwards every call to ConversionService with the same file id: one PDF conversion that returns
 * a string, plus checks on whether a file can be converted and which format family it belongs to.
 */
using eSign.Server.Services;
using System;
using System.Threading.Tasks;

namespace eSign.Server.Controllers
{
	internal class ConversionController
	{
		public readonly ConversionService _converter;
		public ConversionController(ConversionService converter)
		{
			_converter = converter;
		}

		public bool CanConvertToPdf(string fileId) => _converter.CanConvertToPdf(fileId);
		/// <summary>
		/// Awaits the service and returns its string unchanged.
		/// </summary>
		public async Task<string> ConvertToPdf(string fileId) => await _converter.ConvertToPdf(fileId);

		public bool IsPDF(string fileId) => _converter.IsPDF(fileId);
		public bool IsXml(string fileId) => _converter.IsXml(fileId);
		public bool IsOfficeDocument(string fileId) => _converter.IsOfficeDocument(fileId);
		public bool IsLegacyOfficeDocument(string fileId) => _converter.IsLegacyOfficeDocument(fileId);
		public bool IsOOXMLOfficeDocument(string fileId) => _converter.IsOOXMLOfficeDocument(fileId);
	}
}
