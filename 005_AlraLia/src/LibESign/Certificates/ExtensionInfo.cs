/*
 * Immutable holder that pairs a certificate extension object with a critical flag and an
 * extended-key-usage flag, all fixed by the constructor; the extension and the usage flag are
 * readable.
 */
#region

using System.Windows;

#endregion

namespace LibESign.Certificates
{
    internal class ExtensionInfo
    {
        #region Klassenvariables

        private readonly object extensionType;
        private readonly bool isCritical;

        #endregion

        public ExtensionInfo(object extension, bool critical, bool extKeyUsage)
        {
            extensionType = extension;
            isCritical = critical;
            ExtendedKeyUsage = extKeyUsage;
        }

        public object ExtensionType
        {
            get { return extensionType; }
        }

        public bool ExtendedKeyUsage { get; }
    }
}
