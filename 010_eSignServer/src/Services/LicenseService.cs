/*
 * Reports the license state for a client origin from the host information and a license token
 * given through SetLicense.
 */
using eSign.Server.Abstraction;
using SOLNOZO.Licensing;

namespace eSign.Server.Services
{
    internal class LicenseService : ILicenseService
    {
        private readonly HostInfo _hostInfo;
        private ProductLicense? _license;

        public LicenseService(HostInfo hostInfo)
        {
            _hostInfo = hostInfo;
        }

        /// <summary>
        /// A null or empty token clears the license; otherwise the token is parsed into a
        /// ProductLicense that replaces the previous one.
        /// </summary>
        public void SetLicense(string licToken)
        {
            _license = string.IsNullOrEmpty(licToken) ? null :
                SOLNOZO.Licensing.License.FromToken<ProductLicense>(licToken);
        }

        /// <summary>
        /// Without host info or a license certificate no check is needed, and without a token the
        /// result is Unlicensed. Expired is returned only when verification fails with a valid
        /// payload and signature but a failed time check.
        /// </summary>
        public LicenseStatus VerifyOigin(string origin)
        {
            if (_hostInfo == null)
            {
                return LicenseStatus.NotRequired;
            }
            if (_hostInfo.LicenseCert == null)
            {
                return LicenseStatus.NotRequired;
            }
            if (_license == null)
            {
                return LicenseStatus.Unlicensed;
            }
            var verify = _license.Verify(
                _hostInfo?.Id,
                _hostInfo?.Edition,
                _hostInfo?.MajorVersion,
                origin,
                _hostInfo.LicenseCert.PublicKey.Key,
                null
            );
            if (verify.IsValid)
            {
                return LicenseStatus.Valid;
            }
            if (!verify.IsPayloadValid ||
                !verify.IsSignatureValid ||
                verify.IsTimeValid)
            {
                return LicenseStatus.Invalid;
            }
            return LicenseStatus.Expired;
        }
    }
}
