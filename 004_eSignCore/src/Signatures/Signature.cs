/*
 * Holds one signature appearance for JSON storage: id, label, an image, text styling and the
 * fields to print. The image is kept in two forms, a decoded Image and a base64 string, and only
 * the base64 form is serialized. Each form is built from the other on first read and cached.
 * Setting either form drops the other form and the cached point sizes, so the next read rebuilds
 * them from the new image.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace eSign.Core.Signatures
{
    public class Signature
    {
        const VerticalAlign DEFAULT_VERTICAL_ALIGN = VerticalAlign.Bottom;
        const SignatureRenderingMode DEFAULT_RENDERING_MODE = SignatureRenderingMode.DescriptionAtRight;

        /// <summary>
        /// Either this or imgBase64 may be null; the getters fill the missing one, and the setters
        /// keep the two from going out of sync.
        /// </summary>
        Image img;
        string imgBase64;

        int dpi;

        /// <summary>
        /// Point sizes cached by ImageWidth and ImageHeight; zero means not yet computed.
        /// </summary>
        float imgWidth;
        float imgHeight;

        public List<SignatureField> Fields { get; set; } = new List<SignatureField>();

        public Signature()
        {
            RenderingMode = DEFAULT_RENDERING_MODE;
            Image = null;
            WrapText = true;
            VerticalAlign = DEFAULT_VERTICAL_ALIGN;
        }

        public string Id { get; set; }
        public string Label { get; set; }

        /// <summary>
        /// When the JSON omits this property, Populate fills in DescriptionAtRight from the
        /// DefaultValue attribute; the true argument writes the enum name in camel case.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate), JsonConverter(typeof(StringEnumConverter), true)]
        [DefaultValue(DEFAULT_RENDERING_MODE)]
        public SignatureRenderingMode RenderingMode { get; set; }

        [JsonIgnore]
        public Image Image
        {
            get
            {
                // Decodes only once; later reads return the cached Image until a setter replaces
                // it.
                if (img == null && imgBase64 != null)
                    img = Imaging.ConvertBase64ToImage(imgBase64);
                return img;
            }
            set
            {
                // This is a reference comparison, so assigning the same Image object keeps both
                // the cached string and the sizes.
                if (img != value)
                {
                    img = value;
                    imgBase64 = null;
                    imgWidth = 0;
                    imgHeight = 0;
                }
            }
        }

        [JsonProperty("image")]
        public string Base64Image
        {
            get
            {
                if (imgBase64 == null && img != null)
                    imgBase64 = Imaging.ConvertImageToBase64(img);
                return imgBase64;
            }
            set
            {
                if (imgBase64 != value)
                {
                    imgBase64 = value;
                    img = null;
                    imgWidth = 0;
                    imgHeight = 0;
                }
            }
        }

        public int ImageDpi
        {
            get
            {
                // Any value of zero or below, including the unset field, is replaced and stored as
                // 300 on read. For example, setting ImageDpi to -5 and then reading it returns
                // 300.
                if (dpi <= 0)
                    dpi = 300;
                return dpi;
            }
            set
            {
                dpi = value;
            }
        }

        public float ImageWidth
        {
            get
            {
                // A width set explicitly above zero is kept until the image changes; zero or a
                // negative value makes the next read recompute it from the image's pixel width.
                if (imgWidth <= 0 && Image != null)
                    imgWidth = Dpis.Convert(Image.Width, Dpis.Screen, Dpis.Document); // Convert pixels to points
                return imgWidth;
            }
            set
            {
                imgWidth = value;
            }
        }

        public float ImageHeight
        {
            get
            {
                if (imgHeight <= 0 && Image != null)
                    imgHeight = Dpis.Convert(Image.Height, Dpis.Screen, Dpis.Document); // Convert pixels to points
                return imgHeight;
            }
            set
            {
                imgHeight = value;
            }
        }

        public string FontFamily { get; set; }
        public float FontSize { get; set; }
        [JsonConverter(typeof(JsonColorConverter))]
        public int TextColor { get; set; }
        [JsonConverter(typeof(StringEnumConverter), true)]
        public FontStyle FontStyle { get; set; }
        [JsonConverter(typeof(StringEnumConverter), true)]
        public TextAlign TextAlign { get; set; }
        [JsonConverter(typeof(StringEnumConverter), true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(DEFAULT_VERTICAL_ALIGN)]
        public VerticalAlign VerticalAlign { get; set; }
        public bool WrapText { get; set; }
    }
}
