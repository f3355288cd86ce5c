using System.ComponentModel;

namespace eSign.Core.Signatures
{
    /// <summary>
    /// How the signature is rendered
    /// </summary>
    public enum SignatureRenderingMode
    {
        /// <summary>
        /// Only the description is rendered
        /// </summary>
        [Description("Thông tin")]
        Description,
        /// <summary>
        /// Only the graphic is rendered
        /// </summary>
        [Description("Hình ảnh")]
        Graphics,
        /// <summary>
        /// The description is rendered at the right of the signature graphic
        /// </summary>
        [Description("Thông tin bên phải hình ảnh")]
        DescriptionAtRight,
        /// <summary>
        /// The description is rendered at the bottom of the signature graphic
        /// </summary>
        [Description("Thông tin bên dưới hình ảnh")]
        DescriptionAtBottom
    }
}
