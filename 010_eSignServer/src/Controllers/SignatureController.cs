/*
 * Forwards signing requests to SignatureService: native-UI and bulk signing by origin, message
 * signing from an options object, and raw hash signing that returns a Base64 signature and
 * certificate.
 */
using eSign.Core;
using eSign.Core.Signatures;
using eSign.Server.Abstraction;
using eSign.Server.Dtos;
using eSign.Server.Services;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace eSign.Server.Controllers
{
	internal class SignatureController
	{
		private readonly SignatureService _signService;

		public SignatureController(SignatureService signService)
		{
			_signService = signService;
		}

		public Task<FileSignResult> SignWithNativeUI([ClientOrigin]string origin, string fileId, SignOptionsDto options)
			=> _signService.SignWithNativeUI(origin, fileId, options);

		public Task<List<FileSignResult>> BulkSign([ClientOrigin]string origin, List<string> fileIds, SignatureDto signature)
			=> _signService.BulkSign(origin, fileIds, signature);

		public FileSignResult SignMessage(string fileId, MessageSignatureOptionsDto options)
		{
			// options must be non-null; its four fields are passed to the service separately.
			return _signService.SignMessage(fileId, options.CertThumbprint,
				options.Detached, options.SigningTime, options.Format);
		}

		public SignHashResult SignHash(string hash, string certThumbprint)
		{
			// hash must be Base64; Convert.FromBase64String throws FormatException otherwise.
			var hashData = Convert.FromBase64String(hash);
			var (signValue, userCert) = _signService.SignHash(hashData, certThumbprint);
			// The certificate is exported in its encoded form, and the result labels that form as
			// DER.
			return new SignHashResult
			{
				Signature = Convert.ToBase64String(signValue),
				Certificate = Convert.ToBase64String(userCert.Export(X509ContentType.Cert)),
				CertFormat = CryptoMessageFormat.DER
			};
		}
	}
}
