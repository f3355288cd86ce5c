using System.Collections.Generic;

namespace eSign.Core.Signatures
{
    /// <summary>
    /// Defines a common interface for reading the installed fonts either from the registry or from OSX directory structure.
    /// </summary>
    internal interface IInstalledFontSource
    {
        /// <summary>
        /// This method enumerates the fonts available in the OS.
        /// </summary>
        IEnumerable<KeyValuePair<string, string>> GetFontEntries();
    }
}
