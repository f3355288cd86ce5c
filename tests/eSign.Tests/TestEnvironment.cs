using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace eSign.Tests
{
    /// <summary>
    /// Points the program's per-user folders (settings.ini, appearances, stored files) at a fresh
    /// temp folder before any test runs, so no test reads or writes the user's own data.
    /// </summary>
    internal static class TestEnvironment
    {
        public static string Root { get; private set; }

        [ModuleInitializer]
        internal static void Init()
        {
            Root = Path.Combine(Path.GetTempPath(), "esign-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("TEMP", Path.Combine(Root, "tmp"));
            Directory.CreateDirectory(Path.Combine(Root, "tmp"));
        }
    }
}
