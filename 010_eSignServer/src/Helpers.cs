/*
 * Builds tasks that are already faulted with a given exception. The non-generic form reuses the
 * generic one with bool, and that faulted Task<bool> serves as a plain Task.
 */
using System;
using System.Threading.Tasks;

namespace eSign.Server
{
    public static class Helpers
    {
        public static Task TaskFromException(Exception ex)
        {
            return TaskFromException<bool>(ex);
        }

        public static Task<T> TaskFromException<T>(Exception ex)
        {
            var tcs = new TaskCompletionSource<T>();
            tcs.SetException(ex);

            return tcs.Task;
        }
    }
}
