/*
 * Holds converter options with fallbacks: a null unoconv path reads as empty, and a timeout at or
 * below zero reads as 3000 ms.
 */
using System;

namespace eSign.Core.Conversion
{
    public class OpenOfficeConverterOptions
    {
        private string _unoPath;
        private int _timeout;

        public string UnoconvPath
        {
            get => _unoPath ?? String.Empty;
            set => _unoPath = value;
        }

        public int Timeout {
            get => _timeout > 0 ? _timeout : 3000;
            set => _timeout = value;
        }
    }
}
