/*
 * Declares entry points in secumod.dll, loaded by a relative path, for app checks, product-key
 * verification and activation, and turns the module's last error byte into an ErrorCode.
 */
using System;
using System.Runtime.InteropServices;

using SecurityModuleErrorHandle;

namespace AlraLia.Security
{
    internal static class SecurityModule
    {
     [DllImport(".\\secumod.dll", CallingConvention = CallingConvention.Cdecl)] 
     public static extern void AppSecureCheck();

   [DllImport(".\\secumod.dll", CallingConvention = CallingConvention.Cdecl)] 
     public static extern int IsAppTrusted();

   [DllImport(".\\secumod.dll", CallingConvention = CallingConvention.Cdecl)] 
     public static extern byte WSDecode(byte value, byte key);

  [DllImport(".\\secumod.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int VerifyProductKey(IntPtr key, IntPtr id, int idlen);

  [DllImport(".\\secumod.dll", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern byte* WSAcceptKeyEncode(IntPtr key, int len);

  [DllImport(".\\secumod.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int IsKeyActivated();

  [DllImport(".\\secumod.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    private static extern byte SM_GetLastError();

  public static ErrorCode GetLastError()
  {
      // The cast is unchecked, so a byte with no matching ErrorCode member still becomes an
      // ErrorCode.
      return (ErrorCode) SM_GetLastError();
  }
    }
}
