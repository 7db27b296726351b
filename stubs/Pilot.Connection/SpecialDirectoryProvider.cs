// Stand-in for Ascon.Pilot.Common of the maker's Pilot.Connection library.
using System.IO;

namespace Ascon.Pilot.Common
{
    public static class SpecialDirectoryProvider
    {
        public static string GetTempPath()
        {
            return Path.GetTempPath();
        }
    }
}
