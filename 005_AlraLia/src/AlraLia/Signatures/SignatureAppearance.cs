/*
 * Wraps a LibESign.Signature as a bindable object for WPF data binding and stores its settings in
 * a small XML file. Nearly every property reads and writes straight through to the wrapped
 * signature and then raises PropertyChanged, so the signature and any bound controls share one
 * copy of the data. Save walks the properties and writes one child element per setting under an
 * sgn root. FromFile starts from a default instance and overwrites only the settings it finds in
 * the file. Bold, Italic and Underline are three views of one shared FontStyle value, and
 * TextColor converts between a packed int and a WPF Color.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml;

namespace AlraLia.Signatures
{
    /// <summary>
    /// Holds no appearance data of its own apart from FileName; everything else lives in the
    /// wrapped LibESign.Signature, which GetSignature hands out directly.
    /// </summary>
    public class SignatureAppearance : INotifyPropertyChanged
    {
        #region Bindable Properties
        /// <summary>
        /// Wraps the given signature without copying it, so every property setter here changes that
        /// same object and the caller sees the edits through its own reference. A null argument is
        /// not checked here and fails on the first property access.
        /// </summary>
        public SignatureAppearance(LibESign.Signature signature)
        {
            _signature = signature;
        }
        /// <summary>
        /// Builds a fresh signature and gives it the bundled resource image, so a new appearance,
        /// and any FromFile load whose file has no usable img element, starts out with that
        /// picture.
        /// </summary>
        public SignatureAppearance()
        {
            _signature = new LibESign.Signature();

            // Goes through the Image property, so PropertyChanged is raised, but no handler can be
            // attached yet during construction.
            Image = Properties.Resources.quochuy;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Name shown for the loaded file; it is set only by FromFile and is never written by Save.
        /// </summary>
        private string _fileName;
        /// <summary>
        /// The single backing store for every bindable property except FileName; assigned only in
        /// the constructors.
        /// </summary>
        private LibESign.Signature _signature;
        /// <summary>
        /// Returns the live wrapped instance rather than a copy, so changes made through it skip
        /// PropertyChanged and bound controls will not refresh.
        /// </summary>
        public LibESign.Signature GetSignature()
        {
            return _signature;
        }
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                // Equal strings (including two nulls) raise no notification, which keeps bindings
                // from looping when a control writes back the value it just read.
                if (_fileName != value)
                {
                    _fileName = value;
                    FirePropertyChanged("FileName");
                }
            }
        }
        /// <summary>
        /// The string and bool setters below follow one pattern: they compare with the wrapped
        /// value, write it through, and notify only when it actually changed.
        /// </summary>
        public string Label
        {
            get
            {
                return _signature.Label;
            }
            set
            {
                if (_signature.Label != value)
                {
                    _signature.Label = value;
                    FirePropertyChanged("Label");
                }
            }
        }
        public bool ShowSignedByLine
        {
            get
            {
                return _signature.ShowSignedBy;
            }
            set
            {
                if (_signature.ShowSignedBy != value)
                {
                    _signature.ShowSignedBy = value;
                    FirePropertyChanged("ShowSignedByLine");
                }
            }
        }
        public string SignedByCaption
        {
            get
            {
                return _signature.SignedByCaption;
            }
            set
            {
                if (_signature.SignedByCaption != value)
                {
                    _signature.SignedByCaption = value;
                    FirePropertyChanged("SignedByCaption");
                }
            }
        }
        public bool ShowSignedTime
        {
            get
            {
                return _signature.ShowSignedTime;
            }
            set
            {
                if (_signature.ShowSignedTime != value)
                {
                    _signature.ShowSignedTime = value;
                    FirePropertyChanged("ShowSignedTime");
                }
            }
        }
        public string SignedTimeFormat
        {
            get
            {
                return _signature.SignedTimeFormat;
            }
            set
            {
                if (_signature.SignedTimeFormat != value)
                {
                    _signature.SignedTimeFormat = value;
                    FirePropertyChanged("SignedTimeFormat");
                }
            }
        }
        public string SignedTimeCaption
        {
            get
            {
                return _signature.SignedTimeCaption;
            }
            set
            {
                if (_signature.SignedTimeCaption != value)
                {
                    _signature.SignedTimeCaption = value;
                    FirePropertyChanged("SignedTimeCaption");
                }
            }
        }
        public bool ShowOrganization
        {
            get
            {
                return _signature.ShowOrganization;
            }
            set
            {
                if (_signature.ShowOrganization != value)
                {
                    _signature.ShowOrganization = value;
                    FirePropertyChanged("ShowOrganization");
                }
            }
        }
        public string OrganizationCaption
        {
            get
            {
                return _signature.OrganizationCaption;
            }
            set
            {

                if (_signature.OrganizationCaption != value)
                {
                    _signature.OrganizationCaption = value;
                    FirePropertyChanged("OrganizationCaption");
                }
            }
        }
        public string CustomOrganization
        {
            get
            {
                return _signature.CustomOrganization;
            }
            set
            {
                if (_signature.CustomOrganization != value)
                {
                    _signature.CustomOrganization = value;
                    FirePropertyChanged("CustomOrganization");
                }
            }
        }
        public bool ShowEmail
        {
            get
            {
                return _signature.ShowEmail;
            }
            set
            {
                if (_signature.ShowEmail != value)
                {
                    _signature.ShowEmail = value;
                    FirePropertyChanged("ShowEmail");
                }
            }
        }
        public string EmailCaption
        {
            get
            {
                return _signature.EmailCaption;
            }
            set
            {
                if (_signature.EmailCaption != value)
                {
                    _signature.EmailCaption = value;
                    FirePropertyChanged("EmailCaption");
                }
            }
        }
        public string CustomEmail
        {
            get
            {
                return _signature.CustomEmail;
            }
            set
            {
                if (_signature.CustomEmail != value)
                {
                    _signature.CustomEmail = value;
                    FirePropertyChanged("CustomEmail");
                }
            }
        }
        public LibESign.SignatureRenderingMode RenderingMode
        {
            get
            {
                return _signature.RenderingMode;
            }
            set
            {
                if (_signature.RenderingMode != value)
                {
                    _signature.RenderingMode = value;
                    FirePropertyChanged("RenderingMode");
                }
            }
        }
        /// <summary>
        /// Unlike the compare-first setters above, this setter and the image, color and style
        /// setters below write and notify on every assignment, even when the value is unchanged.
        /// </summary>
        public LibESign.VerticalAlign VerticalAlign
        {
            get
            {
                return _signature.VerticalAlign;
            }
            set
            {
                _signature.VerticalAlign = value;
                FirePropertyChanged("VerticalAlign");
            }
        }
        /// <summary>
        /// Save stores this as base64 inside the img element, and FromFile replaces it only when
        /// decoding gives a non-null image.
        /// </summary>
        public System.Drawing.Image Image
        {
            get
            {
                return _signature.Image;
            }
            set
            {
                _signature.Image = value;
                FirePropertyChanged("Image");
            }
        }
        /// <summary>
        /// Stored together with ImageHeight and ImageDpi as attributes of the img element, so Save
        /// writes none of the three when Image is null.
        /// </summary>
        public float ImageWidth
        {
            get
            {
                return _signature.ImageWidth;
            }
            set
            {
                _signature.ImageWidth = value;
                FirePropertyChanged("ImageWidth");
            }
        }
        public float ImageHeight
        {
            get
            {
                return _signature.ImageHeight;
            }
            set
            {
                _signature.ImageHeight = value;
                FirePropertyChanged("ImageHeight");
            }
        }
        public int ImageDpi
        {
            get
            {
                return _signature.ImageDpi;
            }
            set
            {
                _signature.ImageDpi = value;
                FirePropertyChanged("ImageDpi");
            }
        }
        public string Location
        {
            get
            {
                return _signature.Location;
            }
            set
            {
                if (_signature.Location != value)
                {
                    _signature.Location = value;
                    FirePropertyChanged("Location");
                }
            }
        }
        public string LocationCaption
        {
            get
            {
                return _signature.LocationCaption;
            }
            set
            {
                if (_signature.LocationCaption != value)
                {
                    _signature.LocationCaption = value;
                    FirePropertyChanged("LocationCaption");
                }
            }
        }
        public bool ShowLocation
        {
            get
            {
                return _signature.ShowLocation;
            }
            set
            {
                if (_signature.ShowLocation != value)
                {
                    _signature.ShowLocation = value;
                    FirePropertyChanged("ShowLocation");
                }
            }
        }
        public string Reason
        {
            get
            {
                return _signature.Reason;
            }
            set
            {
                if (_signature.Reason != value)
                {
                    _signature.Reason = value;
                    FirePropertyChanged("Reason");
                }
            }
        }
        public string ReasonCaption
        {
            get
            {
                return _signature.ReasonCaption;
            }
            set
            {
                if (_signature.ReasonCaption != value)
                {
                    _signature.ReasonCaption = value;
                    FirePropertyChanged("ReasonCaption");
                }
            }
        }
        public bool ShowReason
        {
            get
            {
                return _signature.ShowReason;
            }
            set
            {
                if (_signature.ShowReason != value)
                {
                    _signature.ShowReason = value;
                    FirePropertyChanged("ShowReason");
                }
            }
        }
        public bool InsertLeadingLines
        {
            get
            {
                return _signature.InsertLeadingLines;
            }
            set
            {
                if (_signature.InsertLeadingLines != value)
                {
                    _signature.InsertLeadingLines = value;
                    FirePropertyChanged("InsertLeadingLines");
                }
            }
        }
        public string LeadingLines
        {
            get
            {
                return _signature.LeadingLines;
            }
            set
            {
                if (_signature.LeadingLines != value)
                {
                    _signature.LeadingLines = value;
                    FirePropertyChanged("LeadingLines");
                }
            }
        }
        public string CustomLines
        {
            get
            {
                return _signature.CustomLines;
            }
            set
            {
                if (_signature.CustomLines != value)
                {
                    _signature.CustomLines = value;
                    FirePropertyChanged("CustomLines");
                }
            }
        }
        public string FontFamily
        {
            get
            {
                return _signature.FontFamily;
            }
            set
            {
                if (_signature.FontFamily != value)
                {
                    _signature.FontFamily = value;
                    FirePropertyChanged("FontFamily");
                }
            }
        }
        public float FontSize
        {
            get
            {
                return _signature.FontSize;
            }
            set
            {
                if (_signature.FontSize != value)
                {
                    _signature.FontSize = value;
                    FirePropertyChanged("FontSize");
                }
            }
        }
        /// <summary>
        /// Exposes the signature's packed int color as a WPF Color; the int keeps alpha in the top
        /// byte, then red, green and blue.
        /// </summary>
        public System.Windows.Media.Color TextColor
        {
            get
            {
                int color = _signature.TextColor;

                // Each shift moves one channel into the low byte and the mask keeps just that
                // byte, so the sign bits spread by shifting a negative int are discarded. Example:
                // 0xFF102030 gives A=255, R=16, G=32, B=48.
                return System.Windows.Media.Color.FromArgb(
                    (byte)((color >> 24) & 0xff),
                    (byte)((color >> 16) & 0xff),
                    (byte)((color >> 8) & 0xff),
                    (byte)((color) & 0xff));
            }
            set
            {
                // Reverses the getter by packing the four bytes back into one int. An alpha of 128
                // or more sets the top bit, so the stored int is negative; for instance A=255,
                // R=16, G=32, B=48 gives 0xFF102030.
                _signature.TextColor =
                    (value.A << 24) |
                    (value.R << 16) |
                    (value.G << 8) |
                    (value.B);
                FirePropertyChanged("TextColor");
            }
        }
        /// <summary>
        /// Bold, Italic and Underline all read and write the one FontStyle value on the signature,
        /// so setting one keeps the others' bits. Only the name of the property that was set is
        /// announced, even though the whole style value changed.
        /// </summary>
        public bool Bold
        {
            get
            {
                return LibESign.BitHelpers.HasFlag((int)_signature.FontStyle, (int)LibESign.FontStyle.Bold);
            }
            set
            {
                // The whole current style goes into SetFlag together with this property's bit and
                // the new bool, and the result is stored back as the signature's FontStyle.
                _signature.FontStyle = (LibESign.FontStyle)LibESign.BitHelpers.SetFlag((int)_signature.FontStyle, (int)LibESign.FontStyle.Bold, value);
                FirePropertyChanged("Bold");
            }
        }
        public bool Italic
        {
            get
            {
                return LibESign.BitHelpers.HasFlag((int)_signature.FontStyle, (int)LibESign.FontStyle.Italic);
            }
            set
            {
                _signature.FontStyle = (LibESign.FontStyle)LibESign.BitHelpers.SetFlag((int)_signature.FontStyle, (int)LibESign.FontStyle.Italic, value);
                FirePropertyChanged("Italic");
            }
        }
        public bool Underline
        {
            get
            {
                return LibESign.BitHelpers.HasFlag((int)_signature.FontStyle, (int)LibESign.FontStyle.Underline);
            }
            set
            {
                _signature.FontStyle = (LibESign.FontStyle)LibESign.BitHelpers.SetFlag((int)_signature.FontStyle, (int)LibESign.FontStyle.Underline, value);
                FirePropertyChanged("Underline");
            }
        }

        #endregion

        /// <summary>
        /// Writes the current settings to fileName as XML. Every element except label and img is
        /// always written, even when its values are empty. FromFile reads the same element and
        /// attribute names back, so a name changed in one method has to be changed in the other.
        /// </summary>
        public void Save(string fileName)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // The root element is sgn. FromFile loops over whatever children the root has
                // without checking the root's name.
                doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><sgn></sgn>");
                XmlElement node;
                // An empty label is left out, and FromFile then keeps the label of a new
                // Signature.
                if (!string.IsNullOrEmpty(Label))
                {
                    node = doc.CreateElement("label");
                    node.SetAttribute("value", this.Label);
                    doc.DocumentElement.AppendChild(node);
                }

                // With no image, width, height and dpi are not written either.
                if (Image != null)
                {
                    node = doc.CreateElement("img");
                    // The image goes into an attribute as base64 text, which FromFile turns back
                    // with the matching ConvertBase64ToImage.
                    node.SetAttribute("src", LibESign.Imaging.ConvertImageToBase64(Image));
                    node.SetAttribute("width", Helper.NumberToDataString(ImageWidth));
                    node.SetAttribute("height", Helper.NumberToDataString(ImageHeight));
                    node.SetAttribute("dpi", Helper.NumberToDataString(ImageDpi));
                    doc.DocumentElement.AppendChild(node);
                }
                node = doc.CreateElement("valign");
                // Lower-cased enum name as element text. FromFile parses it ignoring case, so the
                // lower-casing does not stop the value from reading back.
                node.InnerText = VerticalAlign.ToString().ToLower();
                doc.DocumentElement.AppendChild(node);

                // The show/hide flags are written as the literal strings "true" and "false", which
                // is what the visible checks in FromFile compare against.
                node = doc.CreateElement("owner");
                node.SetAttribute("caption", this.SignedByCaption);
                node.SetAttribute("visible", this.ShowSignedByLine ? "true" : "false");
                doc.DocumentElement.AppendChild(node);

                node = doc.CreateElement("org");
                node.SetAttribute("caption", this.OrganizationCaption);
                node.SetAttribute("visible", this.ShowOrganization ? "true" : "false");
                node.SetAttribute("value", this.CustomOrganization);
                doc.DocumentElement.AppendChild(node);

                node = doc.CreateElement("email");
                node.SetAttribute("caption", this.EmailCaption);
                node.SetAttribute("visible", this.ShowEmail ? "true" : "false");
                node.SetAttribute("value", this.CustomEmail);

                doc.DocumentElement.AppendChild(node);

                node = doc.CreateElement("time");
                node.SetAttribute("caption", this.SignedTimeCaption);
                node.SetAttribute("visible", this.ShowSignedTime ? "true" : "false");
                node.SetAttribute("format", this.SignedTimeFormat);
                doc.DocumentElement.AppendChild(node);

                node = doc.CreateElement("loc");
                node.SetAttribute("caption", this.LocationCaption);
                node.SetAttribute("visible", this.ShowLocation ? "true" : "false");
                // Location and reason go into element text rather than an attribute, and FromFile
                // reads them back from the element's first child node.
                node.InnerText = this.Location;
                doc.DocumentElement.AppendChild(node);

                node = doc.CreateElement("reason");
                node.SetAttribute("caption", this.ReasonCaption);
                node.SetAttribute("visible", this.ShowReason ? "true" : "false");
                node.InnerText = this.Reason;
                doc.DocumentElement.AppendChild(node);

                node = doc.CreateElement("renmode");
                // The rendering mode is stored as its integer value rather than its name, so
                // FromFile has to parse a number, and renumbering the enum would change how older
                // files load.
                node.SetAttribute("value", ((int)this.RenderingMode).ToString());
                doc.DocumentElement.AppendChild(node);

                // Here visible is written like the other flags, but FromFile reads it back with a
                // case-insensitive match on "true", so a missing attribute means false for this
                // element alone.
                node = doc.CreateElement("leading");
                node.SetAttribute("value", this.LeadingLines);
                node.SetAttribute("visible", this.InsertLeadingLines ? "true" : "false");
                doc.DocumentElement.AppendChild(node);

                node = doc.CreateElement("custom");
                node.SetAttribute("value", this.CustomLines);
                doc.DocumentElement.AppendChild(node);

                // Each font attribute is written only when it differs from an empty or default
                // value, so a default font gives a bare font element and FromFile leaves those
                // settings as the new signature has them.
                node = doc.CreateElement("font");
                if (!string.IsNullOrEmpty(FontFamily))
                {
                    node.SetAttribute("family", FontFamily);
                }
                if (FontSize > 0)
                {
                    // Invariant culture makes the decimal separator a period whatever the
                    // machine's locale, which matches the invariant parse in FromFile; for example
                    // 10.5 is written as "10.5", never "10,5".
                    node.SetAttribute("size", FontSize.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                // A flags name such as "Bold, Italic" comes from the enum's ToString, and
                // Enum.TryParse in FromFile accepts that comma-separated form.
                if (_signature.FontStyle != LibESign.FontStyle.Regular)
                {
                    node.SetAttribute("style", _signature.FontStyle.ToString());
                }
                // A packed color of 0 (fully transparent black) counts as unset and is skipped, so
                // it cannot be saved and restored.
                if (_signature.TextColor != 0)
                {
                    // A WPF Color turns into text in the "#AARRGGBB" form, which ColorConverter in
                    // FromFile parses back.
                    node.SetAttribute("color", TextColor.ToString());
                }
                doc.DocumentElement.AppendChild(node);

                // XmlDocument.Save replaces any existing file at this path.
                doc.Save(fileName);
            }
            catch (Exception ex)
            {
                // Every failure is logged and passed on, so the caller knows nothing was written.
                Log.Write("[Error] Error saving signature. File: " + fileName + ". Message: " + ex.Message);
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Builds an appearance from a file written by Save. A read that fails with an IOException
        /// gives null. Any other exception stops reading, and the object filled in up to that point
        /// is returned. Settings missing from the file keep the values of a freshly constructed
        /// instance.
        /// </summary>
        public static SignatureAppearance FromFile(string filename)
        {
            SignatureAppearance signatureAppearance = new SignatureAppearance();
            // Keeps only the part after the last backslash. With no backslash LastIndexOf gives
            // -1, so the substring starts at 0 and the whole string is kept; "C:\\sig\\a.xml"
            // becomes "a.xml".
            signatureAppearance.FileName = filename.Substring(filename.LastIndexOf("\\") + 1);
            
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, XmlDocument does not fetch external DTDs or entities named by
                // the file.
                doc.XmlResolver = null;
                doc.Load(filename);
                // Children are handled in file order and each is matched by name, so the order
                // Save writes them in does not matter. When an element appears twice, the later
                // one wins, and elements with unknown names are skipped.
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    // Any child of the root that is not an element, such as a comment, fails this
                    // cast, and the general catch below then ends the load.
                    XmlElement element = (XmlElement)node;
                    switch (element.Name.ToLower())
                    {
                        case "label":
                            signatureAppearance.Label = element.GetAttribute("value");
                            break;
                        case "img":
                            // When decoding gives null, the default resource image set by the
                            // constructor stays. Width, height and dpi are still parsed, each on
                            // its own.
                            System.Drawing.Image image = LibESign.Imaging.ConvertBase64ToImage(element.GetAttribute("src"));
                            if (image != null)
                            {
                                signatureAppearance.Image = image;
                            }
                            // A width or height that is missing or does not parse leaves the old
                            // value in place rather than setting it to zero.
                            float width;
                            if (Helper.TryParseDataFloat(element.GetAttribute("width"), out width))
                            {
                                signatureAppearance.ImageWidth = width;
                            }
                            float height;
                            if (Helper.TryParseDataFloat(element.GetAttribute("height"), out height))
                            {
                                signatureAppearance.ImageHeight = height;
                            }
                            int dpi;
                            if (int.TryParse(element.GetAttribute("dpi"), out dpi))
                            {
                                signatureAppearance.ImageDpi = dpi;
                            }
                            break;

                        case "valign":
                            // An empty valign element has no first child, and an unknown name
                            // makes Enum.Parse throw. Either way this catch drops the error, so
                            // VerticalAlign keeps its default and loading goes on.
                            try
                            {
                                signatureAppearance.VerticalAlign = (LibESign.VerticalAlign)Enum.Parse(typeof(LibESign.VerticalAlign), element.FirstChild.Value, true);
                            }
                            catch
                            {
                            }
                            break;

                        case "loc":
                            // A missing visible attribute reads as an empty string, which is not
                            // "false", so the line is shown. Only the exact lower-case string
                            // "false" hides it.
                            signatureAppearance.ShowLocation = element.GetAttribute("visible") != "false";
                            signatureAppearance.LocationCaption = element.GetAttribute("caption");
                            if (element.FirstChild != null)
                            {
                                // An empty loc element has no child node, so Location keeps its
                                // default instead of becoming an empty string.
                                signatureAppearance.Location = element.FirstChild.Value;
                            }
                            break;
                        case "reason":
                            signatureAppearance.ShowReason = element.GetAttribute("visible") != "false";
                            signatureAppearance.ReasonCaption = element.GetAttribute("caption");
                            if (element.FirstChild != null)
                            {
                                signatureAppearance.Reason = element.FirstChild.Value;
                            }
                            break;
                        case "renmode":
                            string value = element.GetAttribute("value");
                            // Any parse failure, including a missing attribute, falls back to
                            // DescriptionAtRight. A number that parses is cast straight to the
                            // enum even when no member has that value.
                            try
                            {
                                signatureAppearance.RenderingMode = (LibESign.SignatureRenderingMode)int.Parse(value);
                            }
                            catch
                            {
                                signatureAppearance.RenderingMode = LibESign.SignatureRenderingMode.DescriptionAtRight;
                            }
                            break;
                        case "owner":
                            signatureAppearance.SignedByCaption = element.GetAttribute("caption");
                            signatureAppearance.ShowSignedByLine = element.GetAttribute("visible") != "false";
                            break;
                        case "org":
                            signatureAppearance.OrganizationCaption = element.GetAttribute("caption");
                            signatureAppearance.ShowOrganization = element.GetAttribute("visible") != "false";
                            signatureAppearance.CustomOrganization = element.GetAttribute("value");
                            break;
                        case "email":
                            signatureAppearance.EmailCaption = element.GetAttribute("caption");
                            signatureAppearance.ShowEmail = element.GetAttribute("visible") != "false";
                            signatureAppearance.CustomEmail = element.GetAttribute("value");
                            break;
                        case "time":
                            signatureAppearance.SignedTimeCaption = element.GetAttribute("caption");
                            signatureAppearance.ShowSignedTime = element.GetAttribute("visible") != "false";
                            signatureAppearance.SignedTimeFormat = element.GetAttribute("format");
                            break;
                        case "leading":
                            signatureAppearance.LeadingLines = element.GetAttribute("value");
                            // Case-insensitive match: "TRUE" and "true" both turn leading lines
                            // on, while a missing or different value turns them off.
                            signatureAppearance.InsertLeadingLines = string.Compare(element.GetAttribute("visible"), "true", true) == 0;
                            break;
                        case "custom":
                            signatureAppearance.CustomLines = element.GetAttribute("value");
                            break;
                        case "font":
                            // Only a family attribute that is present replaces the default. Size,
                            // style and color below are each applied only when they parse or are
                            // non-empty.
                            if (element.HasAttribute("family"))
                            {
                                signatureAppearance.FontFamily = element.GetAttribute("family");
                            }
                            float size;
                            // The invariant culture matches the format Save writes, so "10.5"
                            // reads back the same on a machine whose locale uses a comma as the
                            // decimal separator.
                            if (float.TryParse(element.GetAttribute("size"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out size))
                            {
                                signatureAppearance.FontSize = size;
                            }
                            LibESign.FontStyle style;
                            if (Enum.TryParse<LibESign.FontStyle>(element.GetAttribute("style"), out style))
                            {
                                // Writes the parsed style to the signature directly, skipping the
                                // Bold, Italic and Underline setters, so no PropertyChanged is
                                // raised for them.
                                signatureAppearance._signature.FontStyle = style;
                            }
                            string color = element.GetAttribute("color");
                            if (!string.IsNullOrEmpty(color))
                            {
                                // ConvertFromString throws on text it cannot read. The general
                                // catch below then ends the load, and the elements that come after
                                // font in the file are not applied.
                                signatureAppearance.TextColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color);
                            }
                            break;
                    }
                }
            }
            catch (IOException)
            {
                // IOException, which includes a missing file, is the only failure that gives the
                // caller null instead of an object.
                return null;
            }
            catch
            {
                
            }
            // Reached after a full read and also after a failure caught by the general catch, so
            // callers cannot tell a complete load from a partial one.
            return signatureAppearance;
        }
        /// <summary>
        /// Does nothing when no handler is attached. Property names are passed as string literals,
        /// so renaming a property without changing its string leaves bindings waiting on the old
        /// name.
        /// </summary>
        private void FirePropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
