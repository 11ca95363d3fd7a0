// Stand-in for the toolset's ct.exe, the command tool that runs applets on a target, which can't be
// had here. It serves the simulated targets of ConnectAL\SimTargets.cs:
//   ct -p <unique id> start <class id> ...
//       starts that applet: "error 3" on standard error and exit code 3 when no module of the
//       target holds the class, else exit code 0 with nothing on standard error;
//   ct -p <unique id> intconsole <ini> <0|1>
//       the class run that the intconsole.bat stand-in hands on: for each id of the ini's [classes]
//       it writes [appletqi] id=1 when the target holds the class, else 0, and [modules] id=<module>
//       for those it holds; with 1 also [ServiceCI] and [appletci] id=0 for those it holds. Sections
//       already in the ini are rewritten.
// An unknown unique id exits with 135, the code Interrogator reports as a disconnected target.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ConnectAL.Interop;

namespace ToolsetStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            uint handle = args.Length > 3 && args[0] == "-p" ? SimTargets.FindByUniqueId(args[1]) : 0;
            if (handle == 0)
            {
                Console.Error.WriteLine("error 135: no target answers to that unique id");
                return 135;
            }
            string targetFolder = SimTargets.Folder(handle);
            if (args[2] == "start")
            {
                if (SimTargets.ModuleFolder(targetFolder, args[3]) == null)
                {
                    Console.Error.WriteLine("error 3: class {0} is not installed on the target", args[3]);
                    return 3;
                }
                return 0;
            }
            if (args[2] == "intconsole" && args.Length > 4)
            {
                InterrogateClasses(targetFolder, args[3], args[4] == "1");
                return 0;
            }
            Console.Error.WriteLine("usage: ct -p <unique id> start <class id> | intconsole <ini> <0|1>");
            return 1;
        }

        private static void InterrogateClasses(string targetFolder, string iniPath, bool advanced)
        {
            string[] lines = File.ReadAllLines(iniPath, Encoding.Default);
            List<string> classIds = new List<string>();
            string section = null;
            foreach (string line in lines)
            {
                string name = SectionName(line);
                if (name != null)
                {
                    section = name;
                }
                else if (String.Equals(section, "classes", StringComparison.OrdinalIgnoreCase) && line.Contains("="))
                {
                    classIds.Add(line.Substring(0, line.IndexOf('=')).Trim());
                }
            }

            Dictionary<string, string> modules = classIds.Distinct().ToDictionary(id => id, id => SimTargets.ModuleFolder(targetFolder, id));
            List<string> heldIds = modules.Keys.Where(id => modules[id] != null).ToList();
            Dictionary<string, IEnumerable<string>> results = new Dictionary<string, IEnumerable<string>>(StringComparer.OrdinalIgnoreCase);
            results["appletqi"] = modules.Keys.Select(id => id + "=" + (modules[id] != null ? "1" : "0"));
            results["modules"] = heldIds.Select(id => id + "=" + Path.GetFileName(modules[id]));
            if (advanced)
            {
                results["ServiceCI"] = heldIds.Select(id => id + "=0");
                results["appletci"] = heldIds.Select(id => id + "=0");
            }

            // Every line outside the sections written here stays as it was.
            List<string> output = new List<string>();
            bool keep = true;
            foreach (string line in lines)
            {
                string name = SectionName(line);
                if (name != null)
                {
                    keep = !results.ContainsKey(name);
                }
                if (keep)
                {
                    output.Add(line);
                }
            }
            foreach (KeyValuePair<string, IEnumerable<string>> result in results)
            {
                output.Add("[" + result.Key + "]");
                output.AddRange(result.Value);
            }
            File.WriteAllLines(iniPath, output, Encoding.Default);
        }

        /// <summary>
        /// The name of the ini section that the line opens, or null.
        /// </summary>
        private static string SectionName(string line)
        {
            string trimmed = line.Trim();
            return trimmed.StartsWith("[") && trimmed.EndsWith("]") ? trimmed.Substring(1, trimmed.Length - 2) : null;
        }
    }
}
