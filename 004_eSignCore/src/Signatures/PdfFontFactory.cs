/*
 * Turns a requested font family into an embeddable iTextSharp BaseFont, with a Noto Sans file
 * shipped beside the application as the fallback. A shared FontPathResolver looks in the Windows
 * registry and the system fonts folder, and CanReadFile tells it whether a candidate can be
 * opened. When embedding the resolved font fails, a second attempt uses the fallback.
 */
using System;
using System.IO;
using iTextSharp.text.pdf;

namespace eSign.Core.Signatures
{
    internal static class PdfFontFactory
    {
        private static readonly FontPathResolver Resolver = new FontPathResolver(
            new WindowsRegistryFontSource(),
            Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fonts", "NotoSans-Regular.ttf"),
            CanReadFile
        );

        public static BaseFont CreateEmbeddedFont(string fontFamily)
        {
            var resolution = Resolve(fontFamily);
            // A fallback chosen by the resolver is logged only when the resolver gave a reason.
            if (resolution.IsFallback && !string.IsNullOrEmpty(resolution.FallbackReason))
            {
                Log.Logger.Warning(
                    "PDF font '{RequestedFont}' is unavailable. Using packaged fallback '{FallbackFont}'. Reason: {Reason}",
                    resolution.RequestedFamily,
                    resolution.Path,
                    resolution.FallbackReason
                );
            }

            // If the resolved font cannot be embedded, the fallback is tried; when the failing
            // font already was the fallback, the filter lets the original exception propagate.
            try
            {
                return CreateBaseFont(resolution.Path);
            }
            catch (Exception ex) when (!resolution.IsFallback)
            {
                Log.Logger.Warning(
                    ex,
                    "PDF font '{RequestedFont}' could not be embedded from '{FontPath}'. Using packaged fallback.",
                    resolution.RequestedFamily,
                    resolution.Path
                );
                return CreateFallbackFont();
            }
        }

        internal static FontResolutionResult Resolve(string fontFamily)
        {
            return Resolver.Resolve(fontFamily);
        }

        private static BaseFont CreateFallbackFont()
        {
            // Resolves with a null family and uses the path that comes back; any failure here is
            // final and is wrapped in InvalidOperationException.
            var resolution = Resolve(null);

            try
            {
                return CreateBaseFont(resolution.Path);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("The packaged PDF fallback font could not be embedded.", ex);
            }
        }

        private static BaseFont CreateBaseFont(string fontPath)
        {
            // Identity-H encoding with embedding lets any Unicode glyph in the font be written,
            // and the font travels inside the PDF.
            return BaseFont.CreateFont(fontPath, BaseFont.IDENTITY_H, BaseFont.EMBEDDED);
        }

        /// <summary>
        /// Opening with FileShare.ReadWrite lets fonts held open elsewhere still count as readable;
        /// IO and access errors mean unreadable, and other exceptions propagate.
        /// </summary>
        private static bool CanReadFile(string path)
        {
            try
            {
                using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return true;
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
