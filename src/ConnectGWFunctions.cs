/*
 * Declares the managed entry points into the native ConnectGW library, each using the Cdecl
 * convention and taking a uint target handle first. They read, write, enumerate and watch settings
 * addressed by ANSI string keys, and ask whether an applet with a given class id is running. Each
 * returns the native int result unchanged, and output comes back through StringBuilder buffers and
 * ref ints.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Interrogator
{
    public class ConnectGWFunctions
    {
        /// <summary>
        /// Native code calls this with the pUser pointer given at registration; a delegate passed
        /// to SettingsOnChange must stay referenced on the managed side as long as native code may
        /// call it, because the marshaled function pointer does not keep it from being collected.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void Connect_SettingsChangedCallback(IntPtr pUser);

        [DllImport("ConnectGW.dll", EntryPoint = "ConnectGW_SettingsStopMonitor", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SettingsStopMonitor(uint dwTargetHandle, [MarshalAs(UnmanagedType.LPStr)] string key);

        [DllImport("ConnectGW.dll", EntryPoint = "ConnectGW_SettingsOnChange", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SettingsOnChange(uint dwTargetHandle, [MarshalAs(UnmanagedType.FunctionPtr)] Connect_SettingsChangedCallback callBack, [MarshalAs(UnmanagedType.LPStr)] string key, IntPtr pUser);

        [DllImport("ConnectGW.dll", EntryPoint = "ConnectGW_SettingsOnChangeContinue", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SettingsOnChangeContinue(uint dwTargetHandle, [MarshalAs(UnmanagedType.LPStr)] string key, IntPtr pUser);

        /// <summary>
        /// value is an ANSI output buffer whose usable size is passed as valueLen; valueReqLen is
        /// passed by ref so the native call can write a length back.
        /// </summary>
        [DllImport("ConnectGW.dll", EntryPoint = "ConnectGW_SettingsGet", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SettingsGet(uint dwTargetHandle, [MarshalAs(UnmanagedType.LPStr)] string key, [MarshalAs(UnmanagedType.LPStr)] StringBuilder value, int valueLen, ref int valueReqLen);

        [DllImport("ConnectGW.dll", EntryPoint = "ConnectGW_SettingsGetNumChildren", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SettingsGetNumChildren(uint dwTargetHandle, [MarshalAs(UnmanagedType.LPStr)] string key, ref int numChildren);

        [DllImport("ConnectGW.dll", EntryPoint = "ConnectGW_SettingsGetChildName", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SettingsGetChildName(uint dwTargetHandle, [MarshalAs(UnmanagedType.LPStr)] string key, int child, [MarshalAs(UnmanagedType.LPStr)] StringBuilder result, int resultLen, ref int resultLenReq);

        [DllImport("ConnectGW.dll", EntryPoint = "ConnectGW_SettingsSet", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SettingsSet(uint dwTargetHandle, [MarshalAs(UnmanagedType.LPStr)] string key, [MarshalAs(UnmanagedType.LPStr)] string value);

        [DllImport("ConnectGW.dll", EntryPoint = "ConnectGW_IsAppletRunning", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IsAppletRunning(uint dwTargetHandle, uint classId, ref int pbAppletIsRunning);





    }
}
