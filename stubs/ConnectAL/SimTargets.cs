// Part of the ConnectAL stand-in (CalFunctions.cs), linked into the ct.exe and TargetManager.exe
// stand-ins too: the simulated targets. Each is a folder %BREWMP_TOOLSET%\targets\<handle>\ holding
//   info.xml      the target-info XML that GetTargetInfo returns (Name, UniqueId, IsSimTarget,
//                 DeveloperModeEnabled);
//   settings.txt  its settings, one key=value line per leaf (read by the ConnectGW.dll stand-in);
//   fs\           its file system for fs:/ paths. Each module is a folder fs\usermods\<module>\ whose
//                 classids.txt lists the class ids it holds, one a line; fs:/~<class id>/ is that
//                 module's folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ConnectAL.Interop
{
    internal static class SimTargets
    {
        internal static string Root
        {
            get { return Path.Combine(Environment.GetEnvironmentVariable("BREWMP_TOOLSET") ?? "", "targets"); }
        }

        internal static uint[] Handles()
        {
            List<uint> handles = new List<uint>();
            if (Directory.Exists(Root))
            {
                foreach (string folder in Directory.GetDirectories(Root))
                {
                    uint handle;
                    if (uint.TryParse(Path.GetFileName(folder), out handle) && handle != 0)
                    {
                        handles.Add(handle);
                    }
                }
            }
            handles.Sort();
            return handles.ToArray();
        }

        /// <summary>
        /// The target's folder, or null when no such target is there.
        /// </summary>
        internal static string Folder(uint handle)
        {
            string folder = Path.Combine(Root, handle.ToString());
            return Directory.Exists(folder) ? folder : null;
        }

        internal static string InfoXml(uint handle)
        {
            string folder = Folder(handle);
            string path = folder == null ? null : Path.Combine(folder, "info.xml");
            return path != null && File.Exists(path) ? File.ReadAllText(path) : null;
        }

        internal static string Info(uint handle, string element)
        {
            string xml = InfoXml(handle);
            XElement value = xml == null ? null : XDocument.Parse(xml).Root.Element(element);
            return value == null ? null : value.Value;
        }

        /// <summary>
        /// The handle of the target with that unique id, or 0.
        /// </summary>
        internal static uint FindByUniqueId(string uniqueId)
        {
            return Handles().FirstOrDefault(handle => Info(handle, "UniqueId") == uniqueId);
        }

        /// <summary>
        /// The folder of the target's module that holds the class id (compared ignoring case), or null.
        /// </summary>
        internal static string ModuleFolder(string targetFolder, string classId)
        {
            string modules = Path.Combine(targetFolder, "fs", "usermods");
            if (!Directory.Exists(modules))
            {
                return null;
            }
            return Directory.GetDirectories(modules).FirstOrDefault(module =>
                File.Exists(Path.Combine(module, "classids.txt")) &&
                File.ReadAllLines(Path.Combine(module, "classids.txt")).Any(line =>
                    String.Equals(line.Trim(), classId, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Where an fs:/ path of the target lies on this machine; null when the target is not there,
        /// the path is not an fs:/ path, or no module holds the class id of an fs:/~<class id>/ path.
        /// </summary>
        internal static string LocalPath(uint handle, string targetPath)
        {
            const string prefix = "fs:/";
            string folder = Folder(handle);
            if (folder == null || !targetPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string rest = targetPath.Substring(prefix.Length);
            string baseFolder = Path.Combine(folder, "fs");
            if (rest.StartsWith("~"))
            {
                int slash = rest.IndexOf('/');
                baseFolder = ModuleFolder(folder, slash < 0 ? rest.Substring(1) : rest.Substring(1, slash - 1));
                if (baseFolder == null)
                {
                    return null;
                }
                rest = slash < 0 ? "" : rest.Substring(slash + 1);
            }
            return Path.Combine(baseFolder, rest.Replace('/', Path.DirectorySeparatorChar));
        }
    }
}
