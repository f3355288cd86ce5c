/*
 * Maps a font family name to a readable .ttf or .otf file. It looks up installed fonts through an
 * IInstalledFontSource (the Windows implementation reads the machine's Fonts registry key) and
 * falls back to a packaged font path. Results are cached per trimmed name, compared
 * case-insensitively, and each name is resolved through a Lazy, so concurrent callers resolve it
 * once. FontResolutionResult records the chosen path, whether the fallback was used, and why.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

namespace eSign.Core.Signatures
{
    internal sealed class WindowsRegistryFontSource : IInstalledFontSource
    {
        private const string FontsRegistryPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts";

        /// <summary>
        /// Yields (registry value name, file) pairs. A missing key yields nothing, and non-string
        /// or blank values are skipped. The key is disposed when enumeration ends or is abandoned.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetFontEntries()
        {
            using (var fontsKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(FontsRegistryPath, false))
            {
                if (fontsKey == null)
                {
                    yield break;
                }

                foreach (var valueName in fontsKey.GetValueNames())
                {
                    if (fontsKey.GetValue(valueName) is string fontFile && !string.IsNullOrWhiteSpace(fontFile))
                    {
                        yield return new KeyValuePair<string, string>(valueName, fontFile);
                    }
                }
            }
        }
    }

    internal sealed class FontResolutionResult
    {
        public FontResolutionResult(string path, string requestedFamily, bool isFallback, string fallbackReason)
        {
            Path = path;
            RequestedFamily = requestedFamily;
            IsFallback = isFallback;
            FallbackReason = fallbackReason;
        }

        public string Path { get; }

        public string RequestedFamily { get; }

        public bool IsFallback { get; }

        public string FallbackReason { get; }
    }

    internal sealed class FontPathResolver
    {
        private const string TrueTypeSuffix = " (TrueType)";
        private const string OpenTypeSuffix = " (OpenType)";
        private readonly IInstalledFontSource fontSource;
        private readonly string fontsDirectory;
        private readonly string fallbackFontPath;
        private readonly Func<string, bool> isReadableFile;
        /// <summary>
        /// OrdinalIgnoreCase lets "Arial" and "arial" share an entry. Lazy with
        /// ExecutionAndPublication runs ResolveCore once even when threads race in GetOrAdd, and it
        /// also caches a thrown exception, so a missing fallback font fails the same way on later
        /// calls for that name.
        /// </summary>
        private readonly ConcurrentDictionary<string, Lazy<FontResolutionResult>> cache =
            new ConcurrentDictionary<string, Lazy<FontResolutionResult>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// All four dependencies are required; the readability check is passed in as a delegate
        /// instead of touching the file system here.
        /// </summary>
        public FontPathResolver(IInstalledFontSource fontSource, string fontsDirectory, string fallbackFontPath, Func<string, bool> isReadableFile)
        {
            this.fontSource = fontSource ?? throw new ArgumentNullException(nameof(fontSource));
            this.fontsDirectory = fontsDirectory ?? throw new ArgumentNullException(nameof(fontsDirectory));
            this.fallbackFontPath = fallbackFontPath ?? throw new ArgumentNullException(nameof(fallbackFontPath));
            this.isReadableFile = isReadableFile ?? throw new ArgumentNullException(nameof(isReadableFile));
        }

        public FontResolutionResult Resolve(string fontFamily)
        {
            // Null, empty and whitespace-only names all become "", sharing one cache entry that
            // always resolves to the fallback.
            var normalizedFamily = NormalizeFamilyName(fontFamily);

            return cache.GetOrAdd(normalizedFamily, key =>
                new Lazy<FontResolutionResult>(() => ResolveCore(key), System.Threading.LazyThreadSafetyMode.ExecutionAndPublication))
                .Value;
        }

        private FontResolutionResult ResolveCore(string requestedFamily)
        {
            if (!string.IsNullOrEmpty(requestedFamily))
            {
                // The first matching entry whose file is a readable .ttf or .otf wins. Matching
                // entries that fail, such as a .ttc file, are passed over and the search
                // continues.
                foreach (var entry in fontSource.GetFontEntries())
                {
                    var normalizedRegistryName = NormalizeRegistryFontName(entry.Key);
                    if (!string.Equals(normalizedRegistryName, requestedFamily, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    var resolvedPath = GetFontPath(entry.Value);
                    if (IsSupportedReadableFont(resolvedPath))
                    {
                        return new FontResolutionResult(resolvedPath, requestedFamily, false, null);
                    }
                }
            }

            // Checked on each uncached resolution that reaches the fallback; a path that is not a
            // readable .ttf or .otf throws FileNotFoundException.
            if (!IsSupportedReadableFont(fallbackFontPath))
            {
                throw new FileNotFoundException("The packaged PDF fallback font is missing or cannot be read.", fallbackFontPath);
            }

            // The reason stays null when no family was requested, since the fallback was then the
            // only choice.
            var fallbackReason = string.IsNullOrEmpty(requestedFamily)
                ? null
                : "The requested installed font was not available as a readable TrueType or OpenType file.";

            return new FontResolutionResult(fallbackFontPath, requestedFamily, true, fallbackReason);
        }

        /// <summary>
        /// Bare file names are joined to fontsDirectory, so "arial.ttf" becomes
        /// fontsDirectory\arial.ttf; rooted paths are kept as they are.
        /// </summary>
        private string GetFontPath(string registryValue)
        {
            return Path.IsPathRooted(registryValue)
                ? registryValue
                : Path.Combine(fontsDirectory, registryValue);
        }

        /// <summary>
        /// The extension test runs first, so the readability delegate is only called for .ttf and
        /// .otf paths.
        /// </summary>
        private bool IsSupportedReadableFont(string path)
        {
            var extension = Path.GetExtension(path);
            if (!string.Equals(extension, ".ttf", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(extension, ".otf", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return isReadableFile(path);
        }

        internal static string NormalizeFamilyName(string familyName)
        {
            return string.IsNullOrWhiteSpace(familyName) ? string.Empty : familyName.Trim();
        }

        /// <summary>
        /// Example: "Arial Bold (TrueType)" gives "Arial Bold". At most one suffix is removed, and
        /// the suffix match ignores case.
        /// </summary>
        internal static string NormalizeRegistryFontName(string registryName)
        {
            var normalized = NormalizeFamilyName(registryName);
            if (normalized.EndsWith(TrueTypeSuffix, StringComparison.OrdinalIgnoreCase))
            {
                return normalized.Substring(0, normalized.Length - TrueTypeSuffix.Length).Trim();
            }

            if (normalized.EndsWith(OpenTypeSuffix, StringComparison.OrdinalIgnoreCase))
            {
                return normalized.Substring(0, normalized.Length - OpenTypeSuffix.Length).Trim();
            }

            return normalized;
        }
    }
}
