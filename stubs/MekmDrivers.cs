// Stand-in for the MekmDrivers library, which can't be had here: only the settings MEKMService sets.
namespace MekmDrivers
{
    public static class MekmSqlSettings
    {
        public static bool ProgramData;
        public static string ProgramName;
    }
}
