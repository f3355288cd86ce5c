/*
 * Keeps a per-instance registry of working files in memory and stores their contents on disk under
 * the configured root, one folder per file id. CreateFile registers an entry with a fresh id and
 * can write its content. GetInfo, ResolveFileLocation and OpenReadStream look entries up by id,
 * and Delete removes both the entry and its folder. ResolvePhysicalPath turns an entry into a
 * path, choosing a usable file name and adding the extension expected for its MIME type.
 */
using eSign.Server.Abstraction;
using eSign.Server.Files;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace eSign.Server.Services
{
    public class StorageService : IStorageService
    {
        /// <summary>
        /// Upper bound on the length of a full file path; longer paths are cut while keeping the
        /// extension.
        /// </summary>
        public const int MAX_PATH = 255;
        private readonly IStorageServiceOptions _opts;
        private Dictionary<string, WorkingFileInfo> _infos;

        public StorageService(IStorageServiceOptions opts)
        {
            _opts = opts;
            _infos = new Dictionary<string, WorkingFileInfo>();
        }

        public async Task<WorkingFileInfo> PushFile(string name, string type, Stream binaryStream)
        {
            return await CreateFile(name, type, async stream =>
            {
                await binaryStream.CopyToAsync(stream);
                // The caller's stream is disposed here once it has been copied.
                binaryStream.Dispose();
            });
        }

        public async Task<WorkingFileInfo> CreateFile(string name, string type = null, Func<Stream, Task> write = null)
        {
            // A GUID in "N" format, 32 hex digits without dashes, which also serves as the file's
            // folder name.
            var id = GenerateFileId();
            if (string.IsNullOrEmpty(type))
            {
                type = Mime.Lookup(name);
            }
            var fileInfo = new WorkingFileInfo
            {
                Id = id,
                Name = name,
                Type = type
            };
            // The entry is registered before any content is written, so it stays registered even
            // if writing throws.
            this._infos.Add(id, fileInfo);

            // Without a writer nothing is created on disk here; ResolveFileLocation later creates
            // the folder for whatever code fills the file.
            if (write != null)
            {
                var filePath = ResolvePhysicalPath(fileInfo, true);
                using (var file = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
                {
                    await write(file);
                    // Size is set only when content is written here; entries created without a
                    // writer keep the default.
                    fileInfo.Size = file.Length;
                    file.Close();
                }
            }

            return fileInfo;
        }

        public WorkingFileInfo GetInfo(string fileId)
        {
            if (this._infos == null || !this._infos.ContainsKey(fileId))
            {
                return null;
            }
            return this._infos[fileId];
        }

        public Stream OpenReadStream(string fileId)
        {
            return File.Open(ResolveFileLocation(fileId), FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public string ResolveFileLocation(string id)
        {
            // Unknown ids give null; a known id also gets its folder created, so the returned path
            // can be written to at once.
            if (this._infos == null || !this._infos.ContainsKey(id))
            {
                return null;
            }

            var fileInfo = this._infos[id];
            return ResolvePhysicalPath(fileInfo, true);
        }

        public void Delete(string id)
        {
            var info = GetInfo(id);
            if (info == null)
            {
                return;
            }

            var fileName = ResolvePhysicalPath(info, false);
            var dirName = Path.GetDirectoryName(fileName);

            // The entry is removed first, and errors deleting the file or folder are ignored, so
            // such failures are not reported to the caller.
            this._infos.Remove(id);
            if (File.Exists(fileName))
            {
                try
                {
                    File.Delete(fileName);
                }
                catch { }
            }
            
            if (Directory.Exists(dirName))
            {
                try
                {
                    // Non-recursive, so a folder that still holds other files stays in place.
                    Directory.Delete(dirName);
                }
                catch { }
            }
        }

        public void ClearSessionData()
        {
            var dirName = GetFileDirectory();
            if (Directory.Exists(dirName))
            {
                int attempts = 0;
                // Up to three attempts, 300 ms apart; after the third failure the folder is left
                // as it is.
                while (attempts < 3)
                {
                    try
                    {
                        Directory.Delete(dirName, true);
                    }
                    catch
                    {
                        attempts++;
                        Thread.Sleep(300);
                        continue;
                    }
                    break;
                }
            }
        }

        private string GenerateFileId()
        {
            return Guid.NewGuid().ToString("N");
        }

        private string ResolvePhysicalPath(WorkingFileInfo file, bool createDir)
        {
            var folderPath = Path.Combine(GetFileDirectory(), file.Id);
            // Only the last segment of the stored name is used, so "a/b.pdf" becomes "b.pdf"; a
            // name made only of dots and spaces falls back to the id.
            var fileName = string.IsNullOrEmpty(file.Name) ? null : Path.GetFileName(file.Name);
            if (string.IsNullOrEmpty(fileName) || fileName.Trim('.', ' ').Length == 0)
            {
                fileName = file.Id;
            }
            string resultName;
            if (Mime.IsUnspecifiedType(file.Type))
            {
                resultName = fileName;
            }
            else
            {
                var expectedExt = Mime.Extension(file.Type).FirstOrDefault();
                if (string.IsNullOrEmpty(expectedExt))
                {
                    resultName = fileName;
                }
                else
                {
                    var fileExt = Path.GetExtension(fileName);
                    // The type's first extension is appended when it is missing or different,
                    // compared ignoring case: if that extension is "pdf", "scan.PDF" stays as is,
                    // while "scan" becomes "scan.pdf" and "scan.txt" becomes "scan.txt.pdf".
                    resultName = string.IsNullOrEmpty(fileExt) || string.Compare(expectedExt, fileExt.TrimStart('.'), true) != 0 ? fileName + "." + expectedExt : fileName;
                }
            }

            if (createDir)
            {
                try
                {
                    Directory.CreateDirectory(folderPath);
                }
                catch { }
            }

            var path = Path.Combine(folderPath, resultName);
            // For example, a 300-character path ending in ".pdf" keeps its first 251 characters
            // plus ".pdf", 255 in total.
            if(path.Length > MAX_PATH)
            {
                var ext = Path.GetExtension(path);
                path = path.Substring(0, MAX_PATH - ext.Length) + ext;
            }

            return path;
        }

        private string GetFileDirectory()
        {
            // The root folder is created on demand whenever a path is resolved or session data is
            // cleared.
            var rootDir = _opts.RootDir;
            if (!Directory.Exists(rootDir))
            {
                Directory.CreateDirectory(rootDir);
            }

            return rootDir;
        }
    }
}
