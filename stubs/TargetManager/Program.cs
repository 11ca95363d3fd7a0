// Stand-in for the toolset's Target Manager, a host program that can't be had here: it lists the
// simulated targets of ConnectAL\SimTargets.cs and ends when its window is closed or Enter is pressed.
using System;
using ConnectAL.Interop;

namespace ToolsetStandIn
{
    public static class Program
    {
        public static void Main()
        {
            Console.Title = "Target Manager (stand-in)";
            Console.WriteLine("Targets in {0}:", SimTargets.Root);
            foreach (uint handle in SimTargets.Handles())
            {
                Console.WriteLine("  {0}  unique id {1}, simulator {2}, developer mode {3}",
                    SimTargets.Info(handle, "Name"), SimTargets.Info(handle, "UniqueId"),
                    SimTargets.Info(handle, "IsSimTarget"), SimTargets.Info(handle, "DeveloperModeEnabled"));
            }
            Console.WriteLine("Press Enter to close.");
            Console.ReadLine();
        }
    }
}
