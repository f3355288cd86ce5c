/*
 * Holds the option objects used to produce PDF output, and prints PDF files through an external
 * reader process. The constructor creates one each of ConversionSettings, TraceSettings,
 * FontSettings and OutputOptions, while PageStyle stays null until a caller assigns one. Page
 * sizes, margins and image positions are stored in points, converted from millimetres with 2.835
 * points per mm and from inches through 25.4 mm per inch. For sizes, margins, colours, font face
 * and alignment, -1 marks a setting left on automatic. GetPdf and GetPdfFromFile report through an
 * integer code and keep an exception in _lastError, and PrintPdf starts the reader, polls it and
 * kills it at the timeout.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.IO;
using System.Security.Cryptography;
using System.Threading;


namespace LibPDF
{
	internal class Pdf
	{
		/// <summary>
		/// Settings, Debug, FontProperties and OutputSettings are each created once in the
		/// constructor, so they are non-null on every instance.
		/// </summary>
		private Pdf.ConversionSettings Settings;

		private Pdf.TraceSettings Debug;

		private Pdf.FontSettings FontProperties;

		/// <summary>
		/// The constructor does not set this field, so PageStyle returns null until a caller
		/// assigns a PdfPageStyle.
		/// </summary>
		private Pdf.PdfPageStyle _pageStyle;

		internal Pdf.PdfPageStyle PageStyle
		{
			get
			{
				return this._pageStyle;
			}
			set
			{
				this._pageStyle = value;
			}
		}

		private string _serial = "";

		/// <summary>
		/// Write-only, with no getter. The constructor replaces the empty initial value with twelve
		/// zeros through this setter.
		/// </summary>
		internal string Serial
		{
			set
			{
				this._serial = value;
			}
		}

		private Pdf.OutputOptions OutputSettings;
		internal Pdf()
		{
			FontProperties = new Pdf.FontSettings();
			Debug = new Pdf.TraceSettings();
			Settings = new Pdf.ConversionSettings();
			OutputSettings = new Pdf.OutputOptions();
			Serial = "000000000000";
		}

		/// <summary>
		/// Returns code 3 and sets _lastError to a new Exception with its default message, so a
		/// caller reading _lastError after this call sees that object rather than null.
		/// </summary>
		internal int GetPdf(string html, string outputPath)
		{
			this._lastError = new Exception();
			return 3;
		}

		/// <summary>
		/// Reads the whole source file into memory first. If opening or reading it throws (missing
		/// file, denied access, sharing conflict), the thrown exception goes to _lastError and the
		/// result is code 1. Otherwise the result matches GetPdf: code 3 with a fresh Exception.
		/// </summary>
		internal int GetPdfFromFile(string sourcePath, string outputPath)
		{
			byte[] content = null;
			try
			{
				// FileShare.Read lets other readers keep the file open alongside this stream. A
				// process already holding it open for writing makes this open throw into the catch
				// below.
				FileStream fileStream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read);
				// The buffer is sized from the stream length at open time, so an empty file gives
				// a zero-length array and takes the success path.
				content = new byte[fileStream.Length];
				fileStream.Read(content, 0, (int)fileStream.Length);
				fileStream.Close();
			}
			catch (Exception ex)
			{
				this._lastError = ex;

				return 1;
			}
			this._lastError = new Exception();
			return 3;
		}

		/// <summary>
		/// Kills every running process whose name matches processName, given without the .exe
		/// extension as Process.GetProcessesByName expects. Any exception, for example from a
		/// process that already exited or one this account may not kill, is swallowed by the outer
		/// catch. That exception also ends the loop, so the remaining processes are left running.
		/// </summary>
		private void KillProcesses(string processName)
		{
			try
			{
				Process[] processes = Process.GetProcessesByName(processName);
				if (processes.Length > 0)
				{
					for (int i = processes.Length - 1; i >= 0; i--)
					{
						processes[i].Kill();
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Starts the installed PDF reader hidden, with the /h and /t switches, to print the file
		/// at path. It waits startDelaySeconds, then polls every 400 ms until the reader exits or
		/// timeoutSeconds pass, and then kills the reader if it still runs. Wrap path in quotes so a
		/// path containing spaces stays one argument.
		/// </summary>
		internal void PrintPdf(string path, int startDelaySeconds, int timeoutSeconds)
		{
			// Process.Start throws if no executable of this name can be started, and this method
			// does not catch that.
			ProcessStartInfo startInfo = new ProcessStartInfo("AcroRd32");
			startInfo.WindowStyle = ProcessWindowStyle.Hidden;
			startInfo.CreateNoWindow = true;
			startInfo.Arguments = " /h /t \"" + path + "\"";

			Process process = new Process();
			process.StartInfo = startInfo;
			process.Start();
			// The clock is read as minute*60+second within the current hour, a count from 0 to
			// 3599, and hour records which hour that count belongs to. For example, a start at
			// 14:59:30 gives startSeconds 3570.
			int hour = DateTime.Now.Hour;
			int startSeconds = DateTime.Now.Minute * 60 + DateTime.Now.Second;
			// The start delay counts toward the timeout because startSeconds was taken before this
			// sleep. With the defaults 2 and 120, the loop then polls for about 118 more seconds.
			// A negative startDelaySeconds makes Thread.Sleep throw ArgumentOutOfRangeException.
			Thread.Sleep(startDelaySeconds * 1000);
			while (DateTime.Now.Minute * 60 + DateTime.Now.Second - startSeconds < timeoutSeconds)
			{
				// The minute-second count restarts at 0 each hour, so the baseline moves to the
				// new hour's count when the hour changes. Without this, a start at 3570 and a
				// reading of 10 after the rollover would give an elapsed value of -3560.
				if (hour != DateTime.Now.Hour)
				{
					hour = DateTime.Now.Hour;
					startSeconds = DateTime.Now.Minute * 60 + DateTime.Now.Second;
				}
				// Each pass sleeps before checking, so an exit is noticed up to 400 ms late and
				// the loop can overrun the timeout by about that much.
				Thread.Sleep(400);
				// The reader exiting ends the wait early; otherwise it runs until the timeout, so
				// the print job has time to be sent.
				if (process.HasExited)
				{
					break;
				}
			}

			// Kill runs on both exit paths when the reader is still running, so the reader never
			// stays open after this call.
			if (!process.HasExited)
				process.Kill();
		}

		/// <summary>
		/// Uses a 2-second start delay and a 120-second timeout.
		/// </summary>
		internal void PrintPdf(string path)
		{
			PrintPdf(path, 2, 120);
		}

		/// <summary>
		/// Plain option holder in which no setter validates its value. BaseUrl starts empty, both
		/// table flags start true and BorderVisibility starts on Auto.
		/// </summary>
		internal class ConversionSettings
		{
			private string _baseUrl = "";

			private bool _preserveTables = true;

			private bool _preserveNestedTables = true;

			internal string BaseUrl
			{
				get
				{
					return this._baseUrl;
				}
				set
				{
					this._baseUrl = value;
				}
			}

			private Pdf.ConversionSettings.BorderMode _borderVisibility;

			internal Pdf.ConversionSettings.BorderMode BorderVisibility
			{
				get
				{
					return this._borderVisibility;
				}
				set
				{
					this._borderVisibility = value;
				}
			}

			internal bool PreserveTables
			{
				get
				{
					return this._preserveTables;
				}
				set
				{
					this._preserveTables = value;
				}
			}

			internal bool PreserveNestedTables
			{
				get
				{
					return this._preserveNestedTables;
				}
				set
				{
					this._preserveNestedTables = value;
				}
			}

			internal ConversionSettings()
			{
				this._borderVisibility = Pdf.ConversionSettings.BorderMode.Auto;
			}

			/// <summary>
			/// Hidden is member 0, the value the field would hold without the constructor's
			/// assignment of Auto.
			/// </summary>
			internal enum BorderMode
			{
				Hidden,
				Visible,
				Auto
			}
		}

		/// <summary>
		/// Groups page size, orientation, the four margins, a page-number format and a watermark
		/// list. The constructor gives each member a fresh object, so the getters return non-null
		/// values until a setter stores null.
		/// </summary>
		internal class PdfPageStyle
		{
			private string _pageNumFormat;

			private PdfPageStyle.CPageSize _pageSize;
			private PdfPageStyle.PageOrientationOption _pageOrientation;
			private PdfPageStyle.PageMargin _marginLeft;
			private PdfPageStyle.PageMargin _marginRight;
			private PdfPageStyle.PageMargin _marginTop;
			private PdfPageStyle.PageMargin _marginBottom;
			/// <summary>
			/// An untyped ArrayList, so entries of any type are accepted and nothing here checks
			/// what is added.
			/// </summary>
			private ArrayList _waterMarks;

			internal PdfPageStyle.CPageSize PageSize
			{
				get
				{
					return this._pageSize;
				}
				set
				{
					this._pageSize = value;
				}
			}

			internal PdfPageStyle.PageOrientationOption PageOrientation
			{
				get
				{
					return this._pageOrientation;
				}
				set
				{
					this._pageOrientation = value;
				}
			}

			internal PdfPageStyle.PageMargin PageMarginLeft
			{
				get
				{
					return this._marginLeft;
				}
				set
				{
					this._marginLeft = value;
				}
			}

			internal PdfPageStyle.PageMargin PageMarginRight
			{
				get
				{
					return this._marginRight;
				}
				set
				{
					this._marginRight = value;
				}
			}

			internal PdfPageStyle.PageMargin PageMarginTop
			{
				get
				{
					return this._marginTop;
				}
				set
				{
					this._marginTop = value;
				}
			}

			internal PdfPageStyle.PageMargin PageMarginBottom
			{
				get
				{
					return this._marginBottom;
				}
				set
				{
					this._marginBottom = value;
				}
			}

			internal string PageNumFormat
			{
				get
				{
					return this._pageNumFormat;
				}
				set
				{
					this._pageNumFormat = value;
				}
			}

			internal ArrayList WaterMarks
			{
				get
				{
					return this._waterMarks;
				}
				set
				{
					this._waterMarks = value;
				}
			}

			internal PdfPageStyle()
			{
				this.PageNumFormat = "";
				this._pageOrientation = new PdfPageStyle.PageOrientationOption();
				this._pageSize = new PdfPageStyle.CPageSize();
				// Each side gets its own PageMargin, so changing one margin never changes another.
				// Assigning the same object to two margin properties would link those sides.
				this._marginLeft = new PdfPageStyle.PageMargin();
				this._marginRight = new PdfPageStyle.PageMargin();
				this._marginTop = new PdfPageStyle.PageMargin();
				this._marginBottom = new PdfPageStyle.PageMargin();
				this._waterMarks = new ArrayList();
			}

			/// <summary>
			/// Width and Height are in points. A value of -1 in either means automatic, which is
			/// the state after construction and after Auto().
			/// </summary>
			internal class CPageSize
			{
				/// <summary>
				/// 2.835 points per millimetre. Inch values also go through _mmPerInch, so one inch
				/// becomes 2.835 × 25.4 = 72.009 points.
				/// </summary>
				private float _pointsPerMm;

				private float _mmPerInch;

				internal float Width;

				internal float Height;

				internal CPageSize()
				{
					this.Width = -1f;
					this.Height = -1f;
					this._pointsPerMm = 2.835f;
					this._mmPerInch = 25.4f;
				}

				/// <summary>
				/// Copies both fields into the caller's variables. Either may be -1 when that
				/// dimension is automatic.
				/// </summary>
				internal void GetSize(ref float width, ref float height)
				{
					width = this.Width;
					height = this.Height;
				}

				/// <summary>
				/// Sets only the width. Widthmm(100) gives 283.5 points and leaves Height as it
				/// was, including -1.
				/// </summary>
				internal void Widthmm(float value)
				{
					this.Width = value * this._pointsPerMm;
				}

				/// <summary>
				/// WidthInch(8.5) gives 8.5 × 72.009 = 612.0765 points.
				/// </summary>
				internal void WidthInch(float value)
				{
					this.Width = value * this._pointsPerMm * this._mmPerInch;
				}

				internal void Heightmm(float value)
				{
					this.Height = value * this._pointsPerMm;
				}

				internal void HeightInch(float value)
				{
					this.Height = value * this._pointsPerMm * this._mmPerInch;
				}

				internal void Auto()
				{
					this.Width = -1f;
					this.Height = -1f;
				}

				/// <summary>
				/// Every named size sets both dimensions with the width smaller than the height,
				/// and none of them touches PageOrientationOption.
				/// </summary>
				internal void A3()
				{
					this.Width = 297f * this._pointsPerMm;
					this.Height = 420f * this._pointsPerMm;
				}

				/// <summary>
				/// A4 works out to 210 × 2.835 = 595.35 by 297 × 2.835 = 841.995 points.
				/// </summary>
				internal void A4()
				{
					this.Width = 210f * this._pointsPerMm;
					this.Height = 297f * this._pointsPerMm;
				}

				internal void A5()
				{
					this.Width = 148f * this._pointsPerMm;
					this.Height = 210f * this._pointsPerMm;
				}

				internal void A6()
				{
					this.Width = 105f * this._pointsPerMm;
					this.Height = 148f * this._pointsPerMm;
				}

				/// <summary>
				/// B5Jis uses 182 × 257 mm, while B5Iso below uses 176 × 250 mm.
				/// </summary>
				internal void B5Jis()
				{
					this.Width = 182f * this._pointsPerMm;
					this.Height = 257f * this._pointsPerMm;
				}

				internal void B5Iso()
				{
					this.Width = 176f * this._pointsPerMm;
					this.Height = 250f * this._pointsPerMm;
				}

				internal void B6()
				{
					this.Width = 128f * this._pointsPerMm;
					this.Height = 182f * this._pointsPerMm;
				}

				internal void Folio()
				{
					this.Width = 210f * this._pointsPerMm;
					this.Height = 330f * this._pointsPerMm;
				}

				/// <summary>
				/// Inch-based sizes: Letter is 8.5 × 72.009 = 612.0765 by 11 × 72.009 = 792.099
				/// points.
				/// </summary>
				internal void Letter()
				{
					this.Width = 8.5f * this._pointsPerMm * this._mmPerInch;
					this.Height = 11f * this._pointsPerMm * this._mmPerInch;
				}

				internal void Legal()
				{
					this.Width = 8.5f * this._pointsPerMm * this._mmPerInch;
					this.Height = 14f * this._pointsPerMm * this._mmPerInch;
				}

				internal void Statement()
				{
					this.Width = 5.5f * this._pointsPerMm * this._mmPerInch;
					this.Height = 8.5f * this._pointsPerMm * this._mmPerInch;
				}

				internal void Executive()
				{
					this.Width = 7.25f * this._pointsPerMm * this._mmPerInch;
					this.Height = 10.5f * this._pointsPerMm * this._mmPerInch;
				}

				internal void Oficio2()
				{
					this.Width = 8.5f * this._pointsPerMm * this._mmPerInch;
					this.Height = 13f * this._pointsPerMm * this._mmPerInch;
				}
			}

			/// <summary>
			/// A single margin in points, with -1 meaning automatic. mm() and Inch() use the same
			/// conversion factors as CPageSize.
			/// </summary>
			internal class PageMargin
			{
				internal float Value;

				private float _pointsPerMm;

				private float _mmPerInch;

				internal PageMargin()
				{
					this.Value = -1f;
					this._pointsPerMm = 2.835f;
					this._mmPerInch = 25.4f;
				}

				internal float GetValue()
				{
					return this.Value;
				}

				/// <summary>
				/// Inch(1) stores 72.009 points.
				/// </summary>
				internal void Inch(float inches)
				{
					this.Value = inches * this._pointsPerMm * this._mmPerInch;
				}

				internal void mm(float millimetres)
				{
					// mm(10) stores 28.35 points. Negative input is stored as given.
					this.Value = millimetres * this._pointsPerMm;
				}

				internal void Auto()
				{
					this.Value = -1f;
				}

				/// <summary>
				/// An exact float comparison with -1, which holds after construction or Auto().
				/// After mm(10) the value is 28.35, so the margin reads as not automatic.
				/// </summary>
				internal bool IsAuto()
				{
					return this.Value == -1f;
				}
			}

			/// <summary>
			/// Orientation is coded as 0 for automatic (the default), 1 for portrait and -1 for
			/// landscape. Unlike the size and margin classes, -1 here is not the automatic value.
			/// </summary>
			internal class PageOrientationOption
			{
				internal int Value;

				internal int GetValue()
				{
					return this.Value;
				}

				internal PageOrientationOption()
				{
					this.Value = 0;
				}

				internal void Portrait()
				{
					this.Value = 1;
				}

				internal void Landscape()
				{
					this.Value = -1;
				}

				internal void Auto()
				{
					this.Value = 0;
				}
			}
		}

		/// <summary>
		/// An image placed on pages. X, Y, Width and Height are in points and Opacity is a
		/// percentage. Pages holds either the caller's array from SetPages or a one-element
		/// selector: 0 for all pages, -1 first only, -2 last only, -3 all but the first.
		/// </summary>
		internal class PageImage
		{
			internal float X;

			internal float Y;

			private Image _image;

			internal float Width;

			internal float Height;

			internal float DisplayHeight;

			internal float ImageHeight;

			internal int Opacity;

			private float _pointsPerMm;

			private float _mmPerInch;

			internal int[] Pages;

			internal Image Img
			{
				get
				{
					return this._image;
				}
				set
				{
					try
					{
						// A null value is ignored and the current image stays. Height is read
						// before anything is stored, so if reading it throws, the catch swallows
						// the exception and nothing changes.
						if (value != null)
						{
							// Both heights start as the image's pixel height.
							this.ImageHeight = (float)value.Height;
							this.DisplayHeight = (float)value.Height;
							this._image = value;
						}
					}
					catch
					{
					}
				}
			}

			internal PageImage()
			{
				this.Opacity = 100;
				this._pointsPerMm = 2.835f;
				this._mmPerInch = 25.4f;
				// AllPages leaves Pages as a one-element array holding 0, the all-pages selector.
				this.AllPages();
				// Position starts at (1, 1) and size at 0 by 0. ImageHeight keeps its default of 0
				// until Img is set.
				this.X = 1f;
				this.Y = 1f;
				this.Width = 0f;
				this.Height = 0f;
				this.DisplayHeight = 0f;
				this.DisplayHeight = 0f;
			}

			/// <summary>
			/// Values are taken as points with no conversion. The two-argument overloads change
			/// only X and Y and keep the current Width and Height.
			/// </summary>
			internal void SetPosition(float x, float y)
			{
				this.X = x;
				this.Y = y;
			}

			internal void SetPosition(float x, float y, float width, float height)
			{
				this.X = x;
				this.Y = y;
				this.Width = width;
				this.Height = height;
			}

			/// <summary>
			/// SetPositionMm(10, 20) stores X = 28.35 and Y = 56.7.
			/// </summary>
			internal void SetPositionMm(float x, float y)
			{
				this.X = x * this._pointsPerMm;
				this.Y = y * this._pointsPerMm;
			}

			internal void SetPositionMm(float x, float y, float width, float height)
			{
				this.X = x * this._pointsPerMm;
				this.Y = y * this._pointsPerMm;
				this.Width = width * this._pointsPerMm;
				this.Height = height * this._pointsPerMm;
			}

			/// <summary>
			/// SetPositionInch(1, 2) stores X = 72.009 and Y = 144.018.
			/// </summary>
			internal void SetPositionInch(float x, float y)
			{
				this.X = x * this._pointsPerMm * this._mmPerInch;
				this.Y = y * this._pointsPerMm * this._mmPerInch;
			}

			internal void SetPositionInch(float x, float y, float width, float height)
			{
				this.X = x * this._pointsPerMm * this._mmPerInch;
				this.Y = y * this._pointsPerMm * this._mmPerInch;
				this.Width = width * this._pointsPerMm * this._mmPerInch;
				this.Height = height * this._pointsPerMm * this._mmPerInch;
			}

			internal void AllPages()
			{
				this.Pages = new int[1];
			}

			internal void FirstPageOnly()
			{
				this.Pages = new int[]
				{
					-1
				};
			}

			internal void LastPageOnly()
			{
				this.Pages = new int[]
				{
					-2
				};
			}

			internal void ExceptFirstPage()
			{
				this.Pages = new int[]
				{
					-3
				};
			}

			/// <summary>
			/// Stores the caller's array reference itself, so later changes to that array show
			/// through. A null argument is stored as null.
			/// </summary>
			internal void SetPages(int[] pages)
			{
				this.Pages = pages;
			}

			/// <summary>
			/// Clamps into range: SetOpacity(150) stores 100, SetOpacity(-5) stores 0 and
			/// SetOpacity(40) stores 40.
			/// </summary>
			internal void SetOpacity(int value)
			{
				if (value >= 100)
				{
					this.Opacity = 100;
				}
				if (value < 0)
				{
					this.Opacity = 0;
				}
				if (value > 0 && value < 100)
				{
					this.Opacity = value;
				}
			}
		}

		/// <summary>
		/// Holds header and footer text with their formats, compression, PDF version, text
		/// alignment, font size, colour, face and image quality. The constructor sets compression
		/// to Default, quality to 100 and font size to 0, and creates the option objects. Trace and
		/// Fonts are not assigned here and stay null. PdfVersion starts at V_A, the enum's first
		/// member.
		/// </summary>
		internal class OutputOptions
		{
			private string _header = "";

			private string _footer = "";
			private string _headerFormat = "";

			private string _footerFormat = "";

			private Pdf.OutputOptions.Compression _compressionType;

			internal Pdf.TraceSettings Trace;

			internal Pdf.FontSettings Fonts;

			private Pdf.PdfVersion _pdfVer;

			private Pdf.OutputOptions.TextAlignmentOption _textAlignment;

			private int _fontSize;

			private Pdf.OutputOptions.FontStyleOption _fontStyle;

			private Pdf.OutputOptions.RgbColor _fontColor;

			private Pdf.OutputOptions.FontFaceOption _fontFace;

			private int _imageQuality;

			internal Pdf.OutputOptions.Compression CompressionType
			{
				get
				{
					return this._compressionType;
				}
				set
				{
					this._compressionType = value;
				}
			}

			internal Pdf.PdfVersion PdfVersion
			{
				get
				{
					return this._pdfVer;
				}
				set
				{
					this._pdfVer = value;
				}
			}

			internal Pdf.OutputOptions.TextAlignmentOption TextAligment
			{
				get
				{
					return this._textAlignment;
				}
				set
				{
					this._textAlignment = value;
				}
			}

			internal string Header
			{
				get
				{
					return this._header;
				}
				set
				{
					this._header = value;
				}
			}

			internal string HeaderF
			{
				get
				{
					return this._headerFormat;
				}
				set
				{
					this._headerFormat = value;
				}
			}

			internal string Footer
			{
				get
				{
					return this._footer;
				}
				set
				{
					this._footer = value;
				}
			}

			internal string FooterF
			{
				get
				{
					return this._footerFormat;
				}
				set
				{
					this._footerFormat = value;
				}
			}

			internal int FontSize
			{
				get
				{
					return this._fontSize;
				}
				set
				{
					this._fontSize = value;
				}
			}

			internal Pdf.OutputOptions.RgbColor FontColor
			{
				get
				{
					return this._fontColor;
				}
				set
				{
					this._fontColor = value;
				}
			}

			internal Pdf.OutputOptions.FontFaceOption FontFace
			{
				get
				{
					return this._fontFace;
				}
				set
				{
					this._fontFace = value;
				}
			}

			internal int ImageQuality
			{
				get
				{
					return this._imageQuality;
				}
				set
				{
					this._imageQuality = value;
				}
			}

			internal OutputOptions()
			{
				this._compressionType = Pdf.OutputOptions.Compression.Default;
				this._imageQuality = 100;
				this._fontStyle = new Pdf.OutputOptions.FontStyleOption();
				this._textAlignment = new Pdf.OutputOptions.TextAlignmentOption();
				this._fontSize = 0;
				this._fontColor = new Pdf.OutputOptions.RgbColor();
				this._fontFace = new Pdf.OutputOptions.FontFaceOption();
			}

			/// <summary>
			/// A value of -1 in all three channels marks automatic colour. Set stores its three
			/// integers with no range check.
			/// </summary>
			internal class RgbColor
			{
				internal int Red;

				internal int Green;

				internal int Blue;

				internal RgbColor()
				{
					this.Red = -1;
					this.Green = -1;
					this.Blue = -1;
				}

				internal void Set(int red, int green, int blue)
				{
					this.Red = red;
					this.Green = green;
					this.Blue = blue;
				}

				internal void Get(ref int red, ref int green, ref int blue)
				{
					red = this.Red;
					green = this.Green;
					blue = this.Blue;
				}

				internal void Auto()
				{
					this.Red = -1;
					this.Green = -1;
					this.Blue = -1;
				}
			}

			/// <summary>
			/// Style codes are 0 automatic, 1 bold and 2 italic. The single Value holds one of them
			/// at a time, so calling Bold then Italic leaves only italic.
			/// </summary>
			private class FontStyleOption
			{
				internal int Value;

				internal FontStyleOption()
				{
					this.Value = 0;
				}

				internal int GetValue()
				{
					return this.Value;
				}

				internal void Auto()
				{
					this.Value = 0;
				}

				internal void Bold()
				{
					this.Value = 1;
				}

				internal void Italic()
				{
					this.Value = 2;
				}
			}

			/// <summary>
			/// Face codes are -1 automatic, 1 Helvetica, 2 Times, 3 Courier, 9 Symbol, 99
			/// ZapfDingbats and 1000000 for a named custom font. The private variants repeat the
			/// family digit, for example 11, 111 and 1111 for the Helvetica bold, oblique and
			/// bold-oblique forms.
			/// </summary>
			internal class FontFaceOption
			{
				internal int Value;

				internal string CustomName;

				internal FontFaceOption()
				{
					this.Value = -1;
				}

				internal int GetValue()
				{
					return this.Value;
				}

				internal void Auto()
				{
					this.Value = -1;
				}

				internal void Helvetica()
				{
					this.Value = 1;
				}

				internal void TimesRoman()
				{
					this.Value = 2;
				}

				internal void Courier()
				{
					this.Value = 3;
				}

				private void HelveticaBoldOblique()
				{
					this.Value = 1111;
				}

				private void HelveticaBold()
				{
					this.Value = 11;
				}

				private void HelveticaOblique()
				{
					this.Value = 111;
				}

				private void TimesBoldItalic()
				{
					this.Value = 2222;
				}

				private void TimesBold()
				{
					this.Value = 22;
				}

				private void TimesItalic()
				{
					this.Value = 222;
				}

				private void CourierBoldOblique()
				{
					this.Value = 3333;
				}

				private void CourierBold()
				{
					this.Value = 33;
				}

				private void CourierOblique()
				{
					this.Value = 333;
				}

				internal void Symbol()
				{
					this.Value = 9;
				}

				internal void ZapfDingbats()
				{
					this.Value = 99;
				}

				/// <summary>
				/// Only Custom writes CustomName. Switching to another face afterwards changes
				/// Value but leaves the old name in place.
				/// </summary>
				internal void Custom(string fontName)
				{
					this.Value = 1000000;
					this.CustomName = fontName;
				}
			}

			/// <summary>
			/// Alignment codes are -1 automatic (the default), 1 left, 2 center, 3 right and 4
			/// justify.
			/// </summary>
			internal class TextAlignmentOption
			{
				internal int Value;

				internal TextAlignmentOption()
				{
					this.Value = -1;
				}

				internal int GetValue()
				{
					return this.Value;
				}

				internal void Auto()
				{
					this.Value = -1;
				}

				internal void Left()
				{
					this.Value = 1;
				}

				internal void Center()
				{
					this.Value = 2;
				}

				internal void Right()
				{
					this.Value = 3;
				}

				internal void Justify()
				{
					this.Value = 4;
				}
			}

			/// <summary>
			/// Default is member 0, which the OutputOptions constructor also assigns explicitly.
			/// </summary>
			internal enum Compression
			{
				Default,

				Maximum
			}
		}

		/// <summary>
		/// Tracing is off by default: CreateTraceFile is false, TraceType is None and the file path
		/// is a fixed default. The field initializer and the constructor both write the same path.
		/// </summary>
		internal class TraceSettings
		{
			private string _traceFilePath = "c:\\trace.txt";

			private bool _createTraceFile;

			private Pdf.TraceSettings.TraceLevel _traceType;

			internal Pdf.TraceSettings.TraceLevel TraceType
			{
				get
				{
					return this._traceType;
				}
				set
				{
					this._traceType = value;
				}
			}

			internal string TraceFilePath
			{
				get
				{
					return this._traceFilePath;
				}
				set
				{
					this._traceFilePath = value;
				}
			}

			internal bool CreateTraceFile
			{
				get
				{
					return this._createTraceFile;
				}
				set
				{
					this._createTraceFile = value;
				}
			}

			internal TraceSettings()
			{
				this._createTraceFile = false;
				this._traceFilePath = "c:\\trace.txt";
				this._traceType = Pdf.TraceSettings.TraceLevel.None;
			}

			internal enum TraceLevel
			{
				None,

				Basic,

				Detailed
			}
		}

		/// <summary>
		/// Defaults to a fixed fonts folder path with detection set to Auto. The setters accept any
		/// value without checking that the directory exists.
		/// </summary>
		internal class FontSettings
		{
			private string _fontsDirectory;

			private Pdf.FontSettings.FontsDirectoryDetection _detectFontsDirectory;

			internal Pdf.FontSettings.FontsDirectoryDetection DetectFontsDirectory
			{
				get
				{
					return this._detectFontsDirectory;
				}
				set
				{
					this._detectFontsDirectory = value;
				}
			}

			internal string FontsDirectory
			{
				get
				{
					return this._fontsDirectory;
				}
				set
				{
					this._fontsDirectory = value;
				}
			}

			internal FontSettings()
			{
				this._fontsDirectory = "c:\\windows\\fonts\\";
				this._detectFontsDirectory = Pdf.FontSettings.FontsDirectoryDetection.Auto;
			}

			internal enum FontsDirectoryDetection
			{
				Auto,

				Custom,

				None
			}
		}

		/// <summary>
		/// V_A is member 0, so an OutputOptions whose PdfVersion was never set reports V_A.
		/// </summary>
		internal enum PdfVersion
		{
			V_A,

			V_13,

			V_14,

			V_15,

			V_16
		}

		/// <summary>
		/// Written only by GetPdf and GetPdfFromFile. It holds the caught exception after a read
		/// failure and a new Exception otherwise, and it is null until one of them runs.
		/// </summary>
		private System.Exception _lastError;
	}
}
