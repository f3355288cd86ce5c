/*
 * Storage contract working with files by string id: create or push a file, get its info or a read
 * stream, delete it, resolve its location, and clear session data.
 */
using eSign.Server.Files;
using System;
using System.IO;
using System.Threading.Tasks;

namespace eSign.Server.Interfaces
{
    public interface IStorageService
    {
        /// <summary>
        /// Both type and write are optional; write, when given, receives a Stream.
        /// </summary>
        Task<WorkingFileInfo> CreateFile(string name, string type = null, Func<Stream, Task> write = null);
        Task<WorkingFileInfo> PushFile(string name, string type, Stream binaryStream);
        void Delete(string id);

        WorkingFileInfo GetInfo(string fileId);
        Stream OpenReadStream(string fileId);

        string ResolveFileLocation(string id);
        void ClearSessionData();
    }
}
