/*
 * Turns an Office document into a PDF by choosing one of three external command-line tools from
 * the configured tooling mode and handing the work to it. Each Convert call reads
 * Settings.ConversionTool again and builds a new converter. The converter's options point into
 * Config.ToolsDir and use Config.CONV_TIMEOUT, so a change to the setting applies on the next
 * call. The two "Then" modes probe whether the first tool is available and otherwise use the
 * second. IsAvailable answers the same question without converting anything.
 */
using System.IO;
using eSign.Conversion;

namespace eSign.Core.Conversion
{
    public static class Converter
    {
        private static OfficeToPDFConverterOptions GetOfficeToPDFConfig()
        {
            return new OfficeToPDFConverterOptions()
            {
                ProcessPath = Path.Combine(Config.ToolsDir, "OfficeToPDF.exe"),
                Timeout = Config.CONV_TIMEOUT
            };
        }
        private static DoctoConverterOptions GetDoctoConfig()
        {
            return new DoctoConverterOptions()
            {
                ProcessPath = Path.Combine(Config.ToolsDir, "docto.exe"),
                Timeout = Config.CONV_TIMEOUT
            };
        }
        private static OpenOfficeConverterOptions GetOpenOfficeConfig()
        {
            return new OpenOfficeConverterOptions()
            {
                UnoconvPath = Path.Combine(Config.ToolsDir, "unoconv.py"),
                Timeout = Config.CONV_TIMEOUT
            };
        }

        /// <summary>
        /// Unknown enum values fall through to the default branch and are handled as
        /// OpenOffice-first. For MsOfficeThenOpenOffice the probe is
        /// OfficeToPDFConverter.Available(), even when GetMsOfficeConverter then returns the docto
        /// wrapper.
        /// </summary>
        private static IConverter GetConverter()
        {
            ConversionTooling tool = Settings.ConversionTool;
            switch (tool)
            {
                case ConversionTooling.OpenOffice:
                    return new OpenOfficeConverter(GetOpenOfficeConfig());
                case ConversionTooling.MsOfficeThenOpenOffice:
                    return OfficeToPDFConverter.Available() ? GetMsOfficeConverter() : new OpenOfficeConverter(GetOpenOfficeConfig());
                case ConversionTooling.MsOffice:
                    return GetMsOfficeConverter();
                case ConversionTooling.OpenOfficeThenMsOffice:
                default:
                    return OpenOfficeConverter.Available() ? new OpenOfficeConverter(GetOpenOfficeConfig()) : GetMsOfficeConverter();
            }
        }

        /// <summary>
        /// Any MsoConverterTool other than Docto, including unknown values, selects OfficeToPDF.
        /// </summary>
        private static IConverter GetMsOfficeConverter()
        {
            if (Settings.MsoConverterTool == MsoConverterTool.Docto)
            {
                return new DoctoConverter(GetDoctoConfig());
            }
            else
            {
                return new OfficeToPDFConverter(GetOfficeToPDFConfig());
            }
        }

        /// <summary>
        /// Nothing is returned; failures surface as exceptions from the chosen converter, such as a
        /// timeout or a non-zero exit code from the shown wrappers.
        /// </summary>
        public static void Convert(string path, string outPath)
        {
            IConverter converter = GetConverter();
            converter.Convert(path, outPath);
        }

        /// <summary>
        /// For every mode, the MS Office side is checked through OfficeToPDFConverter.Available().
        /// The combined modes report true if either tool answers true.
        /// </summary>
        public static bool IsAvailable()
        {
            ConversionTooling tool = Settings.ConversionTool;
            switch (tool)
            {
                case ConversionTooling.OpenOffice:
                    return OpenOfficeConverter.Available();
                case ConversionTooling.MsOffice:
                    return OfficeToPDFConverter.Available();
                case ConversionTooling.OpenOfficeThenMsOffice:
                case ConversionTooling.MsOfficeThenOpenOffice:
                default:
                    return OpenOfficeConverter.Available() || OfficeToPDFConverter.Available();
            }
        }
    }
}
