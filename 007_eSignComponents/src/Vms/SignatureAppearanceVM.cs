/*
 * Edits the appearance settings of one signature model for data binding. Every property reads and
 * writes the wrapped Signature directly, so the model stays current, and the view model keeps no
 * copy of its own apart from the Fields collection built in Init. Setters raise PropertyChanged
 * for the property they change; some skip the event when the value is unchanged, and others raise
 * it on every set. The parameterless constructor creates a new Signature with a default image from
 * the resources, while the other constructor wraps a given model and records whether it is
 * read-only.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using eSign.Components.Properties;
using eSign.Core.Signatures;
using Color = System.Windows.Media.Color;
using FontStyle = eSign.Core.Signatures.FontStyle;

namespace eSign.Components.Vms
{
    public class SignatureAppearanceVM : INotifyPropertyChanged
    {
        private readonly Signature _signature;

        public SignatureAppearanceVM(Signature signature, bool isReadOnly = false)
        {
            _signature = signature;
            // isReadOnly is only stored; nothing in this class checks it before a setter writes to
            // the model.
            IsReadOnly = isReadOnly;
            Init(_signature);
        }

        public SignatureAppearanceVM()
        {
            //default Signature drawn appearance
            _signature = new Signature();
            // Assigned through the Image property, so the model receives the resource image and
            // PropertyChanged is raised, although no handler can be attached yet.
            Image = Resources.quochuy;
            Init(_signature);
        }

        void Init(Signature signature)
        {
            // Called from both constructors only after _signature is set, because it reads the
            // model's Fields.
            Fields = new ObservableSyncBackCollection<SignatureField>(signature.Fields);
        }

       
        public event PropertyChangedEventHandler PropertyChanged;

        public Signature Signature { get { return _signature; } }

        public bool IsReadOnly { get; }

        public string ID
        {
            get
            {
                return _signature.Id;
            }
            set
            {
                if (_signature.Id != value)
                {
                    _signature.Id = value;
                    FirePropertyChanged(nameof(ID));
                }
            }
        }

        public string Label
        {
            get { return _signature.Label; }
            set
            {
                if (_signature.Label != value)
                {
                    _signature.Label = value;
                    FirePropertyChanged(nameof(Label));
                }
            }
        }

        public SignatureRenderingMode RenderingMode
        {
            get { return _signature.RenderingMode; }
            set
            {
                if (_signature.RenderingMode != value)
                {
                    _signature.RenderingMode = value;
                    FirePropertyChanged(nameof(RenderingMode));
                }
            }
        }

        public VerticalAlign VerticalAlign
        {
            get { return _signature.VerticalAlign; }
            set
            {
                // Unlike ID, Label, RenderingMode, FontFamily and FontSize, this setter raises
                // PropertyChanged even when the value is unchanged, as do the image, size, DPI,
                // colour and style setters.
                _signature.VerticalAlign = value;
                FirePropertyChanged(nameof(VerticalAlign));
            }
        }

        public Image Image
        {
            get { return _signature.Image; }

            set
            {
                _signature.Image = value;
                FirePropertyChanged(nameof(Image));
            }
        }

        public float ImageWidth
        {
            get { return _signature.ImageWidth; }
            set
            {
                _signature.ImageWidth = value;
                FirePropertyChanged(nameof(ImageWidth));
            }
        }

        public float ImageHeight
        {
            get { return _signature.ImageHeight; }
            set
            {
                _signature.ImageHeight = value;
                FirePropertyChanged(nameof(ImageHeight));
            }
        }

        public int ImageDpi
        {
            get { return _signature.ImageDpi; }
            set
            {
                _signature.ImageDpi = value;
                FirePropertyChanged(nameof(ImageDpi));
            }
        }

        public ObservableCollection<SignatureField> Fields { get; private set; }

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
                    FirePropertyChanged(nameof(FontFamily));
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
                    FirePropertyChanged(nameof(FontSize));
                }
            }
        }

        public Color TextColor
        {
            get
            {
                // The model keeps the colour as one packed integer: alpha in the top byte, then
                // red, green and blue. For example, A=255, R=0x10, G=0x20, B=0x30 is stored as
                // 0xFF102030. The getter shifts by 24, 16, 8 and 0 and masks each result with 0xFF
                // to recover the four bytes.
                var colorValue = _signature.TextColor;
                return Color.FromArgb((byte)(colorValue >> 24 & 0xFF), (byte)(colorValue >> 16 & 0xFF), (byte)(colorValue >> 8 & 0xFF), (byte)(colorValue & 0xFF));
            }
            set
            {
                // Each byte is widened to int before shifting, so alpha lands in the top byte.
                // With an alpha of 128 or more that is the sign bit, which the 0xFF masks in the
                // getter make irrelevant when unpacking.
                _signature.TextColor = value.A << 24 | value.R << 16 | value.G << 8 | value.B;
                FirePropertyChanged(nameof(TextColor));
            }
        }

        public bool Bold
        {
            // Bold, Italic and Underline each map to one FontStyle flag of the model and go
            // through int because BitHelpers works on integers. Each setter starts from the
            // model's current FontStyle value.
            get { return BitHelpers.HasFlag((int)_signature.FontStyle, (int)FontStyle.Bold); }
            set
            {
                _signature.FontStyle = (FontStyle)BitHelpers.SetFlag((int)_signature.FontStyle, (int)FontStyle.Bold, value);
                FirePropertyChanged(nameof(Bold));
            }
        }

        public bool Italic
        {
            get { return BitHelpers.HasFlag((int)_signature.FontStyle, (int)FontStyle.Italic); }
            set
            {
                _signature.FontStyle = (FontStyle)BitHelpers.SetFlag((int)_signature.FontStyle, (int)FontStyle.Italic, value);
                FirePropertyChanged(nameof(Italic));
            }
        }

        public bool Underline
        {
            get { return BitHelpers.HasFlag((int)_signature.FontStyle, (int)FontStyle.Underline); }
            set
            {
                _signature.FontStyle = (FontStyle)BitHelpers.SetFlag((int)_signature.FontStyle, (int)FontStyle.Underline, value);
                FirePropertyChanged(nameof(Underline));
            }
        }

        private void FirePropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
    }
}
