// Stand-in for the toolset's simulator-target manager, a host program that can't be had here.
// It holds only what Interrogator calls: LoadSettings, GetRepositoryMonitor and the monitor's
// AvailableTargetsChanged event. It keeps no settings and raises no event of its own.
using System;

namespace SimTargetManagement.Core
{
    public static class SimTargetManager
    {
        private static readonly RepositoryMonitor _repositoryMonitor = new RepositoryMonitor();

        public static void LoadSettings()
        {
        }

        public static RepositoryMonitor GetRepositoryMonitor()
        {
            return _repositoryMonitor;
        }
    }

    public class RepositoryMonitor
    {
#pragma warning disable 67 // the stand-in has no repository to watch, so nothing raises it
        public event EventHandler AvailableTargetsChanged;
#pragma warning restore 67
    }
}
