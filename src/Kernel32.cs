/*
 * Imports Win32 LoadLibrary from kernel32.dll, visible only inside this assembly.
 */
using System;
using System.Runtime.InteropServices;

namespace Interrogator
{
    public class Kernel32
    {
        [DllImport("kernel32.dll")]
        internal static extern IntPtr LoadLibrary(string fileName);


    }
}
