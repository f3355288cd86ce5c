/*
 * Enums for signature layout, alignment, hashing, rendering, standard and outcome. Each member
 * takes its default value, counting up from 0 in the order declared.
 */
using System.ComponentModel;

namespace LibESign
{
    public enum HAlignment { Left, Right }
    public enum VAlignment { Top, Bottom }

    public enum HashAlgorithm { SHA1, SHA256, SHA384, SHA512 }

    public enum TextAlign { Left, Center, Right, Justify }
    public enum VerticalAlign { Top, Middle, Bottom };
    /// <summary>
    /// The Description attributes hold Vietnamese display labels that can be read through
    /// System.ComponentModel.
    /// </summary>
    public enum SignatureRenderingMode
    {
        [Description("Thông tin")]
        Description,
        [Description("Hình ảnh")]
        Graphics,
        [Description("Thông tin bên phải hình ảnh")]
        DescriptionAtRight,
        [Description("Thông tin bên dưới hình ảnh")]
        DescriptionAtBottom
    }

    public enum PageCountDirection { Down, Up }
    
    public enum SignatureStandard
    {
        Pkcs7,
        Cades
    }
    
    /// <summary>
    /// Outcome codes of a signing attempt, with Success as 0 and the catch-all Error last.
    /// </summary>
    public enum SignResult
    {
        Success,
        Cancelled,
        NoCertificateSelected,
        InvalidCertificate,
        CertificateNotFound,
        InvalidTSAUrl,
        TimestampRequestFail,
        InvalidPDF,
        ConvertError,
        Error
    }
}
