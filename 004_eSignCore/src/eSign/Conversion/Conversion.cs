/*
 * Enums pick the document conversion tooling and the converter tool; each Default member aliases
 * the value named by its DefaultValue attribute.
 */
using System.ComponentModel;

namespace eSign.Conversion
{
    [DefaultValue(ConversionTooling.MsOfficeThenOpenOffice)]
    public enum ConversionTooling
    {
        OpenOfficeThenMsOffice,
        MsOfficeThenOpenOffice,
        OpenOffice,
        MsOffice,
        /// <summary>
        /// Default equals MsOfficeThenOpenOffice, so ToString may return either name.
        /// </summary>
        Default = MsOfficeThenOpenOffice,
    }

    [DefaultValue(MsoConverterTool.OfficeToPDF)]
    public enum MsoConverterTool
    {
        OfficeToPDF,
        Docto,
        Default = OfficeToPDF
    }
}
