// Stand-in for the toolset's platform manager, which can't be had here. GetPlatforms lists the
// platforms installed in the folder that BREWMP_PLATFORMS_ALL names: one for each sub-folder that
// holds documentation\BMPIds.xml, named by that sub-folder.
using System;
using System.IO;
using System.Linq;

namespace PlatformManagement.Core
{
    public class Platform
    {
        public string Name { get; set; }
    }

    public static class PlatformManager
    {
        public static Platform[] GetPlatforms()
        {
            string platformsFolder = Environment.GetEnvironmentVariable("BREWMP_PLATFORMS_ALL");
            if (String.IsNullOrEmpty(platformsFolder) || !Directory.Exists(platformsFolder))
            {
                return new Platform[0];
            }
            return Directory.GetDirectories(platformsFolder)
                .Where(folder => File.Exists(Path.Combine(folder, "documentation", "BMPIds.xml")))
                .Select(folder => new Platform { Name = Path.GetFileName(folder) })
                .OrderBy(platform => platform.Name)
                .ToArray();
        }
    }
}
