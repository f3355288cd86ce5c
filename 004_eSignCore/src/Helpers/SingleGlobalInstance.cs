/*
 * Provides a machine-wide lock keyed by a name, used to tell whether another process already holds
 * it. The constructor builds a Global named mutex from the entry assembly's GUID and the name,
 * grants access to everyone, and waits for it up to a timeout. Where access control is
 * unsupported, a locked file in the temp folder takes over the cross-process role. HasHandle
 * reports whether the lock was won, and Dispose must be called to release it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
// Imitate the Built-in Lock that Comes with the C# Programming Language

namespace eSign.Core.Helpers
{
    public class SingleGlobalInstance: IDisposable
    {
        /// <summary>
        /// Set once in the constructor. It is true only if the mutex wait succeeded or was
        /// abandoned, and, when a lock file exists, the file lock also succeeded.
        /// </summary>
        private readonly bool _hasHandle;

        private Mutex _mutex;
        private FileStream _lockFile;

        public bool HasHandle => _hasHandle;

        private void InitMutex(string name)
        {
            string mutexId = GetMutexId(name);
            _mutex = new Mutex(false, mutexId);

            // Full control for the world SID lets processes running under other users open the
            // same global mutex.
            MutexAccessRule allowEveryoneRule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
            MutexSecurity securitySettings = new MutexSecurity();
            securitySettings.AddAccessRule(allowEveryoneRule);

            try
            {
                _mutex.SetAccessControl(securitySettings);
            }
            catch (PlatformNotSupportedException)
            {
                // Mono keeps named mutexes inside one process, so a locked file in the temp
                // folder holds the name across processes there.
                _lockFile = new FileStream(Path.Combine(Path.GetTempPath(), mutexId.Replace('\\', '_')), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            }
        }

        public SingleGlobalInstance(int timeOut, string name)
        {
            InitMutex(name);
            try
            {
                // The timeout is in milliseconds, and any negative value waits forever. Example: 0
                // tries once without blocking.
                _hasHandle = timeOut >= 0 ? _mutex.WaitOne(timeOut, false) : _mutex.WaitOne(Timeout.Infinite, false);
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex is still acquired by this thread, so it counts as holding the
                // handle.
                _hasHandle = true;
            }
            if (_hasHandle && _lockFile != null)
            {
                // A lock already held by another process raises IOException, which marks this
                // instance as not holding the lock.
                try { _lockFile.Lock(0, 0); }
                catch (IOException) { _hasHandle = false; }
            }
        }

        public void Dispose()
        {
            if (_mutex != null)
            {
                // Released only when owned, since releasing a mutex this thread does not own would
                // throw.
                if (_hasHandle)
                {
                    _mutex.ReleaseMutex();
                }
                _mutex.Close();
            }
            _lockFile?.Dispose();
        }

        /// <summary>
        /// Waits 1 ms and releases again on dispose, so true means another holder had the lock at
        /// that moment.
        /// </summary>
        public static bool HasInstanceRunning(string name)
        {
            using SingleGlobalInstance sgi = new SingleGlobalInstance(1, name);
            return sgi.HasHandle == false;
        }

        private static string GetMutexId(string name)
        {
            // Expects the chosen assembly to carry a GuidAttribute; without one, reading index 0
            // throws. The result looks like Global\{guid}-ws for the name "ws".
            var guidAttribute = (GuidAttribute)(Helper.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0);
            string guid = guidAttribute.Value;
            return @"Global\{" + guid + "}-" + name;
        }
    }
}
