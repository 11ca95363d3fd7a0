// Stand-in for ConnectAL.dll, the toolset library that reaches the connected targets (phones and
// simulators), which can't be had here. It serves the simulated targets of SimTargets.cs with only
// the members Interrogator calls. 0 is success. Buffers take two calls: one with IntPtr.Zero reports
// the size needed, one with a buffer fills it (ANSI text with its NUL; one IntPtr-sized slot a handle).
// Every simulated target counts as connected; adding or removing a target's folder calls the
// registered status callbacks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace ConnectAL.Interop
{
    public static class CalFunctions
    {
        public delegate void ConnectAL_TargetStatusCallback(uint targetId);

        public delegate void ConnectAL_FileTransferCallback(uint bytesDone, uint bytesTotal, IntPtr userData);

        private const int Success = 0;
        private const int Failure = 1;

        private static readonly Dictionary<uint, ConnectAL_TargetStatusCallback> _statusCallbacks = new Dictionary<uint, ConnectAL_TargetStatusCallback>();
        private static uint _lastListenerHandle;
        private static FileSystemWatcher _targetsWatcher;

        public static int Initialize()
        {
            if (Directory.Exists(SimTargets.Root))
            {
                _targetsWatcher = new FileSystemWatcher(SimTargets.Root);
                _targetsWatcher.Created += TargetsFolderChanged;
                _targetsWatcher.Deleted += TargetsFolderChanged;
                _targetsWatcher.EnableRaisingEvents = true;
            }
            return Success;
        }

        public static int Uninitialize()
        {
            if (_targetsWatcher != null)
            {
                _targetsWatcher.Dispose();
                _targetsWatcher = null;
            }
            lock (_statusCallbacks)
            {
                _statusCallbacks.Clear();
            }
            return Success;
        }

        public static int RegisterTargetStatusCallback(ConnectAL_TargetStatusCallback callback, ref uint handle)
        {
            lock (_statusCallbacks)
            {
                handle = ++_lastListenerHandle;
                _statusCallbacks[handle] = callback;
            }
            return Success;
        }

        public static int UnregisterTargetStatusCallback(uint handle)
        {
            lock (_statusCallbacks)
            {
                return _statusCallbacks.Remove(handle) ? Success : Failure;
            }
        }

        private static void TargetsFolderChanged(object sender, FileSystemEventArgs e)
        {
            uint targetHandle;
            if (uint.TryParse(e.Name, out targetHandle))
            {
                ConnectAL_TargetStatusCallback[] callbacks;
                lock (_statusCallbacks)
                {
                    callbacks = _statusCallbacks.Values.ToArray();
                }
                foreach (ConnectAL_TargetStatusCallback callback in callbacks)
                {
                    callback(targetHandle);
                }
            }
        }

        public static int GetConnectedTargets(ref IntPtr handles, ref uint length)
        {
            return CopyHandles(handles, ref length);
        }

        public static int GetTargets(ref IntPtr handles, ref uint length)
        {
            return CopyHandles(handles, ref length);
        }

        private static int CopyHandles(IntPtr buffer, ref uint length)
        {
            uint[] targets = SimTargets.Handles();
            if (buffer == IntPtr.Zero)
            {
                length = (uint)targets.Length;
                return Success;
            }
            // The buffer was sized for the count reported before; targets may have come or gone since.
            int count = (int)Math.Min(length, (uint)targets.Length);
            for (int i = 0; i < count; i++)
            {
                Marshal.WriteIntPtr(buffer, i * IntPtr.Size, new IntPtr((int)targets[i]));
            }
            length = (uint)count;
            return Success;
        }

        public static int GetTargetName(uint targetHandle, IntPtr buffer, ref uint size)
        {
            return CopyText(SimTargets.Info(targetHandle, "Name"), buffer, ref size);
        }

        public static int GetTargetUniqueIdentifier(uint targetHandle, IntPtr buffer, ref uint size)
        {
            return CopyText(SimTargets.Info(targetHandle, "UniqueId"), buffer, ref size);
        }

        public static int GetTargetInfo(uint targetHandle, IntPtr buffer, ref uint size)
        {
            return CopyText(SimTargets.InfoXml(targetHandle), buffer, ref size);
        }

        private static int CopyText(string text, IntPtr buffer, ref uint size)
        {
            if (text == null)
            {
                return Failure;
            }
            byte[] bytes = Encoding.Default.GetBytes(text + "\0");
            uint room = size;
            size = (uint)bytes.Length;
            if (buffer == IntPtr.Zero)
            {
                return Success;
            }
            if (room < bytes.Length)
            {
                return Failure;
            }
            Marshal.Copy(bytes, 0, buffer, bytes.Length);
            return Success;
        }

        public static int EstablishConnection(uint targetHandle)
        {
            return SimTargets.Folder(targetHandle) != null ? Success : Failure;
        }

        /// <summary>
        /// The gateway handle is the target handle.
        /// </summary>
        public static int GetGatewayHandle(uint targetHandle, ref uint gatewayHandle)
        {
            if (SimTargets.Folder(targetHandle) == null)
            {
                return Failure;
            }
            gatewayHandle = targetHandle;
            return Success;
        }

        public static int FileExists(uint targetHandle, string path, ref bool exists)
        {
            return PathExists(targetHandle, path, File.Exists, ref exists);
        }

        public static int DirExists(uint targetHandle, string path, ref bool exists)
        {
            return PathExists(targetHandle, path, Directory.Exists, ref exists);
        }

        private static int PathExists(uint targetHandle, string path, Func<string, bool> existsOnHost, ref bool exists)
        {
            if (SimTargets.Folder(targetHandle) == null)
            {
                return Failure;
            }
            string localPath = SimTargets.LocalPath(targetHandle, path);
            exists = localPath != null && existsOnHost(localPath);
            return Success;
        }

        public static int DeleteFile(uint targetHandle, string path)
        {
            string localPath = SimTargets.LocalPath(targetHandle, path);
            if (localPath == null || !File.Exists(localPath))
            {
                return Failure;
            }
            File.Delete(localPath);
            return Success;
        }

        public static int CopyFileFromTarget(uint targetHandle, string targetPath, string hostPath, bool overwrite, ConnectAL_FileTransferCallback callback, IntPtr userData)
        {
            return CopyFile(SimTargets.LocalPath(targetHandle, targetPath), hostPath, overwrite);
        }

        public static int CopyFileToTarget(uint targetHandle, string hostPath, string targetPath, bool overwrite, ConnectAL_FileTransferCallback callback, IntPtr userData)
        {
            return CopyFile(hostPath, SimTargets.LocalPath(targetHandle, targetPath), overwrite);
        }

        private static int CopyFile(string from, string to, bool overwrite)
        {
            if (from == null || to == null || !File.Exists(from))
            {
                return Failure;
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(from, to, overwrite);
                return Success;
            }
            catch (IOException)
            {
                return Failure;
            }
        }
    }
}
