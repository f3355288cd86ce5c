/*
 * Exposes session file storage: files are pushed in as streams, then read, hashed, pulled or
 * deleted by id through IStorageService. Disposing the controller calls ClearSessionData on the
 * storage.
 */
using eSign.Server.Abstraction;
using eSign.Server.Files;
using eSign.Server.Infrastructures;
using eSign.Server.Services;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace eSign.Server.Controllers
{
	public class FileController : IDisposable
	{
		private readonly IStorageService _storage;
		private readonly ISessionService _session;
		public FileController(IStorageService storageService, ISessionService session)
		{
			_storage = storageService;
			_session = session;
		}

		public string Ping(string message)
		{
			return $"Pong from {typeof(FileController).FullName}:{_session.SessionID}: {message}";
		}

		public async Task<string> Push(WorkingFileInfo fileInfo, [Abstraction.FromBinary] Stream binaryStream)
		{
			// Only the name and type from fileInfo are used; the stored file's new id is returned.
			var file = await _storage.PushFile(fileInfo.Name, fileInfo.Type, binaryStream);
			return file.Id;
		}

		public WorkingFileInfo GetInfo(string fileId)
		{
			return _storage.GetInfo(fileId);
		}

		public string GetSHA1(string fileId)
		{
			using (var hasher = new SHA1Managed())
			using (var fs = _storage.OpenReadStream(fileId))
			{
				var hash = hasher.ComputeHash(fs);
				// The result is uppercase hex with two characters per byte, so a 20-byte SHA-1
				// hash gives 40 characters; for example, byte 0x0A becomes "0A".
				var sb = new System.Text.StringBuilder(hash.Length * 2);
				foreach (var b in hash)
				{
					sb.Append(b.ToString("X2"));
				}
				return sb.ToString();
			}
		}

		public BinaryResult Pull(string fileId)
		{
			// The opened stream is not disposed here; it is handed out inside the BinaryResult.
			return new BinaryResult
			{
				Message = _storage.GetInfo(fileId),
				BinaryStream = _storage.OpenReadStream(fileId)
			};
		}

		public void Delete(string fileId)
		{
			_storage.Delete(fileId);
		}

		public void Dispose()
		{
			_storage.ClearSessionData();
		}
	}
}
