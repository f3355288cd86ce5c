using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("eSign")]
[assembly: AssemblyProduct("eSign")]
[assembly: AssemblyVersion("2.0.0.0")]
[assembly: AssemblyFileVersion("2.0.0.0")]
// Names the single-instance mutexes (Core's SingleGlobalInstance reads index 0).
[assembly: Guid("5b0f6c1e-3f7a-4d2b-9a61-0c8e2d4f7a13")]
