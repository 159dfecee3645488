// Stand-in for the MEKM3 library, which can't be had here: only the members MEKMService calls.
using System;
using System.IO;

namespace MEKM3
{
    public static class GlobalVersion
    {
        public static string FormatFullDisplayVersion(Version v, string suffix)
        {
            return string.IsNullOrEmpty(suffix) ? v.ToString(4) : v.ToString(4) + " " + suffix;
        }
    }

    public class MekmAutoSums
    {
        public static bool IsService;
    }

    public static class Branding
    {
        public static string GetCommonApplicationFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MEKM");
        }
    }
}
