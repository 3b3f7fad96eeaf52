using System.Globalization;

namespace SydeLix.MultiFamily.Helper
{
    public static class LocaliztionHelper
    {
        /// <summary>
        /// The machine's two-letter region code, e.g. "KR" or "US".
        /// </summary>
        public static string GetMachineCurrentLocation()
        {
            return RegionInfo.CurrentRegion.TwoLetterISORegionName;
        }
    }
}
